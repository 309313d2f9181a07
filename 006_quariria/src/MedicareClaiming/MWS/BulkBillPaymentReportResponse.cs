/*
 * Shapes a bulk bill payment report reply: a status, the payment run and payment details, and an
 * array of per-claim summaries; like its summary items, it derives from HttpResponseMessage.
 */
using System.Net.Http;
using Newtonsoft.Json;
using System.Web;

namespace quariria.MedicareClaiming.MWS
{
    public class BulkBillPaymentReportResponse:HttpResponseMessage
    {
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("paymentRun")]
        public PaymentRun PaymentRun { get; set; }
        [JsonProperty("paymentInfo")]
        public PaymentInfo PaymentInfo { get; set; }
        [JsonProperty("claimSummary")]
        public BulkBillPaymentClaimSummary[] ClaimSummary { get; set; }
        public BulkBillPaymentReportResponse()
        {
        }
    }
}
