/*
 * Holds the JSON contact details. BaseFunctions.GetContact returns null instead of an instance
 * when all three values are blank.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class Contact
    {
        [JsonProperty("phoneNumber")]
        public string PhoneNumber { get; set; }//Required
        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        public Contact()
        {

        }
    }
}
