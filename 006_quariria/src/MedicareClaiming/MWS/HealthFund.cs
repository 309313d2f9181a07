/*
 * Health fund membership sent with a claim: member number, reference number and organisation, each
 * kept as a string.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class HealthFund
    {
        [JsonProperty("memberRefNumber")]
        public string MemberRefNumber { get; set; }
        [JsonProperty("memberNumber")]
        public string MemberNumber { get; set; }
        [JsonProperty("organisation")]
        public string Organisation { get; set; }
    }
}
