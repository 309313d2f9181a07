/*
 * Holds the in-patient medical claim that IMCClaimRequest sends to MWS, with JSON names for each
 * field. It inherits BaseFunctions only to use its builders, which its constructor uses to fill
 * Patient's identity and Medicare details. All other fields, including the events, providers,
 * claimant and indicator codes, are left for the caller to set. IMCClaim later reads
 * ServiceTypeCode and MedicalEvents to normalise referrals, and reads the patient, providers and
 * ClaimTypeCode when writing the translog. The two JsonIgnore properties stay out of the posted
 * JSON.
 */
using quariria.helpers;
using quariria.MedicareClaiming.MWS;
using Newtonsoft.Json;
using System;

namespace quariria.MedicareClaiming.MWS
{
    public class InPatientMedicalClaim : BaseFunctions
    {
        [JsonProperty("accountPaidInd")]
        public string AccountPaidInd { get; set; }
        [JsonProperty("accountReferenceId")]
        public string AccountReferenceId { get; set; }//Required
        [JsonProperty("benefitAssignmentAuthorisedInd")]
        public string BenefitAssignmentAuthorisedInd { get; set; } //Required
        [JsonProperty("claimTypeCode")]
        public string ClaimTypeCode { get; set; } //Required
        [JsonProperty("compensationClaimInd")]
        public string CompensationClaimInd { get; set; }
        [JsonProperty("facilityId")]
        public string FacilityId { get; set; }
        [JsonProperty("fundPayeeId")]
        public string FundPayeeId { get; set; }
        [JsonProperty("serviceTypeCode")]
        public string ServiceTypeCode { get; set; }//Required
        [JsonProperty("submissionAuthorityInd")]
        public string SubmissionAuthorityInd { get; set; } //Required
        [JsonProperty("patient")]
        public ClaimPatient Patient { get; set; }
        [JsonProperty("claimant")]
        public Claimant Claimant { get; set; }
        [JsonProperty("senderContact")]
        public Contact SenderContact { get; set; }
        [JsonProperty("medicalEvent")]
        public MedicalEvent[] MedicalEvents { get; set; }
        [JsonProperty("principalProvider")]
        public MWSProvider PrincipalProvider { get; set; }
        [JsonProperty("billingAgent")]
        public MWSProvider BillingAgent { get; set; }
        [JsonProperty("accident")]
        public Accident Accident { get; set; }

        /// <summary>
        /// Marked JsonIgnore, so it is not sent with the claim.
        /// </summary>
        [JsonIgnore]
        public bool IMCPC { get; set; }
        [JsonIgnore]
        public int Redirector2 { get; set; }

        /// <summary>
        /// familyName must not be null, because GetIdentity trims it. The Medicare number is stored
        /// with its hyphens removed, and the patient's fund and alias are left null.
        /// </summary>
        public InPatientMedicalClaim(string familyName, string givenName, DateTime? dateOfBirth, string middleName, string sex, string medicareNumber, string medicareRefNumber)
        {
            Patient = new ClaimPatient()
            {
                PatientIdentity = GetIdentity(givenName, familyName, sex, dateOfBirth, middleName),
                PatientMedicare = GetMedicare(medicareNumber, medicareRefNumber)
            };
        }
    }
}
