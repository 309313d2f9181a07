/*
 * Report retrieval request; its ids go out under the "transactionId" key.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class RetrieveReportRequest : MWSRequestBase
    {
        [JsonProperty("transactionId")]
        public string[] TransactionIds { get; set; }
    }
}
