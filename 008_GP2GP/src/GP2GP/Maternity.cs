/*
 * Holds the maternity section of a clinical document as a list of Pregnancy objects. Parse builds
 * one from the observation element of each entry and collects its errors, and AddPregnancy appends
 * pregnancies built in code. Validate rebuilds the error list from each pregnancy. Render emits a
 * ten-column narrative table in list order, the optional extraText and one rendered entry per
 * pregnancy, or returns null when there are none.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using GP2GP.Utility;

namespace GP2GP
{
    public class Maternity : Section
    {
        //---
        #region Visible Members

        //----------------------------------------

        public string extraText { get; set; }

        //----------------------------------------

        public ReadOnlyCollection<Pregnancy> maternity
        {
            // Wraps the live list: later additions are visible, but callers cannot add or remove
            // through it.
            get { return new ReadOnlyCollection<Pregnancy>(_maternity); }
        }

        //----------------------------------------

        public ArrayList maternityArray
        {
            // A fresh copy on each call; changes to it do not reach the section.
            get { return new ArrayList(_maternity); }
        }


        //----------------------------------------

        public void AddPregnancy(Pregnancy pregnancy)
        {
            _maternity.Add(pregnancy);
        }
        #endregion Visible members

        #region Setup

        /// <summary>
        /// Sets the LOINC section code and the section template; both constructors call it before
        /// parsing.
        /// </summary>
        private void setup()
        {
            sectionCode = new Code()
            {
                code = "3477-3",
                displayName = "Maternity",
                codeSystem = "2.16.840.1.113883.6.1",
                codeSystemName = "LOINC STATIC"
            };

            templates.Add(new Template()
            {
                oid = "2.16.840.1.113883.2.18.7.2.21"
            });
        }
        #endregion Initialization


        //---
        #region Private Members
        private List<Pregnancy> _maternity = new List<Pregnancy>();
        #endregion

        //---
        #region Constructor
        public Maternity()
        {
            setup();
        }

        public Maternity(XElement xMaternity)
        {
            setup();
            // Parse has no try/catch, so an exception from any entry propagates out of this
            // constructor.
            Parse(xMaternity);
        }

        #endregion

        //---
        #region Parse HL7
        public override void Parse(XElement xSection)
        {
            // Entries are read in document order; an exception from one entry stops the loop and
            // keeps the pregnancies already added.
            foreach (XElement xe in xSection.Elements(ns + "entry"))
            {
                var xp = xe.Element(ns + "observation");
                var p = new Pregnancy(xp, clinicalDocument );
                _maternity.Add(p);
                // Errors from constructing each pregnancy are copied into the section's list
                // during parsing.
                _errors.AddRange(p.errors);
            }
        }
        #endregion

        //---
        #region Validate
        public override void Validate()
        {
            // Clearing first discards errors gathered during Parse; the list then holds only what
            // each pregnancy reports from its own Validate.
            _errors.Clear();
            foreach (Pregnancy preg in _maternity)
            {
                preg.Validate();
                errors.AddRange(preg.errors);
            }
        }

        #endregion

        #region Render
        public override XElement Render(XNamespace ns)
        {
            // With no pregnancies there is no section output at all.
            if (_maternity.Count == 0)
                return null;

            var v = new voRender();
            v.text = getText(ns);
            v.title = "Maternity";
            v.entries = getEntries(ns);
            v.extraText = extraText;
            return base.BaseRender(v);
        }

        private XElement getText(XNamespace ns)
        {
            XElement xr;
            // Ten header cells match ten row cells in the same order. The current pregnancy shows
            // as "yes" or "no", LMC shows that object's name, and EDD and delivery use a different
            // date formatter from LMP.
            xr = new XElement(ns + "table",
                new XElement(ns + "thead",
                    new XElement(ns + "tr",
                        new XElement(ns + "th", "Current?"),
                        new XElement(ns + "th", "Gravida"),
                        new XElement(ns + "th", "Parity"),
                        new XElement(ns + "th", "LMP"),
                        new XElement(ns + "th", "EDD"),
                        new XElement(ns + "th", "LMC"),
                        new XElement(ns + "th", "Delivery"),
                        new XElement(ns + "th", "Comments"),
                        new XElement(ns + "th", ""),
                        new XElement(ns + "th", "+")
                        )
                    ),
                new XElement(ns + "tbody",
                from preg in _maternity
                select new XElement(ns + "tr",
                    new XElement(ns + "td", preg.isCurrentPregnancy ? "yes" : "no"),
                    new XElement(ns + "td", preg.gravida.ToString()),
                    new XElement(ns + "td", preg.parity.ToString()),
                    new XElement(ns + "td", preg.LMP.dateDisplayFormatter()),
                    new XElement(ns + "td", preg.EDD.dateFormatterIgnoreMinValue()),
                    new XElement(ns + "td", preg.LMC.name),
                    new XElement(ns + "td", preg.delivery.dateFormatterIgnoreMinValue()),
                    new XElement(ns + "td", preg.comment),
                    new XElement(ns + "td", preg.nvp.getText()),
                    new XElement(ns + "td", preg.getAttachmentText()))
                    )
                    );
            return xr;
        }

        private IEnumerable getEntries(XNamespace ns)
        {
            // Deferred: each pregnancy's Render runs only when the entries are enumerated, and the
            // results are used directly as the section entries.
            var xr = from preg in _maternity
                     select preg.Render();
            return xr;
        }

        #endregion


    }
}
