using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using MimeExport;

using GP2GP.Utility;
using GP2GP.Rendering;


namespace eDischarge
{
    /// <summary>
    /// The Procedure Item class is a container class that holds a single Procedure Item.  
    /// </summary>
    public sealed class ProcedureItem : Level3Entry
    {
        // template and element IDs
        internal const string CLASS_CODE = "PROC";
        internal const string MOOD_CODE = "EVN";
        /// <summary>
        /// ENTRY_NAME prefixes every parsing and validation message, so a section-level error list
        /// shows which entry type each message came from.
        /// </summary>
        internal const string ENTRY_TEMPLATE = "2.16.840.1.113883.2.18.7.3.13.1";
        internal const string ENTRY_NAME = "Procedure Item: ";

        /// <summary>
        /// Constructor
        /// </summary>
        public ProcedureItem()
        {
            SetUp();
        }

        /// <summary>
        /// Construvtor
        /// </summary>
        /// <param name="xEntry"></param>
        public ProcedureItem(XElement xEntry)
        {
            // SetUp runs first so the code, a GUID id and the empty date and description strings
            // exist before any parsing step reads or overwrites them.
            SetUp();
            // Shared parsing runs before the procedure-specific Parse, so Parse can rely on the
            // common fields already being filled.
            commonParsing(xEntry);
            Parse(xEntry);
        }

        /// <summary>
        /// Initializes the entry
        /// </summary>
        void SetUp()
        {
            // Each new item starts with its own fresh GUID as the id root, so two items built
            // without parsed ids never share an id.
            code = new Code();
            id = new II() 
            { 
                root = Guid.NewGuid().ToString()
            };
            // Dates and description start as empty strings rather than null, so rendering and
            // string concatenation get a string from a new item.
            startDate = string.Empty;
            endDate = string.Empty;
            description = string.Empty;
        }

        /// <summary>
        /// Parses the xml into the procedure object
        /// </summary>
        /// <param name="xObservation"></param>
        void Parse(XElement xObservation)
        {
            try
            {
            }
            catch (Exception error)
            {
                // Any exception is recorded instead of thrown, so the constructor still completes
                // and Validate later reports the message through _parsingErrors.
                _parsingErrors.Add(ENTRY_NAME + "General Parsing Error - " + error.Message);
            }
        }

        /// <summary>
        /// This generated a single procedure item parsed from the form parameters
        /// </summary>
        /// <returns></returns>
        internal override XElement renderSingleItem()
        {
            // Children are emitted in the order templateId, id, code, effectiveTime, so that order
            // has to be kept if the output schema checks sequence.
            XElement xProcedure = new XElement(ns + "procedure",
                new XAttribute("classCode", CLASS_CODE),
                new XAttribute("moodCode", MOOD_CODE),
                    new XElement(ns + "templateId", new XAttribute("root", ENTRY_TEMPLATE)),
                getId(id),
                code.Render(),
                getEffectiveTime(startDate, endDate));
            return xProcedure;
        }

        #region Validate
        /// <summary>
        /// Validates that the required elements are there etc
        /// This is a custom because a single procedure does not have a small section
        /// </summary>
        public override void Validate()
        {
            // clear the errors
            _errors.Clear();
            // some errors we already know about (the parsing ones)
            _errors.AddRange(_parsingErrors);

            // perform the local validate
            _errors.AddRange(localValidate());

        }

        /// <summary>
        /// Validates the section code
        /// </summary>
        /// <returns></returns>
        internal List<string> localValidate()
        {
            // A new list is returned on each call, so repeated validation never piles up duplicate
            // messages.
            List<string> errors = new List<string>();

            // make sure the code is valid
            if (code == null)
            {
                // A null code is reported as an error rather than thrown, so validation always
                // finishes.
                errors.Add(ENTRY_NAME + "Code missing.");
            }
            else
            {
                // checkValid yields null or empty when the code is valid; any other text is the
                // reason for failure and is appended to the message.
                string checkCode = code.checkValid;
                if (!string.IsNullOrEmpty(checkCode))
                {
                    errors.Add(ENTRY_NAME + "Code validity check failed:" + checkCode);
                }
            }
            return errors;
        }
        #endregion // Validate

    }

    /// <summary>
    /// This is the root object that holds a Hospital Course object
    /// </summary>
    public sealed class HospitalCourse : Level2Section
    {
        // Section constants
        internal const string SEC_CODE = "8648-8";
        internal const string SEC_TEMPLATE = "2.16.840.1.113883.2.18.7.3.8";
        internal const string SEC_TITLE = "Hospital Course";

        /// <summary>
        /// the constructor
        /// </summary>
        public HospitalCourse()
        {
            SetUpL2();
        }

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="xSection"></param>
        public HospitalCourse(XElement xSection)
        {
            SetUpL2();
            Parse(xSection);
        }

        /// <summary>
        /// This sets up the common fields for the hostpital course
        /// </summary>
        void SetUpL2()
        {
            title = SEC_TITLE;
            // The section code comes from the LOINC code system and uses the section title as its
            // display name.
            sectionCode = new Code() { code = SEC_CODE, displayName = SEC_TITLE, codeSystem = "2.16.840.1.113883.6.1", codeSystemName = "LOINC STATIC" };
            templates.Add(new Template() { oid = SEC_TEMPLATE });
        }
    }
}
