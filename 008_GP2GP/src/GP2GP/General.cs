/*
 * Represents a generic document section holding a title, a coded section code, free text, an
 * optional user table and a list of observations. Parse reads these from a section element. While
 * doing so it strips every table out of the text element, so only the remaining text is kept as
 * text, and it records any exception as parsing errors. Validate reports those parsing errors,
 * then checks title, code and codeSystem. Render writes the section back out: the user table, then
 * an observations table, then the free text inside text, and then one entry per observation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using System.Diagnostics;
using GP2GP.Utility;

namespace GP2GP
{
    public class General : Section
    {
        /// <summary>
        /// Rows of the user table. Row lengths are not checked against the header or against each
        /// other.
        /// </summary>
        private List<List<String>> _textTable = new List<List<string>>();
        private List<String> _tableHeader = new List<string>();
        List<Observation> _observations = new List<Observation>();
        string _text;
        string _title;
        string _domainKey;

        public General()
        {
            setUp();
        }

        public General(XElement xSection)
        {
            setUp();
            Parse(xSection);
        }

        public string text
        {
            get { return _text; }
            set{ _text=value; }
        }
        public string title
        {
            get { return _title; }
            set { _title = value; }
        }
        
        internal string domainKey
        {
            get { return _domainKey; }
            set { _domainKey = value; }
        }
        
        /// <summary>
        /// Returns a fresh array, so changing it does not alter the stored header.
        /// </summary>
        public string[] headerTitles
        {
            get 
            {
                string[] s = new string[_tableHeader.Count];
                for (int x = 0; x < _tableHeader.Count; x++)
                {
                    s[x] = _tableHeader[x];
                }
                return s;
            }
        }
        /// <summary>
        /// Returns the live list, so changes made by a caller change what Render writes.
        /// </summary>
        public List<List<string>> rows
        {
            get { return _textTable; }
        }
        /// <summary>
        /// Deep enough copy: each row becomes its own ArrayList, so the copy is detached from the
        /// stored lists.
        /// </summary>
        public ArrayList tableBody
        {
            get 
            {
                ArrayList al = new ArrayList();
                foreach (List<string> row in _textTable)
                {
                    al.Add(new ArrayList(row));
                }
                return al;
            }
        }

        /// <summary>
        /// Replaces the header rather than appending, and keeps the caller's list itself.
        /// </summary>
        public void addTableHeader(List<string> header)
        {
            _tableHeader = header;
        }

        public void addRow(List<string> lne)
        {
            _textTable.Add(lne);
        }

        public void addObservation(Observation observation)
        {
            _observations.Add(observation);
        }

        public ReadOnlyCollection<Observation> observations
        {
            get
            {
                return new ReadOnlyCollection<Observation>(_observations);
            }
        }

        public ArrayList observationsArray
        {
            get
            {
                return new ArrayList(_observations);
            }
        }

        private void setUp()
        {
            
        }

        public override void Parse(XElement xSection)
        {
            try
            {
                // Any exception from here on stops parsing where it is, keeps the fields already
                // set, and is caught below into _parsingErrors.
                title = xSection.Element(ns + "title").Value;
                sectionCode = new Code(xSection.Element(ns + "code"));

                XElement xText = xSection.Element(ns + "text");
                parseTable(xText);

                //Remove tables
                List<XElement> olist = xText.Elements(ns + "table").Select(t => t).ToList();
                // Removes the tables from the passed-in XML itself, not from a copy, so that
                // xText.Value holds only the free text and not the table cell contents.
                foreach (XElement t in olist) t.Remove();

                text = xText.Value;
                // Descendants picks up observations at any depth in the section, not only under
                // direct entry elements.
                foreach (XElement xObservation in xSection.Descendants(ns + "observation"))
                {
                    _observations.Add(new Observation(xObservation));
                }
            }
            catch (Exception ex)
            {
                _parsingErrors.Add("level2 errors parsing section: " + ex.Message);
                // Both the message and the stack trace go into _parsingErrors, and Validate later
                // copies them into _errors.
                _parsingErrors.Add(ex.StackTrace);
            }
        }

        private void parseTable(XElement xText)
        {
            // A table with no ID attribute makes .Value throw here, and Parse catches that as a
            // parsing error.
            IEnumerable<XElement> xtables =
                from t in xText.Elements(ns + "table")
                where t.Attribute("ID").Value == "usertable"
                select t;

            // The table is read only when exactly one table is marked usertable; with zero or
            // several, header and rows stay empty.
            if (xtables.Count() == 1)
            {
                XElement xt = xtables.First();
                //Headers
                XElement xthead = xt.Element(ns + "thead").Element(ns + "tr");
                foreach (XElement xth in xthead.Elements(ns+"th"))
                {
                    _tableHeader.Add(xth.Value);
                }
                //Body

                XElement xtbody = xt.Element(ns + "tbody");
                List<string> li;

                foreach (XElement xtr in xtbody.Elements(ns + "tr"))
                {
                    li = new List<string>();
                    // The row list is added before it is filled, so it holds its cells once the
                    // inner loop ends.
                    _textTable.Add(li);
                    foreach (XElement xtd in xtr.Elements(ns + "td"))
                    {
                        li.Add(xtd.Value);
                    }
                }
            }
        }

        public override void Validate()
        {
            _errors.Clear();
            // Parsing errors come first, so they survive each call of Validate, which rebuilds the
            // list from scratch.
            _errors.AddRange(_parsingErrors); //Flag any previous parsing errors
            if (string.IsNullOrEmpty(title))
                _errors.Add("level2: title element is required");
            if (string.IsNullOrEmpty(sectionCode.code))
                _errors.Add("level2: code element is required");
            if (string.IsNullOrEmpty(sectionCode.codeSystem))
                _errors.Add("level2: codeSystem element is required");
        }

        public override XElement Render(XNamespace ns)
        {
            // The helpers return null when they have nothing to show, and LINQ to XML ignores null
            // content, so an empty table or observation list adds no element.
            XElement xml = new
            XElement(ns + "component",
                new XElement(ns + "section",
                    templates.Select(t=> getTemplateElement(t)),                 
                    sectionCode.Render(""),
                    new XElement(ns + "title", title),
                        new XElement(ns + "text",
                        renderTextArray(),
                        renderObservationsForText(),
                        text
                        ),
                        _observations.Select(o=>new XElement(ns + "entry",o.RenderOneObservation()))
                    )
                );
            return xml;
        }

        private XElement renderObservationsForText()
        {
            // Header cells are td rather than th; each observation writes its own row.
            if (_observations.Count == 0) return null;

            XElement xtable = new XElement(ns+"table",
                new XAttribute("ID","observationstable"),
                new XElement(ns+"thead",
                    new XElement(ns+"tr",
                        new XElement(ns+"td","Date"),
                        new XElement(ns+"td", "Description"),
                        new XElement(ns + "td", "Value"),
                        new XElement(ns + "td", "Extras")
                        )
                    ),
                    new XElement(ns+"tbody",
                        _observations.Select(o=>o.renderRow())
                    )
                );
            return xtable;
        }

        private XElement renderTextArray()
        {
            // With no rows the table is left out even if a header was set.
            if (_textTable.Count == 0) return null;
            //<table ID="usertable">
            XElement xTable = new XElement(ns+"table",new XAttribute("ID","usertable"));
        {
                //<thead>
                XElement xThead = new XElement(ns + "thead");
                xTable.Add(xThead);
                XElement xtr = new XElement(ns + "tr");
                xThead.Add(xtr);
                foreach (string th in _tableHeader)
                {
                    XElement xth = new XElement(ns + "th");
                    xth.Value = th;
                    xtr.Add(xth);
                }
                //<tbody>
                XElement xtbody = new XElement(ns + "tbody");
                xTable.Add(xtbody);
                XElement xrow, xcol;
                foreach (List<string> l in _textTable)
                {
                    xrow = new XElement(ns + "tr");                    
                    foreach (string s in l)
                    {
                        xcol = new XElement(ns + "td"); 
                        xcol.Value = s;
                        xrow.Add(xcol);
                    }
                    xtbody.Add(xrow);
                }
                //</tbody>
            }
            return xTable;
        }
    }
}
