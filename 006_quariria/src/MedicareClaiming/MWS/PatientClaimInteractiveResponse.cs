/*
 * Two response types extend HttpResponseMessage with JSON-mapped fields, so Newtonsoft.Json can
 * fill a status string plus the claim results. An eligibility check carries a claim summary and
 * the Medicare and health fund statuses and estimates, and an interactive claim carries an
 * assessment.
 */
using quariria.JsonConverters;
using Newtonsoft.Json;
using System.Net.Http;

namespace quariria.MedicareClaiming.MWS
{
    public class OnlineEligibilityCheckResponse : System.Net.Http.HttpResponseMessage
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("claimSummary")]
        public ClaimSummary OECClaimSummary { get; set; }

        [JsonProperty("medicareStatus")]
        public MedicareStatus OECMedicareStatus { get; set; }

        [JsonProperty("healthFundStatus")]
        public HealthFundStatus OECHealthFundStatus { get; set; }

        [JsonProperty("medicareClaimEstimation")]
        public MedicareClaimEstimation OECmedicareClaimEstimation { get; set; }

        [JsonProperty("healthFundClaimEstimation")]
        public HealthFundClaimEstimation OECHealthFundClaimEstimation { get; set; }

    }



    /// <summary>
    /// Carries only a status string and the claim assessment.
    /// </summary>
    public class PatientClaimInteractiveResponse : System.Net.Http.HttpResponseMessage
    {

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("claimAssessment")]
        public ClaimAssessment PCIClaimAssessment { get; set; }

    }




}
