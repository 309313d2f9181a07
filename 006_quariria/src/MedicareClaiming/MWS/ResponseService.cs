/*
 * JSON shape of one assessed service in a claim reply. PCIClaim turns its AssessmentCode and error
 * code into text and prints ItemNumber for each service where either lookup gives text.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public partial class ResponseService
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("assessmentCode")]
        public string AssessmentCode { get; set; }

        [JsonProperty("benefitPaid")]
        public string BenefitPaid { get; set; }

        [JsonProperty("chargeAmount")]
        public string ChargeAmount { get; set; }

        [JsonProperty("itemNumber")]
        public string ItemNumber { get; set; }

        [JsonProperty("numberOfPatientsSeen")]
        public string NumberOfPatientsSeen { get; set; }

        [JsonProperty("error")]
        public Status Error { get; set; }

        [JsonProperty("accountReferenceNumber")]
        public string AccountReferenceNumber { get; set; }

        /// <summary>
        /// These two JsonIgnore properties are never read from the reply or written to JSON.
        /// </summary>
        [JsonIgnore]
        public string VoucherId { get; set; }

        [JsonIgnore]
        public string LinkedAccountReferenceNumber { get; set; }
    }
}
