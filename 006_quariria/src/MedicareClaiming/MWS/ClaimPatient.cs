/*
 * JSON shape of a patient in a Medicare web services claim, with each nested section bound to its
 * camel-case key by Newtonsoft attributes.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class ClaimPatient
    {
        [JsonProperty("identity")]
        public Identity PatientIdentity { get; set; }
        [JsonProperty("medicare")]
        public Medicare PatientMedicare { get; set; }
        [JsonProperty("healthFund")]
        public HealthFund PatientHealthFund { get; set; }
        [JsonProperty("alsoKnownAs")]
        public AlsoKnownAs PatientAlsoKnownAs { get; set; }
        [JsonProperty("residentialAddress")]
        public ResidentialAddress ResidentialAddress { get; set; }
        [JsonProperty("veteranMembership")]
        public VeteranMembership VeteranMembership { get; set; }

        /// <summary>
        /// Carries the local patient id next to the payload, and JsonIgnore keeps it out of both
        /// serialized and deserialized JSON.
        /// </summary>
        [JsonIgnore]
        public int? PatientId { get; set; }
    }
}
