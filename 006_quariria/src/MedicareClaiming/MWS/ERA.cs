/*
 * Types for a remittance advice reply. ContentERA is the envelope with transaction id, status and
 * report. The report carries part number and total, payee location, advice id, payment info,
 * payment run and claim summaries, with every scalar field held as a string.
 */
using Newtonsoft.Json;
using System.Net.Http;

namespace quariria.MedicareClaiming.MWS
{
    public class ContentERA
    {
        [JsonProperty("transactionId")]
        public string TransactionId { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("report")]
        public EclipseRemittanceAdviceReport EclipseRemittanceAdviceReport { get; set; }
    }

    public class EclipseRemittanceAdviceReport : HttpResponseMessage
    {
        [JsonProperty("partNumber")]
        public string PartNumber { get; set; }
        [JsonProperty("partTotal")]
        public string PartTotal { get; set; }
        [JsonProperty("payeeLocationId")]
        public string PayeeLocationId { get; set; }
        [JsonProperty("remittanceAdviceId")]
        public string RemittanceAdviceId { get; set; }
        [JsonProperty("paymentInfo")]
        public PaymentInfo PaymentInfoERA { get; set; }
        [JsonProperty("paymentRun")]
        public PaymentRun PaymentRunERA { get; set; }
        /// <summary>
        /// Stays null when the reply has no claimSummary field.
        /// </summary>
        [JsonProperty("claimSummary")]
        public ClaimSummary[] ClaimSummaries { get; set; }
    }
}
