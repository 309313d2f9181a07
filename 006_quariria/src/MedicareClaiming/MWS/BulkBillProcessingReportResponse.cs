/*
 * Shapes a bulk bill processing report reply: a status plus one claim assessment, which carries
 * the claim id, the benefit paid and the charge amount as strings, the assessed medical events and
 * the service provider.
 */
using System.Net.Http;
using Newtonsoft.Json;
using System.Web;

namespace quariria.MedicareClaiming.MWS
{
    public class BulkBillProcessingReportResponse:HttpResponseMessage
    {
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("claimAssessment")]
        public BulkBillClaimAssessment BulkBillClaimAssessment { get; set; }
        public BulkBillProcessingReportResponse()
        {
        }
    }

    public class BulkBillClaimAssessment
    {
        [JsonProperty("claimId")]
        public string ClaimId { get; set; }
        [JsonProperty("benefitPaid")]
        public string BenefitPaid { get; set; }
        [JsonProperty("chargeAmount")]
        public string ChargeAmount { get; set; }
        /// <summary>
        /// The singular JSON name medicalEvent still maps to an array, so one assessment can hold
        /// several events.
        /// </summary>
        [JsonProperty("medicalEvent")]
        public ResponseMedicalEvent[] RespMedicalEvents { get; set; }
        [JsonProperty("serviceProvider")]
        public MWSProvider ServiceProvider { get; set; }
        public BulkBillClaimAssessment()
        {
        }
    }
}
