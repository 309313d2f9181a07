/*
 * Request body for allied health and DVA claims: only the claim is serialized, under "claim",
 * while Id and OldBatchNo stay out of the JSON.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class AlliedHealthClaimRequest : MWSRequestBase
    {
        [JsonIgnore]
        public string Id { get; set; }
        [JsonIgnore]
        public string OldBatchNo { get; set; }
        [JsonProperty("claim")]
        public VAAClaim VAAClaim { get; set; }

        public AlliedHealthClaimRequest(string locationId)
        {
            Id = BaseFunctions.GenerateCorrelationId(locationId);
        }
    }
}
