/*
 * Medications is the level 3 section for medication entries. It has a fixed title, LOINC code and
 * template. Parse builds one MedicationItem from each entry's substanceAdministration and copies
 * that item's errors straight away. getDisplayText renders the items as an eight-column narrative
 * table for display. displaySupply formats the supply column.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using GP2GP;
using GP2GP.Utility;

namespace eDischarge
{
    public sealed class Medications : Level3Section
    {
        internal const String SEC_CODE = "18605-6";
        internal const String SEC_TEMPLATE = "2.16.840.1.113883.2.18.7.3.11";
        internal const String SEC_TITLE = "Medications";
        public Medications()
        {
            SetUpL3();
        }
        /// <summary>
        /// SetUpL3 runs first so the fixed code and template are in place before any entries are
        /// parsed.
        /// </summary>
        public Medications(XElement xSection) {
            SetUpL3();
            Parse(xSection);
        }
        private void SetUpL3() {
            title = SEC_TITLE;
            sectionCode = new Code {
                    code = SEC_CODE, displayName = SEC_TITLE,
                    codeSystem = "2.16.840.1.113883.6.1", codeSystemName = "LOINC STATIC"
                };
            templates.Add(new Template{oid = SEC_TEMPLATE});
        }
        public override void Parse(XElement xSection) {
            // An entry without substanceAdministration passes null to the MedicationItem
            // constructor. Errors are gathered here at parse time, not during Validate.
            foreach (XElement xItem in xSection.Elements(ns + "entry")) {
                MedicationItem item = new MedicationItem(xItem.Element(ns + "substanceAdministration"));
                _items.Add(item);
                _errors.AddRange(item.errors);
            }
        }
        internal override XElement getDisplayText(XNamespace ns) {
            // The foreach casts each item to MedicationItem, so any other Level3Entry in items
            // would throw an InvalidCastException.
            List<MedicationItem> itemsL = new List<MedicationItem>();
            foreach (MedicationItem item in this.items) {
                itemsL.Add(item);
            }
            XElement element = new XElement(ns + "table",
                new XElement(ns + "thead",
                    new XElement(ns + "tr",
                        new XElement(ns + "th","Code"),
                        new XElement(ns + "th","Name"),
                        new XElement(ns + "th","Instructions"),
                        new XElement(ns + "th","Dates"),
                        new XElement(ns + "th","Supply"),
                        new XElement(ns + "th","Close Control"),
                        new XElement(ns + "th","Status"),
                        new XElement(ns + "th","Comment")
                    )
                ),
                new XElement(ns + "tbody", from entry in itemsL
                                            select new XElement(ns + "tr",
                                                new XElement(ns + "td", entry.code.display),
                                                new XElement(ns + "td", entry.description),
                                                new XElement(ns + "td", entry.instructions),
                                                new XElement(ns + "td", entry.startDate.dateDisplayFormatter(entry.endDate)),
                                                new XElement(ns + "td", displaySupply(entry.supply)),
                                                new XElement(ns + "td", entry.closeControl ? "yes":"no"),
                                                new XElement(ns + "td", entry.status.ToString()),
                                                new XElement(ns + "td", entry.statusComment)
                                                )
                            )
                        );
            return element;
        }
        /// <summary>
        /// A quantity of zero or less gives an empty cell. For example, 28 with unit "tablet" gives
        /// "28 tablet", and 28 with an empty unit trims "28 " to "28".
        /// </summary>
        private String displaySupply(Supply supply) {
            String display = string.Empty;
            if (supply.quantity > 0) {
                display = (supply.quantity.ToString() + " " + supply.unit).Trim();
            }
            return display;
        }
    }
}
