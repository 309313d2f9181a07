/*
 * Holds the parsed claim reply. It extends HttpResponseMessage with the status, claim summary and
 * Medicare and fund status and assessment sections. IMCClaim checks Status against its accepted
 * values and reads ClaimSummary and MembershipStatus to build its summary text.
 */
using quariria.MedicareClaiming.MWS;
using Newtonsoft.Json;
using System.Net.Http;

namespace quariria.MedicareClaiming.MWS
{

    public class InPatientMedicalClaimResponse : HttpResponseMessage
    {
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("claimSummary")]
        public ClaimSummary ClaimSummary { get; set; }
        [JsonProperty("medicareStatus")]
        public MedicareStatus MembershipStatus { get; set; }
        [JsonProperty("healthFundStatus")]
        public HealthFundStatus FundMembershipStatus { get; set; }
        [JsonProperty("medicareAssessment")]
        public MedicareClaimAssessment MedicareClaimAssessment { get; set; }
        [JsonProperty("healthFundAssessment")]
        public HealthFundClaimAssessment HealthFundClaimAssessment { get; set; }

        public InPatientMedicalClaimResponse() : base()
        {
        }

    }
}
