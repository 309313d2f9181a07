/*
 * Finds the name-value group inside a parsed element: the first descendant observation carrying
 * the NVP template id, or an empty NVP when there is none, so callers always get a non-null group.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace GP2GP.Utility
{
    public static class NVPFactory{
        /// <summary>
        /// Returns an NVP from an xml snippet.
        /// </summary>
        public static NVP getNVP(XElement el){
            var ns = (XNamespace)"urn:hl7-org:v3";

            var list = el.Descendants(ns + "observation").Select(x => x);

            if (list.Count() != 0){
                var obs = list.Where(x =>
                    x.Element(ns + "templateId") != null &&
                    x.Element(ns + "templateId").Attribute("root").safeValue() == "2.16.840.1.113883.2.18.7.2.27");

                if (obs.Count() > 0){
                    var item = obs.First();

                    return new NVP(item);
                }
            }
            return new NVP();
        }
    }
}
