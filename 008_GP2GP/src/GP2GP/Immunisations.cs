/*
 * Holds the immunisations section of a clinical document. Parse builds one Immunisation from the
 * substanceAdministration element of each entry and collects its errors, and AddImmunisation
 * appends immunisations built in code. Validate rebuilds the error list from each immunisation.
 * Render emits a nine-column narrative table in list order, the optional extraText and one
 * rendered entry per immunisation, or returns null when the list is empty.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using GP2GP.Utility;

namespace GP2GP
{
    public class Immunisations : Section
    {
        //---
        #region Visible Members

        //----------------------------------------

        public string extraText { get; set; }

        //----------------------------------------

        public ReadOnlyCollection<Immunisation> immunisations
        {
            // Wraps the live list: later additions are visible, but the collection itself cannot
            // be changed.
            get { return new ReadOnlyCollection<Immunisation>(_immunisations); }
        }

        //----------------------------------------

        public ArrayList  immunisationArray
        {
            // A fresh copy on each call; changes to it do not reach the section.
            get { return new ArrayList(_immunisations); }
        }


        //----------------------------------------

        public void AddImmunisation(Immunisation immunisation)
        {
            _immunisations.Add(immunisation);
        }
        #endregion Visible members

        #region Setup

        /// <summary>
        /// Sets the LOINC section code and the section template; both constructors call it before
        /// anything else.
        /// </summary>
        private void setup()
        {
            sectionCode = new Code()
            {
                code = "11369-6",
                displayName = "Immunisations",
                codeSystem = "2.16.840.1.113883.6.1",
                codeSystemName = "LOINC STATIC"
            };

            templates.Add(new Template()
            {
                oid = "2.16.840.1.113883.2.18.7.2.5"
            });
        }
        #endregion Initialization


        //---
        #region Private Members
        private List<Immunisation> _immunisations = new List<Immunisation>();
        #endregion

        //---
        #region Constructor
        public Immunisations()
        {
            setup();
        }

        public Immunisations(XElement xImm)
        {
            setup();
            // Parse has no try/catch, so an exception from any entry propagates out of this
            // constructor.
            Parse(xImm);
        }

        #endregion

        //---
        #region Parse HL7
        public override void Parse(XElement xSection)
        {
            // Entries are processed in document order; an exception from one entry stops the loop
            // and leaves earlier immunisations in the list.
            foreach (XElement xe in xSection.Elements(ns + "entry"))
            {
                var si = xe.Element(ns + "substanceAdministration");
                var im = new Immunisation(si, clinicalDocument);
                _immunisations.Add(im);
                // Errors found while constructing each immunisation are copied into the section's
                // list as parsing goes.
                _errors.AddRange(im.errors);
            }
        }
        #endregion

        //---
        #region Validate
        public override void Validate()
        {
            // Clearing first discards errors gathered during Parse; afterwards the list holds only
            // what each immunisation reports from its own Validate.
            _errors.Clear();
            foreach (Immunisation im in _immunisations)
            {
                im.Validate();
                errors.AddRange(im.errors);
            }
        }

        #endregion

        #region Render
        public override XElement Render(XNamespace ns)
        {
            // With no immunisations there is no section output at all.
            if (_immunisations.Count == 0)
                return null;

            var v = new voRender();
            v.text = getText(ns);
            v.title = "Immunisations";
            v.entries = getEntries(ns);
            v.extraText = extraText;
            return base.BaseRender(v);
        }

        private XElement getText(XNamespace ns)
        {
            XElement xr;
            // The header has nine columns and each row builds nine cells in the same order, so a
            // new field needs a header cell and a row cell at matching positions.
            xr = new XElement(ns + "table",
                new XElement(ns + "thead",
                    new XElement(ns + "tr",
                        new XElement(ns + "th", "Vaccine"),
                        new XElement(ns + "th", "Date"),
                        new XElement(ns + "th", "Seq"),
                        new XElement(ns + "th", "Route"),
                        new XElement(ns + "th", "Site"),
                        new XElement(ns + "th", "Indication"),
                        new XElement(ns + "th", "Status"),
                        new XElement(ns + "th", ""),
                        new XElement(ns + "th", "+")
                        )
                    ),
                new XElement (ns + "tbody",
                from imm in _immunisations
                select new XElement (ns + "tr",
                    new XElement (ns + "td", imm.code.getTextFromCode()),
                    new XElement (ns + "td", imm.startDate.dateDisplayFormatter()),
                    new XElement (ns + "td", imm.sequence.ToString()),
                    new XElement (ns + "td", imm.route.getTextFromCode()),
                    new XElement (ns + "td", imm.site.getTextFromCode()),
                    new XElement (ns + "td", imm.indication.getTextFromCode()),
                    new XElement (ns + "td", imm.status.getTextFromCode()),
                    new XElement(ns + "td", imm.nvp.getText()),
                    new XElement(ns + "td", imm.getAttachmentText()))
                    )
                    );
            return xr;
        }

        private IEnumerable getEntries(XNamespace ns)
        {
            // Deferred: Render runs on each immunisation only when the entries are enumerated, and
            // its result is used as the entry without an extra entry wrapper here.
            var xr = from imm in _immunisations
                     select imm.Render();
            return xr;
        }
        #endregion


    }
}
