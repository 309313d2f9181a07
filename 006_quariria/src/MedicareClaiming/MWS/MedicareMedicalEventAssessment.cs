/*
 * One assessed medical event with its id, its card flag code and the services assessed within it.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class MedicareMedicalEventAssessment
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("cardFlagCode")]
        public string CardFlagCode { get; set; }

        [JsonProperty("service")]
        public MedicareServiceAssessment[] Service { get; set; }
    }
}
