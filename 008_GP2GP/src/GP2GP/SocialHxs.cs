/*
 * Holds the social-history items of a clinical document section and turns them into a rendered
 * section with a readable table and one coded observation entry per item. Both constructors call
 * setup to fix the section code and template, and the XML constructor then parses each entry
 * element into an item, collecting the item's errors. Render builds the table and entries from the
 * same item list and passes them to BaseRender, while Validate rebuilds the error list from the
 * base section and each item.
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
    public class SocialHxs : Section, IRender
    {

        List<SocialHxItem> _socialHxItems = new List<SocialHxItem>();

        public ReadOnlyCollection<SocialHxItem> socialHxItems
        {
            get
            {
                return (new ReadOnlyCollection<SocialHxItem>(_socialHxItems));
            }
        }

        public ArrayList socialHxItemsArray
        {
            get
            {
                return (new ArrayList(_socialHxItems));
            }
        }

        public void AddSocialHxItem(SocialHxItem socialHx)
        {
            _socialHxItems.Add(socialHx);
        }

        /// <summary>
        /// Must run in every constructor so the section code and template are present before
        /// parsing or rendering.
        /// </summary>
        void setup()
        {
            sectionCode = new Code() { code = "29762-2", displayName = "Social History", codeSystem = "2.16.840.1.113883.6.1", codeSystemName = "LOINC STATIC" };
            templates.Add(new Template() { oid = "2.16.840.1.113883.2.18.7.2.13" });
        }

        public SocialHxs()
        {
            setup();
        }
        public SocialHxs(XElement xSocialHxs)
        {
            setup();
            Parse(xSocialHxs);
        }

        List<Template> _entryTemplates;
        public List<Template> entryTemplates
        {
            get => _entryTemplates;
            set => _entryTemplates = value;
        }


        /// <summary>
        /// Creates one item per direct entry child, passing the current clinicalDocument so items
        /// can resolve encounter links and attachments; item errors are copied into the section's
        /// errors.
        /// </summary>
        public override void Parse(XElement xSection)
        {
            foreach (XElement xEntry in xSection.Elements(ns + "entry"))
            {
                SocialHxItem s = new SocialHxItem(xEntry, clinicalDocument);
                _socialHxItems.Add(s);
                _errors.AddRange(s.errors);
            }
        }
        public override void Validate()
        {
            // Clearing first stops errors from a previous parse or validation from being reported
            // twice.
            _errors.Clear();
            base.Validate();
            foreach (SocialHxItem s in socialHxItems)
            {
                s.Validate();
                _errors.AddRange(s.errors);
            }
        }

        public override XElement Render(XNamespace ns)
        {
            // With no items, null is returned so that no section is emitted.
            if (socialHxItems.Count == 0) return null;
            voRender v = new voRender();
            v.text = getList(ns);
            v.title = "Social History";
            v.entries = getEntries(ns);

            return BaseRender(v);
        }
        /// <summary>
        /// Builds a six-column table in which the fifth column shows the name-value pair text and
        /// the last column shows the attachment "+" marks.
        /// </summary>
        private XElement getList(XNamespace ns)
        {
            var rt = new XElement(ns + "table",
                    new XElement(ns + "thead",
                        new XElement(ns + "tr",
                            new XElement(ns + "th", "Type"),
                            new XElement(ns + "th", "Item"),
                            new XElement(ns + "th", "Date(s)"),
                            new XElement(ns + "th", "Comment"),
                            new XElement(ns + "th", ""),
                            new XElement(ns + "th", "+"))
                        ),
                    new XElement(ns + "tbody",
                        from s in socialHxItems
                        select new XElement(ns + "tr",
                            new XElement(ns + "td", s.historyType.ToString()),
                            new XElement(ns + "td", s.code.getTextFromCode()),
                            new XElement(ns + "td", ExtensionMethods.dateDisplayFormatter(s.startDate, s.endDate)),
                            new XElement(ns + "td", s.comment),
                            new XElement(ns + "td", s.nvp.getText()),
                            new XElement(ns + "td", s.getAttachmentText())
                            )
                        )
                    );
            return rt;
        }
        /// <summary>
        /// The query is deferred, so the items are read when the result is enumerated during
        /// rendering rather than when it is created.
        /// </summary>
        private IEnumerable getEntries(XNamespace ns)
        {
            var rt =
                from s in socialHxItems
                select new XElement(ns + "entry",
                    new XElement(ns + "observation",
                        new XAttribute("classCode", "COND"),
                        new XAttribute("moodCode", "EVN"),
                        (from t in s.templates
                         select getTemplateElement(t)),
                        getId(s.id),
                        renderHistoryType(s.historyType),
                        new XElement(ns + "effectiveTime",
                            getSimpleElement("low", "value", s.startDate),
                            getSimpleElement("high", "value", s.endDate)),
                        renderHistoryItem(s.code),
                        renderComment(s.comment),
                        from cr in s.commonRendering() select cr)
                    );

            return rt;
        }
        /// <summary>
        /// Maps the item's history type to a fixed code; any type other than smoking or alcohol
        /// falls into the general social-history code.
        /// </summary>
        private XElement renderHistoryType(SocialHistoryType shType)
        {
            Utility.Code c = new Code() {codeSystem = "2.16.840.1.113883.6.1"};
            switch (shType)
            {
                case SocialHistoryType.smoking:
                    c.code = "11367-0";
                    c.displayName = "Smoking Status";
                    break;
                case SocialHistoryType.alcohol:
                    c.code = "11331-6";
                    c.displayName = "Alchohol Use";
                    break;
                default:
                    c.code = "29762-2";
                    c.displayName = "Social history not captured elsewhere";
                    break;
            }
            return c.Render();
        }
        /// <summary>
        /// The item's code goes out as a value under a fixed HISTORY_ITEM code, and a code carrying
        /// a nullFlavor produces no element at all.
        /// </summary>
        private XElement renderHistoryItem(Code shItem)
        {

            XElement xFood = null;
            if (string.IsNullOrEmpty(shItem.nullFlavor))
            {
                xFood = new XElement(ns + "entryRelationship",
                    new XAttribute("typeCode", "REFR"),
                        new XElement(ns + "observation",
                            new XAttribute("classCode", "OBS"),
                            new XAttribute("moodCode", "EVN"),
                            new XElement(ns + "code",
                                new XAttribute("code", "HISTORY_ITEM"),
                                new XAttribute("codeSystem", "2.16.840.1.113883.2.18.32")),
                                shItem.RenderAsValue()
                            )
                        );
            }
            return xFood;
        }
        /// <summary>
        /// An empty or null comment yields null, so no comment observation is added to the entry.
        /// </summary>
        private XElement renderComment(String comment)
        {
            XElement xF = null;
            if (!string.IsNullOrEmpty(comment))
            {
                xF =
                    new XElement(ns + "entryRelationship",
                        new XAttribute("typeCode", "REFR"),
                        new XElement(ns + "observation",
                            new XAttribute("classCode", "OBS"),
                            new XAttribute("moodCode", "EVN"),
                            new XElement(ns + "code",
                                new XAttribute("code", "288790002"),
                                new XAttribute("codeSystem", "2.16.840.1.113883.6.96"),
                                new XAttribute("displayName", "comments")),
                            new XElement(ns + "value",
                                new XAttribute(xsi + "type", "ST"),
                                comment)
                            )
                        );
            }
            return xF;
        }
    }
}
