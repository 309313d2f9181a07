/*
 * Same envelope shape for in-patient medical claim replies, with the report mapped to
 * InPatientMedicalClaimResponse.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class ContentIMC
    {
        [JsonProperty("transactionId")]
        public string TransactionId { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("report")]
        public InPatientMedicalClaimResponse InPatientMedicalClaimResponse { get; set; }
    }
}
