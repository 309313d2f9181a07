/*
 * Medicare membership numbers plus a veteran number, bound to their JSON keys. Used both for the
 * claim patient and for current membership in status responses.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class Medicare
    {
        [JsonProperty("memberRefNumber")]
        public string MemberRefNumber { get; set; }
        [JsonProperty("memberNumber")]
        public string MemberNumber { get; set; }
        [JsonProperty("veteranNumber")]
        public string VeteranNumber { get; set; }
    }
}
