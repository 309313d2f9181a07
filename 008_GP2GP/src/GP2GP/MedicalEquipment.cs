using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Xml.Linq;

using MimeExport;

using GP2GP.Utility;
using GP2GP.Rendering;

namespace GP2GP
{
    /// <summary>
    /// Medical equipment section. Parse reads items back from the rows of the section's text table,
    /// not from coded entries.
    /// </summary>
    public class MedicalEquipment : Section, IRender
    {

        List<MedicalEquipmentItem> _equipmentItems = new List<MedicalEquipmentItem>();

        /// <summary>
        /// Returns a cast collection of equipment items
        /// </summary>
        public ReadOnlyCollection<MedicalEquipmentItem> equipmentItems
        {
            get
            {
                // The wrapper is read-only over the live list; items are added only through
                // AddEquipmentItem.
                return new ReadOnlyCollection<MedicalEquipmentItem>(_equipmentItems);
            }
        }

        /// <summary>
        /// Returns an array of equipment items
        /// </summary>
        public ArrayList MedicalEquipmentItemArray
        {
            // The ArrayList is a shallow copy of the item list.
            get { return new ArrayList(_equipmentItems); }
        }

        /// <summary>
        /// Appends a new MedicalEquipment item to the collection
        /// </summary>
        /// <param name="equipmentItem"></param>
        public void AddEquipmentItem(MedicalEquipmentItem equipmentItem)
        {
            _equipmentItems.Add(equipmentItem);
        }

        /// <summary>
        /// Returns the sample list for the Medical Equipment section
        /// </summary>
        /// <returns></returns>
        public override Dictionary<int, string> getSampleList()
        {
            // Only one sample is offered, with key 1.
            return new Dictionary<int, string>(){
                {1,"Single Equipment Item"}
             };
        }

        /// <summary>
        /// Loads a sample identified by the int
        /// </summary>
        /// <param name="sampleId"></param>
        /// <returns></returns>
        public override XElement getSample(int sampleId)
        {
            // The sample is appended to this section's own items and every call appends another,
            // so the rendered table grows with each call. sampleId is not read.
            MedicalEquipmentItem e = new MedicalEquipmentItem();
            e.supplyDevice = "Total Hip Replacement Prosthesis";
            e.dateSupplied = "2009";
            AddEquipmentItem(e);

            return Render(ns);
        }

        void setup()
        {
            sectionCode = new Code()
            {
                code = "46264-8",
                displayName = "Medical Equipment",
                codeSystem = "2.16.840.1.113883.6.1",
                codeSystemName = "LOINC STATIC"
            };
            templates.Add(new Template() { oid ="2.16.840.1.113883.2.18.7.2.15" });
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public MedicalEquipment()
        {
            setup();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xWarnings"></param>
        public MedicalEquipment(XElement xWarnings)
        {
            setup();
        }

        /// <summary>
        /// Used to parse in the equipment items
        /// Note that this is a section level parse
        /// </summary>
        /// <param name="xEquipment"></param>
        public override void Parse(XElement xEquipment)
        {
            // this is a 1.0 section
            sectionText = xEquipment.Element(ns + "text").Element(ns + "table");
            // Now loop through all of the rows to create individual equipment items
            foreach (var medical_equipment in sectionText.Elements(ns + "tbody").Elements(ns + "tr"))
            {
                MedicalEquipmentItem equips = new MedicalEquipmentItem();
                // Columns are counted from 1: the first td is the supply or device, the second is
                // the date supplied, and any further cells are ignored.
                int colCount = 1;

                // go through the columns
                foreach (var data in medical_equipment.Elements(ns + "td"))
                {
                    // If reading the cell fails, the field gets an empty string rather than
                    // stopping the row.
                    string entryString = string.Empty;
                    try
                    {
                        entryString = data.Value.ToString();
                    }
                    catch
                    {
                    }

                    // now setup the entries
                    if (colCount == 1)
                    {
                        equips.supplyDevice = entryString;
                    }
                    else if (colCount == 2)
                    {
                        equips.dateSupplied = entryString;
                    }

                    // increment the column count
                    colCount++;
                }

                // add the entries
                AddEquipmentItem(equips);
            }



        }

        /// <summary>
        /// returns a <<Medical Equipment Horizontal Table>> if the XML is valid
        /// </summary>
        /// <param name="ns"></param>
        /// <returns>XElement structured according to the document schema</returns>
        public override XElement Render(XNamespace ns)
        {
            // No items renders as null.
            if (_equipmentItems.Count == 0) return null;
            voRender vr = new voRender();
            vr.text = getText(ns);
            vr.title = "Medical Equipment";
            // sectionText is replaced by the table just built, so it matches what was rendered.
            sectionText = vr.text;
            return BaseRender(vr);
        }

        public XElement getText(XNamespace ns)
        {

            // Column order (device, then date) matches what Parse reads, so a rendered table
            // parses back into the same items.
            var xTable = new XElement(ns + "table",
                        new XElement(ns + "thead",
                                new XElement(ns + "tr",
                                    new XElement(ns + "th", "Supply/Device"),
                                    new XElement(ns + "th", "Date Supplied"))),
                                new XElement(ns + "tbody",
                                    _equipmentItems.Select(eq =>
                                        new XElement(ns + "tr",
                                            new XElement(ns + "td", eq.supplyDevice),
                                            new XElement(ns + "td", eq.dateSupplied)))));

            return xTable;
        }
    }
}
