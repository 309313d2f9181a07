/*
 * Reply to an in-hospital claim, filled by JsonConvert. Status is compared with "SUCCESS"; the
 * fund status and assessment are null when absent.
 */
using Newtonsoft.Json;
using System.Net.Http;

namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    public class InHospitalClaimResponse : HttpResponseMessage
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("fundStatus")]
        public HealthFundStatus FundMembershipStatus { get; set; }

        [JsonProperty("fundAssessment")]
        public HospitalClaimAssessment FundAssessment { get; set; }
    }
}
