using System.Xml.Linq;

namespace eDischarge
{
    /// <summary>
    /// Family Consultation as a level 2 section with a fixed code, title and template.
    /// </summary>
    public sealed class FamilyConsultation : Level2Section
    {
        internal const string SEC_CODE = "34843-3";
        internal const string SEC_TEMPLATE = "2.16.840.1.113883.2.18.7.3.3";
        internal const string SEC_TITLE = "Family Consultation";
        #region constructors
        /// <summary>
        /// Uses the default structure and generates a new id with the necessary templates.
        /// </summary>
        public FamilyConsultation()
        {
            SetUpL2();
        }
        /// <summary>
        /// Parses a section to get a FamilyConsultation.
        /// </summary>
        /// <param name="xSection"></param>
        public FamilyConsultation(XElement xSection)
        {
            // SetUpL2 runs before Parse, so the fixed title, code and template are in place first.
            // Whether Parse replaces them depends on the base class.
            SetUpL2();
            Parse(xSection);
        }

        #endregion constructors

        #region local methods
        private void SetUpL2()
        {
            title = SEC_TITLE;
            sectionCode = new GP2GP.Utility.Code()
            {
                code = SEC_CODE,
                displayName = SEC_TITLE,
                codeSystem = "2.16.840.1.113883.6.1",
                codeSystemName = "LOINC STATIC"
            };
            // The template is appended, not replaced, so every extra call to SetUpL2 would add a
            // duplicate.
            templates.Add(new GP2GP.Utility.Template() { oid = SEC_TEMPLATE });
        }
        #endregion local methods
    }
}
