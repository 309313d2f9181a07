/*
 * Represents one laboratory or diagnostic result: it is parsed from an observation element and
 * rendered back inside a component wrapper. setUp creates default code, value, template, GUID id
 * and a source identifier, and the parsing constructor then overwrites them from the element. The
 * source property keeps the lab name and the extension of sourceId in step, so the participant
 * block written by Render repeats the same name in both places. Entry relationships are turned
 * into Extra objects, and any that fail are logged rather than stopping the parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GP2GP.Utility;
using Extensions = GP2GP.Utility.ExtensionMethods;
using II = GP2GP.Utility.II;
using Template = GP2GP.Utility.Template;
using Code = GP2GP.Utility.Code;

namespace GP2GP
{
    public class DiagnosticReport : Entry
    {
        /// <summary>
        /// Backing field for source; the identifier's extension is changed alongside it.
        /// </summary>
        private String _source;
        /// <summary>
        /// Parsed from the value element and written out by renderResult during Render.
        /// </summary>
        public Utility.Value resultValue { get; set; }
        /// <summary>
        /// Defaults to DateTime.MinValue for items built with the parameterless constructor.
        /// </summary>
        public System.DateTime date { get; set; }
        /// <summary>
        /// Text of referenceRange/observationRange/text; empty when absent, and then Render omits
        /// the range.
        /// </summary>
        public String referenceRange { get; set; }
        /// <summary>
        /// Code attribute of interpretationCode; empty when absent, and then Render omits it.
        /// </summary>
        public String abnormalFlag { get; set; }
        public String comment { get; set; }
        /// <summary>
        /// Identifier used in the rendered participant; created by setUp and must exist before
        /// source is assigned.
        /// </summary>
        internal Utility.II sourceId { get; set; }
        /// <summary>
        /// The source of the result 
        /// Root attribute is 2.16.840.1.113883.2.18.3.2
        /// </summary>
        public string source
        {
            get { return _source; }
            set
            {
                _source = value;
                // Requires sourceId to be non-null, which is why setUp runs before source is set
                // in the parsing constructor.
                sourceId.extension = value;
            }
        }

        /// <summary>
        /// Read-only alias for the result code's display name.
        /// </summary>
        public String display { get { return code.displayName; } }

        private void setUp()
        {
            code = new Utility.Code();
            resultValue = new Utility.Value();
            templates.Add(new Utility.Template { oid = "2.16.840.1.113883.2.18.7.2.6.1" });
            id = new Utility.II(System.Guid.NewGuid().ToString());
            // Created with the fixed root from the summary; the lab name later becomes its
            // extension through the source setter.
            sourceId = new Utility.II("2.16.840.1.113883.2.18.3.2");
        }
        public DiagnosticReport()
        {
            setUp();
        }
        /// <summary>
        /// Parses an observation element. The text element and the
        /// participant/participantRole/playingEntity/name chain are required: if any of them is
        /// missing, Value is read from null and the constructor throws.
        /// </summary>
        public DiagnosticReport(XElement xobservation, ClinicalDocument clinDoc)
        {

            setUp();
            clinicalDocument = clinDoc;
            commonParsing(xobservation);
            getTemplates(xobservation);

            
            // Replaces the GUID id and empty code from setUp with the element's values.
            id = new Utility.II(xobservation.Element(ns + "id"));
            code = new Utility.Code(xobservation.Element(ns + "code"));
            XElement xdate = xobservation.Element(ns + "effectiveTime");
            // Uses the safeGetDate extension on the effectiveTime element.
            date = xdate.safeGetDate();

            resultValue = new Utility.Value(xobservation.Element(ns + "value"));


            // Each optional field falls back to an empty string when any element or attribute in
            // its path is missing.
            try { abnormalFlag = xobservation.Element(ns + "interpretationCode").Attribute("code").Value.ToString(); } catch { abnormalFlag = string.Empty; }
            try { referenceRange = xobservation.Element(ns + "referenceRange").Element(ns + "observationRange").Element(ns + "text").Value.ToString(); } catch { referenceRange = string.Empty; }
            comment = xobservation.Element(ns + "text").Value.ToString();
            // Assigning through the property also copies the lab name into sourceId.extension.
            source = xobservation.Element(ns + "participant").Element(ns + "participantRole").Element(ns + "playingEntity").Element(ns + "name").Value.ToString();
            // entryRelationships
            var xEntryRelationships = from er in xobservation.Descendants(ns + "entryRelationship")
                                      select er;
            Extra e;
            // Descendants includes relationships nested inside other relationships, so each level
            // is tried as its own Extra.
            foreach (XElement er in xEntryRelationships)
            {
                try
                {
                    e = new Extra(er);
                    // An Extra that constructs without error but is not recognised is logged with
                    // its text content and is not kept.
                    if (e.parsed)
                    {
                        _extras.Add(e);

                    }
                    else
                    {
                        _parsingErrors.Add("Diagnostic Report: Unknown entryRelationship:" + er.Value);
                    }
                }
                catch (Exception ex)
                {
                    // A throwing relationship is logged with its full XML and the message, and the
                    // loop continues with the next one.
                    _parsingErrors.Add("Diagnostic Report: Unable to parse entryRelationship" + er.ToString() + " : " + ex.Message);
                }
            }



        }

        /// <summary>
        /// <component>
        ///<observation classCode = "OBS" moodCode="EVN">
        ///   <!-- Diagnostic Report -->
        ///   <templateId root="2.16.840.1.113883.2.18.7.2.6.1"/>
        ///   <id root="UniqueID"/>
        ///   <code code="Code" codeSystem="LOINC CODE"/>
        ///   <text>RESULT TEXT</text>
        ///   <effectiveTime value="%Date%"/>
        ///   <value>FREE TEXT</value>
        ///   <interpretationCode code='H/L' codeSystem="2.16.840.1.113883.5.83"/>
        ///   <participant typeCode="LOC">
        ///       <participantRole classCode="SDLOC">
        ///         <id root="2.16.840.1.113883.2.18.3.2" extension="LAB NAME"/>
        ///         <playingEntity classCode="PLC"><name>LAB NAME</name></playingEntity>
        ///       </participantRole>
        ///   </participant>
        ///
        /// </observation>
        /// </component>

        /// </summary>
        /// <returns></returns>
        public XElement Render()
        {
            /// Diagnostic Reports are hung off a section element.
            /// A Section element looks like:
            /// <component>
            ///   <section>
            ///     <templateId root="2.16.840.1.113883.2.18.7.1.6.1"/>
            ///     <code code="15220000" displayName="Laboratory test" codeSystem="2.16.840.1.113883.6.96" codeSystemName="SNOMED CT" />
            ///     <title>Test Results</title>
            /// 
            ///   </section>
            /// </component>
            ///      
            /// Diagnostic Reports are second level:
            /// <component>
            ///<observation classCode = "OBS" moodCode="EVN">
            ///   <!-- Diagnostic Report -->
            ///   <templateId root="2.16.840.1.113883.2.18.7.2.6.1"/>
            ///   <id root="UniqueID"/>
            ///   <code code="Code" codeSystem="LOINC CODE"/>
            ///   <text>RESULT TEXT</text>
            ///   <effectiveTime value="%Date%"/>
            ///   <value>FREE TEXT</value>
            ///   <interpretationCode code='H/L' codeSystem="2.16.840.1.113883.5.83"/>
            ///   <participant typeCode="LOC">
            ///       <participantRole classCode="SDLOC">
            ///         <id root="2.16.840.1.113883.2.18.3.2" extension="LAB NAME"/>
            ///         <playingEntity classCode="PLC"><name>LAB NAME</name></playingEntity>
            ///       </participantRole>
            ///   </participant>
            ///
            /// </observation>
            /// </component>
            ///             
            XElement resultObservation = new XElement(ns + "component", new XElement(ns + "observation",
                                                                             new XAttribute("classCode", "OBS"),
                                                                             new XAttribute("moodCode", "EVN"),
                /// templates
                                                                             from t in templates select getTemplateElement(t),
                ///id
                                                                             getId(id),
			                /// code
                                                                            new XElement(ns + "code").safeGetCodeWithOrigText(code),
                 /// text
                                                                            new XElement(ns + "text", comment),
                /// date
                                                                            new XElement(ns + "effectiveTime",
                                                                            new XAttribute("value",
                                                                            (date).ToString("yyyyMMddHHmm"))),
            /// Interpretation Code - high/low
                                                                            resultValue.renderResult(),
                                                                            getInterpretationCode(), 
                                                                          /// lab source
/// <participant typeCode="LOC">
///       <participantRole classCode="SDLOC">
///         <id root="2.16.840.1.113883.2.18.3.2" extension="LAB NAME"/>
///         <playingEntity classCode="PLC"><name>LAB NAME</name></playingEntity>
///       </participantRole>
///   </participant>
                                                                            getSource(source, sourceId),
                                                                            from s in commonRendering() select s,
                                                                            getReferenceRange()
                                                                            )
                                                    );
            // The observation is wrapped in a component element, so it can be placed directly
            // under a section. The date is written as yyyyMMddHHmm: 31 July 2008 14:05 gives
            // 200807311405, and an unset date gives 000101010000. Null results from the optional
            // getters are dropped by the XElement constructor.
            return resultObservation;
        }
        /// <summary>
        /// Returns null when abnormalFlag is null or empty, so no interpretationCode element is
        /// written.
        /// </summary>
        private XElement getInterpretationCode()
        {
            // <interpretationCode code='H/L' codeSystem="2.16.840.1.113883.5.83"/>
            XElement i = null;
            if (!string.IsNullOrEmpty(this.abnormalFlag))
            {
                i = new XElement(ns + "interpretationCode", new XAttribute("code", abnormalFlag),
                                          new XAttribute("codeSystem", "2.16.840.1.113883.5.83"));
            }
            return i;
        }
        /// <summary>
        /// Returns null for an empty range, so the referenceRange element is left out entirely.
        /// </summary>
        private XElement getReferenceRange()
        {
            XElement refRange = null;
            //<referenceRange>

            if (!string.IsNullOrEmpty(referenceRange))
            {
                refRange = new XElement(ns + "referenceRange", new XElement(ns + "observationRange", new XElement(ns + "text", referenceRange)));
            }
            return refRange;
        }
        /// <summary>
        /// Builds the location participant, with the identifier rendered from Id and the
        /// playingEntity name taken from the source property.
        /// </summary>
        private XElement getSource(string location, II Id)
        {
            XElement s = new XElement(ns + "participant", new XAttribute("typeCode", "LOC"),
                                          new XElement(ns + "participantRole", new XAttribute("classCode", "SDLOC"),
                                                                                getId(Id),
                                                                               new XElement(ns + "playingEntity", new XAttribute("classCode", "PLC"),
                                                                                                                  new XElement(ns + "name", source))));
            return s;

        }

        /// <summary>
        /// Appends code validation results to whatever _errors already holds; it does not clear the
        /// list first.
        /// </summary>
        public override void Validate()
        {
            //<diagnosticReports>
            _errors.AddRange(code.validate("DiagnosticReports"));
        }

    }
}
