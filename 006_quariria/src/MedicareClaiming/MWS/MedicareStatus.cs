/*
 * Patient's Medicare standing in a response: a status object, the current membership numbers and
 * the current member's name, each under its own key.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class MedicareStatus
    {
        [JsonProperty("status")]
        public Status ResponseStatus { get; set; }
        [JsonProperty("currentMembership")]
        public Medicare CurrentMembership { get; set; }
        [JsonProperty("currentMember")]
        public CurrentMember CurrentMember { get; set; }
    }
}
