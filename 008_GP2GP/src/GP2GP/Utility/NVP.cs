/*
 * Holds a group of name-value items with an optional start and end date. The group is read from or
 * written to a single observation that carries a fixed template id and wraps one nested
 * observation per item. getText shows the same items as a bold-labelled list for narrative tables.
 * Both the list and the rendered XML are null when the group has no items, so callers can add them
 * to a parent without checking first.
 */
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Collections;
using System.Collections.ObjectModel;

namespace GP2GP.Utility
{
    /// <summary>
    /// A NVP group consists of NVP items.
    /// An NVP item has the same properties as a normal observation.
    /// </summary>
    public class NVP : BodyBase{
        public NVP(){
        }

        /// <summary>
        /// Initialised inline, so the parsing constructor, which does not chain to the empty one,
        /// still has a list to add to.
        /// </summary>
        private List<NvpItem> _items = new List<NvpItem>();

        public ReadOnlyCollection<NvpItem> items
        {
            get { return new ReadOnlyCollection<NvpItem>(_items); }
        }

        private string _nvpStartDate;
        private string _nvpEndDate;

        public string startDate
        {
            get { return _nvpStartDate; }
            set { _nvpStartDate = value; }
        }

        public string endDate
        {
            get { return _nvpEndDate; }
            set { _nvpEndDate = value; }
        }

        private Code _code = Constants.nvpCode;

        public XElement getText()
        {
            // Returns null instead of an empty list, and LINQ to XML leaves null out of its
            // parent.
            if (_items.Count == 0) return null;

            // Each item shows its label in bold followed by its text; for example, displayName
            // 'Plan' and text 'Gold' give a bold 'Plan: ' followed by 'Gold'.
            XElement text = new XElement(ns + "list", _items.Select(i => 
                    new XElement(ns + "item", 
                        new XElement(ns + "content", new XAttribute("styleCode", "Bold"), i.displayName + ": "), i.text
                    )
                )
            );
            return text;
        }
        /// <summary>
        /// Parses an NVP and loads its values into self.
        /// </summary>
        public NVP(XElement xNvp){
            // Descendants picks up every observation under the group element, including any nested
            // inside an item.
            var xNvpItems = xNvp.Descendants(ns + "observation")
                .Select(v => v);

            // Parse each NVP Item
            foreach (var item in xNvpItems)
            {
                _items.Add(new NvpItem(item));
            }

            // The dates come from the group's own effectiveTime, not from any item's.
            XElement effectiveTime = xNvp.Element(ns + "effectiveTime");
            startDate = getLowDate(effectiveTime);
            endDate = getHighDate(effectiveTime);
        }

        public ArrayList itemsArray
        {
            get { return new ArrayList(_items); }
        }

        public void addItem(NvpItem value1){
            _items.Add(value1);
        }

        /// <summary>
        /// Called by Policy.Render; the template id written here is what NVPFactory looks for when
        /// reading the group back.
        /// </summary>
        internal XElement Render(){
            // this is the entryRelationship that will be returned
            XElement nvpEntryRelationship = null;

            // there must be atleast one nvp item
            if (_items.Count > 0){
                nvpEntryRelationship = 
                    new XElement(ns + "entryRelationship",
                        new XAttribute("typeCode", "COMP"),
                        new XElement(ns + "observation",
                            new XAttribute("moodCode", "EVN"),
                            new XAttribute("classCode", "OBS"),
                            new XElement(ns + "templateId", 
                                new XAttribute("root", "2.16.840.1.113883.2.18.7.2.27")
                            ),
                            _code.Render(),
                            getEffectiveTime(startDate, endDate),
                            _items.Select(v => renderValue(v)) 
                        )
                    );
            }
            return nvpEntryRelationship;
        }

        /// <summary>
        /// Each item is written as a nested observation whose code carries the item's code
        /// attributes and whose value holds its text, typed as ST.
        /// </summary>
        private XElement renderValue(NvpItem item)
        {
            return 
                    new XElement(ns + "entryRelationship",
                        new XAttribute("typeCode", "COMP"),
                        new XElement(ns + "observation",
                            new XAttribute("moodCode", "EVN"),
                            new XAttribute("classCode", "OBS"),
                            new XElement(ns + "code", 
                                getAttribute("code", Code.RenderCodeValue(item.code)),
                                getAttribute("codeSystem", item.codeSystem),
                                getAttribute("codeSystemName", item.codeSystemName),
                                getAttribute("displayName", item.displayName)
                            ),
                            new XElement(ns + "value", new XAttribute(xsi + "type", "ST"), item.text)
                        )
                    );
        }
    }
}
