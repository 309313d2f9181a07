/*
 * Reads and writes the additional demographics section of a clinical document. Parse walks every
 * observation under the section, builds a Code from each observation's code element and copies
 * ethnicity, Iwi or Hapu values onto clinicalDocument.recordTarget according to the code system;
 * it does not add anything to codes. Render works only from the codes list. It returns null when
 * the list is empty; otherwise it builds a narrative table and one observation entry per code and
 * passes both to BaseRender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Collections;
using GP2GP.Utility;

namespace GP2GP
{
    /// <summary>
    /// Object for Extra Demographics Section
    /// </summary>
    public class ExtraDemographics : Section
    {
        /// <summary>
        /// Template id written into every entry observation by getEntries, separate from the
        /// section-level template added in setup.
        /// </summary>
        private Template entryTemplate = new Template { oid = "2.16.840.1.113883.2.18.7.2.22.1" };

        /// <summary>
        /// List of Codes
        /// </summary>
        public List<Code> codes;

        /// <summary>
        /// Constructor
        /// </summary>
        public ExtraDemographics()
        {
            setup();
        }
        private void setup()
        {
            sectionCode = new Code { code = "21835-4", displayName = "Additional Demographic Information", codeSystem = "2.16.840.1.113883.6.1", codeSystemName = "LOINC STATIC" };
            templates.Add(new Template { oid = "2.16.840.1.113883.2.18.7.2.22" });
            codes = new List<Code>();
        }

        /// <summary>
        /// Parsing method for the Extra Demographics Section
        /// </summary>
        public override void Parse(XElement xSection)
        {
            // Descendants searches the whole section subtree, so observations nested inside other
            // elements are matched as well as direct entries.
            var observations = xSection.Descendants(ns + "observation");
            foreach (var observation in observations)
            {
                var code = new Code(observation.Element(ns + "code"));
                // Codes from any other system are ignored. Ethnicity goes through addEthnicity, so
                // several can accumulate, while Iwi and Hapu are plain assignments and the last
                // matching observation wins.
                switch (code.codeSystem)
                {
                    case "2.16.840.1.113883.2.18.11.1": clinicalDocument.recordTarget.addEthnicity(code.code, code.displayName); break;
                    case "2.16.840.1.113883.2.18.11.3": clinicalDocument.recordTarget.Iwi = code.displayName; break;
                    case "2.16.840.1.113883.2.18.11.4": clinicalDocument.recordTarget.Hapu = code.displayName; break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Renders the Extra Demographics XElement
        /// </summary>
        /// <param name="ns">Namespace</param>
        /// <returns>XElement representing the Extra Demographics Section</returns>
        public override XElement Render(XNamespace ns)
        {
            // An empty list yields null instead of a section with an empty table and no entries.
            if (codes.Count == 0)
            {
                return null;
            }
            else
            {
                var render = new voRender();
                render.text = getList(ns);
                render.title = "Additional Demographic Information";
                render.entries = getEntries(ns);
                return BaseRender(render);
            }
        }

        private XElement getList(XNamespace ns)
        {
            // One body row per code, in list order, showing code system name, code and display
            // name under a header row that is always present.
            var result = new XElement(ns + "table",
                                      new XElement(ns + "thead",
                                                   new XElement(ns + "tr", new XElement(ns + "th", "System"),
                                                                new XElement(ns + "th", "Code"),
                                                                new XElement(ns + "th", "Display"))),
                                      new XElement(ns + "tbody", from c in codes
                                                                select new XElement(ns + "tr", new XElement(ns + "td", c.codeSystemName),
                                                                                        new XElement(ns + "td", c.code),
                                                                                        new XElement(ns + "td", c.displayName))));
            return result;
        }

        private System.Collections.IEnumerable getEntries(XNamespace ns)
        {
            // Deferred LINQ query, so entries are built when the result is enumerated. Each entry
            // wraps an OBS/EVN observation carrying entryTemplate and a code element filled by
            // safeGetCode.
            var observations = from c in codes select new XElement(ns + "entry", new XElement(ns + "observation", 
                                                                    new XAttribute("classCode", "OBS"), 
                                                                    new XAttribute("moodCode", "EVN"),
                                                                    getTemplateElement(entryTemplate), 
                                                                    new XElement(ns + "code").safeGetCode(c)));
            return observations;
        }
    }
}
