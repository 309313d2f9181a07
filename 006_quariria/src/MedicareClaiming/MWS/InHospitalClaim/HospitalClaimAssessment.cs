/*
 * Holds a fund's assessment of an in-hospital claim, read from the reply JSON, along with the
 * episode details of a stay. HospitalClaimAssessment carries account and fund references, totals,
 * claim-level explanations and per-service assessments, and each of these points to an
 * Explanation. HospitalEpisode describes the admission and discharge of one stay. Amounts and
 * dates are plain strings, so deserialising them does no numeric or date parsing. Day counts are
 * nullable ints that stay null when the JSON omits them.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS.InHospitalClaim
{
    /// <summary>
    /// Deserialised as the FundAssessment of InHospitalClaimResponse. Nothing here is validated, so
    /// any property may be null if the reply leaves it out.
    /// </summary>
    public class HospitalClaimAssessment
    {
        [JsonProperty("accountReferenceId")]
        public string AccountReferenceId { get; set; }

        [JsonProperty("assessmentCode")]
        public string AssessmentCode { get; set; }

        /// <summary>
        /// The amounts from here down to TotalChargeAmount are strings as sent, so parse them
        /// before arithmetic or comparison. As text, "90" sorts after "100".
        /// </summary>
        [JsonProperty("coPaymentAmount")]
        public string CoPaymentAmount { get; set; }

        [JsonProperty("excessAmount")]
        public string ExcessAmount { get; set; }

        [JsonProperty("facilityId")]
        public string FacilityId { get; set; }

        [JsonProperty("fundReferenceId")]
        public string FundReferenceId { get; set; }

        [JsonProperty("organisation")]
        public string Organisation { get; set; }

        [JsonProperty("totalBenefitAmount")]
        public string TotalBenefitAmount { get; set; }

        [JsonProperty("totalChargeAmount")]
        public string TotalChargeAmount { get; set; }

        /// <summary>
        /// The JSON key is the singular "claimAssessment" but it binds to an array. The property
        /// can be renamed, but the key must stay as written.
        /// </summary>
        [JsonProperty("claimAssessment")]
        public HospitalClaimExplanation[] ClaimAssessments { get; set; }

        /// <summary>
        /// Per-service lines, each with its own explanations array. This is null, not empty, when
        /// the key is missing.
        /// </summary>
        [JsonProperty("serviceAssessment")]
        public HospitalServiceAssessment[] ServiceAssessments { get; set; }
    }

    /// <summary>
    /// One claim-level explanation, naming the element and message part it concerns.
    /// </summary>
    public class HospitalClaimExplanation
    {
        [JsonProperty("elementName")]
        public string ElementName { get; set; }

        [JsonProperty("messagePartId")]
        public string MessagePartId { get; set; }

        [JsonProperty("explanation")]
        public Explanation Explanation { get; set; }
    }

    /// <summary>
    /// Admission and discharge details for one hospital stay. Dates and times are strings, while
    /// lengths of stay and care day counts are nullable, so an absent value stays distinct from
    /// zero.
    /// </summary>
    public class HospitalEpisode
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("accommodationStatusCode")]
        public string AccommodationStatusCode { get; set; }

        [JsonProperty("admissionCategoryCode")]
        public string AdmissionCategoryCode { get; set; }

        [JsonProperty("admissionDate")]
        public string AdmissionDate { get; set; }

        [JsonProperty("admissionTime")]
        public string AdmissionTime { get; set; }

        [JsonProperty("anticipatedLengthOfStay")]
        public int? AnticipatedLengthOfStay { get; set; }

        [JsonProperty("careType")]
        public string CareType { get; set; }

        [JsonProperty("dischargeDate")]
        public string DischargeDate { get; set; }

        [JsonProperty("dischargeIntentionCode")]
        public string DischargeIntentionCode { get; set; }

        [JsonProperty("dischargeTime")]
        public string DischargeTime { get; set; }

        [JsonProperty("dischargeTypeCode")]
        public string DischargeTypeCode { get; set; }

        [JsonProperty("episodeId")]
        public string EpisodeId { get; set; }

        [JsonProperty("interHospitalContractStatus")]
        public string InterHospitalContractStatus { get; set; }

        [JsonProperty("lengthOfStay")]
        public int? LengthOfStay { get; set; }

        [JsonProperty("mentalHealthLegalStatusCode")]
        public string MentalHealthLegalStatusCode { get; set; }

        [JsonProperty("palliativeCareDays")]
        public int? PalliativeCareDays { get; set; }

        [JsonProperty("palliativeCareStatusCode")]
        public string PalliativeCareStatusCode { get; set; }

        [JsonProperty("patientClassificationCode")]
        public string PatientClassificationCode { get; set; }

        [JsonProperty("qualifiedDaysForNewBorns")]
        public int? QualifiedDaysForNewBorns { get; set; }

        [JsonProperty("readmissionCode")]
        public string ReadmissionCode { get; set; }

        [JsonProperty("referralSourceCode")]
        public string ReferralSourceCode { get; set; }

        [JsonProperty("sameDayCode")]
        public string SameDayCode { get; set; }

        [JsonProperty("totalPsychiatricCareDays")]
        public int? TotalPsychiatricCareDays { get; set; }

        [JsonProperty("unplannedAdmissionICU")]
        public string UnplannedAdmissionICU { get; set; }

        [JsonProperty("unplannedReturnTheatre")]
        public string UnplannedReturnTheatre { get; set; }

        [JsonProperty("unplannedTheatreCode")]
        public string UnplannedTheatreCode { get; set; }
    }

    /// <summary>
    /// One assessed service line from the fund's reply, with its charge, benefit and date range all
    /// kept as strings.
    /// </summary>
    public class HospitalServiceAssessment
    {
        [JsonProperty("chargeAmount")]
        public string ChargeAmount { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("fromDate")]
        public string FromDate { get; set; }

        /// <summary>
        /// NumberOfServices is a string here, unlike the int? counts in the request segments, so it
        /// must be parsed before numeric use.
        /// </summary>
        [JsonProperty("numberOfServices")]
        public string NumberOfServices { get; set; }

        [JsonProperty("fundBenefit")]
        public string FundBenefit { get; set; }

        [JsonProperty("serviceDate")]
        public string ServiceDate { get; set; }

        [JsonProperty("toDate")]
        public string ToDate { get; set; }

        [JsonProperty("explanation")]
        public Explanation[] Explanations { get; set; }
    }
}
