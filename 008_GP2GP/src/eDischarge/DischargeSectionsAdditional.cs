using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using GP2GP;
using GP2GP.Utility;

namespace eDischarge
{
	/// <summary>
	/// Class Level3Section.
	/// </summary>
	public class Level3Section : Section, IRender
	{
		/// <summary>
		/// Title heading of a section.
		/// </summary>
		private string _title;
		internal string title
		{
			get { return _title; }
			set { this._title = value; }
		}

		//Gets a collection of items in the section.
		internal List<Level3Entry> _items = new List<Level3Entry>();
		public ReadOnlyCollection<Level3Entry> items
		{
			// A read-only wrapper over the live list; callers must use AddItem to change contents.
			get { return new ReadOnlyCollection<Level3Entry>(this._items); }
		}
		public ArrayList itemsArray
		{
			get { return new ArrayList(this._items); }
		}


		//Initializes Level3Section class.
		public Level3Section() {
		}

		//Adds an l3entry item to the list.
		public void AddItem(Level3Entry l3Entry)
		{
			this._items.Add(l3Entry);
		}

		//Renders level3 entry as xml with header and text.
		public override XElement Render(XNamespace ns)
		{
			XElement section = null;
			// An empty section renders as null so it is left out of the document entirely.
			if (this._items.Count > 0)
			{
				voRender a = new voRender();
				a.text = getDisplayText(ns);
				a.title = this.title;
				a.entries = getEntries(ns);
				section = BaseRender(a);
			}
			return section;
		}

		//Returns the texts to be rendered in entries.
		internal virtual XElement getDisplayText(XNamespace ns)
		{
			// Subclasses supply the readable table; the base section has no text.
			return null;
		}

		//Returns the text of entries.
		private IEnumerable getEntries(XNamespace ns)
		{
			var q =
				from item in this._items
				select
					new XElement(ns + "entry", item.renderSingleItem()
					);
			return q;
		}

		//Validates the section and its items.
		public override void Validate()
		{
			_errors.Clear();
			base.Validate();
			foreach (Level3Entry item in this._items)
			{
				item.Validate();	//Validates items.
				_errors.AddRange(item.errors);	//Adds errors to errors list.
			}
		}
	}

	/// <summary>
	/// Class ProblemList derived from Level3Section.
	/// </summary>
	public sealed class ProblemList : Level3Section
	{
		internal const string SEC_CODE = "11450-4";	
		internal const string SEC_TEMPLATE = "2.16.840.1.113883.2.18.7.3.12";
		internal const string SEC_TITLE = "Problem List";

		public ProblemList()
		{
			SetUpL3();
		}

		public ProblemList(XElement xSection)
		{
			SetUpL3();
			Parse(xSection);
		}

		//Set up level3 method.
		private void SetUpL3() 
		{
			this.title = SEC_TITLE;
			this.sectionCode = new Code() { code = SEC_CODE, displayName = SEC_TITLE, codeSystem = "2.16.840.1.113883.6.1", codeSystemName = "LOINC STATIC" };
			this.templates.Add(new Template() { oid = SEC_TEMPLATE });
		}
		
		//Parses xml.
		public override void Parse(XElement xSection)
		{
			foreach (XElement xProblem in xSection.Elements(ns + "entry"))
			{
				// An entry without an observation passes null to the item constructor.
				ProblemListItem item = new ProblemListItem(xProblem.Element(ns + "observation"));
				this._items.Add(item);
				// Parsing errors from each item are kept with the section so they survive until
				// Validate clears them.
				this._errors.AddRange(item.errors);
			}
		}

		//Returns problem list item table text.
		internal override XElement getDisplayText(XNamespace ns)
		{
			List<ProblemListItem> entries = new List<ProblemListItem>();
			// The cast assumes every item is a ProblemListItem; any other Level3Entry added
			// through AddItem throws here.
			foreach (ProblemListItem item in this.items)
			{
				entries.Add(item);
			}

			XElement table =
				new XElement(ns + "table",
					new XElement(ns + "thead",
						new XElement(ns + "tr",
							new XElement(ns + "th", "Code"),
							new XElement(ns + "th", "Date(s)"),
							new XElement(ns + "th", "Description"),
							new XElement(ns + "th", "Status")
						)
					),
					new XElement(ns + "tbody",
						from entry in entries
						select
							new XElement(ns + "tr",
							new XElement(ns + "td", entry.code.display),
							new XElement(ns + "td", entry.startDate.dateDisplayFormatter(entry.endDate)),
							new XElement(ns + "td", entry.description),
							new XElement(ns + "td", entry.status)
							)
					)
				)
			;
			return table;
		}
	}

	/// <summary>
	/// Class DischargeDetailsAdditional.
	/// </summary>
	public sealed class DischargeDetailsAdditional : Level3Section
	{
		internal const string SEC_CODE = "34105-7";
		internal const string SEC_TEMPLATE = "2.16.840.1.113883.2.18.7.3.1";
		internal const string SEC_TITLE = "Additional Discharge Details";

		//Initialises the section.
		public DischargeDetailsAdditional()
		{
			SetUpL3();
		}

		//Initialises the section and parses it.
		public DischargeDetailsAdditional(XElement xSection)
		{
			SetUpL3();
			Parse(xSection);

		}

		//Set up method for DischargeDetailsAdditional.
		private void SetUpL3()
		{
			this.title = SEC_TITLE;
			this.sectionCode = new Code() { code = SEC_CODE, displayName = SEC_TITLE, codeSystem = "2.16.840.1.113883.6.1", codeSystemName = "LOINC STATIC" };
			this.templates.Add(new Template() { oid = SEC_TEMPLATE });
		}

		//Parses xml section.
		public override void Parse(XElement xSection)
		{
			foreach (XElement xProblem in xSection.Elements(ns + "entry"))
			{
				DischargeDetailsAdditionalItem item = new DischargeDetailsAdditionalItem(xProblem.Element(ns + "observation"));
				this._items.Add(item);
				this._errors.AddRange(item.errors);
			}
		}

		//Returns text of the discharge additional details including accident number(s), discharged to and description of discharge.
		internal override XElement getDisplayText(XNamespace ns)
		{
			List<DischargeDetailsAdditionalItem> entries = new List<DischargeDetailsAdditionalItem>();
			// Same cast rule as the problem list: every item must be a
			// DischargeDetailsAdditionalItem.
			foreach (DischargeDetailsAdditionalItem item in this.items)
			{
				entries.Add(item); 
			}

			XElement table =
				new XElement(ns + "table",
					new XElement(ns + "thead",
						new XElement(ns + "tr",
							new XElement(ns + "th", "ACC Number"),
							new XElement(ns + "th", "Discharged To"),
							new XElement(ns + "th", "Description")
						)
					),
					new XElement(ns + "tbody",
						from entry in entries
						select
							new XElement(ns + "tr",
							new XElement(ns + "td", entry.accNumber),
							new XElement(ns + "td", this.FormatDischargedTo(entry.providerDischargedTo.name.fullName,entry.organisationDischargedTo.name)),
							new XElement(ns + "td", entry.description)
						)
					)
				)
			;
			return table;
		}

		//PName is discharged person's full name and POrg is the organisation to whom the accident is discharged.
		private string FormatDischargedTo(string pName, string pOrg) 
		{
			string discharged = string.Empty;
			// Trim throws on a null name, so both arguments must be non-null strings.
			if (string.IsNullOrEmpty(pName.Trim())||string.IsNullOrEmpty(pOrg.Trim()))
			{
				// If one part is blank the other is shown alone; for example an empty name and
				// "Ward 5" gives "Ward 5", and an empty organisation gives the name.
				discharged = (string.IsNullOrEmpty(pOrg))?pName:pOrg;
			} 
			else 
			{
				// Both present gives "name, organisation", for example "Jo Bloggs, Ward 5".
				discharged = pName + ", " + pOrg;
			}
			return discharged;
		}
	}
}
