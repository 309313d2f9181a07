/*
 * Builds and reads the prescribing-activity section. Parsing turns each child "entry" element into
 * a PrescriptionItem. AddItem instead rejects any item whose local validation reports errors.
 * Render returns null when there are no items. Otherwise it produces a narrative block with one
 * table per item, ordered by sequenceNumber, followed by that item's dispense table and a spacer
 * paragraph, plus one coded entry per item in list order. The row helpers return null for values
 * that should be hidden; LINQ to XML ignores null content, so those rows simply do not appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Collections;
using System.Collections.ObjectModel;
using GP2GP;
using GP2GP.Utility;

namespace ePrescribing
{
    public sealed class Prescription : Section, IRender
    {
        internal const string SECTION_TEMPLATE = "2.16.840.1.113883.2.18.7.22";
        internal const string SECTION_CODE_DISPLAY_NAME = "History of medication use";
        internal const string SECTION_CODE = "10160-0";
        internal const string SECTION_TITLE = "Prescribing Activity";

        internal const string ENTRY_TEMPLATE = "2.16.840.1.113883.2.18.7.22.1";

        /// <summary>
        /// Items are kept in insertion order. Entries are rendered in this order, while the
        /// narrative text is sorted by sequenceNumber.
        /// </summary>
        internal List<PrescriptionItem> _items = new List<PrescriptionItem>();

        /// <summary>
        /// Each call wraps the live list in a new read-only view, so later additions show through.
        /// itemsArray instead copies the list at the moment of the call.
        /// </summary>
        public ReadOnlyCollection<PrescriptionItem> items { get { return new ReadOnlyCollection<PrescriptionItem>(_items); } }
        public ArrayList itemsArray { get { return new ArrayList(_items); } }
        
        /// <summary>
        /// Creates a new prescription
        /// </summary>
        public Prescription()
        {
            SetUp();
        }
        /// <summary>
        /// Parses an exisitng prescription
        /// </summary>
        /// <param name="xPscript">An xml element for the prescription</param>
        public Prescription(XElement xPscript)
        {
            SetUp();
            Parse(xPscript);
        }

        private void SetUp()
        {
            sectionCode = new GP2GP.Utility.Code
            {
                code = SECTION_CODE,
                displayName = SECTION_CODE_DISPLAY_NAME,
                codeSystem = "2.16.840.1.113883.6.1", //LOINC
                codeSystemName = "LOINC STATIC"
            };
            templates.Add(new GP2GP.Utility.Template
            {
                oid = SECTION_TEMPLATE
            });
        }
        /// <summary>
        /// Parses an existing prescription
        /// </summary>
        /// <param name="xSection">An xml element containting the prescription</param>
        public override void Parse(XElement xSection)
        {
            PrescriptionItem pItem;
            // Each item's errors are copied into the section's errors here, at parse time. A later
            // Validate clears them and rebuilds them.
            foreach (XElement xItem in xSection.Elements(ns + "entry"))
            {
                pItem = new PrescriptionItem(xItem.Element(ns + "substanceAdministration"));
                _items.Add(pItem);
                _errors.AddRange(pItem.errors);
            }
        }
        /// <summary>
        /// Adds a item to the prescription
        /// </summary>
        /// <param name="item">The prescription item</param>
        public void AddItem(PrescriptionItem item)
        {
            // Items with any local validation message are refused with an exception, so _items
            // holds only items that passed localValidate when they were added.
            string allErrors = item.localValidate().showAll();
            if (!string.IsNullOrEmpty(allErrors))
            { throw new Exception(allErrors); }

            _items.Add(item);
        }

        /// <summary>
        /// Renders to an xml element
        /// </summary>
        /// <returns>The rendered prescription as an xml element</returns>
        public override XElement Render(XNamespace ns)
        {
            XElement xPrescribingSection = null;

            // With no items the method returns null, and the caller gets no section at all.
            if (_items.Count > 0)
            {
                voRender voR = new voRender();
                voR.text = getList(ns);
                voR.title = SECTION_TITLE;
                voR.entries = getEntries(ns);

                xPrescribingSection = BaseRender(voR);
            }

            return xPrescribingSection;
        }

        private XElement getList(XNamespace ns)
        {
            XElement xList = new XElement(ns + "text");

            // OrderBy is stable, so items that share a sequence number keep their insertion order.
            foreach (PrescriptionItem rItem in _items.OrderBy(item => item.sequenceNumber))
            {
                // Optional rows come from the get*Property helpers and may be null. For example, a
                // doseFrequencyPerDay of 0 gives no row, while 3 gives the row "Dose Frequency
                // (per day):" with the value "3".
                XElement xItem = new XElement(ns + "table",
                    new XElement(ns + "tbody",
                        new XElement(ns + "tr", new XElement(ns + "th", "Item No:"), new XElement(ns + "td", rItem.sequenceNumber.ToString())),
                        new XElement(ns + "tr", new XElement(ns + "th", "Prescribed On:"), new XElement(ns + "td", rItem.prescriptionDate.ToString("dd/MM/yyyy"))),
                        new XElement(ns + "tr", new XElement(ns + "th", "Drug:"), new XElement(ns + "td", getTextFromDrugCode(rItem.code))),
                        new XElement(ns + "tr", new XElement(ns + "th", "Category:"), new XElement(ns + "td", rItem.category)),
                        getStringProperty("Extemporaneous", rItem.extemporaneousDescription),
                        new XElement(ns + "tr", new XElement(ns + "th", "Patient Instructions:"), new XElement(ns + "td", rItem.patientInstructions)),
                        getDoubleProperty("Dose Quantity", rItem.doseQuantity),
                        getIntegerProperty("Dose Frequency (per day)", rItem.doseFrequencyPerDay),
                        new XElement(ns + "tr", new XElement(ns + "th", "Route:"), new XElement(ns + "td", rItem.routeCode.getTextFromCode())),
                        new XElement(ns + "tr", new XElement(ns + "th", "Administration Unit:"), new XElement(ns + "td", rItem.administrationUnit.getTextFromCode())),
                        new XElement(ns + "tr", new XElement(ns + "th", "Supply:"), new XElement(ns + "td", rItem.supply.quantity.ToString() + " " + rItem.supply.unit)),
                        getStringProperty("Supply Period", rItem.supplyPeriod),
                        getIntegerProperty("Repeat Interval (days)", rItem.repeatInterval),
                        new XElement(ns + "tr", new XElement(ns + "th", "Repeats Prescribed:"), new XElement(ns + "td", rItem.repeatNumber.ToString())),
                        new XElement(ns + "tr", new XElement(ns + "th", "Prescriber:"), new XElement(ns + "td", rItem.prescriber.name.fullName)),
                        new XElement(ns + "tr", new XElement(ns + "th", "Prescriber Organisation:"), new XElement(ns + "td", rItem.prescriber.organisationName)),
                        new XElement(ns + "tr", new XElement(ns + "th", "Prescriber Provider Type:"), new XElement(ns + "td", rItem.prescriberProviderType.ToString())),
                        new XElement(ns + "tr", new XElement(ns + "th", "Prescriber NZ Registration No:"), new XElement(ns + "td", rItem.prescriberNzRegistrationNo)),
                        new XElement(ns + "tr", new XElement(ns + "th", "Prescribing Reason:"), new XElement(ns + "td", rItem.prescribingReason)),
                        new XElement(ns + "tr", new XElement(ns + "th", "Prescriber's Comments:"), new XElement(ns + "td", rItem.prescribersComment)),
                        new XElement(ns + "tr", new XElement(ns + "th", "Brand Substitution OK?"), new XElement(ns + "td", rItem.brandSubstitutionOk ? "yes" : "no")),
                        new XElement(ns + "tr", new XElement(ns + "th", "Use Generic Name?"), new XElement(ns + "td", rItem.useGenericName ? "yes" : "no")),
                        new XElement(ns + "tr", new XElement(ns + "th", "Unusual Quantity?"), new XElement(ns + "td", rItem.unusualQuantity ? "yes" : "no")),
                        new XElement(ns + "tr", new XElement(ns + "th", "Long Term?"), new XElement(ns + "td", rItem.longTermIndicator ? "yes" : "no")),
                        new XElement(ns + "tr", new XElement(ns + "th", "Patient View Consent?"), new XElement(ns + "td", rItem.patientViewConsent ? "yes" : "no")),
                        new XElement(ns + "tr", new XElement(ns + "th", "Private Item?"), new XElement(ns + "td", rItem.privateItem ? "yes" : "no")),
                        new XElement(ns + "tr", new XElement(ns + "th", "Referrred Item?"), new XElement(ns + "td", rItem.referred ? "yes" : "no")),
                        getStringProperty("Cancellation Reason", rItem.cancellationReason),
                        getEndorsements(rItem),
                        new XElement(ns + "tr", new XElement(ns + "th", "Item Status:"), new XElement(ns + "td", rItem.itemStatus.ToString().Replace("_", " ")))));
                      
                // The dispense table follows its own prescription table, or nothing is added when
                // getDispenseText returns null.
                xList.Add(xItem);
                xList.Add(getDispenseText(rItem));
  
                //! spacer extra paragraph
                xList.Add(new XElement(ns + "paragraph"));
            }
            return xList;
        }

        private XElement getEndorsements(PrescriptionItem pItem)
        {
            XElement xEndorsements = null;

            // A row is produced only when the item has endorsements. It holds one header cell
            // followed by one data cell per endorsement, so it can have more cells than the other
            // rows.
            if (pItem.endorsements.Count > 0)
            {
                xEndorsements = new XElement(ns + "tr",
                    new XElement(ns + "th", "Endorsements:"),
                        pItem.endorsements.Select(end => getEndorsementText(end)));
            }

            return xEndorsements;
        }

        private XElement getEndorsementText(Endorsement end)
        {
            // For type "X", identifier "A1" and a set expiry, the text reads "Type: X :
            // Identifier: A1 : Expires: " followed by the day/month/year date. The identifier part
            // is omitted when it is empty, and the expiry part is omitted when expiryDate is
            // DateTime.MinValue.
            string txt = "Type: " + end.type;
            if (!string.IsNullOrEmpty(end.identifier))
            {
                txt += " : Identifier: " + end.identifier;
            }
            if (end.expiryDate > DateTime.MinValue)
            {
                txt += " : Expires: " + end.expiryDate.ToString("dd/MM/yyyy");
            }
            XElement xText = new XElement(ns + "td", txt);
            return xText;
        }

        private XElement getDispenseText(PrescriptionItem pItem)
        {
            XElement xTable = null;
            // Without dispenses the method returns null. Otherwise the rows are listed in
            // supplyNumber order, not in the order the dispenses are stored.
            if (pItem.dispenseTotal > 0)
            {
                xTable = new XElement(ns + "table",
                    new XElement(ns + "thead",
                        new XElement(ns + "tr",
                            new XElement(ns + "th", "Dispensed On"),
                            new XElement(ns + "th", "Drug"),
                            new XElement(ns + "th", "Extemp."),
                            new XElement(ns + "th", "Instructions"),
                            new XElement(ns + "th", "Quantity"),
                            new XElement(ns + "th", "Unit"),
                            new XElement(ns + "th", "Supply No"),
                            new XElement(ns + "th", "Dispenser"),
                            new XElement(ns + "th", "Dispenser Org"),
                            new XElement(ns + "th", "Pharmacy Notes"))),
                    new XElement(ns + "tbody",
                        pItem.dispenses.OrderBy(dispense => dispense.supplyNumber)
                                .Select(disp => new XElement(ns + "tr",
                                  new XElement(ns + "td", disp.dispenseDate.ToString("dd/MM/yyyy")),
                                  new XElement(ns + "td", getTextFromDrugCode(disp.code)),
                                  new XElement(ns + "td", disp.extemporaneousDescription),
                                  new XElement(ns + "td", disp.patientInstructions),
                                  new XElement(ns + "td", disp.supply.quantity.ToString()),
                                  new XElement(ns + "td", disp.supply.unit),
                                  new XElement(ns + "td", disp.supplyNumber.ToString()),
                                  new XElement(ns + "td", disp.dispenser.name.fullName),
                                  new XElement(ns + "td", disp.dispenser.organisationName),
                                  new XElement(ns + "td", disp.pharmacyNotes))))
                    );
            }
            return xTable;
        }

        private XElement getIntegerProperty(string pName, int pValue)
        {
            XElement xElement = null;
            // Zero and negative values are both treated as absent, and no row is produced.
            if (pValue > 0)
            {
                xElement = new XElement(ns + "tr",
                        new XElement(ns + "th", pName + ":"),
                        new XElement(ns + "td", pValue.ToString()));
            }
            return xElement;
        }

        private XElement getDoubleProperty(string pName, double pValue)
        {
            XElement xElement = null;
            // A value that is NaN also fails this comparison, so it is hidden like zero.
            if (pValue > 0)
            {
                xElement = new XElement(ns + "tr",
                       new XElement(ns + "th", pName + ":"),
                       new XElement(ns + "td", pValue.ToString()));
            }
            return xElement;
        }

        private XElement getStringProperty(string pName, string pValue)
        {
            XElement xElement = null;
            if (!string.IsNullOrEmpty(pValue))
            {
                // Empty and null strings produce no row.
                xElement = new XElement(ns + "tr",
                       new XElement(ns + "th", pName + ":"),
                       new XElement(ns + "td", pValue));
            }
            return xElement;
        }

        private IEnumerable getEntries(XNamespace ns)
        {
            // This query is lazy, so renderSingleItem runs for each item only when the sequence is
            // enumerated. Every item is wrapped in an "entry" element that carries the entry
            // template id.
            IEnumerable<XElement> result = _items.Select(item => new XElement(ns + "entry",
                    new XElement(ns + "templateId", new XAttribute("root", ENTRY_TEMPLATE)),
                        item.renderSingleItem()));
            return result;
        }

        private string getTextFromDrugCode(GP2GP.Utility.Code dc)
        {
            string result = string.Empty;
            if (dc != null)
            {
                // The fallback order is the code's displayName, then its originalText, then the
                // first translation's displayName, then that translation's originalText. A null
                // code gives an empty string.
                result = string.IsNullOrEmpty(dc.displayName) ? dc.originalText : dc.displayName;
                if (string.IsNullOrEmpty(result) && dc.translations.Count > 0)
                {
                    result = string.IsNullOrEmpty(dc.translations[0].displayName) ? dc.translations[0].originalText : dc.translations[0].displayName;
                }
            }
            return result;
        }
        #region Validate
        
        /// <summary>
        /// Validates this prescription and all of its items against the GP2GP specification for prescribing.
        /// Adds all found erros to the errors collection
        /// </summary>
        public override void Validate()
        {
            // The errors are cleared before the base and item checks run, so repeated calls do not
            // accumulate the messages added here.
            _errors.Clear();
            base.Validate();
            // Items are validated in sequenceNumber order, so their messages appear in that order
            // after any errors that the base check recorded.
            foreach (PrescriptionItem item in _items.OrderBy(item => item.sequenceNumber))
            {
                item.Validate();
                _errors.AddRange(item.errors);
            }
        }
        #endregion
    }
}
