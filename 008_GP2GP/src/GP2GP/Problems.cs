/*
 * Reads and writes the problem-list section of a clinical document. Problems holds a list of
 * Problem entries: Parse builds one Problem per section entry, and Render turns the list back into
 * a display table plus one coded observation entry per problem. Problem keeps its status, age at
 * onset, comment, confidence, severity, sequelae and recorder. It reads each from a nested
 * observation chosen by its code and writes it back under the same code, so the codes in the
 * constructor's filters and in the render helpers must stay in step. The Problem constructor
 * swallows exceptions field by field, leaving a field at its default when its XML is missing or
 * malformed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using GP2GP.Utility;

namespace GP2GP
{
	public class Problems : Section, IRender
	{

		/// <summary>
		/// Backing list for every accessor below; Parse, AddProblem and getSample append to it and
		/// nothing here removes entries.
		/// </summary>
		private List<Problem> _problems = new List<Problem>();

		public Problem getProblemById(string Id)
		{
			// Matches on the id root only. First throws InvalidOperationException when no problem
			// has that root, and returns the earliest when several share it.
			return (from e in _problems where e.id.root == Id select e).First();
		}
		public ReadOnlyCollection<Problem> problems
		{
			// Read-only wrapper over the live list, so later additions show through it but callers
			// cannot add or remove.
			get { return _problems.AsReadOnly(); }
		}
		public XElement xProblems;
		public ArrayList problemArray
		{
			// Builds a new ArrayList on each call, so adding to or removing from it leaves the
			// section's own list unchanged.
			get { return new ArrayList(this._problems); }
		}
		public void AddProblem(Problem problem)
		{
			_problems.Add(problem);
		}
		private void setup()
		{
			// Sets the section's coded heading and template id; each constructor and Parse call
			// this first.
			sectionCode = new GP2GP.Utility.Code() { code = "11450-4", displayName = "Problem List", codeSystem = "2.16.840.1.113883.6.1", codeSystemName = "LOINC STATIC" };
			templates.Add(new GP2GP.Utility.Template() { oid = "2.16.840.1.113883.2.18.7.2.4" });
		}

		public Problems()
		{
			setup();
		}
		public Problems(XElement xproblems)
		{
			setup();
		}
		public override void Parse(XElement xSection)
		{
			setup();
			// Keeps the source element; parsed problems are appended to any already in the list,
			// which is not cleared first.
			xProblems = xSection;
			foreach (var xProblem in xSection.Elements(ns + "entry"))
			{
				// Each entry is expected to wrap one observation. The Problem constructor reads
				// all fields from it, and its parsing errors are carried into this section's
				// errors.
				Problem prob = new Problem(xProblem.Element(ns + "observation"), clinicalDocument);
				_problems.Add(prob);
				_errors.AddRange(prob.errors);
			}
		}


		public override Dictionary<int, string> getSampleList()
		{
			// Only one sample is offered, and getSample does not look at its sampleId.
			return new Dictionary<int, string>() { { 1, "Basic Sample"} };

		}
		public override XElement getSample(int sampleId)
		{
			// Builds a fixed example problem with dates, a code and one comment extra, and appends
			// it to the list, so each call adds another copy before the whole list is rendered.
			Problem p = new Problem();
			p.code.code = "xx";
			p.code.codeSystem = "1.2.3.4";
			p.code.displayName = "Asthma";
			p.startDate = "1955";
			p.endDate = "1988";
			Extra extra = new Extra() { code = new Utility.Code() { code = "48767-8", codeSystem = "2.3.4.5" }, text = "This is a comment about the problem" };
			extra.code.displayName = "comment";
			p.addExtra(extra);
			this._problems.Add(p);
			return Render(ns);
		}
		public override void Validate()
		{
			// Clearing first keeps repeated calls from piling up old errors; each problem is then
			// revalidated and its errors appended.
			_errors.Clear();
			base.Validate();
			foreach (Problem p in _problems)
			{
				p.Validate();
				errors.AddRange(p.errors);
			}


		}
		public override XElement Render(XNamespace ns)
		{
			// An empty list yields null rather than an empty section.
			if (_problems.Count == 0) return null;
			voRender v = new voRender();
			// The readable table and the coded entries come from the same list, so rows and
			// entries appear in the same order.
			v.text = getList(ns);
			v.title = "Problem List";
			v.entries = getEntries(ns);

			return BaseRender(v);
		}

		private XElement getList(XNamespace ns)
		{
			XElement table;
			// Thirteen header cells and thirteen cells per row; cells are placed only by position,
			// so both must keep the same order.
			table = new XElement(ns + "table", new object[] { new XElement(ns + "thead", new XElement(ns + "tr", new object[] { new XElement(ns + "th", "Problem"), new XElement(ns + "th", "Date of Onset"),
                     new XElement(ns + "th", "Date of Resolution"), new XElement(ns + "th", "Status"), new XElement(ns + "th", "Age Onset"), new XElement(ns + "th", "Confidence"),
                    new XElement(ns + "th", "Severity"), new XElement(ns + "th", "Sequelae"),  new XElement(ns + "th", "Recorded By"), new XElement(ns + "th", "Recorded On"),
                     new XElement(ns + "th", "Comments"), new XElement(ns + "th", ""), new XElement(ns + "th", "+")})),
                     new XElement(ns + "tbody", from problem in _problems
                            select new XElement(ns + "tr",
                            new XElement(ns + "td", problem.display),
                                new XElement(ns + "td", problem.startDate.dateDisplayFormatter()),
                                new XElement(ns + "td", problem.endDate.dateDisplayFormatter()),
                                new XElement(ns + "td", problem.status.ToString()),
                                new XElement(ns + "td", problem.ageOnset),
                                new XElement(ns + "td", problem._confidence.codedValue.display),  // confidence
                                new XElement(ns + "td", problem._severity.codedValue.display),    // severity
                                new XElement(ns + "td", problem._sequelae.codedValue.display),    // sequelae
                                new XElement(ns + "td", getRecorderName(problem.recorder)),
                                new XElement(ns + "td", problem.dateRecorded.dateDisplayFormatter()),
                                new XElement(ns + "td", problem.comment),
                                new XElement(ns + "td", problem.nvp.getText()),
                                new XElement(ns + "td", problem.getAttachmentText()))) });

			return table;

		}

		private string getRecorderName(GP2GP.Performer recorder)
		{
			// Returns an empty string when there is no recorder, and also when reading the name
			// throws, so one bad recorder does not abort the table.
			string recordedBy = string.Empty;
			try
			{
				if (recorder != null)
				{
					recordedBy = recorder.name;
				}
			}
			catch { }
			return recordedBy;
		}

		private IEnumerable getEntries(XNamespace ns)
		{
			// The query is lazy and runs when the result is enumerated during rendering, so it
			// sees the list as it stands then. Helpers that return null for an absent value drop
			// out, because LINQ to XML ignores null content: a problem with no comment gets no
			// comment relationship.
			var entries = from p in _problems
						  select new XElement(ns + "entry",
							  new XElement(ns + "observation", new XAttribute("classCode", "OBS"), new XAttribute("moodCode", "EVN"),
							  new XElement(ns + "templateId", new XAttribute("root", "2.16.840.1.113883.2.18.7.2.4.1")),
								  getId(p.id), p.code.Render(), new XElement(ns + "effectiveTime", getSimpleElement("low", "value", p.startDate), getSimpleElement("high", "value", p.endDate)),
									renderProblemStatus(p),
									renderComment(p),
									renderAgeOnset(p),
									renderEr(p._confidence, "17162000", "confidence"),
									renderEr(p._severity, "246112005", "severity"),
									renderEr(p._sequelae, "362977000", "sequelae"),
									from s in getRenderedExtras(p) select s,
									from s in p.commonRendering() select s));
			return entries;
		}
		private List<XElement> getRenderedExtras(Problem p)
		{
			var comments = new List<XElement>();
			// The recorder relationship is written only when at least one performer is set.
			if (p._recorder.performers.Count > 0) comments.Add(p._recorder.Render());
			return comments;
		}
		private XElement renderProblemStatus(Problem p)
		{
			GP2GP.Utility.Code code = new GP2GP.Utility.Code() { codeSystem = "2.16.840.1.113883.6.96" };

			// Maps the status enum to the matching constant on Problem. The default covers Active
			// and any value not listed, so an unlisted status renders as Active.
			switch (p.status)
			{
				case ProblemStatus.Chronic:
					code.code = Problem.PROBLEM_STATUS_CHRONIC;
					code.displayName = "Chronic";
					break;
				case ProblemStatus.Inactive:
					code.code = Problem.PROBLEM_STATUS_INACTIVE;
					code.displayName = "Inactive";
					break;
				case ProblemStatus.Intermittent:
					code.code = Problem.PROBLEM_STATUS_INTERMITTENT;
					code.displayName = "Intermittent";
					break;
				case ProblemStatus.Recurrent:
					code.code = Problem.PROBLEM_STATUS_RECURRENT;
					code.displayName = "Recurrent";
					break;
				case ProblemStatus.Rule_Out:
					code.code = Problem.PROBLEM_STATUS_RULE_OUT;
					code.displayName = "Rule out";
					break;
				case ProblemStatus.Ruled_Out:
					code.code = Problem.PROBLEM_STATUS_RULED_OUT;
					code.displayName = "Ruled out";
					break;
				case ProblemStatus.Resolved:
					code.code = Problem.PROBLEM_STATUS_RESOLVED;
					code.displayName = "Resolved";
					break;

				default: // Problem.PROBLEM_STATUS_ACTIVE
					code.code = Problem.PROBLEM_STATUS_ACTIVE;
					code.displayName = "Active";
					break;
			}
			// Wrapped under the code 26349005, which the Problem constructor searches for when
			// reading status back, so the two must change together.
			XElement status = new XElement(ns + "entryRelationship",
							   new XAttribute("typeCode", "REFR"),
							   new XElement(ns + "observation", new XAttribute("classCode", "OBS"),
								   new XAttribute("moodCode", "EVN"),
								   new XElement(ns + "code",
										new XAttribute("code", "26349005"),
										new XAttribute("codeSystem", "2.16.840.1.113883.6.96"),
										new XAttribute("displayName", "status")),
										code.RenderAsValue()));
			return status;
		}
		private XElement renderAgeOnset(Problem p)
		{
			XElement ageOnset = null;
			// Both null and empty strings skip the relationship. The code 445518008 matches the
			// one the Problem constructor reads age at onset from.
			if (!String.IsNullOrEmpty(p.ageOnset))
			{
				ageOnset = new XElement(ns + "entryRelationship",
					new XAttribute("typeCode", "REFR"),
					new XElement(ns + "observation", new XAttribute("classCode", "OBS"), new XAttribute("moodCode", "EVN"),
						new XElement(ns + "code", new XAttribute("code", "445518008"), new XAttribute("codeSystem", "2.16.840.1.113883.6.96"), new XAttribute("displayName", "Age at onset")),
						new XElement(ns + "value", new XAttribute(xsi + "type", "ST"), p.ageOnset)));
			}
			return ageOnset;
		}
		private XElement renderComment(Problem p)
		{

			XElement comment = null;

			// Same pattern for comments, keyed by 288790002 in both directions, with the value
			// written as xsi:type ST text.
			if (!String.IsNullOrEmpty(p.comment))
			{
				comment = new XElement(ns + "entryRelationship",
					new XAttribute("typeCode", "REFR"),
					new XElement(ns + "observation", new XAttribute("classCode", "OBS"), new XAttribute("moodCode", "EVN"),
						new XElement(ns + "code", new XAttribute("code", "288790002"), new XAttribute("codeSystem", "2.16.840.1.113883.6.96"), new XAttribute("displayName", "comments")),
						new XElement(ns + "value", new XAttribute(xsi + "type", "ST"), p.comment)));
			}
			return comment;
		}
		/// <summary>
		/// Shared writer for confidence, severity and sequelae. attributeCode must equal the code
		/// the constructor filters on; for example, severity uses 246112005 both here and there.
		/// </summary>
		private XElement renderEr(Extra ex, string attributeCode, string attributeName)
		{
			XElement er = null;

			// A coded value carrying a nullFlavor is treated as absent, and nothing is emitted.
			if (String.IsNullOrEmpty(ex.codedValue.nullFlavor))
			{
				er = new XElement(ns + "entryRelationship",
						new XAttribute("typeCode", "REFR"),
						new XElement(ns + "observation", new XAttribute("classCode", "OBS"), new XAttribute("moodCode", "EVN"),
						new XElement(ns + "code", new XAttribute("code", attributeCode), new XAttribute("codeSystem", "2.16.840.1.113883.6.96"), new XAttribute("displayName", attributeName)),
						ex.codedValue.RenderAsValue()));
			}


			return er;
		}
	}
	/// <summary>
	/// Keeps confidence, severity, sequelae and recorder in Extra objects preset with the codes
	/// used to write and read them.
	/// </summary>
	public class Problem : Entry
	{
		/// <summary>
		/// Status codes shared by the constructor, which maps them to ProblemStatus, and by
		/// Problems.renderProblemStatus, which maps back.
		/// </summary>
		internal const string PROBLEM_STATUS_ACTIVE = "55561003";
		internal const string PROBLEM_STATUS_INACTIVE = "73425007";
		internal const string PROBLEM_STATUS_CHRONIC = "90734009";
		internal const string PROBLEM_STATUS_INTERMITTENT = "7087005";
		internal const string PROBLEM_STATUS_RECURRENT = "255227004";
		internal const string PROBLEM_STATUS_RULE_OUT = "415684004";
		internal const string PROBLEM_STATUS_RULED_OUT = "410516002";
		internal const string PROBLEM_STATUS_RESOLVED = "413322009";

		public ProblemStatus status { get; set; }

		/// <summary>
		/// Aliases of startDate and endDate; setting either changes the same field.
		/// </summary>
		public string dateStarted { get { return startDate; } set { startDate = value; } }
		public string dateEnded { get { return endDate; } set { endDate = value; } }

		/// <summary>
		/// Replaced wholesale by the constructor when it finds an entryRelationship with the same
		/// code 37920003.
		/// </summary>
		internal Extra _recorder = new Extra() { code = new Utility.Code() { code = "37920003", codeSystem = "2.16.840.1.113883.6.96", displayName = "Recorder" } };
		public GP2GP.Performer recorder
		{
			get
			{
				// Only the first performer is exposed; the setter clears the list so it holds just
				// the new one.
				if (_recorder.performers.Count > 0)
				{
					return _recorder.performers[0];
				}
				else return null;
			}
			set
			{
				_recorder.clearPerformers();
				_recorder.addPerformer(value);
			}
		}
		/// <summary>
		/// Stored on the recorder Extra, so it is rendered with that extra rather than with the
		/// problem's own dates.
		/// </summary>
		public string dateRecorded { get { return _recorder.date; } set { _recorder.date = value; } }

		/// <summary>
		/// Preset with the code that renderEr writes and the constructor matches; setConfidence
		/// replaces only the coded value, not this code.
		/// </summary>
		internal Extra _confidence = new Extra() { code = new Utility.Code() { code = "17162000", codeSystem = "2.16.840.1.113883.6.96", displayName = "certainty" } };
		public void setConfidence(GP2GP.Utility.Code code)
		{
			_confidence.codedValue = code;
		}
		public GP2GP.Utility.Code confidence { get { return _confidence.codedValue; } }

		internal Extra _severity = new Extra() { code = new Utility.Code() { code = "246112005", codeSystem = "2.16.840.1.113883.6.96", displayName = "severity" } };
		public GP2GP.Utility.Code severity { get { return _severity.codedValue; } }
		public void setSeverity(GP2GP.Utility.Code code)
		{
			_severity.codedValue = code;
		}

		internal Extra _sequelae = new Extra() { code = new Utility.Code() { code = "362977000", codeSystem = "2.16.840.1.113883.6.96", displayName = "Sequelae" } };
		public GP2GP.Utility.Code sequelae { get { return _sequelae.codedValue; } }
		public void setSequelae(GP2GP.Utility.Code code)
		{
			_sequelae.codedValue = code;
		}

		public string ageOnset { get; set; }

		public string comment { get; set; }

		public XElement xmlProblem { get; set; }

		/// <summary>
		/// The code's view text, shown in the first table column.
		/// </summary>
		public string display { get { return code.view; } }

		private void setUp()
		{
			code = new Utility.Code();
			status = ProblemStatus.Active;
			// A fresh GUID gives problems built in code a distinct id; the XML constructor
			// overwrites it with the document's id.
			id = new Utility.II(Guid.NewGuid().ToString());
			templates.Add(new Utility.Template { oid = "2.16.840.1.113883.2.18.7.2.4.1" });
		}

		public Problem() { setUp(); }
		public Problem(XElement xobservation, ClinicalDocument clinDoc)
		{
			setUp();

			this.clinicalDocument = clinDoc;
			commonParsing(xobservation);
			xmlProblem = xobservation;
			id = new Utility.II(xobservation.Element(ns + "id"));
			XElement eft = xobservation.Element(ns + "effectiveTime");
			startDate = getLowDate(eft);
			endDate = getHighDate(eft);


			// Template ids from the XML are appended after the one setUp already added.
			foreach (var et in xobservation.Elements(ns + "templateId")) { templates.Add(new Utility.Template { oid = et.Attribute("root").Value }); }


			XElement xCode = xobservation.Element(ns + "code");

			code = new Utility.Code(xCode);

			try
			{
				// Descendants reaches observations at any depth below any entryRelationship. If
				// several carry the status code, the last one processed wins. Any exception, such
				// as a missing value element, ends the loop and leaves status at its previous
				// value, Active by default.
				foreach (XElement ob in (from er in xobservation.Descendants(ns + "entryRelationship").Descendants(ns + "observation") where er.safeElementAttributeValue(ns + "code", "code") == "26349005" select er))
				{
					XElement ox = ob;
					Utility.Code valueCode = new Utility.Code(ox.Element(ns + "value"));

					if (valueCode.code == PROBLEM_STATUS_CHRONIC)
					{
						status = ProblemStatus.Chronic;
					}
					else if (valueCode.code == PROBLEM_STATUS_INACTIVE)
					{
						status = ProblemStatus.Inactive;
					}
					else if (valueCode.code == PROBLEM_STATUS_INTERMITTENT)
					{
						status = ProblemStatus.Intermittent;
					}
					else if (valueCode.code == PROBLEM_STATUS_RECURRENT)
					{
						status = ProblemStatus.Recurrent;
					}
					else if (valueCode.code == PROBLEM_STATUS_RULE_OUT)
					{
						status = ProblemStatus.Rule_Out;
					}
					else if (valueCode.code == PROBLEM_STATUS_RULED_OUT)
					{
						status = ProblemStatus.Ruled_Out;
					}
					else if (valueCode.code == PROBLEM_STATUS_RESOLVED)
					{
						status = ProblemStatus.Resolved;
					}
					else
					{
						// A status code outside the constants falls back to Active.
						status = ProblemStatus.Active;
					}
				}
			}
			catch { }

			try
			{
				foreach (XElement ob in (from er in xobservation.Descendants(ns + "entryRelationship").Descendants(ns + "observation") where er.safeElementAttributeValue(ns + "code", "code") == "445518008" select er))
				{
					XElement ox = ob;

					// Takes the element's text as it is. A missing value element throws, and the
					// catch leaves ageOnset unchanged.
					ageOnset = ox.Element(ns + "value").Value;
				}
			}
			catch { }

			try
			{
				foreach (XElement ob in (from er in xobservation.Descendants(ns + "entryRelationship").Descendants(ns + "observation") where er.safeElementAttributeValue(ns + "code", "code") == "288790002" select er))
				{
					XElement ox = ob;
					this.comment = ox.Element(ns + "value").Value;
				}
			}
			catch { }

			try
			{
				foreach (XElement ob in (from er in xobservation.Descendants(ns + "entryRelationship").Descendants(ns + "observation") where er.safeElementAttributeValue(ns + "code", "code") == "17162000" select er))
				{
					XElement ox = ob;
					// Confidence, sequelae and severity follow the same pattern, each replacing
					// only the coded value on its preset Extra.
					setConfidence(new Utility.Code(ox.Element(ns + "value")));
				}
			}
			catch { }

			try
			{
				foreach (XElement ob in (from er in xobservation.Descendants(ns + "entryRelationship").Descendants(ns + "observation") where er.safeElementAttributeValue(ns + "code", "code") == "362977000" select er))
				{
					XElement ox = ob;

					setSequelae(new Utility.Code(ox.Element(ns + "value")));
				}
			}
			catch { }

			try
			{
				foreach (XElement ob in (from er in xobservation.Descendants(ns + "entryRelationship").Descendants(ns + "observation") where er.safeElementAttributeValue(ns + "code", "code") == "246112005" select er))
				{
					XElement ox = ob;

					setSeverity(new Utility.Code(ox.Element(ns + "value")));
				}
			}
			catch { }

			try
			{
				// Every entryRelationship is tried as an Extra. The inner catch skips any that
				// fail to parse so the rest are still checked, and the last one with the recorder
				// code replaces _recorder.
				IEnumerable<XElement> extras = from er in xobservation.Descendants(ns + "entryRelationship") select er;
				foreach (var x in extras)
				{
					try
					{
						Extra extra = new Extra(x);
						if (extra.code.code == "37920003")
						{
							_recorder = extra;
						}
					}
					catch { }
				}
			}
			catch { }
		}

		public override void Validate()
		{
			// Reports only the errors collected during parsing; no field is checked here.
			_errors.Clear();

			_errors.AddRange(_parsingErrors);
		}




	}
}
