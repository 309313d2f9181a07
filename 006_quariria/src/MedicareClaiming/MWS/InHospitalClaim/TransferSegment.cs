/*
 * A transfer from another facility: its id, the time spent with the previous provider as nullable
 * days and hours, the service date, and the transfer codes.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    public class TransferSegment
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("facilityId")]
        public string FacilityId { get; set; }

        [JsonProperty("previousProviderDays")]
        public int? PreviousProviderDays { get; set; }

        [JsonProperty("previousProviderHours")]
        public int? PreviousProviderHours { get; set; }

        [JsonProperty("serviceDate")]
        public string ServiceDate { get; set; }

        [JsonProperty("transferCode")]
        public string TransferCode { get; set; }

        [JsonProperty("transferTypeCode")]
        public string TransferTypeCode { get; set; }
    }
}
