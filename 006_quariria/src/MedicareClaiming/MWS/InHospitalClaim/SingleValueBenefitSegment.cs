/*
 * A single-value benefit line over a date range, with a charge, a day count and a service code.
 * The claim holds one such object.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    public class SingleValueBenefitSegment
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("chargeAmount")]
        public int? ChargeAmount { get; set; }

        [JsonProperty("chargeRaisedCode")]
        public string ChargeRaisedCode { get; set; }

        [JsonProperty("fromDate")]
        public string FromDate { get; set; }

        [JsonProperty("numberOfDays")]
        public int? NumberOfDays { get; set; }

        [JsonProperty("serviceCode")]
        public string ServiceCode { get; set; }

        [JsonProperty("serviceCodeTypeCode")]
        public string ServiceCodeTypeCode { get; set; }

        [JsonProperty("toDate")]
        public string ToDate { get; set; }

        /// <summary>
        /// JSON-ignored local debt item id, set to ServiceCode after a successful claim.
        /// </summary>
        [JsonIgnore]
        public int? ServiceId { get; set; }
    }
}
