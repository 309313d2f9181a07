/*
 * Shapes an assessed claim reply: claim id, claimant and patient Medicare status, the assessed
 * medical events, and an error status under the error field.
 */
using Newtonsoft.Json;
using System.Web;

namespace quariria.MedicareClaiming.MWS
{
    public class ClaimAssessment
    {
        [JsonProperty("claimId")]
        public string ClaimId { get; set; }
        [JsonProperty("claimant")]
        public MedicareStatus RespClaimant { get; set; }
        [JsonProperty("patient")]
        public MedicareStatus RespPatient { get; set; }
        [JsonProperty("medicalEvent")]
        public ResponseMedicalEvent[] RespMedicalEvents { get; set; }
        [JsonProperty("error")]
        public Status Error { get; set; }
    }
}
