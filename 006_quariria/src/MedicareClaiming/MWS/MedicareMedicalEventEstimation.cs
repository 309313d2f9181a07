/*
 * One estimated medical event: its id and the estimated services under the "service" key.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class MedicareMedicalEventEstimation
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("service")]
        public MedicareServiceEstimation[] MedicareServices { get; set; }
    }
}
