/*
 * One assessed service line: item number, date, charge, schedule fee, benefit and explanation
 * code. Amounts and dates stay strings, so any arithmetic needs parsing by the caller.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class MedicareServiceAssessment
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("benefit")]
        public string Benefit { get; set; }
        [JsonProperty("chargeAmount")]
        public string ChargeAmount { get; set; }
        [JsonProperty("dateOfService")]
        public string DateOfService { get; set; }
        [JsonProperty("explanationCode")]
        public string ExplanationCode { get; set; }
        [JsonProperty("itemNumber")]
        public string ItemNumber { get; set; }
        [JsonProperty("scheduleFee")]
        public string ScheduleFee { get; set; }
    }

}
