/*
 * Models a single clinical observation: a code, a dated span, a text value, an optional
 * interpretation code and any extra relationships. The XML constructor reads these from an
 * observation element, keeps the first templateId, and logs relationships that cannot be parsed.
 * Render methods produce either a two-cell table row for display or the full observation element,
 * and Validate combines parsing errors with code validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GP2GP;
using Extensions = GP2GP.Utility.ExtensionMethods;
using Code = GP2GP.Utility.Code;
using Template = GP2GP.Utility.Template;
using Value = GP2GP.Utility.Value;

namespace GP2GP
{
    public class Observation : Entry
    {
        /// <summary>
        /// Stays null unless the parsed element has an interpretationCode child; while null,
        /// rendering skips it.
        /// </summary>
        public Code interpretationCode { get; set; }
        public Value value { get; set; }
        public string display { get { return code.displayName; } }

        /// <summary>
        /// The row has two cells: the date span and the code's display name.
        /// </summary>
        public XElement renderRow()
        {
            XElement xRow = new XElement(ns + "tr",
                                   new XElement(ns + "td", getDateForRow()),
                                         new XElement(ns + "td", code.displayName));
            return xRow;
        }
        /// <summary>
        /// Example: start "20080101" with end "20080115" gives "20080101 to 20080115"; a null or
        /// empty end gives the start alone.
        /// </summary>
        private string getDateForRow()
        {
            if (String.IsNullOrEmpty(endDate))
                return startDate;
            else
                return startDate + " to " + endDate;

        }
        /// <summary>
        /// Defaults used by both constructors; the XML constructor then overwrites them.
        /// </summary>
        private void setUp()
        {
            code = new Code();
            value = new Value();
            id = new Utility.II(System.Guid.NewGuid().ToString());
        }
        public Observation()
        {
            setUp();

        }
        /// <summary>
        /// Only the first templateId child is recorded, with its root attribute as the oid.
        /// </summary>
        public Observation(XElement xobservation)
        {
            setUp();
            id = new Utility.II(xobservation.Element(ns + "id"));
            code = new Code(xobservation.Element(ns + "code"));
            // Start and end come from effectiveTime's low and high values.
            startDate = getLowDate(xobservation.Element(ns + "effectiveTime"));
            endDate = getHighDate(xobservation.Element(ns + "effectiveTime"));
            value = new Value(xobservation.Element(ns + "value"));
            // optional
            XElement xIntCode = xobservation.Element(ns + "interpretationCode");
            if (xIntCode != null)
                interpretationCode = new Code(xobservation.Element(ns + "interpretationCode"));
            
            XElement xT = xobservation.Element(ns + "templateId");
            if (xT != null)
            {
                templates.Add(new Template { oid=Extensions.safeAttributeValue(xT, "root")});
            }
            /// extras from Laboratory parse
            var xEntryRelationships = from er in xobservation.Descendants(ns + "entryRelationship")
                                      select er;
            Extra e;
            // Descendants also visits relationships nested inside others; each is parsed on its
            // own.
            foreach (XElement er in xEntryRelationships)
            {
                try
                {
                    e = new Extra(er);
                    // Unrecognised relationships are logged with their text and not kept.
                    if (e.parsed)
                    {
                        _extras.Add(e);

                    }
                    else
                    {
                        _parsingErrors.Add("Observation: Unknown entryRelationship:" + er.Value);
                    }
                }
                catch (Exception ex)
                {
                    // A throwing relationship is logged with its XML and message, and the loop
                    // continues.
                    _parsingErrors.Add("Observation: Unable to parse entryRelationship" + er.ToString() + " : " + ex.Message);
                }
            }
        }
        /// <summary>
        /// One observation looks like:
        /// <observation classCode="COND" moodCode="%mood%">
	    ///     <templateId root="2.16.840.1.113883.2.18.7.2.2.2.1"/>
	    ///     <id root="%id%"/>
	    ///     <code code="%code%" displayName="%display%" codeSystem="2.16.840.1.113883.2.18.2.2.1"/>
	    ///     <effectiveTime>
		///         <low value="%effective date%"/>
	    ///     </effectiveTime>
	    ///     <value xsi:type="ST">Blood Type O Rh Positive(Refer Hospital)</value>
        /// </observation>
        /// 
        /// </summary>
        /// <returns></returns>
        public XElement RenderOneObservation()
        {
            // classCode and moodCode are fixed as COND and EVN whatever was parsed. Null optional
            // parts are dropped, and each kept Extra renders as a child element.
            XElement xObs = new XElement(ns + "observation",
                                        new XAttribute("classCode", "COND"),
                                        new XAttribute("moodCode", "EVN"),
		                                getId(id),
			                            code.Render(""),
			                            getEffectiveTime(startDate,endDate),
                                        getRenderedValue(value),
                                        getInterpretationCode(),
                                        from e in _extras select e.Render()
                                        );

            return xObs;
        }
        private XElement getInterpretationCode()
        {
            if (interpretationCode == null)
                return null;
            else
                return (interpretationCode.Render());
        }
        /// <summary>
        /// Returns null for a null argument, so the observation has no value element in that case.
        /// </summary>
        public XElement getRenderedValue(Value v)
        {
            // <value xsi:type="ST">Blood Type O Rh Positive(Refer Hospital)</value>
            if (v == null) 
                return null;

            return (new XElement(ns + "value", new XAttribute(xsi + "type", "ST"),
                                                value.value
                                                ));

        }
        /// <summary>
        /// Errors are rebuilt on every call: parsing errors first, then code validation results.
        /// </summary>
        public override void Validate()
        {
            _errors.Clear();
            _errors.AddRange(_parsingErrors);
            _errors.AddRange(code.validate("Observation"));
        }
    }
}
