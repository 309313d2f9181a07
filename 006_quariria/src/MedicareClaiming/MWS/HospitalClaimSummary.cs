/*
 * Holds the JSON hospital claim summary: account reference, facility and type code. Every property
 * is a plain string, set as given.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class HospitalClaimSummary
    {
        [JsonProperty("accountReferenceId")]
        public string AccountReferenceId { get; set; }//Required
        [JsonProperty("facilityId")]
        public string FacilityId { get; set; }
        [JsonProperty("typeCode")]
        public string TypeCode { get; set; }
        public HospitalClaimSummary() { }
    }
}
