/*
 * Holds a care plan section as a list of care plan items, filled either by AddCarePlanItem or by
 * Parse, which builds one CarePlanItem from the act inside each entry element. Render produces
 * nothing when the list is empty. Otherwise it builds a narrative table with one row per item and
 * a sequence of entry elements wrapping each item's own rendering, then hands both to the base
 * BaseRender with the title and extraText. The two list accessors build a new wrapper or copy over
 * the internal list on each read.
 */
namespace GP2GP
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
	using System.Collections.ObjectModel;

    using Utility;

    /// <summary>
    /// Represents the Care Plan supplied in the Record Extract Transfer (Fig 4.6)
    /// </summary>
	public class CarePlan : Section
	{
        private List<CarePlanItem> _items = new List<CarePlanItem>();
        public string extraText { get; set; }

        public CarePlan() 
		{
            setup();
        }

        private void setup() 
		{
            sectionCode = new Code() { code = "18664-3", displayName = "Plan", codeSystem = "2.16.840.1.113883.6.1", codeSystemName = "LOINC STATIC" };
            templates.Add(new Template() { oid = "2.16.840.1.113883.2.18.7.2.17" });
        }

        public void AddCarePlanItem(CarePlanItem item)
        {
            _items.Add(item);
        }

		public ReadOnlyCollection<CarePlanItem> carePlanItems
        {
            // The read-only wrapper sits over the live list, so items added later appear through
            // an existing wrapper, but callers cannot add through it.
            get { return new ReadOnlyCollection<CarePlanItem>(_items); }
        }
		
		public ArrayList carePlanArray
		{
			// The ArrayList constructor copies the items, so changes to the returned array never
			// reach _items.
			get { return new ArrayList(_items); }
		}
		
        /// <summary>
        /// NOTE: entries parsing: each entry's act is interpreted as a Care Plan item
        /// </summary>
        /// <param name="xSection"></param>
        public override void Parse(XElement xSection)
        {
            setup();
            // Care plan entries sections/entry 
            foreach (XElement e in xSection.Descendants(ns + "entry"))
            {
	            // Descendants finds entry elements at any depth, and each one yields one item
	            // built from its act child.
	            _items.Add( new CarePlanItem(e.Element(ns + "act"), clinicalDocument) );
            }
        }

        /// <summary>
        /// render the Care Plan section
        /// </summary>
        /// <param name="ns">caller's namespace</param>
        /// <returns></returns>
        public override XElement Render(XNamespace ns)
        {
            // A section with no items renders as null rather than as an empty section.
            if (this._items.Count == 0)
                return null;

            voRender r = new voRender();
            r.text = getList(ns);
            r.title = "Plan";
            r.entries = getEntries();
            r.extraText = this.extraText;
            return base.BaseRender(r);
        }

        private XElement getList(XNamespace ns)
        {
            // There are six columns per row: type, description, formatted due date, comment,
            // name-value text under a blank header, and attachment text under "+".
            XElement list = new XElement(ns + "table",
                new XElement(ns + "thead",
                    new XElement(ns + "tr",
                        new XElement(ns + "th", "Type"),
                        new XElement(ns + "th", "Item"),
                        new XElement(ns + "th", "Due Date"),
                        new XElement(ns + "th", "Comment"),
                        new XElement(ns + "th", ""),
                        new XElement(ns + "th", "+")
                        )),
                new XElement(ns + "tbody",
                        _items.Select(item => new XElement(ns + "tr",
                            new XElement(ns + "td", item.planType.ToString()),
                            new XElement(ns + "td", item.description),
                            new XElement(ns + "td", item.dueDate.dateDisplayFormatter(string.Empty)),
                            new XElement(ns + "td", item.comment),
                            new XElement(ns + "td", item.nvp.getText()),
                            new XElement(ns + "td", item.getAttachmentText())
                            ))));
            return list;
        }

        private IEnumerable getEntries()
        {
            // Select is deferred, so each item's Render runs only when BaseRender enumerates the
            // entries, not here.
            var entries = _items.Select(item => new XElement(ns + "entry", item.Render()));
            return entries;
        }

	}
}
