/*
 * Extends HttpResponseMessage with three JSON-mapped strings for a payment run: its run date, run
 * number and payer name.
 */
using System.Net.Http;
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class PaymentRun : System.Net.Http.HttpResponseMessage
    {
        [JsonProperty("runDate")]
        public string RunDate { get; set; }

        [JsonProperty("runNumber")]
        public string RunNumber { get; set; }

        [JsonProperty("payerName")]
        public string PayerName { get; set; }






    }
}
