/*
 * Assessment result for a claim: claim id, fund location, lodgement date, the patient's Medicare
 * status under the currentPatient key, and the assessed medical events.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class MedicareClaimAssessment
    {
        [JsonProperty("claimId")]
        public string ClaimId { get; set; }

        [JsonProperty("fundLocationId")]
        public string FundLocationId { get; set; }

        [JsonProperty("lodgementDate")]
        public string LodgementDate { get; set; }

        [JsonProperty("currentPatient")]
        public MedicareStatus MemberShipStatus { get; set; }

        [JsonProperty("medicalEvent")]
        public MedicareMedicalEventAssessment[] MedicalEvent { get; set; }
    }
}
