/*
 * Holds the store-and-forward claim reply; only claimId and status come from the JSON, and the
 * ignored properties are left for the program to fill.
 */
using Newtonsoft.Json;
using System.Web;

namespace quariria.MedicareClaiming.MWS
{
    public class BBSResponse
    {
        [JsonProperty("claimId")]
        public string ClaimId { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonIgnore]
        public string OldBatchNo { get; set; }
        [JsonIgnore]
        public string CorrelationId { get; set; }
        [JsonIgnore]
        public int? LogId { get; set; }
        [JsonIgnore]
        public string ErrorMessage { get; set; }
        public BBSResponse()
        {
        }
    }
}
