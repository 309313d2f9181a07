namespace GP2GP
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using GP2GP.Utility;

    /// <summary>
    /// The Vital class is used for VitalObservation Entry, Section BPC_RM_Vital
    /// </summary>
    public class Vital : Entry
    {
        /// <summary>
        /// Value: Result of the vital. Necessary
        /// </summary>
        public Value value { get; set; }

        /// <summary>
        /// date/time this vital was "recorded"
        /// </summary>
        public DateTime date { get; set; }

        /// <summary>
        /// displayName
        /// </summary>
        public string display
        {
            // Reads straight through to the code object, so the shown name changes whenever code
            // is replaced, as parsing does after setUp.
            get
            {
                return code.displayName;
            }
        }

        /// <summary>
        /// SetUp:
        /// This method is used to set up basic setting
        /// </summary>
        private void setUp()
        {
            // Both code and value start non-null so display, Render and Validate can run on a
            // Vital built with the default constructor.
            code = new Code();
            value = new Value();
            // setUp adds this template every time it runs; on the parsing path getTemplates then
            // adds whatever the source element carries as well.
            templates.Add(new Template
            {
                oid = "2.16.840.1.113883.2.18.7.2.7.1",
            });
            // A fresh random id makes each hand-built vital distinct; the parsing constructor
            // overwrites it with the id read from the element.
            id = new II(Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Vital:
        /// This function is used to initial Vital Class
        /// </summary>
        public Vital()
        {
            setUp();
        }

        /// <summary>
        /// Vital:
        /// This funciton is used to initial Vital Class and translate the incoming Vital HL7 Message.
        /// </summary>
        /// <param name="xobservation">The observation element.</param>
        /// <param name="clinDoc">The owning clinical document.</param>
        public Vital(XElement xobservation, ClinicalDocument clinDoc)
        {
            // Initial                       
            setUp();

            // Set before commonParsing and the entry parsers so that anything they create can
            // reach the owning document.
            clinicalDocument = clinDoc;

            //translate common part.
            commonParsing(xobservation);

            //translate templates
            getTemplates(xobservation);

            //translate id.
            id = new II(xobservation.Element(ns + "id"));

            // translate code.
            code = new Code(xobservation.Element(ns + "code"));

            //translate effectiveTime.
            XElement xeffectiveTime = xobservation.Element(ns + "effectiveTime");
            // safeGetDate is called even when effectiveTime is absent, so that case falls to
            // whatever that helper returns rather than failing here.
            date = xeffectiveTime.safeGetDate();

            // translate data value.
            value = new Value(xobservation.Element(ns + "value"));

            //translate extras.
            IEnumerable<XElement> entryRelationships = from er in xobservation.Descendants(ns + "entryRelationship") select er;
            // Descendants also picks up entryRelationships nested inside other entryRelationships,
            // so each nested one is parsed as its own Extra too.
            foreach (var er in entryRelationships)
            {
                // Each relationship is wrapped on its own so one bad one is recorded as a parsing
                // error and the remaining ones are still read.
                try
                {
                    Extra extra = new Extra(er);
                    if (extra.parsed)
                    {
                        _extras.Add(extra);
                    }
                    else
                    {
                        // Unrecognised relationships are kept as messages rather than thrown, so
                        // the vital itself still loads.
                        _parsingErrors.Add("Vital: Unknown entryRelationship:" + er.Value);
                    }
                }
                catch (Exception e)
                {
                    _parsingErrors.Add("Vital: Unable to parse entryRelationship" + er.ToString() + " : " + e.Message);
                }
            }
        }

        /// <summary>
        /// Render:
        /// This function is used to render the HL7 message.
        /// </summary>
        /// <returns>XElement</returns>
        public XElement Render()
        {
            // Templates come before id, code, effectiveTime and value, and the common parts
            // follow; this element order is the order written out.
            var xVital = new XElement(ns + "component",
                              new XElement(ns + "observation",
                                  new XAttribute("classCode", "OBS"), // hard code
                                  new XAttribute("moodCode", "EVN"), // hard code
                                  from t in templates
                                  select getTemplateElement(t),
                                  getId(id),
                                  new XElement(ns + "code").safeGetCodeWithOrigText(code),
                                  new XElement(ns + "effectiveTime",
                                      new XAttribute("value", date.ToString("yyyyMMddHHmm"))),
                                  value.renderResult(),
                                  from s in commonRendering()
                                  select s
                              )
                          );
            return xVital;
        }

        /// <summary>
        /// Validate
        /// This function is used to validdate VitalObservation
        /// </summary>
        public override void Validate()
        {
            // Only the code is checked, against the vitals list; the value and date are not
            // validated here.
            _errors.AddRange(code.validate("vitals"));
        }
    }
}
