/*
 * Holds the JSON claim summary returned in an InPatientMedicalClaimResponse. The property names
 * map one-to-one to the reply's camel-case keys. IMCClaim reads AccountReferenceId from it when
 * the reply status is not SUCCESS.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class ClaimSummary
    {
        [JsonProperty("accountReferenceId")]
        public string AccountReferenceId { get; set; }//Required
        [JsonProperty("benefit")]
        public string Benefit { get; set; }
        [JsonProperty("channelCode")]
        public string ChannelCode { get; set; }
        [JsonProperty("claimId")]
        public string ClaimId { get; set; }
        [JsonProperty("lodgementDate")]
        public string LodgementDate { get; set; }
        [JsonProperty("previousAccountReferenceId")]
        public string PreviousAccountReferenceId { get; set; }
        [JsonProperty("previousTransactionId")]
        public string PreviousTransactionId { get; set; }//Required
        [JsonProperty("transactionId")]
        public string TransactionId { get; set; }//Required

        public ClaimSummary() { }
    }
}
