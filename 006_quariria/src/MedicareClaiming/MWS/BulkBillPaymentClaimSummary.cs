/*
 * Describes one claim in a bulk bill payment report: benefit, charge, claim id, lodgement date and
 * transaction id, all kept as strings as received. The class derives from HttpResponseMessage, so
 * it also carries that type's members.
 */
using System.Net.Http;
using Newtonsoft.Json;
using System.Web;

namespace quariria.MedicareClaiming.MWS
{
    public class BulkBillPaymentClaimSummary : HttpResponseMessage
    {
        [JsonProperty("benefit")]
        public string Benefit { get; set; }
        [JsonProperty("chargeAmount")]
        public string ChargeAmount { get; set; }
        [JsonProperty("claimId")]
        public string ClaimId { get; set; }
        [JsonProperty("lodgementDate")]
        public string LodgementDate { get; set; }
        [JsonProperty("transactionId")]
        public string TransactionId { get; set; }
        public BulkBillPaymentClaimSummary()
        {
        }
    }
}
