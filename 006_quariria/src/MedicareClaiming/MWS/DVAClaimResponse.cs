/*
 * Holds a DVA claim reply with the same shape as the bulk bill one: claimId and status come from
 * the JSON, and the serialiser ignores the other properties.
 */
using Newtonsoft.Json;
using System.Web;

namespace quariria.MedicareClaiming.MWS
{
    public class DVAClaimResponse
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
        public DVAClaimResponse()
        {
        }
    }
}
