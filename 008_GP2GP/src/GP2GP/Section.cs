/*
 * Base for the clinical document's sections: it holds the section code, title and narrative text,
 * a back reference to the owning ClinicalDocument, and virtual Parse, Render and sample hooks that
 * subclasses override. Subclasses fill a voRender object and pass it to BaseRender. BaseRender
 * wraps the templates, code, title, narrative and entries in a component and section pair headed
 * by an asterisk banner comment.
 */
using GP2GP.Utility;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace GP2GP
{
    public class Section:BodyBase
    {
        private Code sectionCodeBacking;
        public Code sectionCode { get { return sectionCodeBacking; } set { sectionCodeBacking = value; } }
        private string sectionTitleBacking;
        public string sectionTitle { get { return sectionTitleBacking; } set { sectionTitleBacking = value; } }
        private XElement sectionTextElement;
        public XElement sectionText { get { return sectionTextElement; } set { sectionTextElement = value; } }

        /// <summary>
        /// Starts with an empty Code so BaseRender can call sectionCode.Render without a null
        /// check.
        /// </summary>
        public Section() {
            sectionCode = new Code();
        }

        private ClinicalDocument clinicalDocumentBacking;
        public ClinicalDocument clinicalDocument { get { return clinicalDocumentBacking; } set { clinicalDocumentBacking = value; } }

        public virtual void Parse(XElement xSection) { }
        public virtual XElement Render(XNamespace ns) { return null; }

        public virtual XElement getSample(int sampleId) { return null; }
        public virtual Dictionary<int,string>getSampleList() {

            // Offers a single sample keyed 1 by default; getSample returns null here, so only
            // subclasses produce real sample XML.
            return new Dictionary<int, string>(){{1,"Basic Sample"}};
        }

        public XElement BaseRender(voRender vo)
        {
            XElement rtn =
                new XElement(ns + "component",
                    new XComment(getThreeLineComment(vo.title)),
                    new XElement(ns + "section",
                        templates.Select(t => getTemplateElement(t)),
                        sectionCode.Render(""),

                        new XElement(ns + "title", vo.title),
                        getAllText(vo),
                        vo.entries
                        )
                );

            return rtn;
        }

        private string getThreeLineComment(string title)
        {
            // The result is a newline, a line of 50 asterisks, the title and another 50 asterisks,
            // each line ending in a newline, so the banner stands on its own lines in the
            // serialized XML.
            StringBuilder comment = new StringBuilder();
            comment.AppendLine();
            comment.AppendLine(new string('*', 50));
            comment.AppendLine(title);
            comment.AppendLine(new string('*', 50));
            return comment.ToString();
        }

        private XElement getAllText(voRender vo) {
                XElement myText = new XElement(ns + "text",vo.text,getExtraText(vo.extraText));
                try
                {
                    // If the supplied narrative is already a text element, it is used as is
                    // instead of being wrapped in a second text element; a null vo.text throws
                    // here, the exception is swallowed, and the wrapped version built above is
                    // kept.
                    if (vo.text.ToString().StartsWith("<text"))
                    {
                        myText = vo.text;
                        // Extra text is added as a content child in both paths; getExtraText
                        // returns null for empty input, which Add ignores.
                        myText.Add(getExtraText(vo.extraText));
                    }
                }
                catch { }
            return myText;
        }

        private XElement getExtraText(string extraText) {
            if (string.IsNullOrEmpty(extraText)) return null;
            return new XElement(ns + "content",
                extraText);
        }

        protected XElement getSimpleElement(string elementName, string attributeName, string attributeValue)
        {
            // Returning null lets an optional element drop out of its parent when the value is
            // empty.
            if (string.IsNullOrEmpty(attributeValue)) return null;

            XElement rtn = new XElement(ns + elementName,
                new XAttribute(attributeName, attributeValue)
                );

            return rtn;
        }
    }//class
}//namespace
