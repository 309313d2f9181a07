/*
 * Patient identity block for the JSON payload. Date of birth, names, second initial and sex are
 * all plain strings, so no date or code format is checked during serialization.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class Identity
    {
        [JsonProperty("dateOfBirth")]
        public string DateOfBirth { get; set; }
        [JsonProperty("familyName")]
        public string FamilyName { get; set; }
        [JsonProperty("givenName")]
        public string GivenName { get; set; }
        [JsonProperty("secondInitial")]
        public string SecondInitial { get; set; }
        [JsonProperty("sex")]
        public string Sex { get; set; }
    }
}
