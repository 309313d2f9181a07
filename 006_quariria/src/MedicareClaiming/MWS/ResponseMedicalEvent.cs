/*
 * JSON shape of one medical event in a claim reply. PCIClaim walks its RespServices array, read
 * from the "service" key, to report codes for each service.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public partial class ResponseMedicalEvent
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("eventDate")]
        public string EventDate { get; set; }

        [JsonProperty("service")]
        public ResponseService[] RespServices { get; set; }

        [JsonProperty("patient")]
        public MedicareStatus MembershipStatus { get; set; }
    }
}
