/*
 * Defines the Significant Results section. Both constructors fix its title, LOINC section code and
 * template through SetUpL2. The XML constructor then passes the element to the inherited Parse.
 */
using System.Xml.Linq;
using GP2GP.Utility;

namespace eDischarge
{
    public sealed class SignificantResults : Level2Section
    {
        internal const string SEC_CODE = "30954-2";
        internal const string SEC_TEMPLATE = "2.16.840.1.113883.2.18.7.3.16";
        internal const string SEC_TITLE = "Significant Results";

        public SignificantResults()
        {
            SetUpL2();
        }

        public SignificantResults(XElement xSection)
        {
            SetUpL2();
            Parse(xSection);
        }

        private void SetUpL2()
        {
            title = SEC_TITLE;
            // The display name reuses the section title, so the two always match.
            sectionCode = new Code() { code = SEC_CODE, displayName = SEC_TITLE, codeSystem = "2.16.840.1.113883.6.1", codeSystemName = "LOINC STATIC" };
            // Add appends, so the template goes on once for each object constructed.
            templates.Add(new Template() { oid = SEC_TEMPLATE });
        }
    }
}
