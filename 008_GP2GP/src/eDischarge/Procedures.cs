/*
 * Holds the discharge summary's procedures section. Construction sets a fixed LOINC section code,
 * title and template OID. The XElement constructor then reads each entry element into a
 * ProcedureItem kept in the inherited item list, and adds each item's errors to the section's
 * errors. getDisplayText later turns those items into an XHTML table of code, dates and
 * description.
 */
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using GP2GP.Utility;

namespace eDischarge {
    /// <summary>
    /// NZ eDischarge Clinical Document Architecture (PtEvtSummary) per the specification:
    /// Ministry of Health (NZ) HISO 10094.3 Discharge Event Summary Standard (May 2013) v1.1
    /// Section: Procedures (MANDATORY, can be empty. Optional if there are no entries)
    /// </summary>
    public sealed class Procedures : Level3Section {
        // Constants
        internal const string SEC_CODE = "47519-4";  //List of the patient procedures performed during the patient's stay.
        /// <summary>
        /// Added to the inherited templates list by SetUpL3 as an opaque identifier.
        /// </summary>
        internal const string SEC_TEMPLATE = "2.16.840.1.113883.2.18.7.3.13";
        internal const string SEC_TITLE = "Procedures";

        /// <summary>
        /// Builds an empty section in code: its identity is set but it has no items, so
        /// getDisplayText yields a header row over an empty tbody.
        /// </summary>
        public Procedures() {
            SetUpL3();
        }

        // Full rendering constructor
        public Procedures(XElement xSection)
            : base() {
            // Identity is set before Parse, so a section read from XML keeps the fixed title and
            // code even when the source has no entries.
            SetUpL3();
            Parse(xSection);
        }

        private void SetUpL3() {
            // Infrastructure
            title = SEC_TITLE;
            sectionCode = new Code {
                code = SEC_CODE,
                displayName = SEC_TITLE,
                codeSystem = GP2GP.Constants.LOINC,
                codeSystemName = "LOINC STATIC"
            };
            // SetUpL3 runs once per constructor, so each instance holds this OID once.
            templates.Add(new Template { oid = SEC_TEMPLATE });
        }

        // Methods
        public override void Parse(XElement xSection) {
            // Only direct entry children in the inherited namespace are read; deeper or
            // differently namespaced entries are skipped.
            IEnumerable<XElement> procItem = from entry in xSection.Elements(ns + "entry")
                                        select entry;
            foreach (XElement e in procItem) {
                // Each entry is expected to wrap a procedure element, and that child is what the
                // ProcedureItem constructor receives.
                ProcedureItem proc = new ProcedureItem(e.Element(ns + "procedure"));
                _items.Add(proc);
                // Errors are copied in entry order, and a procedure with errors is still kept in
                // the item list.
                _errors.AddRange(proc.errors);
            }
        }
        internal override XElement getDisplayText(XNamespace ns) {
            // Generates XHTML <table> element from a list of Procedures
            List<ProcedureItem> procList = new List<ProcedureItem>();
            // The foreach casts each stored item to ProcedureItem so the table can read code,
            // dates and description.
            foreach (ProcedureItem proc in this.items) {
                procList.Add(proc);
            }
            // The ns parameter hides the inherited namespace used by Parse, so the caller chooses
            // the output namespace. Two procedures give one thead row plus two tbody rows.
            XElement xTable = new XElement(ns + "table",
                                    new XElement(ns + "thead",
                                        new XElement(ns + "tr",
                                            new XElement(ns + "th", "Code"),
                                            new XElement(ns + "th", "Date(s)"),
                                            new XElement(ns + "th", "Description")
                                        )
                                    ),
                                    new XElement(ns + "tbody",
                                        from item in procList
                                        select new XElement(ns + "tr",
                                                    new XElement(ns + "td", item.code.display),
                                                    new XElement(ns + "td", ExtensionMethods.dateDisplayFormatter(item.startDate, item.endDate)),
                                                    new XElement(ns + "td", item.description)
                                        )
                                    )
            );
            return xTable;
        }
    }
}
