/*
 * Describes the claimant in the JSON payload: identity, Medicare details, EFT bank account,
 * residential address and contact details. ClaimantId is excluded from serialisation and stays
 * only on the object.
 */
using Newtonsoft.Json;
using System.Web;

namespace quariria.MedicareClaiming.MWS
{
    public partial class Claimant
    {
        [JsonProperty("identity")]
        public Identity ClaimantIdentity { get; set; }
        [JsonProperty("medicare")]
        public Medicare ClaimantMedicare { get; set; }
        [JsonProperty("eftDetails")]
        public BankAccount ClaimantBankAccount { get; set; }
        [JsonProperty("residentialAddress")]
        public ResidentialAddress ClaimantAddress { get; set; }
        [JsonProperty("contactDetails")]
        public Contact ClaimantContact { get; set; }
        [JsonIgnore]
        public int? ClaimantId { get; set; }
    }
}
