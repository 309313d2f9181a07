/*
 * Name of the current member as returned by Medicare, under the givenName and familyName keys.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class CurrentMember
    {
        [JsonProperty("givenName")]
        public string GivenName { get; set; }
        [JsonProperty("familyName")]
        public string FamilyName { get; set; }
    }
}
