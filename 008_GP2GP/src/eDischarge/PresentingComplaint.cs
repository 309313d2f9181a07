/*
 * Defines the Presenting Complaint level-2 section, giving it a fixed title, LOINC section code
 * and template id whether it is constructed empty or from a parsed section element.
 */
using System.Xml.Linq;
using GP2GP.Utility;



namespace eDischarge
{
    public sealed class PresentingComplaint : Level2Section
    {
        internal const string SEC_CODE = "46239-0";
        internal const string SEC_TEMPLATE = "2.16.840.1.113883.2.18.7.3.6";
        internal const string SEC_TITLE = "Presenting Complaint";

        public PresentingComplaint()
        {
            SetUpL2();

        }

        public PresentingComplaint(XElement xSection)
        {
            SetUpL2();

            // SetUpL2 runs before Parse, so the fixed title, code and template are set before the
            // section element is read.
            Parse(xSection);
        }

        void SetUpL2()
        {
            title = SEC_TITLE;
            sectionCode = new Code() { code = SEC_CODE, displayName = SEC_TITLE, codeSystem = "2.16.840.1.113883.6.1", codeSystemName = "LOINC STATIC" };
            templates.Add(new Template { oid = SEC_TEMPLATE });

        }
    }
}
