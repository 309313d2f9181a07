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
    /// A container for the Vital Text
    /// </summary>
    public class VitalText
    {
        /// <summary>
        /// Text containing the test
        /// </summary>
        public string testTxt { get; set; }
        /// <summary>
        /// Text containing the result
        /// </summary>
        public string resultTxt { get; set; }
        /// <summary>
        /// Date of the result
        /// </summary>
        public string dateTxt { get; set; }
    }

    /// <summary>
    /// This class contains a collection of Vital Groups, which in turn is a collection of Vital Signs
    /// </summary>
    public class Vitals : Section
    {
        /// <summary>
        /// Groups keep insertion order, which is the order of both the entries and the body rows of
        /// the cross table.
        /// </summary>
        List<ObservationGroup> _vitalsGroup = new List<ObservationGroup>();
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
        /// returns a collection of vitals as observations
        /// </summary>
        public ReadOnlyCollection<ObservationGroup> vitalsGroup
        {
            get
            {
                // The wrapper is read-only over the live list, so callers see later additions but
                // can only add through AddVitalsGroup.
                return new ReadOnlyCollection<ObservationGroup>(_vitalsGroup);
            }
        }

        /// <summary>
        /// Returns an array of all vitals
        /// </summary>
        public ArrayList vitalGroupArray
        {
            get
            {
                // The ArrayList is a shallow copy, so adding to or removing from it does not
                // change the section.
                return new ArrayList(_vitalsGroup);
            }
        }

        /// <summary>
        /// Adds observations in bulk
        /// </summary>
        /// <param name="vg"></param>
        public void AddVitalsGroup(ObservationGroup vg)
        {
            _vitalsGroup.Add(vg);
        }

        
        // Set up the codes and templates for Vitals
        private void setup()
        {
            sectionCode = new Code() { code = "3716-3", displayName = "Vitals", codeSystem = "2.16.840.1.113883.6.1", codeSystemName = "LOINC STATIC" };
            templates.Add(new Template() { oid ="2.16.840.1.113883.2.18.7.2.7" });

        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Vitals()
        {
            setup();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xVitals"></param>
        public Vitals(XElement xVitals)
        {
            setup();
            Parse(xVitals);
        }

        /// <summary>
        /// Parses the xml into a list of vital observations
        /// </summary>
        /// <param name="xSection"></param>
        public override void Parse(XElement xSection)
        {
            foreach (var entry in xSection.Elements(ns + "entry"))
            {
                // Each entry is expected to hold an organizer; the group is built from it and each
                // component observation becomes one Vital.
                var vg = new ObservationGroup(entry.Element(ns + "organizer"));
                foreach (var part in entry.Element(ns + "organizer").Elements(ns + "component"))
                {
                    Vital vt = new Vital(part.Element(ns + "observation"), clinicalDocument);
                    vg.AddVital(vt);
                    // Errors of each vital and group are gathered as parsing goes, so a bad entry
                    // is reported without stopping the remaining entries.
                    _errors.AddRange(vt.errors);
                }
                _vitalsGroup.Add(vg);
                _errors.AddRange(vg.errors);
            }
        }

        /// <summary>
        /// Validate vitals
        /// </summary>
        public override void Validate()
        {
            // Errors are rebuilt from scratch here, so after this call the list holds only what
            // the groups' own validation reports.
            _errors.Clear();
            foreach (var vg in _vitalsGroup)
            {
                vg.Validate();
                errors.AddRange(vg.errors);
            }
        }

        /// <summary>
        /// returns a <<Vitals Horizontal Table>> if the XML is valid
        /// </summary>
        /// <param name="ns"></param>
        /// <returns>XElement structured according to the document schema</returns>
        public override XElement Render(XNamespace ns)
        {
            // An empty section renders as null, so callers must handle a missing section element.
            if (_vitalsGroup.Count == 0) return null;
            voRender vr = new voRender();
            vr.text = getText(ns);
            vr.title = "Vitals";
            vr.entries = getEntries(ns);
            vr.extraText = extraText;
            return BaseRender(vr);
        }

        /// <summary>
        /// Creates a cross tabulation of vital signs
        /// </summary>
        /// <param name="ns"></param>
        /// <returns></returns>
        XElement getXtabText(XNamespace ns)
        {
            //do a bit of xtabbing
            var xtabHeaders = _vitalsGroup.SelectMany(vg => vg.vitals, (vg, vt) => vt.code.getTextFromCode()).Distinct();
            // xtabHeaders is the distinct set of test names across all groups and decides which
            // rows every group must fill.
            List<VitalText> vitText = new List<VitalText>();

            foreach (var vg in _vitalsGroup)
            {
                // amVt holds the tests this group has, joined with ';'. For example, a group with
                // Pulse and BP gives "Pulse;BP;"; with headers Pulse, BP and Temp, the Temp lookup
                // fails and an empty Temp cell is added, so each row gets one cell per group.
                string amVt = string.Empty; //using this to find the missing ones
                foreach (var vt in vg.vitals)
                {

                    var vText = new VitalText();
                    vText.dateTxt = vg.date.ToString("yyyyMMdd"); 
                    vText.testTxt = vt.code.getTextFromCode();
                    vText.resultTxt = vt.value.value + " " + vt.value.unit;
                    vitText.Add(vText);
                    amVt = amVt + vText.testTxt + ";";
                }
                foreach (var missingTest in xtabHeaders)
                {
                    // Matching on name plus ';' keeps a test from matching at a later name's
                    // boundary. A name that ends another name can still match, for example "BP"
                    // inside "Sys BP;".
                    var found = amVt.IndexOf(missingTest + ";");
                    if (found < 0)
                    {
                        var vText = new VitalText();
                        vText.dateTxt = vg.date.ToString("yyyyMMdd");
                        vText.testTxt = missingTest;
                        vText.resultTxt = string.Empty;
                        vitText.Add(vText);
                    }
                }
            }

            // Spaces are swapped for a marker while grouping and restored for the row label.
            // GroupBy keeps first-appearance order, so rows follow the order in which tests were
            // first met.
            var xBody = new XElement(ns + "tbody",
                                vitText.GroupBy(i => i.testTxt.Replace(" ", "<<>>")).Select(g =>
                                        new XElement(ns + "tr",
                                            new XElement(ns + "td", g.Key.Replace("<<>>", " ")),
                                                    g.Select(i => new XElement(ns + "td", i.resultTxt)))));


            var xTable = new XElement(ns + "table",
                        new XElement(ns + "thead",
                                new XElement(ns + "tr",
                                    new XElement(ns + "th", ""),
                                    _vitalsGroup.OrderBy(v => v.date).Select(v => new XElement(ns + "th", v.date.ToString("MMM dd, yyyy"))))),
                         xBody);
            return xTable;
        }

        /// <summary>
        /// Used for section text - The text here will be doing a full dump of the text, this is only used for validation
        /// </summary>
        /// <param name="ns"></param>
        /// <returns></returns>
        XElement getText(XNamespace ns)
        {


            XElement vsText = new XElement(ns + "text");
            // Groups are listed newest first, each as a header table, its result table and an
            // empty paragraph as a separator.
            foreach (var vg in _vitalsGroup.OrderByDescending(d => d.date))
            {
                XElement vgText = new XElement(ns + "table",
                    new XElement(ns + "tbody",
                        new XElement(ns + "tr", new object[]
                        {   new XElement(ns + "th","Result Group:"),
                            new XElement(ns + "td",vg.code.getTextFromCode()),
                            new XElement(ns + "th","Result Date:"),
                            new XElement(ns + "td",vg.date.ToString("dd MMM yyyy HH:mm")),
                            new XElement(ns + "th","Result Status:"),
                            new XElement(ns + "td",vg.status.ToString()),
                        })));
                vsText.Add(vgText);
                vsText.Add(getResultText(vg));
                vsText.Add(new XElement(ns + "paragraph"));
            }
            return vsText;
        }

        /// <summary>
        /// returns the result text as a table
        /// </summary>
        /// <param name="vg"></param>
        /// <returns></returns>
        XElement getResultText(ObservationGroup vg)
        {
            // The last two columns hold the value's nvp text and attachment text; their headers
            // are blank and "+".
            XElement resultText = new XElement(ns + "table",
                new XElement(ns + "thead", new XElement(ns + "tr",
                    new XElement(ns + "th", "Result Name"),
                    new XElement(ns + "th", "Value"),
                    new XElement(ns + "th",""),
                    new XElement(ns + "th","+"))),
                 new XElement(ns + "tbody", vg.vitals.Select(vs =>
                        new XElement(ns + "tr", new object[]{ 
                            new XElement(ns + "td", vs.code.getTextFromCode()),
                            new XElement(ns + "td",vs.value.value + " " + vs.value.unit),
                            new XElement(ns + "td",vs.nvp.getText()),
                            new XElement(ns + "td",vs.getAttachmentText()),
                            }))));


            return resultText;
        }

        /// <summary>
        /// returns the entries section for rendering
        /// </summary>
        /// <param name="ns"></param>
        /// <returns></returns>
        IEnumerable getEntries(XNamespace ns)
        {
            // Select is lazy, so each group's Render runs only when BaseRender enumerates the
            // entries.
            var xNodes = _vitalsGroup.Select(v => v.Render());
            return xNodes;
        }
    }
}
