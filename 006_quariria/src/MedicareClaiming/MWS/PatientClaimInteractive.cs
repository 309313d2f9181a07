using quariria.HEXServices;
using quariria.viewinterfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;

namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// Claim body for an interactive patient claim; members without JsonIgnore are written to the
    /// request under their JsonProperty names.
    /// </summary>
    public class PatientClaimInteractive : BaseFunctions
    {
        /// <summary>
        /// This field controls whether an account payment is recorded against this claim.
        /// </summary>
        [JsonProperty("accountPaidInd")]
        public string AccountPaidInd { get; set; }

        /// <summary>
        /// This field contains the value which maps the Claim internally to an account asset. For patient the value is "P".
        /// </summary>
        [JsonProperty("accountReferenceId")]
        public string AccountReferenceId { get; set; }

        /// <summary>
        /// This is the date of authorisation for this claim.
        /// </summary>
        [JsonProperty("authorisationDate")]
        public string AuthorisationDate { get; set; }

        /// <summary>
        /// This is date and time of creation of the claim by the logged-in provider
        /// </summary>
        [JsonIgnore]
        public DateTime? DateTimeOfLodgement { get; set; }

        /// <summary>
        /// Sent as-is under "referralOverrideCode"; nothing in this class sets or checks it.
        /// </summary>
        [JsonProperty("referralOverrideCode")]
        public string ReferralOverrideCode { get; set; }

        /// <summary>
        /// This field specifies the Payment Type or Information source as Practice or Patient. In this case it is "P"
        /// </summary>
        [JsonProperty("submissionAuthorityInd")]
        public string SubmissionAuthorityInd { get; set; }

        /// <summary>
        /// The entity “patient” contains identifying characteristics of the patient. It is recommended that the identifying characteristics are the same in all claim transactions.
        /// </summary>
        [JsonProperty("patient")]
        public ClaimPatient Patient { get; set; }

        /// <summary>
        /// Serialized under "referral"; FromProvider inside it is JsonIgnore and never reaches the
        /// payload.
        /// </summary>
        [JsonProperty("referral")]
        public MWSReferral Referral { get; set; }

        /// <summary>
        /// The entity “claimant” identifies the owner of the claim, the patient. There are cases where the patient is not the same as the claimant.
        /// </summary>
        [JsonProperty("claimant")]
        public Claimant Claimant { get; set; }

        /// <summary>
        /// This entity supports the provision of details of the medical event. In the case of a claim where there are multiple services this would have a series of event numbers and the first event number would be for the consultation for the services provided to the patient on that day. Where numbers of services are limited in number they may be provided as events. The maximum number of master entities for claim types is 99.

        /// </summary>
        [JsonProperty("medicalEvent")]
        public MedicalEvent[] MedicalEvents { get; set; }

        /// <summary>
        /// The entity “payee” contains the identifiers of the provider who should receive the payment for the services rendered in this claim 
        /// </summary>
        [JsonProperty("payeeProvider")]
        public MWSProvider PayeeProvider { get; set; }

        /// <summary>
        /// The entity “provider” contains the identifiers of the provider who rendered the service in this claim.
        /// </summary>
        [JsonProperty("serviceProvider")]
        public MWSProvider ServiceProvider { get; set; }


        #region CopiedFromClassManagedServeiceRequest
        /// <summary>
        /// for instance, médecin généraliste / HOSPITAL-GEN, Radiology, S256, S260-1, S319,    S333-11
        /// </summary>
        [JsonIgnore]
        public string ServiceTypeCode { get; set; }

        /// <summary>
        /// from postcode of master entity, until set elsewhere
        /// </summary>
        [JsonIgnore]
        public string HiclocationId { get; set; }

        #endregion CopiedFromClassManagedServeiceRequest
        /// <summary>
        /// Parameterless so the serializer and object initializers can build an empty claim.
        /// </summary>
        public PatientClaimInteractive()
        {
        }

        /// <summary>
        /// Patient and claimant get the same name, birth date and card, as the patient is taken to
        /// be the claimant; sex and middle name are passed as null.
        /// </summary>
        public PatientClaimInteractive(string familyName, string givenName, DateTime? dateOfBirth, string medicareNumber, string medicareRefNumber)
        {
            // Built by separate calls from the claimant's, so each gets its own identity and card
            // object.
            Patient = GetClaimPatient(GetIdentity(givenName, familyName, null, dateOfBirth, null), GetMedicare(medicareNumber, medicareRefNumber));
            Claimant = new Claimant() { ClaimantIdentity = GetIdentity(givenName, familyName, null, dateOfBirth, null), ClaimantMedicare = GetMedicare(medicareNumber, medicareRefNumber) };
        }

        /// <summary>
        /// Phone number is optional; it only adds a claimant contact.
        /// </summary>
        public PatientClaimInteractive(string familyName, string givenName, DateTime? dateOfBirth, string medicareNumber, string medicareRefNumber, string phoneNumber)
                  : this(familyName, givenName, dateOfBirth, medicareNumber, medicareRefNumber)
        {
            // Null, empty or whitespace numbers leave ClaimantContact unset rather than sending a
            // blank phone.
            if (!string.IsNullOrWhiteSpace(phoneNumber))
            {
                // Claimant is always set by the chained constructor, so this cannot hit a null
                // claimant.
                Claimant.ClaimantContact = new Contact() { PhoneNumber = phoneNumber };
            }
        }
    }
}
