/*
 * Level3Entry is the abstract base for coded level 3 entries. It holds their common id, code,
 * start and end dates and description. commonParsing fills these from an entry element. A derived
 * class supplies the element through renderSingleItem, and renderComment and renderER build the
 * optional entryRelationship children that it can append.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using GP2GP;
using GP2GP.Utility;

namespace eDischarge
{
    public abstract class Level3Entry : BodyBase
    {
        public II id { get; set; }
        public Code code { get; set; }
        public String startDate { get; set; }
        public String endDate { get; set; }
        public String description { get; set; }
        /// <summary>
        /// Only properties whose elements are present are overwritten, so a subclass's defaults
        /// survive when id, code or text is missing. The dates are always reassigned from
        /// effectiveTime, even when it is absent.
        /// </summary>
        internal void commonParsing(XElement xEntry) {
            if (xEntry.Element(ns + "id") != null) {
                id = new II(xEntry.Element(ns + "id"));
            }
            if (xEntry.Element(ns + "code") != null) {
                code = new Code(xEntry.Element(ns + "code"));
            }
            XElement xEffectiveTime = xEntry.Element(ns + "effectiveTime");
            startDate = getLowDate(xEffectiveTime);
            endDate = getHighDate(xEffectiveTime);
            if (xEntry.Element(ns + "text") != null) {
                description = xEntry.Element(ns + "text").Value;
            }
            // A comment observation, which uses the same code that renderComment writes, replaces
            // the text-derived description; if there are several, the last one wins. The query
            // runs lazily, so an observation with no code element or attribute throws part-way.
            // That exception is swallowed, and matches already seen stay applied.
            try {
                //Is there a comment?
                foreach (XElement xComment in xEntry.Descendants(ns + "entryRelationship").Descendants(ns + "observation").Where
                         (cmt => cmt.Element(ns + "code").Attribute("code").Value == "288790002")) {
                    description = xComment.Element(ns + "value").Value;
                }
            }
            catch {}
        }
        /// <summary>
        /// The default returns null; derived entries override this to build their own element.
        /// </summary>
        internal virtual XElement renderSingleItem() {
            return null;
        }
        /// <summary>
        /// Returns null for a null or empty comment, so the caller can add the result
        /// unconditionally.
        /// </summary>
        internal XElement renderComment(String comment) {
            XElement element = null;
            if (!string.IsNullOrEmpty(comment)) {
                //Add a comment
                element = new XElement(ns + "entryRelationship",
                                    new XAttribute("typeCode", "REFR"),
                                        new XElement(ns + "observation",
                                            new XAttribute("classCode", "OBS"),
                                            new XAttribute("moodCode", "EVN"),
                                                new XElement(ns + "code",
                                                    new XAttribute("code", "288790002"),
                                                    new XAttribute("codeSystem", "2.16.840.1.113883.6.96"),
                                                    new XAttribute("displayName", "comments")
                                                ),
                                                new XElement(ns + "value",
                                                    new XAttribute(xsi + "type", "ST"),
                                                    comment
                                                )
                                        )
                );
            }
            return element;
        }
        /// <summary>
        /// Like renderComment, this yields null when there is no text. When there is text, it
        /// builds a COMP relationship to an act carrying erCode and that text.
        /// </summary>
        internal XElement renderER(Code erCode, String erText) {
            XElement element = null;
            if (!String.IsNullOrEmpty(erText)) {
                element = new XElement(ns + "entryRelationship", new XAttribute("typeCode", "COMP"), new XElement(ns + "act", new XAttribute("classCode", "ACT"),
                            new XAttribute("moodCode", "EVN"), erCode.Render(), new XElement(ns + "text", erText)));
            }
            return element;
        }
    }
}
