/*
 * A principal service on the claim: its code, date and time, charges as nullable ints, theatre
 * details, and any multiple services billed with it.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    public class PrincipalServiceSegment
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("anaestheticTypeCode")]
        public string AnaestheticTypeCode { get; set; }

        /// <summary>
        /// ChargeAmount and TotalChargeAmount are nullable ints, unlike the string amounts in the
        /// assessment reply, so an omitted value stays null rather than becoming 0.
        /// </summary>
        [JsonProperty("chargeAmount")]
        public int? ChargeAmount { get; set; }

        [JsonProperty("chargeRaisedCode")]
        public string ChargeRaisedCode { get; set; }

        [JsonProperty("serviceCode")]
        public string ServiceCode { get; set; }

        [JsonProperty("serviceCodeTypeCode")]
        public string ServiceCodeTypeCode { get; set; }

        [JsonProperty("serviceDate")]
        public string ServiceDate { get; set; }

        [JsonProperty("serviceTime")]
        public string ServiceTime { get; set; }

        [JsonProperty("theatreBandCode")]
        public string TheatreBandCode { get; set; }

        [JsonProperty("theatreBandTypeCode")]
        public string TheatreBandTypeCode { get; set; }

        [JsonProperty("theatreCategoryCode")]
        public string TheatreCategoryCode { get; set; }

        [JsonProperty("theatreMinutes")]
        public int? TheatreMinutes { get; set; }

        [JsonProperty("totalChargeAmount")]
        public int? TotalChargeAmount { get; set; }

        /// <summary>
        /// Each nested MultipleServiceSegment carries its own ServiceId and is updated separately
        /// by UpdateServiceDetails.
        /// </summary>
        [JsonProperty("multipleService")]
        public MultipleServiceSegment[] MultipleService { get; set; }

        /// <summary>
        /// Not serialised. This is the local debt item id whose serviceid column receives
        /// ServiceCode after a successful claim.
        /// </summary>
        [JsonIgnore]
        public int? ServiceId { get; set; }
    }
}
