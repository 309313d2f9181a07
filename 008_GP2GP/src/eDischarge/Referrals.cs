/*
 * Holds the discharge summary's referrals section, built the same way as the other level 3
 * sections. Construction fixes the LOINC code, title and template OID. Parsing wraps each entry's
 * act element in a ReferralItem and collects that item's errors. getDisplayText renders the items
 * as a two-column XHTML table.
 */
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using GP2GP.Utility;

namespace eDischarge {
    /// <summary>
    /// Referrals section of the discharge document
    /// NOTE: Mandatory section that may have no entries
    /// </summary>
    public sealed class Referrals : Level3Section {
        // Constants
        internal const string SEC_CODE = "34140-4";  //Referrals at Discharge
        /// <summary>
        /// Added once per instance to the inherited templates list by SetUpL3.
        /// </summary>
        internal const string SEC_TEMPLATE = "2.16.840.1.113883.2.18.7.3.10";
        internal const string SEC_TITLE = "Referrals";

        public Referrals() {
            SetUpL3();
        }

        // Full rendering constructor
        public Referrals(XElement xSection)
            : base() {
            // Identity comes first so that a parsed section carries the fixed code and title even
            // with zero entries.
            SetUpL3();
            Parse(xSection);
        }
        private void SetUpL3() {
            // Infrastructure
            title = SEC_TITLE;
            // Section code and display name both reuse the constants above, so the code's
            // displayName always matches the title.
            sectionCode = new Code { code = SEC_CODE, displayName = SEC_TITLE, codeSystem = GP2GP.Constants.LOINC, codeSystemName = "LOINC STATIC" };
            templates.Add(new Template { oid = SEC_TEMPLATE });
        }

        // Methods
        public override void Parse(XElement xSection) {
            // Only direct entry children in the inherited namespace count.
            IEnumerable<XElement> subAct = from entry in xSection.Elements(ns + "entry")
                                           select entry;
            foreach (XElement e in subAct) {
                // Referral entries wrap an act element rather than a procedure, so the act child
                // is passed to ReferralItem.
                ReferralItem refItem = new ReferralItem(e.Element(ns + "act"));
                _items.Add(refItem);
                // Item errors join the section's list, and the item is kept regardless of its
                // errors.
                _errors.AddRange(refItem.errors);
            }
        }
        // Method to convert the section into text suitable for inclusion in the NarrativeText entry XHTML
        internal override XElement getDisplayText(XNamespace ns) {
            // Generates XHTML <table> element from a list of Referrals
            List<ReferralItem> referralList = new List<ReferralItem>();
            // Each stored item is cast to ReferralItem to reach its code and description.
            foreach (ReferralItem refItem in this.items) {
                referralList.Add(refItem);
            }
            // With no referrals, the tbody is empty but the header row still appears.
            XElement xTable = new XElement(ns + "table",
                                        new XElement(ns + "thead",
                                            new XElement(ns + "tr",
                                                new XElement(ns + "th", "Code"),
                                                new XElement(ns + "th", "Description")
                                            )
                                        ),
                                        new XElement(ns + "tbody",
                                            from item in referralList
                                            select new XElement(ns + "tr",
                                                new XElement(ns + "td", item.code.display),
                                                new XElement(ns + "td", item.description)
                                            )
                                        )
            );
            return xTable;
        }
    }
}
