/*
 * PlanOfCare is the level 3 section for planned care acts. It has a fixed title, LOINC code and
 * template. Parse builds one PlanOfCareItem from each entry's act element and copies its errors at
 * once. getDisplayText lays the items out as a six-column narrative table for display.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using GP2GP;
using GP2GP.Utility;

namespace eDischarge
{
    public sealed class PlanOfCare: Level3Section {
        internal const String SEC_CODE = "18664-3";
        internal const String SEC_TEMPLATE = "2.16.840.1.113883.2.18.7.3.14";
        internal const String SEC_TITLE = "Plan of Care";
        public PlanOfCare() {
            SetUpL3();
        }
        /// <summary>
        /// SetUpL3 runs first so the fixed section code and template are present before parsing.
        /// </summary>
        public PlanOfCare(XElement xSection) {
            SetUpL3();
            Parse(xSection);
        }
        private void SetUpL3() {
            title = SEC_TITLE;
            sectionCode = new Code{
                    code = SEC_CODE, displayName = SEC_TITLE,
                    codeSystem = "2.16.840.1.113883.6.1", codeSystemName = "LOINC STATIC"
                };
            templates.Add(new Template{oid = SEC_TEMPLATE});
        }
        /// <summary>
        /// Only direct entry children are read. An entry without an act passes null to the
        /// PlanOfCareItem constructor.
        /// </summary>
        public override void Parse(XElement xSection) {
            foreach (XElement xItem in xSection.Elements(ns + "entry")) {
                PlanOfCareItem item = new PlanOfCareItem(xItem.Element(ns + "act"));
                _items.Add(item);
                _errors.AddRange(item.errors);
            }
        }
        internal override XElement getDisplayText(XNamespace ns) {
            // Items are copied into a typed list so the query below can read PlanOfCareItem
            // members. The foreach cast throws InvalidCastException on any other item type.
            List<PlanOfCareItem> itemsL = new List<PlanOfCareItem>();
            foreach (PlanOfCareItem item in this.items) {
                itemsL.Add(item);
            }
            XElement element = new XElement(ns + "table",
                new XElement(ns + "thead",
                    new XElement(ns + "tr",
                        new XElement(ns + "th","Code"),
                        new XElement(ns + "th","Description"),
                        new XElement(ns + "th","Intended Use"),
                        new XElement(ns + "th","Performed By"),
                        new XElement(ns + "th","Date(s)"),
                        new XElement(ns + "th","Comment")
                    )
                ),
                new XElement(ns + "tbody", from entry in itemsL
                                            select new XElement(ns + "tr",
                                                new XElement(ns + "td", entry.code.display),
                                                new XElement(ns + "td", entry.description),
                                                new XElement(ns + "td", entry.intendedUse.ToString()),
                                                new XElement(ns + "td", entry.performedBy.name.fullName),
                                                new XElement(ns + "td", entry.startDate.dateDisplayFormatter(entry.endDate)),
                                                new XElement(ns + "td", entry.comment)
                                                )
                            )
                        );
            return element;
        }
    }
}
