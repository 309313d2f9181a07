using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Collections;
using System.Collections.ObjectModel;
using GP2GP.Utility;

namespace GP2GP
{
    /// <summary>
    /// Represents a Functional Status section in the xml object hierarchy
    /// </summary>
    public class FunctionalStatus : Section, IRender
    {
        #region Properties

        /// <summary>
        /// Returns the Funtional Status items of this Functional Status section of the hierarchy
        /// </summary>
        public ReadOnlyCollection<FunctionalStatusItem> functionalStatusItems { get { return new ReadOnlyCollection<FunctionalStatusItem>(_functionalStatusItems); } }

        /// <summary>
        /// returns the Functional Status items in an array list
        /// </summary>
        public ArrayList FunctionalStatusItemArray { get { return new ArrayList(_functionalStatusItems); } }

        #endregion

        private List<FunctionalStatusItem> _functionalStatusItems = new List<FunctionalStatusItem>();

        #region Constructors

        /// <summary>
        /// Creates an empty Functional Status section of the xml document
        /// </summary>
        public FunctionalStatus()
        {
            setup();
        }

        /// <summary>
        /// Creates a Funtional Status section; the given element is not parsed by this constructor
        /// </summary>
        public FunctionalStatus(XElement xFuncStat)
        {
            setup();
        }

        private void setup()
        {
            sectionCode = new Code
                {
                    code = "47420-5",
                    displayName = "Functional Status",
                    codeSystem = "2.16.840.1.113883.6.1", //LOINC
                    codeSystemName = "LOINC STATIC"
                };
            templates.Add(new Template { oid = "2.16.840.1.113883.2.18.7.2.10" });
        }

        #endregion

        #region Add
        /// <summary>
        /// Adds a Funtional Status item to the Functional Status section of the hierarchy
        /// </summary>
        /// <param name="functionalStatusItem">The Funtional Status item being added</param>
        public void AddFunctionalStatusItem(FunctionalStatusItem functionalStatusItem)
        {
            _functionalStatusItems.Add(functionalStatusItem);
        }
        #endregion

        #region Save
        /// <summary>
        /// A list of samples that can be used with this feature and their label. For use with Demo and Debug.
        /// </summary>
        /// <returns>Returns a dictionary of sample messages</returns>
        public override Dictionary<int, string> getSampleList()
        {
            Dictionary<int, string> sam = new Dictionary<int, string>();
            sam.Add(1, "Single Functional Status Item");
            return sam;
        }

        /// <summary>
        /// Gets a sample message for use with Demo and Debug
        /// </summary>
        /// <param name="sampleId">The sample Id, obtained from the getSampleList function</param>
        /// <returns>The sample message for the given sample Id</returns>
        public override XElement getSample(int sampleId)
        {
            FunctionalStatusItem fsi = new FunctionalStatusItem();
            fsi.condition = "Memory impairment";
            fsi.effectiveDates = "1999";
            fsi.conditionStatus = "Active";
            AddFunctionalStatusItem(fsi);
            // Each call adds another sample item, so calling it twice renders two rows.
            return Render(ns);
        }

       

        /// <summary>
        /// Renders this section, and it's children to xml
        /// </summary>
        public override XElement Render(XNamespace ns)
        {
            // An empty section renders as null, not as an empty section element.
            if (_functionalStatusItems.Count == 0) return null;

            voRender voR = new voRender();
            voR.text = getText(ns);
            voR.title = "Functional Status";
            // The rendered table is stored as the section text, so it matches what Parse would
            // read back.
            sectionText = voR.text;
            return BaseRender(voR);
        }

        /// <summary>
        /// Renders the text portion of this section
        /// </summary>
        /// <param name="ns">The xml namespace being used.</param>
        /// <returns>The Xelement for the text</returns>
        public XElement getText(XNamespace ns)
        {
            // Items appear in the order they were added, one row each with three cells.
            XElement res = new XElement(ns + "table",
                                            new XElement(ns + "thead", new XElement(ns + "tr",
                                                new XElement(ns + "th", "Functional Condition"),
                                                new XElement(ns + "th", "Effective Dates"),
                                                new XElement(ns + "th", "Condition Status"))),
                                            new XElement(ns + "tbody",
                                                _functionalStatusItems.Select(fs => new XElement(ns + "tr",
                                                                                                    new XElement(ns + "td", fs.condition),
                                                                                                    new XElement(ns + "td", fs.effectiveDates),
                                                                                                    new XElement(ns + "td", fs.conditionStatus)))));
            return res;
        }

        #endregion

        #region Parsing

        /// <summary>
        /// Parses a Funtional Status Section from xml, adding the Funtional Status items, and the text table to this object
        /// </summary>
        /// <param name="xFuncStat">The Funtional Status Section XElement being parsed</param>
        public override void Parse(XElement xFuncStat)
        {
            // Items are rebuilt only from the readable table, not from coded entries; a missing
            // text or table element throws here.
            sectionText = xFuncStat.Element(ns + "text").Element(ns + "table");
            // Items are appended to any already present, so parsing twice duplicates them.
            foreach (XElement tr in sectionText.Elements(ns + "tbody").Elements(ns + "tr"))
            {
                FunctionalStatusItem fsi = new FunctionalStatusItem();
                int i = 1;
                // Cells are taken by position: first condition, second effective dates, third
                // status; extra cells are ignored and missing ones leave the field unset.
                foreach (XElement td in tr.Elements(ns + "td"))
                {
                    string tdValue = string.Empty;
                    try { tdValue = td.Value.ToString(); }
                    catch { }
                    if (i == 1) { fsi.condition = tdValue; }
                    else if (i == 2) { fsi.effectiveDates = tdValue; }
                    else if (i == 3) { fsi.conditionStatus = tdValue; }
                    i++;
                }
                AddFunctionalStatusItem(fsi);
            }
        }
        #endregion
    }
}
