/*
 * One transport leg: reference number, charge, distance, from and to localities, times, and the
 * transport type code.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    public class TransportSegment
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("ambulanceReferenceNumber")]
        public string AmbulanceReferenceNumber { get; set; }

        /// <summary>
        /// Charge and distance are nullable ints, while times are strings; TransportHoursMinutes
        /// holds its hours and minutes as text.
        /// </summary>
        [JsonProperty("chargeAmount")]
        public int? ChargeAmount { get; set; }

        [JsonProperty("chargeRaisedCode")]
        public string ChargeRaisedCode { get; set; }

        [JsonProperty("distanceKilometres")]
        public int? DistanceKilometres { get; set; }

        [JsonProperty("fromLocality")]
        public string FromLocality { get; set; }

        [JsonProperty("fromTime")]
        public string FromTime { get; set; }

        [JsonProperty("serviceDate")]
        public string ServiceDate { get; set; }

        [JsonProperty("toLocality")]
        public string ToLocality { get; set; }

        [JsonProperty("transportHoursMinutes")]
        public string TransportHoursMinutes { get; set; }

        [JsonProperty("transportTypeCode")]
        public string TransportTypeCode { get; set; }
    }
}
