/*
 * Holds a fixed catalogue of MWS service descriptors and a table that ties each one to a short
 * service code. Each descriptor pairs a relative endpoint path with a subject-identifier label and
 * a display description. The descriptors are public static fields built by object initializers,
 * and the static constructor then registers every one of them under its code. Callers can go from
 * a code to a descriptor with GetByCode, or back with GetServiceCode. Instances can only be
 * created inside the class, so these fields are the whole set; callers compare them by reference,
 * as OECClaim does when it tests for ECF.
 */
using System.Collections.Generic;
using System.Linq;

namespace quariria.MedicareClaiming.MWS
{
    /// <summary>
    /// The setters are private and only the object initializers below assign them, so a descriptor
    /// never changes after type initialisation. MWSUrl does not override equality, so two
    /// descriptors are equal only when they are the same field's object. Both GetServiceCode and
    /// callers that use == depend on that.
    /// </summary>
    public class MWSUrl
    {
        /// <summary>
        /// Maps a service code to its descriptor. Each of the 50 fields below is entered exactly
        /// once, so every descriptor has one code and the reverse lookup never meets two keys for
        /// one value. Most codes are the field name plus "W"; IHCPR and IHCPU are the exceptions,
        /// keyed as IHCW and IHCPW.
        /// </summary>
        private static Dictionary<string, MWSUrl> Services;

        /// <summary>
        /// Private, so no other code can create a descriptor that is missing from the Services
        /// table.
        /// </summary>
        private MWSUrl() { }

        /// <summary>
        /// Builds Services once, after every static field below is initialised.
        /// </summary>
        static MWSUrl()
        {
            // C# runs the static field initializers in textual order before this body, so every
            // field referenced here is already assigned. Adding the same key twice makes the
            // collection initializer throw ArgumentException, which surfaces as a
            // TypeInitializationException on first use of MWSUrl. A new descriptor must be added
            // both as a field and here, or GetByCode cannot reach it and GetServiceCode returns
            // null for it.
            Services = new Dictionary<string, MWSUrl>
            {
                { "OPVW", OPV },
                { "PVMW", PVM },
                { "PVFW", PVF },
                { "OVVW", OVV },
                { "OCVW", OCV },
                { "OECW", OEC },
                { "ECMW", ECM },
                { "ECFW", ECF },
                { "BBGW", BBG },
                { "BBSW", BBS },
                { "BBPW", BBP },
                { "BPRW", BPR },
                { "BPYW", BPY },
                { "GPRW", GPR },
                { "PCIGW", PCIG },
                { "PCISW", PCIS },
                { "PCIPW", PCIP },
                { "SDDW", SDD },
                { "IMCAGGW", IMCAGG },
                { "IMCAGSW", IMCAGS },
                { "IMCAGPW", IMCAGP },
                { "IMCMBGW", IMCMBG },
                { "IMCMBSW", IMCMBS },
                { "IMCMBPW", IMCMBP },
                { "IMCMOGW", IMCMOG },
                { "IMCMOSW", IMCMOS },
                { "IMCMOPW", IMCMOP },
                { "IMCPCGW", IMCPCG },
                { "IMCPCSW", IMCPCS },
                { "IMCPCPW", IMCPCP },
                { "IMCSCGW", IMCSCG },
                { "IMCSCSW", IMCSCS },
                { "IMCSCPW", IMCSCP },
                { "DVAGW", DVAG },
                { "DVASW", DVAS },
                { "DVAPW", DVAP },
                { "DVRW", DVR },
                { "DVYW", DVY },
                { "VAAJW", VAAJ },
                { "VAAFW", VAAF },
                { "VAAGW", VAAG },
                { "VAALW", VAAL },
                { "VAAKW", VAAK },
                { "VAAIW", VAAI },
                { "IHCW", IHCPR },
                { "IHCPW", IHCPU },
                { "STSW", STS },
                { "RTVIMCW", RTVIMC},
                { "RTVIHCW", RTVIHC},
                { "RTVW", RTV}
            };
        }
        /// <summary>
        /// Path only, beginning with "/mcp/" and ending in a version segment; it carries no scheme
        /// or host.
        /// </summary>
        public string EndPoint { get; private set; }
        /// <summary>
        /// Plain-text label for the identifier the service is keyed on, such as a Medicare card,
        /// health fund member number or veteran file number. Report and lookup services use "N/A",
        /// and nothing in this class interprets the value.
        /// </summary>
        public string SubjectIdType { get; private set; }
        /// <summary>
        /// Human-readable name only; it is never used as a lookup key.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Uses the dictionary indexer, so an unknown code throws KeyNotFoundException and a null
        /// code throws ArgumentNullException instead of returning null. The default comparer is
        /// case-sensitive, so "ecfw" does not find ECF.
        /// </summary>
        public static MWSUrl GetByCode(string code)
        {
            return Services[code];
        }

        /// <summary>
        /// Reverse lookup by a linear scan over all entries, matching values by reference. For
        /// example GetServiceCode(MWSUrl.IHCPU) returns "IHCPW". When nothing matches,
        /// FirstOrDefault yields a default pair whose Key is null, so the result is null rather
        /// than an exception; a null argument also gives null.
        /// </summary>
        public static string GetServiceCode(MWSUrl info)
        {
            return Services.FirstOrDefault(p => p.Value == info).Key;
        }

        #region Service URL info

        /// <summary>
        /// Patient verification group: the generic path comes first, then Medicare-only and
        /// health-fund-only variants that each add one path segment. PVF is the only one of the
        /// three keyed on a health fund member number.
        /// </summary>
        public static MWSUrl OPV = new MWSUrl
        {
            EndPoint = "/mcp/patientverification/v1",
            SubjectIdType = "Medicare Card",
            Description = "Online Patient Verification - OPV"
        };

        public static MWSUrl PVM = new MWSUrl
        {
            EndPoint = "/mcp/patientverification/medicare/v1",
            SubjectIdType = "Medicare Card",
            Description = "Online Patient Verification - PVM"
        };

        public static MWSUrl PVF = new MWSUrl
        {
            EndPoint = "/mcp/patientverification/hf/v1",
            SubjectIdType = "Health Fund Member Number",
            Description = "Online Patient Verification - PVF"
        };

        /// <summary>
        /// Veteran verification is keyed on a veteran file number, as are the DVA claim and
        /// allied-health entries further down.
        /// </summary>
        public static MWSUrl OVV = new MWSUrl
        {
            EndPoint = "/mcp/veteranverification/v1",
            SubjectIdType = "Veteran File Number",
            Description = "Online Veteran Verification"
        };

        /// <summary>
        /// Used by OnlineConcessionVerification, which sends the Medicare number with its hyphens
        /// removed as the subject id.
        /// </summary>
        public static MWSUrl OCV = new MWSUrl
        {
            EndPoint = "/mcp/concessionverification/v1",
            SubjectIdType = "Medicare Card",
            Description = "Online Concession Verification"
        };

        /// <summary>
        /// Eligibility check group. OECClaim compares its chosen descriptor with ECF by reference,
        /// and only for ECF does it send the health fund member number as the subject id; OEC and
        /// ECM send the Medicare number.
        /// </summary>
        public static MWSUrl OEC = new MWSUrl
        {
            EndPoint = "/mcp/onlineeligibilitycheck/v1",
            SubjectIdType = "Medicare Card",
            Description = "Online Eligibility Check"
        };

        public static MWSUrl ECM = new MWSUrl
        {
            EndPoint = "/mcp/onlineeligibilitycheck/medicare/v1",
            SubjectIdType = "Medicare Card",
            Description = "Online Eligibility Check - Medicare only"
        };

        public static MWSUrl ECF = new MWSUrl
        {
            EndPoint = "/mcp/onlineeligibilitycheck/hf/v1",
            SubjectIdType = "Health Fund Member Number",
            Description = "Online Eligibility Check - Health Fund only"
        };

        /// <summary>
        /// Bulk bill store-and-forward entries share one path prefix with general, specialist and
        /// pathology segments. BPR and BPY, which follow, are report services with no subject
        /// identifier.
        /// </summary>
        public static MWSUrl BBG = new MWSUrl
        {
            EndPoint = "/mcp/bulkbillstoreforward/general/v1",
            SubjectIdType = "Medicare Card",
            Description = "Bulk Bill Store and Forward - General"
        };
        public static MWSUrl BBS = new MWSUrl
        {
            EndPoint = "/mcp/bulkbillstoreforward/specialist/v1",
            SubjectIdType = "Medicare Card",
            Description = "Bulk Bill Store Forward - Specialist"
        };
        public static MWSUrl BBP = new MWSUrl
        {
            EndPoint = "/mcp/bulkbillstoreforward/pathology/v1",
            SubjectIdType = "Medicare Card",
            Description = "Bulk Bill Store Forward - Pathology"
        };
        public static MWSUrl BPR = new MWSUrl
        {
            EndPoint = "/mcp/bulkbillprocessingreport/v1",
            SubjectIdType = "N/A",
            Description = "Bulk Bill Processing Report"
        };
        public static MWSUrl BPY = new MWSUrl
        {
            EndPoint = "/mcp/bulkbillpaymentreport/v1",
            SubjectIdType = "N/A",
            Description = "Bulk Bill Payment Report"
        };

        /// <summary>
        /// Takes no patient identifier.
        /// </summary>
        public static MWSUrl GPR = new MWSUrl
        {
            EndPoint = "/mcp/getparticipants/v1",
            SubjectIdType = "N/A",
            Description = "Get Participants"
        };

        /// <summary>
        /// Patient claim interactive entries use the same general, specialist and pathology split
        /// as bulk bill.
        /// </summary>
        public static MWSUrl PCIG = new MWSUrl
        {
            EndPoint = "/mcp/patientclaiminteractive/general/v1",
            SubjectIdType = "Medicare Card",
            Description = "Patient Claim Interactive General"
        };
        public static MWSUrl PCIS = new MWSUrl
        {
            EndPoint = "/mcp/patientclaiminteractive/specialist/v1",
            SubjectIdType = "Medicare Card",
            Description = "Patient Claim Interactive Specialist"
        };
        public static MWSUrl PCIP = new MWSUrl
        {
            EndPoint = "/mcp/patientclaiminteractive/pathology/v1",
            SubjectIdType = "Medicare Card",
            Description = "Patient Claim Interactive Pathology"
        };
        /// <summary>
        /// Same day delete is keyed on a Medicare card, like the interactive claims above it.
        /// </summary>
        public static MWSUrl SDD = new MWSUrl
        {
            EndPoint = "/mcp/samedaydelete/v1",
            SubjectIdType = "Medicare Card",
            Description = "Same Day Delete (PCIW transmission)"
        };

        /// <summary>
        /// In-patient medical claim entries form a grid: five segments (ag, mb, mo, pc, sc) crossed
        /// with general, specialist and pathology give fifteen descriptors. Each is coded as IMC
        /// plus the segment, then G, S or P, then W, for example IMCAGGW.
        /// </summary>
        public static MWSUrl IMCAGG = new MWSUrl
        {
            EndPoint = "/mcp/inpatientmedicalclaim/ag/general/v1",
            SubjectIdType = "Medicare Card",
            Description = "In Patient Medical Claim - Agreement - General"
        };
        public static MWSUrl IMCAGS = new MWSUrl
        {
            EndPoint = "/mcp/inpatientmedicalclaim/ag/specialist/v1",
            SubjectIdType = "Medicare Card",
            Description = "In Patient Medical Claim - Agreement - Specialist"
        };
        public static MWSUrl IMCAGP = new MWSUrl
        {
            EndPoint = "/mcp/inpatientmedicalclaim/ag/pathology/v1",
            SubjectIdType = "Medicare Card",
            Description = "In Patient Medical Claim - Agreement - Pathology"
        };
        public static MWSUrl IMCMBG = new MWSUrl
        {
            EndPoint = "/mcp/inpatientmedicalclaim/mb/general/v1",
            SubjectIdType = "Medicare Card",
            Description = "In Patient Medical Claim - Medicare Billing - General"
        };
        public static MWSUrl IMCMBS = new MWSUrl
        {
            EndPoint = "/mcp/inpatientmedicalclaim/mb/specialist/v1",
            SubjectIdType = "Medicare Card",
            Description = "In Patient Medical Claim - Medicare Billing - Specialist"
        };
        public static MWSUrl IMCMBP = new MWSUrl
        {
            EndPoint = "/mcp/inpatientmedicalclaim/mb/pathology/v1",
            SubjectIdType = "Medicare Card",
            Description = "In Patient Medical Claim - Medicare Billing - Pathology"
        };
        public static MWSUrl IMCMOG = new MWSUrl
        {
            EndPoint = "/mcp/inpatientmedicalclaim/mo/general/v1",
            SubjectIdType = "Medicare Card",
            Description = "In Patient Medical Claim - Medicare Only - General"
        };
        public static MWSUrl IMCMOS = new MWSUrl
        {
            EndPoint = "/mcp/inpatientmedicalclaim/mo/specialist/v1",
            SubjectIdType = "Medicare Card",
            Description = "In Patient Medical Claim - Medicare Only - Specialist"
        };
        public static MWSUrl IMCMOP = new MWSUrl
        {
            EndPoint = "/mcp/inpatientmedicalclaim/mo/pathology/v1",
            SubjectIdType = "Medicare Card",
            Description = "In Patient Medical Claim - Medicare Only - Pathology"
        };
        public static MWSUrl IMCPCG = new MWSUrl
        {
            EndPoint = "/mcp/inpatientmedicalclaim/pc/general/v1",
            SubjectIdType = "Medicare Card",
            Description = "In Patient Medical Claim - Patient Claim - General"
        };
        public static MWSUrl IMCPCS = new MWSUrl
        {
            EndPoint = "/mcp/inpatientmedicalclaim/pc/specialist/v1",
            SubjectIdType = "Medicare Card",
            Description = "In Patient Medical Claim - Patient Claim - Specialist"
        };
        public static MWSUrl IMCPCP = new MWSUrl
        {
            EndPoint = "/mcp/inpatientmedicalclaim/pc/pathology/v1",
            SubjectIdType = "Medicare Card",
            Description = "In Patient Medical Claim - Patient Claim - Pathology"
        };
        /// <summary>
        /// Declared before IMCSCG. Field order only matters for initialisation, and every field is
        /// initialised before Services is built, so either order works.
        /// </summary>
        public static MWSUrl IMCSCS = new MWSUrl
        {
            EndPoint = "/mcp/inpatientmedicalclaim/sc/specialist/v1",
            SubjectIdType = "Medicare Card",
            Description = "In Patient Medical Claim - Schemes - Specialist"
        };
        public static MWSUrl IMCSCG = new MWSUrl
        {
            EndPoint = "/mcp/inpatientmedicalclaim/sc/general/v1",
            SubjectIdType = "Medicare Card",
            Description = "In Patient Medical Claim - Schemes - General"
        };
        public static MWSUrl IMCSCP = new MWSUrl
        {
            EndPoint = "/mcp/inpatientmedicalclaim/sc/pathology/v1",
            SubjectIdType = "Medicare Card",
            Description = "In Patient Medical Claim - Schemes - Pathology"
        };

        /// <summary>
        /// DVA medical claim entries are keyed on a veteran file number; the general, specialist
        /// and pathology split matches the other claim groups.
        /// </summary>
        public static MWSUrl DVAG = new MWSUrl
        {
            EndPoint = "/mcp/dvaclaim/general/v1",
            SubjectIdType = "Veteran File Number",
            Description = "DVA Medical Claim General"
        };
        public static MWSUrl DVAS = new MWSUrl
        {
            EndPoint = "/mcp/dvaclaim/specialist/v1",
            SubjectIdType = "Veteran File Number",
            Description = "DVA Medical Claim Specialist"
        };
        public static MWSUrl DVAP = new MWSUrl
        {
            EndPoint = "/mcp/dvaclaim/pathology/v1",
            SubjectIdType = "Veteran File Number",
            Description = "DVA Medical Claim Pathology"
        };
        /// <summary>
        /// DVY is the payment report and DVR the processing report; neither uses a subject
        /// identifier.
        /// </summary>
        public static MWSUrl DVY = new MWSUrl
        {
            EndPoint = "/mcp/dvapaymentreport/v1",
            SubjectIdType = "N/A",
            Description = "DVA Payment Report"
        };
        public static MWSUrl DVR = new MWSUrl
        {
            EndPoint = "/mcp/dvaprocessingreport/v1",
            SubjectIdType = "N/A",
            Description = "DVA Processing Report"
        };

        /// <summary>
        /// DVA allied health and community nursing entries. Each suffix letter is tied to its
        /// service only through these fields and their Services keys.
        /// </summary>
        public static MWSUrl VAAF = new MWSUrl
        {
            EndPoint = "/mcp/dvaalliedhealth/communitynursing/v1",
            SubjectIdType = "Veteran File Number",
            Description = "DVA Allied Health and Community Nursing - Community Nursing"
        };
        public static MWSUrl VAAG = new MWSUrl
        {
            EndPoint = "/mcp/dvaalliedhealth/dental/v1",
            SubjectIdType = "Veteran File Number",
            Description = "DVA Allied Health and Community Nursing - Dental"
        };
        public static MWSUrl VAAL = new MWSUrl
        {
            EndPoint = "/mcp/dvaalliedhealth/optical/v1",
            SubjectIdType = "Veteran File Number",
            Description = "DVA Allied Health and Community Nursing - Optical"
        };
        public static MWSUrl VAAI = new MWSUrl
        {
            EndPoint = "/mcp/dvaalliedhealth/speechpathology/v1",
            SubjectIdType = "Veteran File Number",
            Description = "DVA Allied Health and Community Nursing - Speech Pathology"
        };
        public static MWSUrl VAAJ = new MWSUrl
        {
            EndPoint = "/mcp/dvaalliedhealth/allied/v1",
            SubjectIdType = "Veteran File Number",
            Description = "DVA Allied Health and Community Nursing - Allied"
        };
        public static MWSUrl VAAK = new MWSUrl
        {
            EndPoint = "/mcp/dvaalliedhealth/psych/v1",
            SubjectIdType = "Veteran File Number",
            Description = "DVA Allied Health and Community Nursing - Psychology"
        };

        /// <summary>
        /// In-hospital claims are keyed on a health fund member number. Their codes break the
        /// field-name pattern: IHCPR is registered as IHCW and IHCPU as IHCPW.
        /// </summary>
        public static MWSUrl IHCPR = new MWSUrl
        {
            EndPoint = "/mcp/inhospitalclaim/private/v1",
            SubjectIdType = "Health Fund Member Number",
            Description = "In Hospital Claim – Private Hospital"
        };

        public static MWSUrl IHCPU = new MWSUrl
        {
            EndPoint = "/mcp/inhospitalclaim/public/v1",
            SubjectIdType = "Health Fund Member Number",
            Description = "In Hospital Claim – Public Hospital"
        };

        /// <summary>
        /// Takes no subject identifier.
        /// </summary>
        public static MWSUrl STS = new MWSUrl
        {
            EndPoint = "/mcp/statusreport/v1",
            SubjectIdType = "N/A",
            Description = "Status Report"
        };

        /// <summary>
        /// Retrieve-report entries: one for in-patient medical claims, one for in-hospital claims,
        /// and one under the ECLIPSE remittance advice path.
        /// </summary>
        public static MWSUrl RTVIMC = new MWSUrl
        {
            EndPoint = "/mcp/inpatientmedicalclaim/retrievereport/v1",
            SubjectIdType = "N/A",
            Description = "Retrieve Report Service for In Patient Medical Claim"
        };

        public static MWSUrl RTVIHC = new MWSUrl
        {
            EndPoint = "/mcp/inhospitalclaim/retrievereport/v1",
            SubjectIdType = "N/A",
            Description = "Retrieve Report Service for In Hospital Claim"
        };

        public static MWSUrl RTV = new MWSUrl
        {
            EndPoint = "/mcp/eclipseremittanceadvice/retrievereport/v1",
            SubjectIdType = "N/A",
            Description = "Retrieve Report Service for ECLIPSE Remittance Advice"
        };

        #endregion Service URL info
    }
}
