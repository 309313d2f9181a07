/*
 * Wraps the hospital claim under the "claim" key, added to MWSRequestBase.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    public class InHospitalClaimRequest : MWSRequestBase
    {
        [JsonProperty("claim")]
        public HospitalClaim Claim { get; set; }
    }
}
