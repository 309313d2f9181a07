/*
 * Defines the body of an online eligibility check: a claim whose properties map onto camel-case
 * JSON names, wrapped in a request that places it under "claim". The claim derives from
 * BaseFunctions so that its convenience constructor can build the patient identity and sender
 * contact with the shared helpers. OECClaim reads this structure both to choose the subject
 * identifier and to fill its log row.
 */
using quariria.helpers;
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    // OEC SUBMIT    
    public class OnlineEligibilityCheckClaim : BaseFunctions
    {
        [JsonProperty("accountReferenceId")]
        public string AccountReferenceId { get; set; }

        [JsonProperty("claimTypeCode")]
        public string ClaimTypeCode { get; set; }

        [JsonProperty("compensationClaimInd")]
        public string CompensationClaimInd { get; set; }

        /// <summary>
        /// The JSON name comes from the attribute, so renaming this lower-case property does not
        /// change the wire format.
        /// </summary>
        [JsonProperty("emergencyAdmissionInd")]
        public string emergencyAdmissionInd { get; set; }

        [JsonProperty("facilityId")]
        public string FacilityId { get; set; }

        [JsonProperty("fundPayeeId")]
        public string FundPayeeId { get; set; }

        [JsonProperty("hospitalInd")]
        public string HospitalInd { get; set; }

        [JsonProperty("lengthOfStay")]
        public int? LengthOfStay { get; set; }

        [JsonProperty("patient")]
        public ClaimPatient Patient { get; set; }

        [JsonProperty("peaRequestInd")]
        public string PeaRequestInd { get; set; }

        [JsonProperty("presentingIllnessCode")]
        public string PresentingIllnessCode { get; set; }

        [JsonProperty("presentingIllnessItemNumber")]
        public string PresentingIllnessItemNumber { get; set; }

        /// <summary>
        /// OECClaim logs this provider as both servicing and payee provider. It may be null, in
        /// which case the log gets an empty number and a null id.
        /// </summary>
        [JsonProperty("principalProvider")]
        public MWSProvider PrincipalProvider { get; set; }

        [JsonProperty("sameDayInd")]
        public string SameDayInd { get; set; }

        [JsonProperty("senderContact")]
        public Contact SenderContact { get; set; }

        [JsonProperty("serviceTypeCode")]
        public string ServiceTypeCode { get; set; }

        [JsonProperty("submissionAuthorityInd")]
        public string SubmissionAuthorityInd { get; set; }

        [JsonProperty("typeCode")]
        public string TypeCode { get; set; }

        [JsonProperty("accident")]
        public Accident Accident { get; set; }

        /// <summary>
        /// The C# name is plural, but the JSON key is the singular medicalEvent.
        /// </summary>
        [JsonProperty("medicalEvent")]
        public MedicalEvent[] MedicalEvents { get; set; }

        public OnlineEligibilityCheckClaim()
        {
        }

        /// <summary>
        /// Leaves Medicare and health fund null, so the caller must add PatientMedicare, or
        /// PatientHealthFund for ECF, before sending through OECClaim; otherwise the subject-id
        /// step throws.
        /// </summary>
        public OnlineEligibilityCheckClaim(string givenName, string familyName, string sex, System.DateTime? birthdate, string middleName, string contactName, string contactEmail, string contactPhone)
        {
            Patient = GetClaimPatient(identity: GetIdentity(givenName: givenName,
                familyName: familyName,
                sex: sex,
                birthdate: birthdate,
                middleName: middleName),
                medicare: null,
                healthFund: null,
                knownAs: null);

            SenderContact = GetContact(name: contactName, emailAddress: contactEmail, phoneNumber: contactPhone);
        }
    }

    public class OnlineEligibilityCheckRequest : MWSRequestBase
    {
        [JsonProperty("claim")]
        public OnlineEligibilityCheckClaim OECClaim { get; set; }
        /// <summary>
        /// Kept out of the JSON body; SendOECClaim overwrites it with its own location.
        /// </summary>
        [JsonIgnore]
        public string LocationId { get; set; }
    }
}
