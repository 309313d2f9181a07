/*
 * Defines the store-and-forward claim body: the claim holds the facility, hospital indicator,
 * service type, medical events and service and payee providers, and the request wraps it under the
 * claim field.
 */
using Newtonsoft.Json;
using System.Web;

namespace quariria.MedicareClaiming.MWS
{
    public class BulkBillStoreForwardClaim
    {
        [JsonProperty("facilityId")]
        public string FacilityId { get; set; }
        [JsonProperty("hospitalInd")]
        public string HospitalInd { get; set; }
        [JsonProperty("serviceTypeCode")]
        public string ServiceTypeCode { get; set; }
        [JsonProperty("medicalEvent")]
        public MedicalEvent[] MedicalEvents { get; set; }

        [JsonProperty("serviceProvider")]
        public MWSProvider ServiceProvider { get; set; }
        [JsonProperty("payeeProvider")]
        public MWSProvider PayeeProvider { get; set; }
    }

    public class BulkBillStoreForwardRequest : MWSRequestBase
    {
        [JsonIgnore]
        public string Id { get; set; }
        [JsonIgnore]
        public string OldBatchNo { get; set; }
        [JsonProperty("claim")]
        public BulkBillStoreForwardClaim BulkBillStoreForwardClaim { get; set; }

        /// <summary>
        /// The claim starts empty for the caller to fill, and Id is generated from the location id.
        /// Id and OldBatchNo are left out of the JSON; BBSClaim passes Id when sending and logs it
        /// as the claim reference.
        /// </summary>
        public BulkBillStoreForwardRequest(string locationId) 
        {
            BulkBillStoreForwardClaim = new BulkBillStoreForwardClaim();
            Id = BaseFunctions.GenerateCorrelationId(locationId);
        }
    }
}
