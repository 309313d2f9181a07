/*
 * Holds a disability indicator and code, written to JSON as "ind" and "code".
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class AcceptedDisability
    {
        [JsonProperty("ind")]
        public string Ind { get; set; }
        [JsonProperty("code")]
        public string Code { get; set; }
    }
}
