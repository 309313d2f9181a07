using System;
using System.Collections.Generic;
using System.Xml.Linq;
using GP2GP.Utility;

namespace ePrescribing
{
    /// <summary>
    /// This class has been added for the GP2GP transfer project.
    /// This will be added to the prescription item object to support drug endorsement data.
    /// </summary>
    public sealed class Endorsement
    {
        #region Properties
        /// <summary>
        /// Represents a custom endorsement.
        /// </summary>
        public const string TYPE_OTHER_ENDORSEMENT = "Other Endorsement";

        /// <summary>
        /// Represents an Age Related Residental Case endorsement.
        /// </summary>
        public const string TYPE_AGE_RELATED_RESIDENTIAL_CARE = "Age Related Residential Care";

        /// <summary>
        /// Represents a Bulk Supply Order endorsement.
        /// </summary>
        public const string TYPE_BULK_SUPPLY_ORDER = "Bulk Supply Order";

        /// <summary>
        /// Represents a Certified Condition endorsement.
        /// </summary>
        public const string TYPE_CERTIFIED_CONDITION = "Certified Condition";

        /// <summary>
        /// Represents a Certified Exemption endorsement.
        /// </summary>
        public const string TYPE_CERTIFIED_EXEMPTION = "Certified Exemption";

        /// <summary>
        /// Represents a Controlled Drug endorsement.
        /// </summary>
        public const string TYPE_CONTROLLED_DRUG = "Controlled Drug";

        /// <summary>
        /// Represents a General endorsement.
        /// </summary>
        public const string TYPE_GENERAL = "General";

        /// <summary>
        /// Represents a Named Patient Pharmaceutical Assessment endorsement.
        /// </summary>
        public const string TYPE_NAMED_PATIENT_PHARMACUETICAL_ASSESSMENT = "Named Patient Pharmaceutical Assessment";

        /// <summary>
        /// Represents a Pharmaceutical Cancer Treatment endorsement.
        /// </summary>
        public const string TYPE_PHARMACUETICAL_CANCER_TREATMENT = "Pharmaceutical Cancer Treatment";

        /// <summary>
        /// Represents a Practitioner Supply Order endorsement.
        /// </summary>
        public const string TYPE_PRACTITIONER_SUPPLY_ORDER = "Practitioner Supply Order";

        /// <summary>
        /// Represents the Requested Patient Pharmaceutical Assessment endorsement.
        /// </summary>
        public const string TYPE_REQUESTED_PATIENT_PHARMACEUTICAL_ASSESSMENT = "Requested Patient Pharmaceutical Assessment";

        /// <summary>
        /// Represents the Safety Medicine endorsement.
        /// </summary>
        public const string TYPE_SAFETY_MEDICINE = "Safety Medicine";

        /// <summary>
        /// Represents the SPecial Authority endorsement.
        /// </summary>
        public const string TYPE_SPECIAL_AUTHORITY = "Special Authority";

        /// <summary>
        /// Represents the Specialist Prescription - Community Pharmacy endorsement.
        /// </summary>
        public const string TYPE_SPECIALIST_PRESCRIPTION_COMMUNITY_PHARMACY = "Specialist Prescription - Community Pharmacy";

        /// <summary>
        /// Represents the Specialist Prescription - Hospital Pharmacy endorsement.
        /// </summary>
        public const string TYPE_SPECIALIST_PRESCRIPTION_HOSPITAL_PHARMACY = "Specialist Prescription - Hospital Pharmacy";

        /// <summary>
        /// Represents the Specialist Recommendation - Community Pharmacy endorsement.
        /// </summary>
        public const string TYPE_SPECIALIST_RECOMMENDATION_COMMUNITY_PHARMACY = "Specialist Recommendation - Community Pharmacy";

        /// <summary>
        /// Represents the Specialist Recommendation - Hospital Pharmacy endorsement.
        /// </summary>
        public const string TYPE_SPECIALIST_RECOMMENDATION_HOSPITAL_PHARMACY = "Specialist Recommendation - Hospital Pharmacy";

        /// <summary>
        /// Represents the Trial Period endorsement.
        /// </summary>
        public const string TYPE_TRIAL_PERIOD = "Trial Period";

        /// <summary>
        /// Represents the Unusual Clinical Circumstances endorsement.
        /// </summary>
        public const string TYPE_UNUSUAL_CLINICAL_CIRCUMSTANCES = "Unusual Clinical Circumstances";

        /// <summary>
        /// Represents the Unstable Medicine endorsement.
        /// </summary>
        public const string TYPE_UNSTABLE_MEDICINE = "Unstable Medicine";
        #endregion

        #region Hidden static variables
        internal const string MOOD_CODE_EVENT = "EVN";

        internal const string ID_EXTENSION = "DRUGENDORSE";
        #endregion

        #region Instance variables
        // 3.10; 3.11; 3.12
        private string _type;
        private string _identifier;
        private DateTime _expiryDate;
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the <see cref="string"/> that represents the endorsement type.
        /// </summary>
        public string type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="string"/> that represents the endorsement identifier.
        /// </summary>
        public string identifier
        {
            get { return _identifier; }
            set { _identifier = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="DateTime"/> of when the endorsement expires.
        /// </summary>
        public DateTime expiryDate
        {
            get { return _expiryDate; }
            set { _expiryDate = value; }
        }

        private string _categoryOID;

        internal string categoryOID
        {
            get { return _categoryOID; }
            set { _categoryOID = value; }
        }

        private string _typeCode;

        internal string typeCode
        {
            get { return _typeCode; }
            set { _typeCode = value; }
        }

        /// <summary>
        /// The root is replaced in Render according to the source; the extension stays fixed.
        /// </summary>
        internal II id = new II {root = "2.16.840.1.113883.2.18.38", extension = ID_EXTENSION};

        private EndorsementSource _source;

        internal EndorsementSource source
        {
            get { return _source; }
            set { _source = value; }
        }
        #endregion

        /// <summary>
        /// Default Constructor.  Sets this class up with default values.
        /// The EndorsementSource is set to PrescriptionItem as that is the default for this system.
        /// </summary>
        public Endorsement()
        {
            categoryOID = "2.16.840.1.113883.2.18.22";
            typeCode = string.Empty;
            // 3.10; 3.11; 3.12
            type = string.Empty;
            // DateTime.MinValue marks "no expiry"; getDisplayText and Render both omit the date for
            // it.
            expiryDate = DateTime.MinValue;
            identifier = string.Empty;
            source = EndorsementSource.PrescriptionItem;
        }

        /// <summary>
        /// Maps the display text in type to a typeCode and code system OID, stores both on this
        /// instance and returns typeCode. Matching is exact and case-sensitive against the TYPE_
        /// constants, so any other text (including an empty type) falls to the default and is coded
        /// as GEN under the .61 system.
        /// </summary>
        internal string SetCategoryTypeCode()
        {
            switch (type)
            {
                case TYPE_BULK_SUPPLY_ORDER:
                    typeCode = "BSO";
                    categoryOID = "2.16.840.1.113883.2.18.61";
                    break;
                case TYPE_PRACTITIONER_SUPPLY_ORDER:
                    typeCode = "PSO";
                    categoryOID = "2.16.840.1.113883.2.18.61";
                    break;
                case TYPE_GENERAL:
                    typeCode = "GEN";
                    categoryOID = "2.16.840.1.113883.2.18.61";
                    break;
                case TYPE_AGE_RELATED_RESIDENTIAL_CARE:
                    typeCode = "ARC";
                    categoryOID = "2.16.840.1.113883.2.18.61";
                    break;
                case TYPE_CERTIFIED_CONDITION:
                    typeCode = "CERTCOND";
                    categoryOID = "2.16.840.1.113883.2.18.22";
                    break;
                case TYPE_CERTIFIED_EXEMPTION:
                    typeCode = "CERTEXMP";
                    categoryOID = "2.16.840.1.113883.2.18.22";
                    break;
                case TYPE_NAMED_PATIENT_PHARMACUETICAL_ASSESSMENT:
                    typeCode = "NPPA";
                    categoryOID = "2.16.840.1.113883.2.18.22";
                    break;
                case TYPE_REQUESTED_PATIENT_PHARMACEUTICAL_ASSESSMENT:
                    typeCode = "RPPA";
                    categoryOID = "2.16.840.1.113883.2.18.22";
                    break;
                case TYPE_SAFETY_MEDICINE:
                    typeCode = "SFTMED";
                    categoryOID = "2.16.840.1.113883.2.18.22";
                    break;
                case TYPE_TRIAL_PERIOD:
                    typeCode = "TRPER";
                    categoryOID = "2.16.840.1.113883.2.18.22";
                    break;
                case TYPE_UNUSUAL_CLINICAL_CIRCUMSTANCES:
                    typeCode = "UCC";
                    categoryOID = "2.16.840.1.113883.2.18.22";
                    break;
                case TYPE_UNSTABLE_MEDICINE:
                    typeCode = "UM";
                    categoryOID = "2.16.840.1.113883.2.18.22";
                    break;
                case TYPE_OTHER_ENDORSEMENT:
                    typeCode = "MEDENDORSE";
                    categoryOID = "2.16.840.1.113883.2.18.22";
                    break;
                case TYPE_SPECIAL_AUTHORITY:
                    typeCode = "SPECAUTH";
                    categoryOID = "2.16.840.1.113883.2.18.60";
                    break;
                case TYPE_SPECIALIST_PRESCRIPTION_COMMUNITY_PHARMACY:
                    typeCode = "SPECCP";
                    categoryOID = "2.16.840.1.113883.2.18.60";
                    break;
                case TYPE_SPECIALIST_PRESCRIPTION_HOSPITAL_PHARMACY:
                    typeCode = "SPECHP";
                    categoryOID = "2.16.840.1.113883.2.18.60";
                    break;
                case TYPE_SPECIALIST_RECOMMENDATION_COMMUNITY_PHARMACY:
                    typeCode = "SPECENDCP";
                    categoryOID = "2.16.840.1.113883.2.18.60";
                    break;
                case TYPE_SPECIALIST_RECOMMENDATION_HOSPITAL_PHARMACY:
                    typeCode = "SPECENDHP";
                    categoryOID = "2.16.840.1.113883.2.18.60";
                    break;
                case TYPE_PHARMACUETICAL_CANCER_TREATMENT:
                    typeCode = "PCT";
                    categoryOID = "2.16.840.1.113883.2.18.60";
                    break;
                case TYPE_CONTROLLED_DRUG:
                    typeCode = "CONTROL";
                    categoryOID = "2.16.840.1.113883.2.18.60";
                    break;
                // Unknown types are sent as General rather than rejected, so a misspelt type still
                // renders but loses its meaning; Validate only catches an empty type.
                default:
                    typeCode = "GEN";
                    categoryOID = "2.16.840.1.113883.2.18.61";
                    break;
            }
            return typeCode;
        }

        /// <summary>
        /// Builds a one-line summary, e.g. "Type: Trial Period : Identifier: 123 : Expires:
        /// 05/03/2024"; the identifier and expiry parts appear only when set.
        /// </summary>
        internal string getDisplayText()
        {
            string mystr = "Type: " + type;
            if (!string.IsNullOrEmpty(identifier))
            {
                mystr = mystr + " : Identifier: " + identifier;
            }
            // Any value above MinValue counts as set, so only the constructor default is
            // suppressed.
            if (expiryDate > DateTime.MinValue)
            {
                mystr = mystr + " : Expires: " + expiryDate.ToString("dd/MM/yyyy");
            }
            return mystr;
        }

        /// <summary>
        /// SetCategoryTypeCode must run before the Code is built, because typeCode and categoryOID
        /// are only brought in line with type here; the constructor values would otherwise be sent.
        /// </summary>
        internal XElement Render(XNamespace ns, EndorsementSource source)
        {
            XElement endorsement;
            SetCategoryTypeCode();

            // The id root changes with the source parameter, not with the source property, and id
            // is overwritten on each call, so the instance keeps whichever root was rendered last.
            id.root = source == EndorsementSource.DispenseItem ? "2.16.840.1.113883.2.18.39" : "2.16.840.1.113883.2.18.38";

            // This local shadows the typeCode property, hence this.typeCode to read the mapped
            // string.
            Code typeCode = new Code {code = this.typeCode, codeSystem = categoryOID, displayName = this.type};

            endorsement = new XElement(ns + "component",
                new XElement(ns + "act",
                    new XAttribute("classCode", "ACT"),
                    new XAttribute("moodCode", MOOD_CODE_EVENT),
                    id.Render(),
                    typeCode.Render(),
                    new XElement(ns + "text", identifier),
                    expiryDate > DateTime.MinValue ? new XElement(ns + "effectiveTime", new XAttribute("value", expiryDate.ToString("yyyyMMddHHmmss"))) : null
                    )
                );

            return endorsement;
        }

        /// <summary>
        /// entryName is prefixed directly with no separator, so callers pass it with its own
        /// trailing text such as ": ".
        /// </summary>
        internal List<string> Validate(string entryName)
        {
            List<string> myErrors = new List<string>();

            // 3.10; 3.11; 3.12
            if (string.IsNullOrEmpty(type))
            {
                myErrors.Add(entryName + "Endorsement Type missing");
            }

            if (string.IsNullOrEmpty(identifier))
            {
                myErrors.Add(entryName + "Endorsement Identifier missing");
            }

            /*
             * The Endorsement "ExpiryDate" is not validated as it does not need to be a mandatory data item.
             */
            return myErrors;
        }
    }
}
