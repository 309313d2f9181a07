/*
 * Holds a section's list of procedures, built either in code through AddProcedure and getSample or
 * from a section element through Parse. Both constructors run setup first to fix the section code
 * and template. Parse creates one Procedure per entry and gathers their errors; Validate rebuilds
 * the error list from the base section and each procedure. Render turns the list into a narrative
 * table plus one entry per procedure and hands both to BaseRender, returning null when there are
 * no procedures.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using System.Collections;
using GP2GP.Utility;

namespace GP2GP
{
    public class Procedures : Section, IRender
    {
        private string _title;

        public string title
        {
            get { return _title; }
            set { _title = value; }
        }

        private string _extraText;

        public string extraText
        {
            get { return _extraText; }
            set { _extraText = value; }
        }

        /// <summary>
        /// Returns the first procedure whose id.root equals Id; First throws
        /// InvalidOperationException when no procedure matches.
        /// </summary>
        public Procedure getProcedureById(string Id)
        {
            return _procedures.Where(e => e.id.root == Id).First();
        }

        private List<Procedure> _procedures = new List<Procedure>();

        /// <summary>
        /// Read-only wrapper over the live list; AddProcedure, Parse and getSample all append to
        /// this same list.
        /// </summary>
        public ReadOnlyCollection<Procedure> procedures
        {
            get
            {
                return new ReadOnlyCollection<Procedure>(_procedures);
            }
        }

        /// <summary>
        /// Copies the procedures into a new ArrayList on each read, so changes to it do not reach
        /// this section.
        /// </summary>
        public ArrayList procedureArray
        {
            get { return new ArrayList(_procedures); }
        }

        public void AddProcedure(Procedure procedure)
        {
            _procedures.Add(procedure);
        }
        /// <summary>
        /// Sets all the pertinent stuff that never chang
        /// </summary>
        private void setup()
        {
            sectionCode = new Code()
                {
                    code = "47519-4",
                    displayName = "Procedures",
                    codeSystem = "2.16.840.1.113883.6.1",
                    codeSystemName = "LOINC STATIC"
                };
            this.templates.Add(new Template() { oid = "2.16.840.1.113883.2.18.7.2.16" });
        }

        public Procedures()
        {
            setup();
        }

        public Procedures(XElement xProcedures)
        {
            setup();
            Parse(xProcedures);
        }

        /// <summary>
        /// Appends to the existing list without clearing it, so calling Parse again adds the
        /// entries a second time. Each procedure element is handed clinicalDocument, and that
        /// procedure's errors are copied into this section's errors at once.
        /// </summary>
        public override void Parse(XElement xProcedures)
        {
            this.title = xProcedures.Element(ns + "title").safeValue();
            this.sectionCode = new Code(xProcedures.Element(ns + "code"));
            foreach (var xprocedure in xProcedures.Elements(ns + "entry"))
            {
                Procedure procedure = new Procedure(xprocedure.Element(ns + "procedure"), clinicalDocument);
                _procedures.Add(procedure);
                _errors.AddRange(procedure.errors);
            }
        }

        /// <summary>
        /// Clears earlier errors first, including those copied in by Parse, then collects the base
        /// section's errors followed by each procedure's own after it is validated.
        /// </summary>
        public override void Validate()
        {
            _errors.Clear();
            base.Validate();
            foreach (Procedure pro in _procedures)
            {
                pro.Validate();
                errors.AddRange(pro.errors);

            }
        }

        public override XElement Render(XNamespace ns)
        {

            // An empty section renders nothing; returning null lets a caller building XElement
            // content drop the section entirely.
            if (_procedures.Count == 0)
                return null;
            // voRender bundles the narrative table, title, coded entries and extraText for
            // BaseRender; the title is always Procedures, whatever title Parse read.
            voRender v = new voRender();

            v.text = getList(ns);
            v.title = "Procedures";
            v.entries = getEntries(ns);
            v.extraText = this.extraText;
            return base.BaseRender(v);
        }

        /// <summary>
        /// Builds the readable table: one header row of seven columns and one body row per
        /// procedure in list order; the unlabelled column holds nvp text and the + column holds
        /// attachment text.
        /// </summary>
        private XElement getList(XNamespace ns)
        {
            var element = new XElement(ns + "table",
            new XElement(ns + "thead",
             new XElement(ns + "tr",
                new XElement(ns + "th", "Date(s)"),
                new XElement(ns + "th", "Procedure"),
                new XElement(ns + "th", "Location"),
                new XElement(ns + "th", "Performer"),
                new XElement(ns + "th", "Comments"),
                new XElement(ns + "th", ""),
                new XElement(ns + "th", "+")
            )
        ),
        new XElement(ns + "tbody",
            from proc in this._procedures select
                new XElement(ns + "tr",

                    new XElement(ns + "td", proc.startDate.dateDisplayFormatter(proc.endDate)),
                    new XElement(ns + "td", proc.procedureName),
                    new XElement(ns + "td", proc.location),
                    new XElement(ns + "td", getPerformerName(proc)),
                    new XElement(ns + "td", proc.comment),
                    new XElement(ns + "td", proc.nvp.getText()),
                    new XElement(ns + "td", proc.getAttachmentText())
                 )
            )
          );

            return element;
        }

        /// <summary>
        /// An empty string keeps the cell present when a procedure has no performer.
        /// </summary>
        private string getPerformerName(Procedure proc)
        {
            if (proc.performer == null) return "";
            return proc.performer.name;
        }

        /// <summary>
        /// Keys are the ids getSample accepts; 2 adds a second procedure, any other value gives
        /// only the first.
        /// </summary>
        public override Dictionary<int, string> getSampleList()
        {
            return new Dictionary<int, string>() { { 1, "Single Problem" }, { 2, "Multiple Problems" } };
        }

        /// <summary>
        /// Adds sample procedures to this same instance before rendering, so repeated calls keep
        /// growing the list. Example: sampleId 2 renders two rows, Appendicectomy dated 20040101
        /// and R) hip replacement dated 20090101, the second with a fresh GUID as its id root.
        /// </summary>
        public override XElement getSample(int sampleId)
        {
            Procedure proc = new Procedure();
            proc.id = new II() { extension = "xx", root = "1.2.3.4" };
            proc.author = new Author() { name = new Name() { fname = "Mary", lname = "Smith" }, id = new II() { extension = "11889", root = "2.16.840.1.113883.2.18.3" } };
            proc.code = new Code() { code = "yy", codeSystem = "2.16.840.1.113883.6.96", displayName = "Appendicectomy" };
            proc.startDate = "20040101";
            proc.comment = "Peritonitis. required ICU admission.";
            this.AddProcedure(proc);
            if (sampleId == 2)
            {
                Procedure p2 = new Procedure();
                p2.id = new II() { root = Guid.NewGuid().ToString() };
                p2.code = new Code() { code = "yy", codeSystem = "2.16.840.1.113883.6.96", displayName = "R) hip replacement" };
                p2.startDate = "20090101";
                this.AddProcedure(p2);
            }
            return Render(ns);

        }

        /// <summary>
        /// Returns a deferred LINQ query: each procedure becomes an entry element wrapping
        /// RenderOneProcedure, built only when the sequence is enumerated.
        /// </summary>
        private IEnumerable getEntries(XNamespace ns)
        {
            var element =
                 from obs in this._procedures
                 select new XElement(ns + "entry", obs.RenderOneProcedure());

            return element;
        }
    }
}
