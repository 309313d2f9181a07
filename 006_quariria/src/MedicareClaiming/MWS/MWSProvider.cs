/*
 * Holds a provider's details; only ProviderNumber is written to JSON, as "providerNumber", while
 * name and id stay local.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class MWSProvider
    {
        [JsonProperty("providerNumber")]
        public string ProviderNumber { get; set; }

        [JsonIgnore]
        public string ProviderName { get; set; }

        [JsonIgnore]
        public int? ProviderId { get; set; }
    }
}
