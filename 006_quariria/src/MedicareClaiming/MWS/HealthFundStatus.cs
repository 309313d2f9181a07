/*
 * Health fund response: a status object plus the process date, which stays an unparsed string.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class HealthFundStatus
    {
        [JsonProperty("status")]
        public Status ResponseStatus { get; set; }
        [JsonProperty("processDate")]
        public string ProcessDate { get; set; }
    }
}
