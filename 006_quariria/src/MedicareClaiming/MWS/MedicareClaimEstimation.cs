/*
 * Estimation result for a claim, holding the fund location, the lodgement date and an array of
 * estimated medical events.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class MedicareClaimEstimation
    {
        [JsonProperty("fundLocationId")]
        public string FundLocationId { get; set; }
        [JsonProperty("lodgementDate")]
        public string LodgementDate { get; set; }
        [JsonProperty("medicalEvent")]
        public MedicareMedicalEventEstimation[] OECMedicalEventEstimations { get; set; }
    }
}
