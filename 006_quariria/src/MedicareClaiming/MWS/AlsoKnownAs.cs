/*
 * Maps a person's alternate family and given names to the JSON fields familyName and givenName.
 */
using Newtonsoft.Json;
using System.Web;

namespace quariria.MedicareClaiming.MWS
{
    public class AlsoKnownAs
    {
        [JsonProperty("familyName")]
        public string FamilyName { get; set; }
        [JsonProperty("givenName")]
        public string GivenName { get; set; }
    }
}
