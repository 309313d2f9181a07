/*
 * Level2Section handles sections whose content is only a list of free-text descriptions held as
 * Level2Entry items. Parse reads them from the rows of the section's narrative table. Render
 * rebuilds a one-column table from the items and passes it to BaseRender. Validate checks the
 * section and then each item, using the section title.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using GP2GP;
using GP2GP.Utility;

namespace eDischarge
{
    public class Level2Section : Section, IRender
    {
        /// <summary>
        /// The single list of entries; it changes only through AddItem, including during parsing.
        /// </summary>
        private List<Level2Entry> _items = new List<Level2Entry>();

        internal String title { get; set; }

        //**** Read Only Collections - DO NOT TOUCH THIS.
        public ReadOnlyCollection<Level2Entry> items
        {
            get
            {
                return new ReadOnlyCollection<Level2Entry>(_items);
            }
        }
        public System.Collections.ArrayList itemsArray
        {
            get
            {
                return new System.Collections.ArrayList(_items);
            }
        }
        public Level2Section(){}
        /// <summary>
        /// Unlike the derived sections, this constructor parses without any title or section code
        /// being set.
        /// </summary>
        public Level2Section(XElement xPscript){
            Parse(xPscript);
        }
        public override void Parse(XElement xSection) {
            // A section that lacks text or text/table makes a member call on null and throws a
            // NullReferenceException. The table element itself is kept as sectionText.
            sectionText = xSection.Element(ns + "text").Element(ns + "table");
            foreach (XElement xRow in sectionText.Elements(ns + "tbody").Elements(ns + "tr")) {
                //For level 2 there will be a single entry...
                String descText = string.Empty;
                // descText is reset for each cell, so a row keeps only its last cell's text. For
                // example, cells "A" and "B" give one item "B".
                foreach (var td in xRow.Elements(ns + "td")) {
                    descText = string.Empty;
                    try{
                        descText = td.Value.ToString();
                    }
                    catch{}
                }
                // Rows whose last cell is empty, or rows with no cells at all, add no item.
                if (!String.IsNullOrEmpty(descText)) {
                    AddItem(descText);
                }
            }
        }
        public void AddItem(String description)
        {
            Level2Entry item = new Level2Entry();
            item.description = description;
            _items.Add(item);
        }

        /// <summary>
        /// Returns null when there are no items, so an empty section produces no element. Otherwise
        /// the freshly built table also replaces sectionText before BaseRender runs.
        /// </summary>
        public override XElement Render(XNamespace ns) {
            XElement element = null;
            if (_items.Count > 0) {
                voRender localVORender = new voRender();
                localVORender.text = getDisplayText(ns);
                localVORender.title = this.title;
                sectionText = localVORender.text;
                element = BaseRender(localVORender);
            }
            return element;
        }
        private XElement getDisplayText(XNamespace ns) {
            XElement element = new XElement(ns + "table",
                new XElement(ns + "thead",
                    new XElement(ns + "tr",
                        new XElement(ns + "th","Description")
                    )
                ),
                new XElement(ns + "tbody", from entry in _items
                                            select new XElement(ns + "tr",
                                                new XElement(ns + "td", entry.description)
                                                )
                            )
                        );
            return element;
        }
        public override void Validate()
        {
            _errors.Clear();
            base.Validate();
            // Each entry's messages are added after the section's own, and the title is passed so
            // an entry can name its section.
            foreach (Level2Entry item in _items) {
                item.Validate(title);
                _errors.AddRange(item.errors);
            }
        }
    }
}
