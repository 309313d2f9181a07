/*
 * Plain JSON data shapes for the MWS claim messages. Each property maps to a camel-case JSON key
 * through JsonProperty, so Newtonsoft.Json can write these objects into request bodies and fill
 * them from replies. Patient, Provider, Referral and Referrer nest the smaller types
 * (HealthcareIdentifiers, PatientIdentity, StructuredName, OtherIdentifiers, Duration), so one
 * request body is built as a tree of these objects. Dates, codes and money amounts are kept as
 * strings and passed through exactly as set, with no parsing or checking here.
 */
using Newtonsoft.Json;
using System.Net.Http;

namespace quariria.MedicareClaiming.MWS
{
    public partial class HealthcareIdentifiers
    {
        /// <summary>
        /// The same number and reference pair is used for the patient's Medicare and insurer
        /// entries and for the claimant DVA entry. PCIClaim passes the patient's member number
        /// through BaseFuncs.SanitiseMedicareNumber to get the request subject id, and stores the
        /// number as given in the translog row.
        /// </summary>
        [JsonProperty("memberNumber")]
        public string MemberNumber { get; set; }

        [JsonProperty("memberRefNumber")]
        public string MemberRefNumber { get; set; }
    }

    public partial class WebReference
    {
        [JsonProperty("webReferenceType")]
        public string WebReferenceType { get; set; }

        [JsonProperty("webReferenceText")]
        public string WebReferenceText { get; set; }

        [JsonProperty("webReferenceDate")]
        public string WebReferenceDate { get; set; }
    }

    public partial class ContactPhone
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("preferenceIndicator")]
        public string PreferenceIndicator { get; set; }
    }

    public partial class ResidentialAddress
    {
        [JsonProperty("locality")]
        public string Locality { get; set; }

        [JsonProperty("postcode")]
        public string PostCode { get; set; }

        [JsonProperty("addressLineOne")]
        public string AddressLineOne { get; set; }

        [JsonProperty("addressLineTwo")]
        public string AddressLineTwo { get; set; }

        /// <summary>
        /// Lets an address be created empty, as object initialisers and a JSON reader do.
        /// </summary>
        public ResidentialAddress()
        {
        }

        /// <summary>
        /// Fills only locality and postcode; both address lines stay null until they are set
        /// separately.
        /// </summary>
        public ResidentialAddress(string locality, string postCode)
        {
            this.Locality = locality;
            this.PostCode = postCode;
        }
    }

    public partial class PatientIdentity
    {
        [JsonProperty("dateOfBirth")]
        public string DateOfBirth { get; set; }

        [JsonProperty("sex")]
        public string Sex { get; set; }

        [JsonProperty("givenName")]
        public string GivenName { get; set; }

        [JsonProperty("familyName")]
        public string FamilyName { get; set; }
    }

    public partial class Patient
    {
        [JsonProperty("patientIdentity")]
        public PatientIdentity PatientIdentity { get; set; }

        [JsonProperty("patientMedicare")]
        public HealthcareIdentifiers PatientMedicare { get; set; }

        [JsonProperty("patientInsurer")]
        public HealthcareIdentifiers PatientInsurer { get; set; }

        [JsonProperty("patientReferenceNumber")]
        public string PatientReferenceNumber { get; set; }
    }

    public partial class Claimant
    {
        [JsonProperty("claimantDVA")]
        public HealthcareIdentifiers ClaimantDVA { get; set; }
    }

    public partial class OtherIdentifiers
    {
        /// <summary>
        /// Nullable, so an id that was never set stays null instead of becoming 0. With
        /// NullValueHandling.Ignore, as SavePCIReport uses, a null id is left out of the JSON.
        /// </summary>
        [JsonProperty("nationalProviderIdNumber")]
        public long? NationalProviderIdNumber { get; set; }

        [JsonProperty("hospitalProviderIdNumber")]
        public long? HospitalProviderIdNumber { get; set; }

        [JsonProperty("proprietaryIdNumber")]
        public string ProprietaryIdNumber { get; set; }

        /// <summary>
        /// Sets just the proprietary id; the two numeric ids start null.
        /// </summary>
        public OtherIdentifiers(string proprietaryIdNumber) {
            this.ProprietaryIdNumber = proprietaryIdNumber;
        }
    }

    public partial class StructuredName
    {
        [JsonProperty("givenName")]
        public string GivenName { get; set; }

        [JsonProperty("familyName")]
        public string FamilyName { get; set; }
    }

    public partial class Provider
    {
        [JsonProperty("providerNumber")]
        public string ProviderNumber { get; set; }

        [JsonProperty("otherIdentifiers")]
        public OtherIdentifiers OtherIdentifiers { get; set; }

        [JsonProperty("structuredName")]
        public StructuredName StructuredName { get; set; }

        [JsonProperty("providerId")]
        public int? ProviderId { get; set; }

        /// <summary>
        /// JsonIgnore keeps this value inside the program; it is never written to or read from the
        /// JSON.
        /// </summary>
        [JsonIgnore]
        public string ProviderPracticeIdentifier { get; set; }
    }

    public partial class Referral
    {
        [JsonProperty("typeCode")]
        public string TypeCode { get; set; }

        /// <summary>
        /// Dates are plain strings sent as given, so the caller must supply them in the format the
        /// service expects.
        /// </summary>
        [JsonProperty("issueDate")]
        public string IssueDate { get; set; }

        [JsonProperty("validFromDate")]
        public string ValidFromDate { get; set; }

        [JsonProperty("referrer")]
        public Referrer Referrer { get; set; }

        [JsonProperty("duration")]
        public Duration Duration { get; set; }

        /// <summary>
        /// Nullable, so an unknown visit count is not sent as 0.
        /// </summary>
        [JsonProperty("visitsApproved")]
        public long? VisitsApproved { get; set; }
    }

    public partial class Duration
    {
        [JsonProperty("valueText")]
        public string ValueText { get; set; }
    }

    public partial class Referrer
    {
        [JsonProperty("typeCode")]
        public string TypeCode { get; set; }

        [JsonProperty("providerOrganisationTypeCode")]
        public string ProviderOrganisationTypeCode { get; set; }

        [JsonProperty("professionTypeCode")]
        public string ProfessionTypeCode { get; set; }

        [JsonProperty("provider")]
        public Provider Provider { get; set; }
    }

    /// <summary>
    /// A benefit type with two amount blocks, Assessment and Money, which share the HoldingAmount
    /// shape.
    /// </summary>
    public class Serviceable
    {
        [JsonProperty("benefitType")]
        public string BenefitType { get; set; }

        [JsonProperty("assessment")]
        public HoldingAmount Assessment { get; set; }

        [JsonProperty("money")]
        public HoldingAmount Money { get; set; }
    }

    public class HoliborTag
    {
    }

    public class HoldingAmount
    {
        /// <summary>
        /// Amounts are strings, so no rounding or currency handling happens in these classes.
        /// </summary>
        [JsonProperty("benefitPaid")]
        public string BenefitPaid { get; set; }

        [JsonProperty("benefitAmount")]
        public string BenefitAmount { get; set; }
    }
}
