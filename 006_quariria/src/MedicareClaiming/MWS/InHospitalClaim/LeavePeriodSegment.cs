/*
 * One leave period within a stay: from and to dates as strings and a nullable day count that stays
 * null when omitted.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    public class LeavePeriodSegment
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("fromDate")]
        public string FromDate { get; set; }

        [JsonProperty("numberOfDays")]
        public int? NumberOfDays { get; set; }

        [JsonProperty("toDate")]
        public string ToDate { get; set; }
    }
}
