/*
 * Models one planned care activity: it reads a care plan act from a clinical document and writes
 * it back as the same XML shape. The parsing constructor first runs setUp for defaults and then
 * overwrites id, code, dates, text, due date and performer from the element. Its entryRelationship
 * observations are then dispatched by code to set the plan type or the comment, and unknown codes
 * are logged. Render assembles the act from those fields and two optional child relationships,
 * while Validate checks only the act's code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GP2GP.Utility;
using Code = GP2GP.Utility.Code;
using Template = GP2GP.Utility.Template;
using II = GP2GP.Utility.II;

namespace GP2GP
{
    /// <summary>
    /// Template:
    ///  <act classCode="ACT" moodCode="INT">
    ///   <!--Care Plan Activity-->
    ///   <templateId root="2.16.840.1.113883.2.18.7.2.17.1"/>
    ///   <id root="e2ddbcb9-ed92-417c-9e34-b9030f5a8311"/>
    ///   <code code="ASSERTION" codeSystem="2.16.840.1.113883.5.4"/>
    ///   <text>Nikon</text>
    ///   <effectiveTime value="20080731"/>
    ///   <performer typeCode="PRF">
    ///     <assignedEntity classCode="ASSIGNED">
    ///       <id root="2.16.840.1.113883.2.18.2.1.4" extension="xxx"/>
    ///       <code code="LOCAL CODE" codeSystem="2.16.840.1.113883.2.18.5.23"/>
    ///       <representedOrganization classCode="ORG">

    ///       </representedOrganization>
    ///     </assignedEntity>
    ///   </performer>
    ///	  <entryRelationship typeCode="REFR">
    ///	    <observation classCode="OBS" moodCode="INT">
    ///	      <code code="2.16.840.1.113883.2.18.30" codeSystem="2.16.840.1.113883.6.1">
    ///	        <originalText>Plan type</originalText>
    ///	      </code>
    ///	      <value xsi:type="ST">PLAN</value>
    ///	    </observation>
    ///	  </entryRelationship>
    ///  </act>
    /// </summary>
    public class CarePlanItem : Entry
    {
        /// <summary>
        /// Plan type codes written into, and read back from, the plan-type observation value; CARE
        /// and TREAT map to the care and treatment enum members, and PLAN is written for every
        /// other type.
        /// </summary>
        internal const string CARE_PLAN_CODE = "CARE";
        internal const string TREATMENT_PLAN_CODE = "TREAT";
        internal const string OTHER_PLAN_CODE = "PLAN";

        /// <summary>
        /// Free text of the plan; keeps the warning text from setUp when the parsed act has no text
        /// element.
        /// </summary>
        public string description { get; set; }
        /// <summary>
        /// Raw effectiveTime value attribute, written back unchanged as the single effectiveTime
        /// value on render.
        /// </summary>
        public string dueDate { get; set; }
        public string comment { get; set; }
        /// <summary>
        /// Stored only as the performer's name, so a performer named anything other than exactly
        /// "patient" reads as false.
        /// </summary>
        public bool byPatient
        {
            get
            {
                if (_performer.name == "patient")
                    return true;
                else
                    return false;
            }
            set
            {
                // Clearing first means setting false always leaves an empty name, even if the
                // performer previously carried another name.
                _performer.name = "";
                if (value)
                    _performer.name = "patient";
            }
        }
        /// <summary>
        /// Replaced by a freshly parsed performer in the XML constructor; the default instance only
        /// serves items built in code.
        /// </summary>
        private Performer _performer = new Performer();
        public PlanType planType { get; set; }

        /// <summary>
        /// Builds an item with a fresh GUID id, an empty code, the care plan template, placeholder
        /// text and the other plan type.
        /// </summary>
        public CarePlanItem()
        {
            setUp();
        }
        private void setUp()
        {
            id = new Utility.II(System.Guid.NewGuid().ToString());
            code = new Code();
            templates.Add(new Template { oid = "2.16.840.1.113883.2.18.7.2.17.1" });

            // These warning strings are what Render emits when parsing finds no text or due-date
            // attribute, because the catches below leave them untouched.
            description="!! Warning can't find care plan text";
            dueDate="!!! Warning - due date not found";
            planType = PlanType.other;

        }
        /// <summary>
        /// The clinical document is assigned before any parsing so that shared parsing on the base
        /// class can use it.
        /// </summary>
        public CarePlanItem(XElement xAct, ClinicalDocument clinDoc)
        {
            clinicalDocument = clinDoc;
            setUp();
            commonParsing(xAct);
            getTemplates(xAct);

            // Overwrites the GUID id and empty code set by setUp with the values from the act.
            id = new Utility.II(xAct.Element(ns + "id"));
            code = new Code(xAct.Element(ns + "code"));
            XElement effectiveTime = xAct.Element(ns + "effectiveTime");
            // Start and end come from the low and high children of effectiveTime, while dueDate
            // below reads effectiveTime's own value attribute.
            startDate = getLowDate(effectiveTime);
            endDate = getHighDate(effectiveTime);
            // A missing text element makes Element return null, and the resulting exception is
            // swallowed so the default description stays.
            try { description = xAct.Element(ns + "text").Value; }
            catch { }
            try { dueDate = xAct.Element(ns + "effectiveTime").Attribute("value").Value; }
            catch { }
            // The performer element is passed as found, even if it is absent.
            _performer = new Performer(xAct.Element(ns + "performer"));
            // process entry relationships
            // entries
            var xEntryRelationships = from er in xAct.Elements(ns + "entryRelationship").Descendants(ns + "observation")
                                      select er;
            String tempAttribute;
            Code xTempCode;
            // Visits every observation anywhere below each direct entryRelationship child, so
            // nested observations are dispatched too.
            foreach (XElement er in xEntryRelationships)
            {
                // Each observation is routed by the code attribute of its code child.
                tempAttribute = er.Element(ns+"code").safeAttributeValue("code");
                switch (tempAttribute)
                {
                    // Plan-type observation: the value element is read as a Code, and its code
                    // decides the enum.
                    case "2.16.840.1.113883.2.18.30":
                        try
                        {
                            xTempCode = new Code(er.Element(ns + "value"));
                            // Only CARE and TREAT change the type; PLAN or any other value leaves
                            // the default other, and a failure reading the value is ignored.
                            if (xTempCode.code == CARE_PLAN_CODE)
                            {
                                planType = PlanType.care;
                            }
                            else if (xTempCode.code == TREATMENT_PLAN_CODE)
                            {
                                planType = PlanType.treatment;
                            }
                        }
                        catch { }
                            
                        break;
                    case "288790002":
                        // A comment observation with no value element leaves the comment unset.
                        try { this.comment = er.Element(ns + "value").Value; }
                        catch { }
                            break;
                    // Any other observation code, including a missing one, is recorded as a
                    // parsing error and otherwise ignored.
                    default:
                        _parsingErrors.Add("Plan: Unknown Attribute Code:" + tempAttribute);
                        break;


                }
            }
        }
        /// <summary>
        /// Render one Plan Item:
        /// <act classCode="ACT" moodCode="INT">
        ///   <!--Care Plan Activity-->
        ///   <templateId root="2.16.840.1.113883.2.18.7.2.17.1"/>
        ///   <id root="%IdRoot %"	extension="%ID String%"/>
        ///   <code code="%Code%" codeSystem="%Code System%"/>
        ///	  <text>%Care Plan Text%</text>
        ///   <effectiveTime value="%Due Date%"/>
        ///   <performer typeCode="PRF">
        ///     <assignedEntity classCode="ASSIGNED">
        ///       <id root="2.16.840.1.113883.2.18.2.1.4" extension="XXX"/>
        ///       <code code="LOCAL CODE" codeSystem="2.16.840.1.113883.2.18.5.23"/>
        ///       <representedOrganization classCode="ORG">
        ///       </representedOrganization>
        ///     </assignedEntity>
        ///   </performer>
        ///	  <entryRelationship typeCode="REFR">
        ///	    <observation classCode="OBS" moodCode="INT">
        ///	      <code code="2.16.840.1.113883.2.18.30" codeSystem="2.16.840.1.113883.6.1">
        ///	        <originalText>Plan type</originalText>
        ///	      </code>
        ///	      <value xsi:type="ST">PLAN</value>
        ///	    </observation>
        ///	  </entryRelationship>
        ///  </act>
        /// </summary>
        /// <returns></returns>
        public XElement Render()
        {
            // Child order is fixed: templates, id, code, text, effectiveTime, performer, optional
            // comment, plan type, then the common entry content. A null returned by renderComment
            // is skipped by the XElement constructor, so no empty element appears.
            XElement planItem = new XElement(ns + "act",
                                                   new XAttribute("classCode", "ACT"),
                                                   new XAttribute("moodCode", "INT"),
                                //   templates
                                                   from t in templates select getTemplateElement(t),
                                 //  <code code="ASSERTION" codeSystem="2.16.840.1.113883.5.4"/>
                                                   getId(id),
                                                   getCode(),
                                 //  <text>Nikon</text>
                                                   new XElement(ns + "text", description),
                                 //   <effectiveTime value="20080731"/>
                                                   new XElement(ns + "effectiveTime",
                                                    new XAttribute("value", dueDate)),
                                // performer
                                                _performer.Render(),
                                                renderComment(),
                                                renderPlanType(),

                                                from s in commonRendering() select s
                                             );
            return planItem;
        }
        /// <summary>
        /// Emits the parsed code if it has a code value; otherwise a fixed ASSERTION code is
        /// written so the element is never empty.
        /// </summary>
        private XElement getCode()
        {
		    // All of these attributes must be present, but may be empty
            //<code code="ASSERTION" codeSystem="2.16.840.1.113883.5.4"/>
            if (String.IsNullOrEmpty(code.code))
            {
                return new XElement(ns + "code", new XAttribute("code", "ASSERTION"),
                                          new XAttribute("codeSystem", "2.16.840.1.113883.5.4")
                                    );

            }
            return code.Render("");
        }
        /// <summary>
        /// Returns null for a null or empty comment so the act has no comment relationship;
        /// otherwise it wraps the text as an ST value under code 288790002, the code the
        /// constructor reads comments from.
        /// </summary>
        private XElement renderComment()
        {
            XElement xComment = null;
            if (!String.IsNullOrEmpty(comment))
            {
                xComment = new XElement(ns + "entryRelationship", new XAttribute("typeCode", "REFR"),
                                            new XElement(ns + "observation",
                                                         new XAttribute("classCode", "OBS"),
                                                         new XAttribute("moodCode", "INT"),
                                                         new XElement(ns + "code",
                                                                                new XAttribute("code", "288790002"),
                                                                                new XAttribute("codeSystem", "2.16.840.1.113883.6.96"),
                                                                                new XAttribute("displayName", "comments")
                                                                                ),
                                                         new XElement(ns + "value",
                                                                    new XAttribute(xsi + "type", "ST"),
                                                                    comment)
                                                        ));
            }
            return xComment;
        }
        /// <summary>
        /// Render plan Type
        ///  <entryRelationship typeCode="REFR">
        ///	    <observation classCode="OBS" moodCode="INT">
        ///	      <code code="2.16.840.1.113883.2.18.30" codeSystem="2.16.840.1.113883.6.1">
        ///	        <originalText>Plan type</originalText>
        ///	      </code>
        ///	      <value xsi:type="ST">PLAN</value>
        ///	    </observation>
        ///	  </entryRelationship>
        /// </summary>
        /// <returns></returns>
        private XElement renderPlanType()
        {
            // Always produces a plan-type relationship, so every rendered act carries one, even
            // the default other type.
            Code xPlanType = new Code { codeSystem = "2.16.840.1.113883.2.18.30" };
            // Example: planType care gives value code CARE with display "Care Plan", which the
            // constructor maps back to care on a later parse.
            if (planType == GP2GP.PlanType.care)
            {
                xPlanType.code = CARE_PLAN_CODE;
                xPlanType.displayName = "Care Plan";
            }
            else if (planType == GP2GP.PlanType.treatment)
            {
                xPlanType.code = TREATMENT_PLAN_CODE; ;
                xPlanType.displayName = "Treatment Plan";
            }
            else
            {
                xPlanType.code = OTHER_PLAN_CODE;
                xPlanType.displayName = "Other Plans";
            }
             // The outer code attribute is the one the parsing switch matches on, so parse and
             // render stay symmetric.
             XElement xRelationship = new XElement(ns + "entryRelationship",
                                                                new XAttribute("typeCode", "REFR"),
                                                                new XElement(ns + "observation",
                                                                            new XAttribute("classCode", "OBS"),
                                                                            new XAttribute("moodCode", "INT"),
                                                                            new XElement(ns + "code",
                                                                                                new XAttribute("code", "2.16.840.1.113883.2.18.30"),
                                                                                                new XAttribute("codeSystem", "2.16.840.1.113883.6.1"),
                                                                                                new XAttribute("displayName", "Plan type")),
                                                                            xPlanType.RenderAsValue())
                                                                            );
            return xRelationship;

        }
        /// <summary>
        /// Errors are rebuilt from scratch on each call and contain only the code validation
        /// results; parsing errors are kept separately.
        /// </summary>
        public override void Validate()
        {
            //<act>
            _errors.Clear();
            _errors.AddRange(code.validate("Care Plan"));
        }
    }
}
