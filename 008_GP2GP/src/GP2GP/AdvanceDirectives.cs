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
    /// This class contains a collection of Advance Directives
    /// </summary>
    public class AdvanceDirectives : Section
    {
        /// <summary>
        /// Directives keep insertion order, which the text table rows and the entries both follow.
        /// </summary>
        List<AdvanceDirective> _advanceDirectives = new List<AdvanceDirective>();
        string _extraText;

        /// <summary>
        /// Returns extra block level html from the document to render
        /// </summary>
        public string extraText
        {
            get { return _extraText; }
            set { _extraText = value; }
        }


        /// <summary>
        /// returns a collection of Advance Directives
        /// </summary>
        public ReadOnlyCollection<AdvanceDirective> advanceDirectives
        {
            get
            {
                // The wrapper is read-only over the live list; directives are added only through
                // AddAdvanceDirective.
                return new ReadOnlyCollection<AdvanceDirective>(_advanceDirectives);
            }
        }

        /// <summary>
        /// Returns an array of Advance Directives
        /// </summary>
        public ArrayList advanceDirectiveArray
        {
            get
            {
                // The ArrayList is a shallow copy, so changes to it do not reach the section.
                return new ArrayList(_advanceDirectives);
            }
        }

        /// <summary>
        /// Adds Advance Directives in bulk
        /// </summary>
        /// <param name="AdvanceDirective"></param>
        public void AddAdvanceDirective(AdvanceDirective AdvanceDirective)
        {
            _advanceDirectives.Add(AdvanceDirective);
        }

        
        // Set up the codes and templates for Advance Directives
        private void setup()
        {
            sectionCode = new Code() { code = "42348-3", displayName = "Advance Directives", codeSystem = "2.16.840.1.113883.6.1", codeSystemName = "LOINC STATIC" };
            templates.Add(new Template() { oid ="2.16.840.1.113883.2.18.7.2.9" });

        }

        /// <summary>
        /// Constructor
        /// </summary>
        public AdvanceDirectives()
        {
            setup();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xAD"></param>
        public AdvanceDirectives(XElement xAD)
        {
            setup();
            Parse(xAD);
        }

        /// <summary>
        /// Used to parse the advance directives
        /// </summary>
        /// <param name="xSection"></param>
        public override void Parse(XElement xSection)
        {
            // parse the Advance Directives into the AdvanceDirective class
            foreach (var entry in xSection.Elements(ns + "entry"))
            {
                // Each entry's observation becomes one directive, and its errors are collected at
                // once, so one bad entry does not stop the rest.
                var ad = new AdvanceDirective(entry.Element(ns + "observation"), clinicalDocument);
                _advanceDirectives.Add(ad);
                _errors.AddRange(ad.errors);
            }
        }

        /// <summary>
        /// Validate the advanced directives
        /// </summary>
        public override void Validate()
        {
            // Errors are rebuilt from scratch, so only what each directive's Validate reports is
            // kept.
            _errors.Clear();

            // loop through each Advance directive and validate
            foreach (var AD in _advanceDirectives)
            {
                AD.Validate();
                errors.AddRange(AD.errors);
            }
        }


        /// <summary>
        /// returns a <<Advance Directives Table>> if the XML is valid
        /// </summary>
        /// <param name="ns"></param>
        /// <returns>XElement structured according to the document schema</returns>
        public override XElement Render(XNamespace ns)
        {
            // An empty section renders as null, so callers must handle a missing section element.
            if (_advanceDirectives.Count == 0) return null;
            voRender vr = new voRender();
            vr.text = getText(ns);
            vr.title = "Advance Directives";
            vr.entries = getEntries(ns);
            vr.extraText = extraText;
            return BaseRender(vr);
        }

        XElement getText(XNamespace ns)
        {

            // There are four columns: description, formatted start date, then the nvp text and
            // attachment text under the blank and "+" headers.
            var xTable = new XElement(ns + "table",
                        new XElement(ns + "thead",
                                new XElement(ns + "tr",
                                    new XElement(ns + "th", "Description"),
                                    new XElement(ns + "th", "Date"),
                                    new XElement(ns + "th", ""),
                                    new XElement(ns + "th", "+"))),
                                new XElement(ns + "tbody",
                                    _advanceDirectives.Select(ad =>
                                        new XElement(ns + "tr",
                                            new XElement(ns + "td", ad.description),
                                            new XElement(ns + "td", ad.startDate.dateDisplayFormatter(string.Empty)),
                                            new XElement(ns + "td", ad.nvp.getText()),
                                            new XElement(ns + "td", ad.getAttachmentText())))));


            return xTable;
        }

        /// <summary>
        /// returns the entries section for rendering
        /// </summary>
        /// <param name="ns"></param>
        /// <returns></returns>
        IEnumerable getEntries(XNamespace ns)
        {
            // Select is lazy, so each directive's Render runs only when BaseRender enumerates the
            // entries.
            var xNodes = _advanceDirectives.Select(ad => ad.Render());
            return xNodes;
        }
    }
}
