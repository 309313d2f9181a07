/*
 * Wraps the status object returned for a concession check, bound to the "status" key.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class ConcessionStatus
    {
        [JsonProperty("status")]
        public Status ResponseStatus { get; set; }
    }
}
