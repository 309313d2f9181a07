/*
 * Holds the medication history section: a keyed collection of Drug entries, filled either by
 * parsing a section or by callers adding drugs. Parsing builds a Drug from each entry's
 * substanceAdministration and stores it under the drug id's key, so repeated ids keep only the
 * first drug. Rendering returns nothing for an empty section; otherwise it produces a
 * human-readable table sorted by start date, plus one machine-readable entry per drug, and passes
 * both to the base section renderer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using XNamespace = System.Xml.Linq.XNamespace;
using Extensions = GP2GP.Utility.ExtensionMethods;
using GP2GP.Utility;

namespace GP2GP
{
    public class MedicationHx : Section
    {
        /// <summary>
        /// Drugs keyed either by a generated GUID from AddDrug or by the id key from
        /// InternalAddDrug.
        /// </summary>
        private Dictionary<string,Drug> _drugs = new Dictionary<string,Drug>();
        public void AddDrug(Drug drug)
        {
            // A fresh GUID key means this never collides, so every call adds the drug even if an
            // equal drug is already present.
            _drugs.Add(System.Guid.NewGuid().ToString(), drug);
        }
        /// <summary>
        /// Returns a new list on each read, so adding to or removing from it does not change the
        /// section.
        /// </summary>
        public List<Drug> drugs
        {
            get
            {
                List<Drug> d = new List<Drug>();
                foreach (string key in _drugs.Keys)
                {
                    d.Add(_drugs[key]);
                }
                return d;
            }
        }

        /// <summary>
        /// Keeps the section element last passed to Parse.
        /// </summary>
        public System.Xml.Linq.XElement xDrugs { get; set; }
        /// <summary>
        /// Deduplicates by id key: when the key already exists the stored drug is returned and the
        /// argument is discarded, otherwise the argument is stored and returned.
        /// </summary>
        internal Drug InternalAddDrug(Drug drug)
        {
            string key = drug.id.getKey;
            if (_drugs.ContainsKey(key))
                return _drugs[key];
            else
            {
                _drugs.Add(key, drug);
                return drug;
            }
        }
        void setup()
        {
            // Fixed section code and template for medication history, set by both constructors.
            sectionCode = new Code { code = "10160-0", displayName = "Medication History", codeSystem = "2.16.840.1.113883.6.1", codeSystemName = "LOINC STATIC" };
            templates.Add(new Template{oid="2.16.840.1.113883.2.18.7.2.14"});
        }
        public MedicationHx()
        {
            setup();
        }

        /// <summary>
        /// Each entry child must contain a substanceAdministration element, which is handed to the
        /// Drug constructor together with the owning clinical document.
        /// </summary>
        public override void Parse(XElement xSection)
        {
            /// we are parsing the entry elements
            xDrugs = xSection;

            Drug d;
            foreach (XElement x in xDrugs.Elements(ns + "entry"  ))
            {
                d = new Drug(x.Element(ns+"substanceAdministration"),this.clinicalDocument);
                // Entries whose drug ids share a key collapse to the first one parsed.
                InternalAddDrug(d);
            }
            
        }
        /// <summary>
        /// Runs setup before parsing so the section code and template exist whatever Parse does.
        /// </summary>
        public MedicationHx(XElement xDrugs)
        {
            setup();
            Parse(xDrugs);

        }
        //<title>HISTORY OF TREATMENTS</title>
        //<text>
        //<table border="1">
        //        <thead>
        //          <tr>
        //            <th>Drug</th>
        //            <th>Qty/Freq</th>
        //            <th>Route</th>
        //            <th>Instructions</th>
        //            <th>Status</th>
        //            <th>Date(s)</th>
        //            <th>Supply/Admin</th>
        //            <th>Notes</th>
        //            <th></th>
        //            <th>Encounter</th>
        //          </tr>
        //        </thead>
        //        <tbody>
        //          <tr ID="t1">
        //            <td>DIAZEPAM TABLETS 5mg</td>
        //            <td>30 @ 1a mane</td>
        //      <td>Oral</td>
        //      <td>1 TIME A DAY IN THE MORNING</td>
        //      <td>Completed</td>
        //      <td>01-01-2008 to 15-01-2008</td>
        //            <td>:Supply: 30 tablet</td>
        //            <td>false ALLERGY</td>
        //            <td></td>
        //            <td></td>
        //          </tr>

        //        </tbody>
        //      </table>
        //    </text>

        // xml render methods
        public override XElement Render(XNamespace ns)
        {
            // An empty section renders as null, so the caller can leave the whole section out.
            if (_drugs.Count == 0)
                return null;
            else
            {
                // The table text, title and entries are gathered into one voRender object for
                // BaseRender.
                voRender vor = new voRender();
                vor.text = getList(ns);
                vor.title = "Medication History";
                vor.entries = getEntries(ns);

                return BaseRender(vor);
            }
        }
        /// <summary>
        /// Rows are ordered by each drug's startDate, highest first, using that property's own
        /// comparison. Each row has ten cells, matching the ten header cells. Status underscores
        /// become hyphens, so a status named a_b shows as a-b.
        /// </summary>
        public XElement getList(XNamespace ns)
        {
            // assemble table

            var q = (from d in _drugs orderby d.Value.startDate descending select d);
            //   <table border="1">
            //        <thead>
            //          <tr>
            //            <th>Drug</th>
            //            <th>Qty/Freq</th>
            //            <th>Route</th>
            //            <th>Instructions</th>
            //            <th>Status</th>
            //            <th>Date(s)</th>
            //            <th>Supply/Admin</th>
            //            <th>Notes</th>
            //            <th></th>
            //            <th>Encounter</th>
            //          </tr>
            //        </thead>
            XElement medicationHx = new XElement(ns + "table",
                                              new XElement(ns + "thead",
                                                                 new XElement(ns + "tr",
                                                                              new XElement(ns + "th", "Drug"),
                                                                               new XElement(ns + "th", "Qty/Freq"),
                                                                               new XElement(ns + "th", "Route"),
                                                                               new XElement(ns + "th", "Instructions"),
                                                                               new XElement(ns + "th", "Status"),
                                                                               new XElement(ns + "th", "Date(s)"),
                                                                               new XElement(ns + "th", "Supply/Admin"),
                                                                               new XElement(ns + "th", "Notes"),
                                                                               new XElement(ns + "th", ""),
                                                                               new XElement(ns + "th", "Encounter"))
                                                              )
                                                ,
                                    new XElement(ns + "tbody", from d in q
                            select new XElement(ns + "tr",
            // get mixture sequence and drug name
                                       new XElement(ns + "td",
                                           d.Value.name+d.Value.getDrugMixtureText()),
            //    qty and freq
                                      new XElement(ns + "td", d.Value.doseQuantityFrequencyText),
            //route
                                       new XElement(ns + "td", d.Value.routeCode.getTextFromCode()),
            // instructions
                                       new XElement(ns + "td", d.Value.instructions),
                                       new XElement(ns + "td", (d.Value.status).ToString().Replace("_", "-")),
                                       new XElement(ns + "td", d.Value.startDate.dateStartEndDisplayFormatter(d.Value.endDate)),
            // supply and admin
                                       new XElement(ns + "td", d.Value.getSupplyAdminText()),
            
                                     // notes - has to be a call for the list index here
                                       new XElement(ns + "td", d.Value.displayList()),
                                     // final notes - must be NVP
                                       new XElement(ns + "td", d.Value.nvp.getText()),
                                       new XElement(ns + "td", d.Value.encounterLinks)
                                       ))
                                                );
            // Returns only the table element; the caller places it as the section text.
            return medicationHx;
        }
        // this is for entries
        public System.Collections.IEnumerable getEntries(XNamespace ns)
        {
            // <entry><substanceAdministration classCode="SBADM" moodCode="INT" negationInd="false">
            var q = from d in _drugs.Values
                    select new XElement(ns + "entry", d.renderSingleDrug());
            // The query is deferred, so it reads _drugs when the caller enumerates it. It follows
            // the dictionary's order, not the date sort used for the table.
            return q;
            
        } 
    }
}
