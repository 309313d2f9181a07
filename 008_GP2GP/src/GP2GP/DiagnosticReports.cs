/*
 * Holds the diagnostic reports section as a list of report groups, filled either through
 * AddDiagnosticReportsGroup or by Parse from entry/organizer/component/observation elements. Parse
 * and Validate collect the errors of each group and report into the section's error list. Render
 * returns null when there are no groups. Otherwise it fills a voRender with a readable text block,
 * one rendered entry per group and the extra text, and passes it to BaseRender. The text block
 * shows each group newest first, as a header table followed by a results table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using GP2GP.Utility;
using System.Collections;

namespace GP2GP
{
    /// <summary>
    /// Contains a list of Diagnostic reports to compose the diagnostic report section
    /// </summary>
    public class DiagnosticReports : Section
    {
        /// <summary>
        /// Groups in insertion order; the entries, the readable text and the cross-tab cells all
        /// follow this order.
        /// </summary>
        List<DiagnosticReportsGroup> _diagnosticReportsGroup = new List<DiagnosticReportsGroup>();
        /// <summary>
        /// Text after the table
        /// </summary>
        string _extraText;

        /// <summary>
        /// Default constructor for this section
        /// </summary>
        public DiagnosticReports()
        {
            setup();
        }

        /// <summary>
        /// setup runs before Parse so that the section code and template are in place whatever the
        /// parsed content holds.
        /// </summary>
        public DiagnosticReports(XElement xResults)
        {
            setup();
            Parse(xResults);
        }

        #region Properties

        /// <summary>
        /// Text after the table
        /// </summary>
        public string extraText
        {
            get { return _extraText; }
            set { _extraText = value; }
        }
        
        /// <summary>
        /// Collection of diagnostic report groups. <see cref="DiagnosticReportsGroup"/>
        /// </summary>
        public ReadOnlyCollection<DiagnosticReportsGroup> diagnosticReportsGroup
        {
            get
            {
                // The wrapper is a read-only view over the live list, so groups added later show
                // through it, but callers cannot add or remove groups through it.
                return new ReadOnlyCollection<DiagnosticReportsGroup>(_diagnosticReportsGroup);
            }
        }

        /// <summary>
        /// Collection of diagnostic report groups. <see cref="DiagnosticReportsGroup"/>
        /// </summary>
        public ArrayList diagnosticReportsGroupArray
        {
            get
            {
                // Unlike the read-only view, this is a copy of the list taken at the time of the
                // call, so later additions do not appear in it.
                return new ArrayList(_diagnosticReportsGroup);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Add a diagnostic report group <see cref="DiagnosticReportsGroup"/>
        /// </summary>
        public void AddDiagnosticReportsGroup(DiagnosticReportsGroup drg)
        {
            _diagnosticReportsGroup.Add(drg);
        }

        #endregion

        #region Private methods

        private void setup()
        {
            // Every instance carries this fixed section code and template oid, whether it is built
            // empty or parsed.
            sectionCode = new Code()
            {
                code = "30954-2",
                displayName = "Diagnostic Reports",
                codeSystem = "2.16.840.1.113883.6.1",
                codeSystemName = "LOINC STATIC"
            };
            templates.Add(new Template() { oid = "2.16.840.1.113883.2.18.7.2.6" });
        }

        #endregion

        public override void Parse(XElement xSection)
        {
            foreach (XElement xentry in xSection.Elements(ns+"entry"))
            {
                XElement xorganizer = xentry.Element(ns + "organizer");
                if (xorganizer == null) continue;
                DiagnosticReportsGroup drg = new DiagnosticReportsGroup(xorganizer);
                foreach (XElement xcomponent in xorganizer.Elements(ns + "component"))
                {
                    DiagnosticReport dr = new DiagnosticReport(xcomponent.Element(ns + "observation"), clinicalDocument);
                    drg.AddDiagnosticReport(dr);
                    // An entry without an organizer is skipped; a component without an
                    // observation reaches the constructor with null.
                    _errors.AddRange(dr.errors);
                }
                // The group is kept even when it or its reports produced errors, so invalid data
                // still renders.
                _diagnosticReportsGroup.Add(drg);
                _errors.AddRange(drg.errors);
            }
        }

        /// <summary>
        /// Errors come only from the groups' own Validate, so any errors recorded during Parse are
        /// dropped by the Clear.
        /// </summary>
        public override void Validate()
        {
            _errors.Clear();
            foreach (DiagnosticReportsGroup drg in _diagnosticReportsGroup)
            {
                drg.Validate();
                errors.AddRange(drg.errors);
            }
        }

        public override XElement Render(XNamespace ns)
        {
            // With no groups the section yields null rather than an empty section element.
            if (_diagnosticReportsGroup.Count == 0) return null;

            voRender voR = new voRender();
            voR.text = getText(ns);
            voR.title = "Diagnostic Reports";
            voR.entries=getEntries(ns);
            voR.extraText = extraText;

            return BaseRender(voR);
        }
       /// <summary>
       /// The new XTab format
       /// </summary>
       /// <param name="ns">Clinical namespace</param>
       /// <returns>an Xelement representing the text</returns>
        private XElement getXTabText(XNamespace ns)
        {
            //Get different test names per group
                              
            IEnumerable<string> testNames =
                (from drg in _diagnosticReportsGroup
                 from dr in drg.diagnosticReports
                 select GP2GP.Utility.ExtensionMethods.getTextFromCode(drg.code) + ": " +
                        GP2GP.Utility.ExtensionMethods.getTextFromCode(dr.code) + " (" + dr.referenceRange + ")").Distinct();

            // One cell per report per group, plus padding cells, so that every label row gets one
            // cell for each group.
            List<DiagnosticReportText> li = new List<DiagnosticReportText>();
            foreach (DiagnosticReportsGroup drg in _diagnosticReportsGroup)
            {
                // Labels already filled in this group, each followed by ';', so that missing ones
                // can be found by substring search.
                string testNamesInGroup=string.Empty;
                foreach (DiagnosticReport dr in drg.diagnosticReports)
                {
                    DiagnosticReportText drt = new DiagnosticReportText();
                    drt.dateTxt = drg.date.ToString("yyyyMMdd");
                    drt.testTxt = GP2GP.Utility.ExtensionMethods.getTextFromCode(drg.code) + ": " + GP2GP.Utility.ExtensionMethods.getTextFromCode(dr.code) + " (" + dr.referenceRange + ")";
                    // A '*' is appended whenever abnormalFlag is not "N", including when it is
                    // null or empty.
                    drt.resultTxt = dr.resultValue.value + (dr.abnormalFlag != "N" ? "*" : string.Empty);
                    li.Add(drt);
                    testNamesInGroup += drt.testTxt + ";";
                }
                //Fill any empty slots
                foreach (string testName in testNames)
                {
                    // Example: two groups both coded FBC, the first with Hb and WBC and the second
                    // with only Hb, give labels "FBC: Hb (range)" and "FBC: WBC (range)". The
                    // second group has no WBC, so it gets an empty cell and both rows end up two
                    // cells wide.
                    if (testNamesInGroup.IndexOf(testName+";") < 0)
                    {
                        DiagnosticReportText drt = new DiagnosticReportText();
                        drt.dateTxt = drg.date.ToString("yyyyMMdd");
                        drt.testTxt = testName;
                        drt.resultTxt = string.Empty;
                        li.Add(drt);
                    }
                }
            }
            // Cells are grouped by label into rows of the form label, then one result per group in
            // list order. Spaces are swapped for a marker for the key and restored for display, so
            // the displayed label is the original text.
            XElement xTbody = new XElement(ns + "tbody",
                from i in li 
                group i by i.testTxt.Replace(" ", "<<>>") into g
                select new XElement(ns+"tr",
                    new XElement(ns+"td",g.Key.Replace("<<>>"," ")),
                    from i in g
                    select new XElement(ns+"td",
                        i.resultTxt
                    )
                ));

            // Header columns are one per group ordered by date, with an empty first cell above the
            // label column.
            XElement xtable = new XElement(ns + "table",
                new XElement(ns + "thead",
                    new XElement(ns + "tr",
                    new XElement(ns+"th",""),
                    from drg in _diagnosticReportsGroup.OrderBy(drg=>drg.date)
                    select new XElement(ns+"th",drg.date.ToString("MMM dd, yyyy"))
                ))
                    , xTbody
        );

            return xtable;
        }



        /// <summary>
        /// Renders the text of the section
        /// </summary>
        private XElement getText(XNamespace ns)
        {
            
            XElement xtext = new XElement(ns + "text");
            // Newest group first. Each group adds a summary table holding its name, date and
            // status, then its result table, then an empty paragraph as a separator.
            foreach (DiagnosticReportsGroup drg in _diagnosticReportsGroup.OrderByDescending(d=>d.date))
            {
                XElement xtable = new XElement(ns + "table",
                    new XElement(ns+"tbody",
                        new XElement(ns+"tr",
                            new XElement(ns+"th","Result Group:"),
                            new XElement(ns+"td",GP2GP.Utility.ExtensionMethods.getTextFromCode(drg.code)),
                            new XElement(ns+"th","Result Date:"),
                            new XElement(ns+"td",drg.date.ToString("dd MMM yyyy HH:mm")),
                            new XElement(ns+"th","Result Status:"),
                            new XElement(ns+"td",drg.status.ToString())
                            )
                        )
                    );
                xtext.Add(xtable);
                xtext.Add(getResultText(drg));
                xtext.Add(new XElement(ns + "paragraph"));
            }

            return xtext;
        }

        private XElement getResultText(DiagnosticReportsGroup drg)
        {
            // Uses the inherited ns, since this method takes no namespace. The value cell joins
            // value and unit with a space, and the last two columns hold the nvp text and the
            // attachment text.
            XElement xresults = new XElement(ns + "table",
                new XElement(ns+"thead",
                    new XElement(ns+"tr",
                        new XElement(ns+"th","Result Name"),
                        new XElement(ns+"th", "Value"),
                        new XElement(ns+"th","Reference Range"),
                        new XElement(ns+"th","Abnormal Indicator"),
                        new XElement(ns+"th","Comments"),
                        new XElement(ns+"th",""),
                        new XElement(ns+"th","+")
                     )
                   ),
                    
                new XElement(ns+"tbody",
                    from dr in drg.diagnosticReports
                    select new XElement(ns+"tr",
                        new XElement(ns+"td",GP2GP.Utility.ExtensionMethods.getTextFromCode(dr.code)),
                        new XElement(ns+"td",dr.resultValue.value + " " + dr.resultValue.unit),
                        new XElement(ns+"td",dr.referenceRange),
                        new XElement(ns+"td",dr.abnormalFlag),
                        new XElement(ns + "td", dr.comment),
                        new XElement(ns + "td", dr.nvp.getText()),
                        new XElement(ns + "td", dr.getAttachmentText())
                        
                    )
                )
            );
            return xresults;

        }

        private IEnumerable getEntries(XNamespace ns)
        {
            // This is a deferred LINQ query, so drg.Render() runs each time the sequence is
            // enumerated, not here.
            IEnumerable<XElement> e = from drg in _diagnosticReportsGroup select drg.Render();
           
            return e;
        }
    }
}
