/*
 * Holds the fixed identifiers that the GP2GP code writes into HL7 CDA XML and matches against it.
 * These are document, section, entry and organizer template ids, OIDs for identifier roots and
 * code systems, section codes, and a few local codes and code-system names. Almost every member is
 * a const string, so each value is copied into calling assemblies at compile time, and a change
 * here needs those assemblies rebuilt. ReferenceItems pairs each SECTION_ id with its SEC_CODE_
 * value to build its domain table and finds domains by those codes, so a section id and its code
 * must be changed together. The two Code fields near the end are the only non-const members, and
 * the using directive is there for their Code type.
 */
using GP2GP.Utility;



namespace GP2GP
{
    /// <summary>
    /// Regions here only group the values for reading; callers reach every member as
    /// Constants.Name, and nothing depends on the order of declarations.
    /// </summary>
    public static class Constants
    {
        #region Templates
        /// <summary>
        /// NVP_ID continues the section numbering under DOCUMENT_TEMPLATE at .27, so a new section
        /// numbered .27 would take the same value.
        /// </summary>
        public const string NVP_ID = "2.16.840.1.113883.2.18.7.2.27";
        
        //Document Template ID:
        public const string DOCUMENT_TEMPLATE = "2.16.840.1.113883.2.18.7.2";

        //Section IDs <templateID root="2.16.840.1.113883.2.18.7.2">
        public const string SECTION_ENCOUNTER = "2.16.840.1.113883.2.18.7.2.1";
        /// <summary>
        /// Each section id is DOCUMENT_TEMPLATE plus one more arc, numbered .1 to .25 in this list;
        /// for example SECTION_REGMED is DOCUMENT_TEMPLATE followed by ".2".
        /// </summary>
        public const string SECTION_REGMED = "2.16.840.1.113883.2.18.7.2.2";
        public const string SECTION_ALLERGY = "2.16.840.1.113883.2.18.7.2.3";
        public const string SECTION_PROBLEM = "2.16.840.1.113883.2.18.7.2.4";
        public const string SECTION_IMMUNISATION = "2.16.840.1.113883.2.18.7.2.5";
        public const string SECTION_DIAGNOSTIC = "2.16.840.1.113883.2.18.7.2.6";
        public const string SECTION_VITALS = "2.16.840.1.113883.2.18.7.2.7";
        public const string SECTION_PAYER = "2.16.840.1.113883.2.18.7.2.8";
        public const string SECTION_ADVANCEDIRECTIVE = "2.16.840.1.113883.2.18.7.2.9";
        public const string SECTION_FUNCTIONALSTATUS = "2.16.840.1.113883.2.18.7.2.10";
        public const string SECTION_WARNINGS = "2.16.840.1.113883.2.18.7.2.11";
        public const string SECTION_FAMILYHX = "2.16.840.1.113883.2.18.7.2.12";
        public const string SECTION_SOCIALHX = "2.16.840.1.113883.2.18.7.2.13";
        public const string SECTION_MEDHX = "2.16.840.1.113883.2.18.7.2.14";
        public const string SECTION_EQUIPHX = "2.16.840.1.113883.2.18.7.2.15";
        public const string SECTION_PROCEDURE = "2.16.840.1.113883.2.18.7.2.16";
        public const string SECTION_CAREPLAN = "2.16.840.1.113883.2.18.7.2.17";
        public const string SECTION_CORRESPONDENCE = "2.16.840.1.113883.2.18.7.2.18";
        /// <summary>
        /// Treatment plan, obstetric history and request have a section id, a section code and an
        /// entry id, but ReferenceItems registers no domain for them, so its lookups return null
        /// for these sections.
        /// </summary>
        public const string SECTION_TREATMENTPLAN = "2.16.840.1.113883.2.18.7.2.19";
        public const string SECTION_OBSTETRICXH = "2.16.840.1.113883.2.18.7.2.20";
        /// <summary>
        /// The maternity section (.21) pairs with ENTRY_PREGNANCY below; no ENTRY_MATERNITY
        /// constant exists.
        /// </summary>
        public const string SECTION_MATERNITY = "2.16.840.1.113883.2.18.7.2.21";
        public const string SECTION_EXTRADEMOGRAPHICS = "2.16.840.1.113883.2.18.7.2.22";
        public const string SECTION_REQUEST = "2.16.840.1.113883.2.18.7.2.23";
        /// <summary>
        /// SECTION_IMAGING has no SEC_CODE_ or ENTRY_ constant and no domain in ReferenceItems.
        /// </summary>
        public const string SECTION_IMAGING = "2.16.840.1.113883.2.18.7.2.24";
        /// <summary>
        /// SECTION_COMMENT has a section code but no ENTRY_ id; ReferenceItems maps it to the
        /// annotationcomments domain.
        /// </summary>
        public const string SECTION_COMMENT = "2.16.840.1.113883.2.18.7.2.25";

        //Section Codes <entry>
        public const string SEC_CODE_ENCOUNTER = "46240-8";
        /// <summary>
        /// Section codes follow the order of the section ids. ReferenceItems.getDomainByCode
        /// matches on these, lower-casing both sides, and returns the first registered domain, so
        /// each code must stay distinct among the registered domains.
        /// </summary>
        public const string SEC_CODE_REGMED = "18605-6";
        public const string SEC_CODE_ALLERGY = "48765-2";
        public const string SEC_CODE_PROBLEM = "11450-4";
        public const string SEC_CODE_IMMUNISATION = "11369-6";
        public const string SEC_CODE_DIAGNOSTIC = "30954-2";
        /// <summary>
        /// SEC_CODE_VITAL and SEC_CODE_WARNING are singular, while the matching section ids are
        /// SECTION_VITALS and SECTION_WARNINGS.
        /// </summary>
        public const string SEC_CODE_VITAL = "3716-3";
        public const string SEC_CODE_PAYER = "48768-6";
        public const string SEC_CODE_ADVANCEDIRECTIVE = "42348-3";
        public const string SEC_CODE_FUNCTIONALSTATUS = "47420-5";
        public const string SEC_CODE_WARNING = "42526-1";
        public const string SEC_CODE_FAMILYHX = "10157-6";
        public const string SEC_CODE_SOCIALHX = "29762-2";
        public const string SEC_CODE_MEDHX = "10160-0";
        public const string SEC_CODE_EQUIPHX = "46264-8";
        public const string SEC_CODE_PROCEDURE = "47519-4";
        public const string SEC_CODE_CAREPLAN = "18664-3";
        public const string SEC_CODE_CORRESPONDENCE = "52033-8";
        public const string SEC_CODE_TREATMENTPLAN = "18776-5";
        public const string SEC_CODE_OBSTETRICXH = "10162-6";
        public const string SEC_CODE_MATERNITY = "3477-3";
        public const string SEC_CODE_EXTRADEMOGRAPHICS = "21835-4";
        public const string SEC_CODE_REQUEST = "11487-6";
        public const string SEC_CODE_COMMENT = "48767-8";

        //Entry templateIDs <entry>
        public const string ENTRY_ENCOUNTER = "2.16.840.1.113883.2.18.7.2.1.1";
        /// <summary>
        /// Each entry template id is its section id with ".1" appended, e.g. ENTRY_ALLERGY is
        /// SECTION_ALLERGY followed by ".1"; this list runs from encounter (.1.1) to request
        /// (.23.1).
        /// </summary>
        public const string ENTRY_REGMED = "2.16.840.1.113883.2.18.7.2.2.1";
        public const string ENTRY_ALLERGY = "2.16.840.1.113883.2.18.7.2.3.1";
        public const string ENTRY_PROBLEM = "2.16.840.1.113883.2.18.7.2.4.1";
        public const string ENTRY_IMMUNISATION = "2.16.840.1.113883.2.18.7.2.5.1";
        public const string ENTRY_DIAGNOSTIC = "2.16.840.1.113883.2.18.7.2.6.1";
        public const string ENTRY_VITAL = "2.16.840.1.113883.2.18.7.2.7.1";
        public const string ENTRY_PAYER = "2.16.840.1.113883.2.18.7.2.8.1";
        public const string ENTRY_ADVANCEDIRECTIVE = "2.16.840.1.113883.2.18.7.2.9.1";
        public const string ENTRY_FUNCTIONALSTATUS = "2.16.840.1.113883.2.18.7.2.10.1";
        public const string ENTRY_WARNINGS = "2.16.840.1.113883.2.18.7.2.11.1";
        public const string ENTRY_FAMILYHX = "2.16.840.1.113883.2.18.7.2.12.1";
        public const string ENTRY_SOCIALHX = "2.16.840.1.113883.2.18.7.2.13.1";
        public const string ENTRY_MEDHX = "2.16.840.1.113883.2.18.7.2.14.1";
        public const string ENTRY_EQUIPHX = "2.16.840.1.113883.2.18.7.2.15.1";
        public const string ENTRY_PROCEDURE = "2.16.840.1.113883.2.18.7.2.16.1";
        public const string ENTRY_CAREPLAN = "2.16.840.1.113883.2.18.7.2.17.1";
        public const string ENTRY_CORRESPONDENCE = "2.16.840.1.113883.2.18.7.2.18.1";
        public const string ENTRY_TREATMENTPLAN = "2.16.840.1.113883.2.18.7.2.19.1";
        public const string ENTRY_OBSTETRICXH = "2.16.840.1.113883.2.18.7.2.20.1";
        /// <summary>
        /// Named PREGNANCY, but it sits under the maternity section arc .21.
        /// </summary>
        public const string ENTRY_PREGNANCY = "2.16.840.1.113883.2.18.7.2.21.1";
        public const string ENTRY_EXTRADEMOGRAPHICS = "2.16.840.1.113883.2.18.7.2.22.1";
        public const string ENTRY_REQUEST = "2.16.840.1.113883.2.18.7.2.23.1";

        /// <summary>
        /// Organizer ids take arc .2 under their section, beside the .1 entry id; only the
        /// diagnostic and vital sections have one.
        /// </summary>
        public const string ORGANIZER_DIAGNOSTIC = "2.16.840.1.113883.2.18.7.2.6.2";
        public const string ORGANIZER_VITAL = "2.16.840.1.113883.2.18.7.2.7.2";


        #endregion

        #region OIDs
        /// <summary>
        /// Most OIDs from here on extend the same 2.16.840.1.113883.2.18 branch as the templates,
        /// which sit under its .7 arc.
        /// </summary>
        public const string HL7_NZ = "2.16.840.1.113883.2.18.1";
        public const string NHI = "2.16.840.1.113883.2.18.2";

        // HealthPractitioner Identifiers
        public const string HPI = "2.16.840.1.113883.2.18.3";
        /// <summary>
        /// HPI_CPN, HPI_FAC and HPI_ORG are HPI with .1, .2 and .3 appended.
        /// </summary>
        public const string HPI_CPN = "2.16.840.1.113883.2.18.3.1";
        public const string HPI_FAC = "2.16.840.1.113883.2.18.3.2";
        public const string HPI_ORG = "2.16.840.1.113883.2.18.3.3";

        public const string PHARMAC = "2.16.840.1.113883.2.18.4";
        public const string NZREAD = "2.16.840.1.113883.2.18.5";
        public const string MIMS = "2.16.840.1.113883.2.18.6";
        public const string HISAC = "2.16.840.1.113883.2.18.8";
        public const string PHARMACYGUILD = "2.16.840.1.113883.2.18.9";
        /// <summary>
        /// From ethnicityOID onward the names use lower camel case instead of the upper-case style
        /// above; the values still extend the same branch.
        /// </summary>
        public const string ethnicityOID = "2.16.840.1.113883.2.18.11.1";
        public const string ethnicityNzOID = "2.16.840.1.113883.2.18.11.2";
        public const string iwiOID = "2.16.840.1.113883.2.18.11.3";
        public const string hapuOID = "2.16.840.1.113883.2.18.11.4";
        public const string vendorOID = "2.16.840.1.113883.2.18.12.1";
        public const string vendorProductOID = "2.16.840.1.113883.2.18.12.2";
        public const string religionOID = "2.16.840.1.113883.2.18.13";
        public const string policyOID = "2.16.840.1.113883.2.18.14";
        public const string languageOID = "2.16.840.1.113883.2.18.15";
        public const string nameUseOID = "2.16.840.1.113883.2.18.16";
        public const string telecomUseOID = "2.16.840.1.113883.2.18.17";
        // Encounter Type
        public const string encounterTypeOID = "2.16.840.1.113883.2.18.18";
        public const string payerOID = "2.16.840.1.113883.2.18.19";
        public const string addressTypeOID = "2.16.840.1.113883.2.18.20";
        public const string manufacturedMaterialOID = "2.16.840.1.113883.2.18.21";
        public const string prescriptionEndorsementOID = "2.16.840.1.113883.2.18.22";
        public const string familyRelationshipOID = "2.16.840.1.113883.2.18.23";
        public const string allergyTypeOID = "2.16.840.1.113883.2.18.24";
        public const string immunisationDetailOID = "2.16.840.1.113883.2.18.25";
        public const string umlNzOID = "2.16.840.1.113883.2.18.26";
        public const string accidentDetailsOID = "2.16.840.1.113883.2.18.27";

        /// <summary>
        /// medTechDrugCodeOID and myPracticeDrugCodeOID are children .28.1 and .28.2 of
        /// vendorDrugCodeOID.
        /// </summary>
        public const string vendorDrugCodeOID = "2.16.840.1.113883.2.18.28";
        public const string medTechDrugCodeOID = "2.16.840.1.113883.2.18.28.1";
        public const string myPracticeDrugCodeOID = "2.16.840.1.113883.2.18.28.2";

        public const string correspondenceDataOID = "2.16.840.1.113883.2.18.29";
        public const string planTypeOID = "2.16.840.1.113883.2.18.30";
        public const string internalPatientIdOID = "2.16.840.1.113883.2.18.31";
        public const string toolkitIdentifierOID = "2.16.840.1.113883.2.18.32";
        public const string insuranceCoverTypeOID = "2.16.840.1.113883.2.18.33";
        public const string citizenshipOID = "2.16.840.1.113883.2.18.34";
        public const string repositoryOID = "2.16.840.1.113883.2.18.35";
        public const string scidLnOID = "2.16.840.1.113883.2.18.36";
        /// <summary>
        /// ePrescriptionStatusOID (.37) has three children, .37.1 to .37.3, for form, process and
        /// item status.
        /// </summary>
        public const string ePrescriptionStatusOID = "2.16.840.1.113883.2.18.37";
        public const string ePrescriptionFormStatusOID = "2.16.840.1.113883.2.18.37.1";
        public const string ePrescriptionProcStatusOID = "2.16.840.1.113883.2.18.37.2";
        public const string ePrescriptionItemStatusOID = "2.16.840.1.113883.2.18.37.3";
        public const string prescriptionItemPropertyOID = "2.16.840.1.113883.2.18.38";
        public const string dispenseItemPropertyOID = "2.16.840.1.113883.2.18.39";
        public const string ePrescriptionBatchOID = "2.16.840.1.113883.2.18.40";
        public const string medicalCouncilNzOID = "2.16.840.1.113883.2.18.41";
        public const string nursingCouncilNzOID = "2.16.840.1.113883.2.18.42";
        public const string vitalSignResultOID = "2.16.840.1.113883.2.18.43";
        public const string referralServiceOID = "2.16.840.1.113883.2.18.44";
        public const string referralInformationObservationOID = "2.16.840.1.113883.2.18.45";
        public const string referralInformationActivityOID = "2.16.840.1.113883.2.18.46";
        public const string referredForOID = "2.16.840.1.113883.2.18.47";
        public const string referralTypeOID = "2.16.840.1.113883.2.18.48";
        public const string referralUrgencyOID = "2.16.840.1.113883.2.18.49";
        public const string eligibilityObservationOID = "2.16.840.1.113883.2.18.50";
        public const string eligibilityActivityOID = "2.16.840.1.113883.2.18.51";
        public const string residencyStatusOID = "2.16.840.1.113883.2.18.52";
        public const string identityDocumentTypeOID = "2.16.840.1.113883.2.18.53";
        public const string valueSetOID = "2.16.840.1.113883.2.18.54";
        // Discharge code system
        public const string dischargeDispositionOID = "2.16.840.1.113883.2.18.56";
        public const string administrativeGenderOID = "2.16.840.1.113883.2.18.57";
        // Plan of Service
        public const string nzPocsOID = "2.16.840.1.113883.2.18.59";
        public const string medicineAvailabilityRestrictionOID = "2.16.840.1.113883.2.18.60";
        public const string pharmacyOrderTypeOID = "2.16.840.1.113883.2.18.61";
        public const string dispensingAnnotationsOID = "2.16.840.1.113883.2.18.62";
        public const string interRaiAssessmentTypeOID = "2.16.840.1.113883.2.18.63";
        /// <summary>
        /// The three hip language OIDs share the parent arc .64, which has no constant of its own.
        /// </summary>
        public const string hipLanguageCodeOID = "2.16.840.1.113883.2.18.64.1";
        public const string hipLanguageAbilityCodeOID = "2.16.840.1.113883.2.18.64.2";
        public const string hipLanguageProficiencyCodeOID = "2.16.840.1.113883.2.18.64.3";
        public const string interRaiOutcomeScaleOID = "2.16.840.1.113883.2.18.65";


        /// <summary>
        /// These leave the .2.18 branch: the .5.x values are HL7 vocabulary code systems, and the
        /// .6.x values are external code systems such as LOINC (.6.1) and SNOMED CT (.6.96).
        /// </summary>
        public const string genderOID = "2.16.840.1.113883.5.1";
        public const string maritalStatusOID = "2.16.840.1.113883.5.2";
        public const string observationOID = "2.16.840.1.113883.5.4";
        public const string observationIntepretationOID = "2.16.840.1.113883.5.83";
        public const string participatingFunctionOID = "2.16.840.1.113883.5.88";
        public const string personalRelationshipOID = "2.16.840.1.113883.5.111";
        public const string routeOfAdministrationOID = "2.16.840.1.113883.5.112";
        public const string religiousAffiliationOID = "2.16.840.1.113883.5.1076";
        public const string LOINC = "2.16.840.1.113883.6.1";
        public const string SNOMED = "2.16.840.1.113883.6.96";
        public const string NUCC = "2.16.840.1.113883.6.101";
        public const string NUCC_PRESCRIBER = "2.16.840.1.113883.3.88.12.3221.4"; // Healthcare Provider Taxonomy Code For Presciber

        // no root have those OIDs
        // Problem Observation
        public const string PROBLEM_ACT = "2.16.840.1.113883.10.20.1.27";
        /// <summary>
        /// These problem template ids sit under 2.16.840.1.113883.10.20.1, apart from the NZ branch
        /// the other template ids use.
        /// </summary>
        public const string PROBLEM_OBSERVATION = "2.16.840.1.113883.10.20.1.28";
        public const string PROBLEM_STATUS_OBSERVATION = "2.16.840.1.113883.10.20.1.50";
        // dischargeDisposition
        public const string DISCHARGE_DISPOSITION = "2.16.840.1.113883.12.112";
        #endregion

        #region Code
        /// <summary>
        /// FAMILY_MEMBER has the same value as SEC_CODE_FAMILYHX, so passing it to
        /// ReferenceItems.getDomainByCode resolves to the familyhistory domain.
        /// </summary>
        public const string FAMILY_MEMBER = "10157-6"; //<id specification also
        // item comment
        public const string ITEM_COMMENT = "288790002";

        // ACC Claim Number
        public const string ACC = "2.16.840.1.113883.2.18.0";
        #endregion

        #region Extras
        /// <summary>
        /// EXTRA_ID takes arc .26 of the section numbering, between SECTION_COMMENT (.25) and
        /// NVP_ID (.27).
        /// </summary>
        public const string EXTRA_ID = "2.16.840.1.113883.2.18.7.2.26";
        /// <summary>
        /// EXTRA_CS is .99 under the .11 arc shared with ethnicityOID, ethnicityNzOID, iwiOID and
        /// hapuOID.
        /// </summary>
        public const string EXTRA_CS = "2.16.840.1.113883.2.18.11.99";
        // regular med status
        public const string EXTRA_DRUG_STATUS_CODE = "DRUG_STATUS";
        /// <summary>
        /// DRUG_MIXTURES_CODE and the PROBLEM_ values below are plain numeric code strings, not
        /// dotted OIDs.
        /// </summary>
        public const string DRUG_MIXTURES_CODE = "272163001";
        public const string PROBLEM_STATUS_CODE = "26349005";
        public const string PROBLEM_RECORDER_CODE = "37920003";
        public const string PROBLEM_CONFIDENCE_CODE = "17162000";
        public const string PROBLEM_SEVERITY_CODE = "246112005";
        public const string PROBLEM_SEQUELAE_CODE = "362977000";
        public const string PROBLEM_AGE_ONSET = "445518008";
        // Immunisation
        public const string immunisationOID = "NzImmCode";
        /// <summary>
        /// immunisationOID above holds a name rather than a dotted OID; these four IMMUNISATION_
        /// values are short upper-case codes.
        /// </summary>
        public const string IMMUNISATION_STATUS = "STATUS";
        public const string IMMUNISATION_INDICATION = "IND";
        public const string IMMUNISATION_BATCH = "BTCH";
        public const string IMMUNISATION_DILUENT = "DILT";

        /// <summary>
        /// Code values cannot be const, so nvpCode and encLinkCode are static fields shared by
        /// every user in the assembly; a change to their code or codeSystem is seen by all of them
        /// for the rest of the process.
        /// </summary>
        internal static Code nvpCode = new Code {code = "nvpCode", codeSystem = "gp2gp"};
        internal static Code encLinkCode = new Code { code = "encCode", codeSystem = "gp2gp" };
        #endregion

        public const string DEFAULT_PARTICIPANT_NAME = "notProvided";

        #region ClinicalDocument Templates
        /// <summary>
        /// The header and prescription document template ids use arcs .7.5 and .7.12, beside
        /// DOCUMENT_TEMPLATE at .7.2.
        /// </summary>
        public const string NZ_CDA_HEADER_TEMPLATE_V1 = "2.16.840.1.113883.2.18.7.5";
        public const string NZ_CDA_PRESCRIPTION_TEMPLATE_V1 = "2.16.840.1.113883.2.18.7.12";
        #endregion
    }
}
