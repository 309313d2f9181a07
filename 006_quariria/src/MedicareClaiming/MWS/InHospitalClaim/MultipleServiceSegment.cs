/*
 * An extra service billed alongside a principal service, nested in that service's multipleService
 * array, with its charge, code and theatre details.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    public class MultipleServiceSegment
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("chargeAmount")]
        public int? ChargeAmount { get; set; }

        [JsonProperty("chargeRaisedCode")]
        public string ChargeRaisedCode { get; set; }

        [JsonProperty("serviceCode")]
        public string ServiceCode { get; set; }

        [JsonProperty("serviceCodeTypeCode")]
        public string ServiceCodeTypeCode { get; set; }

        [JsonProperty("theatreBandCode")]
        public string TheatreBandCode { get; set; }

        [JsonProperty("theatreBandTypeCode")]
        public string TheatreBandTypeCode { get; set; }

        [JsonProperty("theatreCategoryCode")]
        public string TheatreCategoryCode { get; set; }

        /// <summary>
        /// Excluded from JSON. It holds the local debt item id whose serviceid UpdateServiceDetails
        /// sets to ServiceCode; a null id updates no row.
        /// </summary>
        [JsonIgnore]
        public int? ServiceId { get; set; }
    }
}
