/*
 * Defines the palliative care section as a Level2Section whose title, section code and single
 * template are fixed in SetUpL2, which runs before any parsing.
 */
using System.Xml.Linq;
using GP2GP.Utility;

namespace eDischarge
{
    public sealed class PalliativeCare : Level2Section
    {
        internal const string SEC_CODE = "42123-0";
        internal const string SEC_TEMPLATE = "2.16.840.1.113883.2.18.7.3.4";
        internal const string SEC_TITLE = "Palliative Care";

        public PalliativeCare()
        {
            SetUpL2();
        }

        public PalliativeCare(XElement xSection)
        {
            SetUpL2();
            // Runs after SetUpL2, so the fixed title, code and template are already in place when
            // the inherited Parse reads the section.
            Parse(xSection);
        }

        private void SetUpL2()
        {
            this.title = SEC_TITLE;

            sectionCode = new Code()
            {
                code = SEC_CODE,
                displayName = SEC_TITLE,
                codeSystem = "2.16.840.1.113883.6.1",
                codeSystemName = "LOINC STATIC"
            };

            templates.Add(new Template()
            {
                oid = SEC_TEMPLATE
            });
        }
    }
}
