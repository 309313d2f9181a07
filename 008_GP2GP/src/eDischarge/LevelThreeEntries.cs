/*
 * Defines two level-three discharge sections, discharge diagnoses and allergies, on the shared
 * Level3Section base. Each class sets its title, LOINC section code and template in SetUpL3. It
 * then parses the observation child of each entry into a typed item, copying that item's errors
 * into the section. It also builds a table of its items as the section's display text. The two
 * classes follow the same pattern and differ only in item type, constants and table columns.
 */
namespace eDischarge
{
	using System;
	using System.Xml.Linq;
	using System.Linq;
	using System.Collections.Generic;
	using GP2GP.Utility;


	#region eDischarge Section

    public sealed class DischargeDiagnoses : Level3Section
    {
        /// <summary>
        /// Section code, template and title; SetUpL3 also reuses the title as the code display
        /// name.
        /// </summary>
        internal const string SEC_CODE = "11535-2";
        internal const string SEC_TEMPLATE = "2.16.840.1.113883.2.18.7.3.7";
        internal const string SEC_TITLE = "Discharge Diagnoses";


        #region constructor overloads

        public DischargeDiagnoses()
        {
            SetUpL3();
        }

        /// <summary>
        /// SetUpL3 runs before Parse so the section code and template exist alongside the parsed
        /// items.
        /// </summary>
        public DischargeDiagnoses(XElement xSection)
        {
            SetUpL3();
            Parse(xSection);
        }

        #endregion

        #region set default fields
        private void SetUpL3()
        {

            title = SEC_TITLE;

            sectionCode = new Code
            {
                code = SEC_CODE,
                displayName = SEC_TITLE,
                codeSystem = "2.16.840.1.113883.6.1",
                codeSystemName = "LOINC STATIC"
            };

            templates.Add(new Template { oid = SEC_TEMPLATE });
        }
        #endregion
    
        #region Parse Section

        /// <summary>
        /// Appends to _items without clearing. An entry without an observation child passes null to
        /// the item constructor. Item errors are copied now, so later changes to an item do not
        /// show in the section's errors.
        /// </summary>
        public override void Parse(XElement xSection)
        {          
            XNamespace Ns = ns;

            foreach (XElement e in xSection.Elements(Ns + "entry"))
            {
                DischargeDiagnosisItem ddi = new DischargeDiagnosisItem(e.Element(Ns + "observation"));
                _items.Add(ddi);
                _errors.AddRange(ddi.errors);
                    
            }

        }

        #endregion

        #region getDisplayText

        /// <summary>
        /// The foreach casts each stored item to DischargeDiagnosisItem, so another item type in
        /// the list throws InvalidCastException. Rows keep list order.
        /// </summary>
        internal override XElement getDisplayText(XNamespace ns)
        {

            List<DischargeDiagnosisItem> items = new List<DischargeDiagnosisItem>();
            foreach (DischargeDiagnosisItem entry in this.items)
            {
                items.Add(entry);
            }

            XElement table = new XElement(ns + "table",
                new XElement(ns + "thead",
                    new XElement(ns + "tr",
                        new XElement(ns + "th", "Code"),
                        new XElement(ns + "th", "Type"),
                        new XElement(ns + "th", "Date(s)"),
                        new XElement(ns + "th", "Description"),
                        new XElement(ns + "th", "Diagnosed By"))),
                new XElement(ns + "tbody",
                     from entry in items
                     select new XElement(ns + "tr",
                            new XElement(ns + "td", entry.code.display),
                            new XElement(ns + "td", entry.primaryDiagnosis ? "Primary" : "Secondary"),
                            new XElement(ns + "td", entry.startDate.dateDisplayFormatter(entry.endDate)),
                            new XElement(ns + "td", entry.description),
                            new XElement(ns + "td", entry.diagnosedBy.name.fullName)

                     )));

            return table;

        }
        #endregion

    }
    public sealed class Allergies : Level3Section
    {
        internal const string SEC_CODE = "48765-2";
        internal const string SEC_TEMPLATE = "2.16.840.1.113883.2.18.7.3.15";
        internal const string SEC_TITLE = "Allergies";

        
         #region constructor overloads

        public Allergies()
        {
            SetUpL3();
        }

        /// <summary>
        /// SetUpL3 runs before Parse so the section code and template exist alongside the parsed
        /// items.
        /// </summary>
        public Allergies(XElement xSection)
        {
            SetUpL3();
            Parse(xSection);
        }

        #endregion

        #region set default fields
        private void SetUpL3()
        {
            title = SEC_TITLE;

            sectionCode = new Code
            {
                code = SEC_CODE,
                displayName = SEC_TITLE,
                codeSystem = "2.16.840.1.113883.6.1",
                codeSystemName = "LOINC STATIC"
            };

            templates.Add(new Template { oid = SEC_TEMPLATE });
        }
        #endregion

        #region Parse Section

        /// <summary>
        /// Same flow as the diagnoses parse: each entry's observation becomes an AllergyItem, and
        /// its errors are copied in at parse time.
        /// </summary>
        public override void Parse(XElement xSection)
        {
            XNamespace Ns = ns;

            foreach (XElement e in xSection.Elements(Ns + "entry"))
            {               
                AllergyItem ai = new AllergyItem(e.Element(Ns + "observation"));
                _items.Add(ai);
                _errors.AddRange(ai.errors);
            }   

        }

        #endregion

        #region getDisplayText

        /// <summary>
        /// Every stored item must be an AllergyItem for the cast in the foreach. Each coded column
        /// shows the display text, so allergyType, allergen and reaction must be non-null.
        /// </summary>
        internal override XElement getDisplayText(XNamespace ns)
        {

            List<AllergyItem> items = new List<AllergyItem>();
            foreach (AllergyItem entry in this.items)
            {
                items.Add(entry);
            }

            XElement table = new XElement(ns + "table",
                new XElement(ns + "thead",
                    new XElement(ns + "tr",
                        new XElement(ns + "th", "Type"),
                        new XElement(ns + "th", "Date(s)"),
                        new XElement(ns + "th", "Allergen"),
                        new XElement(ns + "th", "Reaction"),                        
                        new XElement(ns + "th", "Description"))),
                new XElement(ns + "tbody",
                     from entry in items
                     select new XElement(ns + "tr",
                            new XElement(ns + "td", entry.allergyType.display),
                            new XElement(ns + "td", entry.startDate.dateDisplayFormatter(entry.endDate)),
                            new XElement(ns + "td", entry.allergen.display),
                            new XElement(ns + "td", entry.reaction.display),
                            new XElement(ns + "td", entry.description)

                     )));

            return table;

        }
        #endregion

    }

#endregion
}
