/*
 * Defines the JSON shapes of two kinds of service line in an in-hospital claim export, one for
 * medical services and one for miscellaneous services. Newtonsoft.Json writes each property under
 * the camelCase name given in its JsonProperty attribute. The nullable numbers let a missing value
 * be written as null rather than zero. ServiceId on each class is marked JsonIgnore, so it travels
 * with the object in code but is never written to the JSON or filled when reading it.
 */
using System.Data.SqlClient;
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    public class MedicalServiceSegment
    {
        [JsonProperty("id")]                        public string Id { get; set; }
        [JsonProperty("chargeAmount")]              public int? ChargeAmount { get; set; }
        [JsonProperty("chargeRaisedCode")]          public string ChargeRaisedCode { get; set; }
        [JsonProperty("payeeProvider")]             public string PayeeProvider { get; set; }
        [JsonProperty("serviceCode")]               public string ServiceCode { get; set; }
        [JsonProperty("serviceCodeTypeCode")]       public string ServiceCodeTypeCode { get; set; }
        [JsonProperty("serviceDate")]               public string ServiceDate { get; set; }
        [JsonProperty("serviceProviderNumber")]     public string ServiceProviderNumber { get; set; }
        [JsonProperty("serviceProviderName")]       public string ServiceProviderName { get; set; }
        /// <summary>
        /// Kept only in memory, so a value set here is lost after a JSON round trip.
        /// </summary>
        [JsonIgnore]                                public int? ServiceId { get; set; }
    }

    public class MiscellaneousServiceSegment
    {
        [JsonProperty("id")]                        public string Id { get; set; }
        [JsonProperty("chargeAmount")]              public int? ChargeAmount { get; set; }
        [JsonProperty("chargeRaisedCode")]          public string ChargeRaisedCode { get; set; }
        [JsonProperty("serviceCode")]               public string ServiceCode { get; set; }
        [JsonProperty("serviceDate")]               public string ServiceDate { get; set; }
        [JsonProperty("serviceQuantity")]           public int? ServiceQuantity { get; set; }
        [JsonProperty("serviceRate")]               public int? ServiceRate { get; set; }
        [JsonProperty("text")]                      public string Text { get; set; }
        [JsonIgnore]                                public int? ServiceId { get; set; }
    }
}
