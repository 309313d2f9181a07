/*
 * Data shapes for health fund claim assessment and estimation replies, mapped from JSON by
 * Newtonsoft attributes. An assessment holds codes, an authority-to-pay indicator, explanations
 * and per-event service assessments. An estimation holds fund codes, a fund reference, co-payment,
 * excess and table details plus per-event service estimations. Events nest their services as
 * arrays, each with its own id string, and amounts and dates are kept as received strings rather
 * than parsed.
 */
using Newtonsoft.Json;

namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// Top level of an assessment reply; its medicalEvent array leads to the per-service results
    /// below.
    /// </summary>
    public class HealthFundClaimAssessment
    {
        [JsonProperty("assessmentCode")]
        public string AssessmentCode { get; set; }
        [JsonProperty("authorityToPayInd")]
        public string AuthorityToPayInd { get; set; }
        /// <summary>
        /// Any array here is null when the JSON omits the key, so readers must allow for that.
        /// </summary>
        [JsonProperty("explanation")]
        public Status[] Explanation { get; set; }
        [JsonProperty("medicalEvent")]
        public HealthFundMedicalEventAssessment[] MedicalEvent { get; set; }
    }

    /// <summary>
    /// Top level of an estimation reply, adding fund-level payment, exclusion and table details to
    /// the per-event services.
    /// </summary>
    public class HealthFundClaimEstimation
    {
        [JsonProperty("benefitLimitations")]
        public string BenefitLimitations { get; set; }
        [JsonProperty("exclusionDescription")]
        public string ExclusionDescription { get; set; }
        [JsonProperty("financialStatus")]
        public string FinancialStatus { get; set; }
        [JsonProperty("fundAssessmentCode")]
        public string FundAssessmentCode { get; set; }
        [JsonProperty("fundReferenceId")]
        public string FundReferenceId { get; set; }
        [JsonProperty("peaPotentialInd")]
        public string PeaPotentialInd { get; set; }
        /// <summary>
        /// JSON key "medicalEvent" maps to this differently named property; the attribute, not the
        /// property name, decides the mapping.
        /// </summary>
        [JsonProperty("medicalEvent")]
        public HealthFundMedicalEventEstimation[] OECHealthFundMedicalEventEstimations { get; set; }
        [JsonProperty("patientCoPayment")]
        public PatientCoPayment OECPatientCoPayment { get; set; }
        [JsonProperty("patientExcessPayment")]
        public PatientExcessPayment OECPatientExcessPayment { get; set; }
        [JsonProperty("explanation")]
        public Status[] Explanations { get; set; }
        [JsonProperty("healthFundTable")]
        public HealthFundTable OECHealthFundTable { get; set; }
    }

    public class HealthFundMedicalEventAssessment
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>
        /// Services are matched to their event only by this nesting; the ids are plain strings and
        /// are not checked against each other.
        /// </summary>
        [JsonProperty("service")]
        public HealthFundServiceAssessment[] Service { get; set; }
    }

    public class HealthFundMedicalEventEstimation
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>
        /// Property name differs from its JSON key "service"; renaming the property keeps mapping
        /// intact as long as the attribute stays.
        /// </summary>
        [JsonProperty("service")]
        public HealthFundServiceEstimation[] HealthFundServices { get; set; }
    }

    public class HealthFundServiceAssessment
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("assessmentCode")]
        public string AssessmentCode { get; set; }
        [JsonProperty("benefit")]
        public string Benefit { get; set; }
        /// <summary>
        /// Charge, benefit and fee amounts are strings, so any sum or comparison needs parsing
        /// first.
        /// </summary>
        [JsonProperty("chargeAmount")]
        public string ChargeAmount { get; set; }
        [JsonProperty("dateOfService")]
        public string DateOfService { get; set; }
        [JsonProperty("itemNumber")]
        public string ItemNumber { get; set; }
        [JsonProperty("scheduleFee")]
        public string ScheduleFee { get; set; }
        [JsonProperty("explanation")]
        public Status[] Explanations { get; set; }
        /// <summary>
        /// Held beside the Explanations array, so a reply may carry a single code, full
        /// explanations, both or neither.
        /// </summary>
        [JsonProperty("explanationCode")]
        public string ExplanationCode { get; set; }
    }

    public class HealthFundServiceEstimation
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("dateOfService")]
        public string DateOfService { get; set; }
        [JsonProperty("fundAssessmentCode")]
        public string FundAssessmentCode { get; set; }
        [JsonProperty("benefit")]
        public string Benefit { get; set; }
        [JsonProperty("serviceCode")]
        public string ServiceCode { get; set; }
        [JsonProperty("serviceCodeTypeCode")]
        public string ServiceCodeTypeCode { get; set; }
        [JsonProperty("chargeAmount")]
        public string ChargeAmount { get; set; }
        [JsonProperty("itemNumber")]
        public string ItemNumber { get; set; }
        [JsonProperty("explanation")]
        public Status[] Explanations { get; set; }
    }

    /// <summary>
    /// Fund table details, all three values as strings exactly as the fund returns them.
    /// </summary>
    public class HealthFundTable
    {
        [JsonProperty("tableDescription")]
        public string TableDescription { get; set; }
        [JsonProperty("tableName")]
        public string TableName { get; set; }
        [JsonProperty("tableScale")]
        public string TableScale { get; set; }
    }
}
