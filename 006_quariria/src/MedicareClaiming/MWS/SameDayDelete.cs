/*
 * Body of a same-day delete. It holds a patient built from names and Medicare details through
 * inherited BaseFunctions helpers, a reason code, and a translog id.
 */
using quariria.helpers;
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class SameDayDelete : BaseFunctions
    {
        [JsonProperty("patient")]
        public ClaimPatient SDDPatient { get; set; }

        [JsonProperty("reasonCode")]
        public string ReasonCode { get; set; }

        /// <summary>
        /// Kept out of the JSON; PCISameDayDelete uses it to find the translog row to mark.
        /// </summary>
        [JsonIgnore]
        public int? TranslogId { get; set; }

        public SameDayDelete(string givenName, string familyName, string medicareNumber, string medicareRefNumber)
        {
            SDDPatient = this.GetClaimPatient(this.GetIdentity(givenName, familyName), this.GetMedicare(medicareNumber, medicareRefNumber));
        }
    }
}
