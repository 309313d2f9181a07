/*
 * DocumentChanges is a level 2 section whose title, LOINC section code and template oid are fixed
 * constants. All parsing, rendering and validation come from Level2Section.
 */
using System;
using System.Xml.Linq;
using GP2GP;
using GP2GP.Utility;

namespace eDischarge
{
    public sealed class DocumentChanges : Level2Section
    {
        internal const String SEC_CODE = "48767-8";
        internal const String SEC_TEMPLATE = "2.16.840.1.113883.2.18.7.2.25";
        internal const String SEC_TITLE = "Document Changes";
        public DocumentChanges(){
            SetUpL2();
        }
        /// <summary>
        /// SetUpL2 runs before Parse, so the fixed title and code are set whatever the parsed
        /// element contains.
        /// </summary>
        public DocumentChanges(XElement xSection) {
            SetUpL2();
            Parse(xSection);
        }
        /// <summary>
        /// Adds one template each time it runs; each constructor calls it exactly once.
        /// </summary>
        private void SetUpL2() {
            title = SEC_TITLE;
            sectionCode = new Code{
                    code = SEC_CODE, displayName = SEC_TITLE,
                    codeSystem = "2.16.840.1.113883.6.1", codeSystemName = "LOINC STATIC"
                };
            templates.Add(new Template{oid = SEC_TEMPLATE});
        }
    }
}
