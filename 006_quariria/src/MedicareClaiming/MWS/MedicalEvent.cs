/*
 * Holds one medical event in the claim's "medicalEvent" array, with its services, referral,
 * provider and dates as JSON-mapped strings and objects. IMCClaim's service-type normalisation
 * changes Referral and ReferralOverrideCode and the services' self-deemed codes before sending.
 * After an accepted reply, IMCClaim stores Id as the voucher id of the event's debit items and
 * uses TransactionId to pick the transaction row to update.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    public class MedicalEvent
    {
        [JsonProperty("id")]
        public string Id { get; set; }//Required
        [JsonProperty("authorisationDate")]
        public string AuthorisationDate { get; set; }
        [JsonProperty("createDateTime")]
        public string CreateDateTime { get; set; }
        [JsonProperty("medicalEventDate")]
        public string MedicalEventDate { get; set; }
        [JsonProperty("medicalEventTime")]
        public string MedicalEventTime { get; set; }
        /// <summary>
        /// May be set to "N", or cleared, by IMCClaim's normalisation, depending on the claim's
        /// service type, the referral and the services' self-deemed codes.
        /// </summary>
        [JsonProperty("referralOverrideCode")]
        public string ReferralOverrideCode { get; set; }
        [JsonProperty("submissionAuthorityInd")]
        public string SubmissionAuthorityInd { get; set; } //Required
        [JsonProperty("referral")]
        public MWSReferral Referral { get; set; }
        [JsonProperty("patient")]
        public ClaimPatient Patient { get; set; }
        /// <summary>
        /// IMCClaim's normalisation and translog loops iterate this array without null checks, so
        /// it must be set.
        /// </summary>
        [JsonProperty("service")]
        public Service[] Services { get; set; } //Required
        [JsonProperty("admissionDate")]
        public string AdmissionDate { get; set; }//Required
        [JsonProperty("dischargeDate")]
        public string DischargeDate { get; set; }
        [JsonProperty("financialInterestDisclosureInd")]
        public string FinancialInterestDisclosureInd { get; set; }//Required
        [JsonProperty("ifcIssueCode")]
        public string IfcIssueCode { get; set; }
        [JsonProperty("serviceProvider")]
        public MWSProvider ServiceProvider { get; set; }//Required
        [JsonProperty("facilityId")]
        public string FacilityId { get; set; } //Required
        [JsonProperty("acceptedDisability")]
        public AcceptedDisability AcceptedDisability { get; set; }
        [JsonProperty("treatmentLocationCode")]
        public string TreatmentLocationCode { get; set; }

        /// <summary>
        /// Not sent to MWS; SetMWSTranslog uses it as the transactid of the u_transact row it marks
        /// as sent.
        /// </summary>
        [JsonIgnore] //used locally to save in the translog
        public int? TransactionId { get; set; }

        public MedicalEvent()
        {
        }
    }
}
