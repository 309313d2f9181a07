/*
 * Represents one discharge diagnosis as an HL7 observation entry, either built empty with defaults
 * or parsed from an observation element, then checked by Validate and written back by
 * renderSingleItem. Parsing and rendering mirror each other: the observation's code decides
 * primaryDiagnosis on the way in and is chosen from primaryDiagnosis on the way out, while the
 * diagnosis itself travels in the value element.
 */
#region using
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using ePrescribing;
using GP2GP;
using GP2GP.Utility;
#endregion

namespace eDischarge
{
    /// <summary>
    /// Relates to a DiagnosisEntry {2.16.840.1.113883.2.18.7.3.7.1}
    /// </summary>
    public sealed class DischargeDiagnosisItem : Level3Entry
    {
        #region Internal Elements

        internal const string CLASS_CODE = "COND";
        internal const string MOOD_CODE = "EVN";
        internal const string ENTRY_TEMPLATE = "2.16.840.1.113883.2.18.7.3.7.1";
        internal const string ENTRY_NAME = "Discharge Diagnosis Item: ";

        /// <summary>
        /// Compared with code.code during parsing; any other code, including the secondary one,
        /// makes the item secondary.
        /// </summary>
        internal const string PRIMARY_DIAGNOSIS_CODE = "8319008";
        internal const string SECONDARY_DIAGNOSIS_CODE = "85097005";

        #endregion

        #region Public Properties

        bool _primaryDiagnosis;
        public bool primaryDiagnosis
        {
            get { return _primaryDiagnosis; }
            set { _primaryDiagnosis = value; }
        }
        
        AssignedPerformer _diagnosedBy;
        public AssignedPerformer diagnosedBy
        {
            get { return _diagnosedBy; }
            set { _diagnosedBy = value; }
        }

        internal Code primaryDiagnosisCode = new Code
        {
            code = "8319008",
            codeSystem = "2.16.840.1.113883.6.96",
            displayName = "Principle Diagnosis",
        };
        internal Code secondaryDiagnosisCode = new Code
        {
            code = SECONDARY_DIAGNOSIS_CODE,
            codeSystem = "2.16.840.1.113883.6.96",
            displayName = "Secondary Diagnosis",
        };
        #endregion

        #region Constructors

        public DischargeDiagnosisItem()
        {
            SetUp();
        }

        public DischargeDiagnosisItem(XElement xEntry)
        {
            SetUp();
            // commonParsing runs before Parse because Parse reads code.code as commonParsing
            // leaves it and then overwrites code with the value element.
            commonParsing(xEntry);
            Parse(xEntry);
        }

        /// <summary>
        /// Gives every field a usable value so rendering and validation work even when parsing
        /// finds nothing; each instance gets a fresh GUID as its id root, and items default to
        /// primary.
        /// </summary>
        private void SetUp()
        {
            code = new Code();
            id = new GP2GP.Utility.II { root = System.Guid.NewGuid().ToString() };
            startDate = String.Empty;
            endDate = String.Empty;
            primaryDiagnosis = true;
            diagnosedBy = new AssignedPerformer();
            description = String.Empty;
        }
        #endregion

        #region Parsing

        private void Parse(XElement xObservation)
        {
            try
            {
                // Must run before code is replaced by the value element below; only an exact match
                // with PRIMARY_DIAGNOSIS_CODE gives true.
                primaryDiagnosis = code.code == PRIMARY_DIAGNOSIS_CODE;

                XElement xValue = xObservation.Element(ns + "value");
                // A missing value or performer element leaves the SetUp defaults in place; any
                // exception is stored as a parsing error instead of escaping the constructor.
                if (xValue != null)
                {
                    code = new Code(xValue);
                }
                if (xObservation.Element(ns + "performer") != null)
                {
                    diagnosedBy = new AssignedPerformer(xObservation.Element(ns + "performer"));
                }
            }
            catch (Exception ex)
            {
                _parsingErrors.Add(ENTRY_NAME + "General Parsing Error - " + ex.Message);
            }
        }

        #endregion

        #region Render

        internal override XElement renderSingleItem()
        {

            XElement xEntry =
                new XElement(ns + "observation",
                    new XAttribute("classCode", CLASS_CODE),
                    new XAttribute("moodCode", MOOD_CODE),
                    new XElement(ns + "templateId", new XAttribute("root", ENTRY_TEMPLATE)),
                    getId(id),
                    primaryDiagnosis ? primaryDiagnosisCode.Render() : secondaryDiagnosisCode.Render(),
                    getEffectiveTime(startDate, endDate),
                    code.RenderAsValue(),
                    diagnosedBy.Render(ns),
                    renderComment(description)
                 );
            return xEntry;
        }

        #endregion

        #region Validation

        public override void Validate()
        {
            // The list is rebuilt on each call, so repeated calls give the same errors instead of
            // piling up duplicates; parsing errors come first, then the local checks.
            _errors.Clear();
            _errors.AddRange(_parsingErrors);
            _errors.AddRange(localValidate());
        }

        internal List<string> localValidate()
        {
            List<String> errorList = new List<String>();

            if (code == null)
                errorList.Add(ENTRY_NAME + "Code missing.");
            else
            {
                // An empty result means the code passed; any other text is appended to the error
                // message.
                string ch = code.checkValid;
                if (!String.IsNullOrEmpty(ch))
                { errorList.Add(ENTRY_NAME + "Code validity check failed:" + ch); }
            }
            return errorList;
        }
        #endregion

       
    }
}
