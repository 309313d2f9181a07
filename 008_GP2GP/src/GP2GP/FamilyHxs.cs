/*
 * Models the family history section of a clinical document as a list of FamilyHx items. Items
 * arrive through AddFamilyHx or through Parse, which builds a FamilyHx from each entry's
 * observation element and copies that item's parse errors into the section's errors. Validate
 * rebuilds the error list from the items. Render builds a table for the section text and one
 * rendered entry per item, and hands both to BaseRender.
 */
using System.Linq;
using System.Xml.Linq;
using GP2GP.Utility;
using System.Collections.ObjectModel;
using System.Collections;
using System.Collections.Generic;

namespace GP2GP {
    public class FamilyHxs : Section {
        private List<FamilyHx> _familyHxs = new List<FamilyHx>();
        private string _extraText;
        public string extraText { get { return _extraText; } set { _extraText = value; } }

        public FamilyHxs() {
            setup();
        }

        public FamilyHxs(XElement xFamily) {
            // setup runs before Parse, so the section code and template are set whichever
            // constructor is used.
            setup();
            Parse(xFamily);
        }

        /// <summary>
        /// Each read wraps the live list in a new read-only view, so later additions show through
        /// it; the ArrayList below is a copy taken at the moment of reading.
        /// </summary>
        public ReadOnlyCollection<FamilyHx> familyHxs { get { return new ReadOnlyCollection<FamilyHx>(_familyHxs); } }
        public ArrayList familyHxsArray { get { return new ArrayList(_familyHxs); } }

        public void AddFamilyHx(FamilyHx familyHx) {
            _familyHxs.Add(familyHx);
        }

        private void setup() {
            sectionCode = new  Code() {code = "10157-6", displayName = "Family History", codeSystem = "2.16.840.1.113883.6.1", codeSystemName = "LOINC STATIC" };
            templates.Add(new GP2GP.Utility.Template() { oid = "2.16.840.1.113883.2.18.7.2.12" });
        }

        public override void Parse(XElement xSection) {
            FamilyHx fh;
            foreach (XElement e in xSection.Elements(ns + "entry")) {
                fh = new FamilyHx(e.Element(ns + "observation"), this.clinicalDocument);
                _familyHxs.Add(fh);
                this._errors.AddRange(fh.errors);
            }
        }

        public override void Validate() {
            // Clearing first stops errors from parsing or an earlier run being listed twice.
            _errors.Clear();
            foreach (FamilyHx fh in _familyHxs) {
                fh.Validate();
                errors.AddRange(fh.errors);
            }
        }

        public override XElement Render(XNamespace ns) {
            // An empty section renders as null rather than an empty table.
            if (_familyHxs.Count == 0) return null;
            voRender voRender = new voRender();
            voRender.text = getText(ns);
            voRender.title = "Family History";
            voRender.entries = getEntries(ns);
            voRender.extraText = this.extraText;
            return BaseRender(voRender);
        }

        private XElement getText(XNamespace ns) {
            XElement t;
            // The header has eight columns and each row fills eight cells in the same order, so a
            // column added or moved must change both; the last two cells hold the nvp text and the
            // attachment text.
            t =
                new XElement(ns + "table",
                    new XElement(ns + "thead",
                    new XElement(ns + "tr",
                new XElement(ns + "th", "Family Member"),
                new XElement(ns + "th", "Relationship"),
                new XElement(ns + "th", "Condition"),
                new XElement(ns + "th", "Age Started"),
                new XElement(ns + "th", "Age Died"),
                new XElement(ns + "th", "Comments"),
                new XElement(ns + "th", ""),
                new XElement(ns + "th", "+")
                            )), // end tr and thead
                    new XElement(ns + "tbody",
                        from fh in _familyHxs
                            select new
                            XElement(ns + "tr",
                            new XElement(ns + "td", fh.FamilyMember),
                            new XElement(ns + "td", fh.relationship),
                            new XElement(ns + "td", fh.condition.getTextFromCode()),
                            new XElement(ns + "td", fh.ageOnset),
                            new XElement(ns + "td", fh.ageDied),
                            new XElement(ns + "td", fh.comment),
                            new XElement(ns + "td", fh.nvp.getText()),
                            new XElement(ns + "td", fh.getAttachmentText())

                            )

                            )
                    );
            return t;
        }
        private IEnumerable getEntries(XNamespace ns) {
            // The query is deferred, so each FamilyHx is rendered only when BaseRender enumerates
            // the result.
            IEnumerable<XElement> el =
                from fh in _familyHxs
                select fh.Render();
            return el;
        }
    }
}
