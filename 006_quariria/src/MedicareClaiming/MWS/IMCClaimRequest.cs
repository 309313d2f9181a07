/*
 * Top-level body of an in-patient medical claim request. It serialises the claim under the JSON
 * key "claim", alongside the MWSRequestBase fields.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class IMCClaimRequest : MWSRequestBase
    {
        [JsonProperty("claim")]
        public InPatientMedicalClaim InPatMedClaim { get; set; }

        public IMCClaimRequest() : base()
        {
        }
    }
}
