/*
 * Same fields and keys as MedicareServiceAssessment, but for an estimate. Amounts and the service
 * date remain strings, so callers parse them before comparing or summing.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class MedicareServiceEstimation
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("dateOfService")]
        public string DateOfService { get; set; }

        [JsonProperty("explanationCode")]
        public string ExplanationCode { get; set; }

        [JsonProperty("benefit")]
        public string Benefit { get; set; }

        [JsonProperty("scheduleFee")]
        public string ScheduleFee { get; set; }

        [JsonProperty("chargeAmount")]
        public string ChargeAmount { get; set; }

        [JsonProperty("itemNumber")]
        public string ItemNumber { get; set; }
    }

}
