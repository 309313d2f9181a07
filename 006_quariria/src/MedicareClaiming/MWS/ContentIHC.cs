/*
 * JSON envelope for an in-hospital claim reply: transaction id, status text and the report mapped
 * to InHospitalClaimResponse.
 */
using quariria.MedicareClaiming.MWS.InHospitalClaim;
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class ContentIHC
    {
        [JsonProperty("transactionId")]
        public string TransactionId { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("report")]
        public InHospitalClaimResponse InHospitalClaimResponse { get; set; }
    }
}
