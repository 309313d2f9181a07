/*
 * Models an advance directive entry that is either built empty or read from an XML observation,
 * and is written back out as an entry element. Both constructors run setUp first, so a new entry
 * carries a default template, an empty code and a fresh GUID id. When parsing, the id is then
 * replaced with the one in the XML. The description is read from, and rendered as, a nested act
 * coded 288790002, so a parsed entry renders its description in the same shape. Validate rebuilds
 * the error list from the code's checks alone.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using GP2GP.Utility;

namespace GP2GP
{
	public class AdvanceDirective : Entry
	{
		/// <summary>
		/// Descriptive text.
		/// </summary>
		private string _description;
		public string description
		{
			get { return _description; }
			set { _description = value; }
		}
		
		//Sets up default values.
		private void setUp()
		{
			code = new Code();
			templates.Add(new Template() { oid = "2.16.840.1.113883.2.18.7.2.9.1" });
			id = new II(Guid.NewGuid().ToString());
		}
		
		//New based on contructor.
        public AdvanceDirective()
        {
            setUp();
        }
        
		//New based on contructor.
        public AdvanceDirective(XElement xAD, ClinicalDocument clinDoc) 
        {
            // Defaults are set before parsing so that any field the XML lacks still has a value;
            // the GUID id set here is replaced at the id step below.
            setUp();
            clinicalDocument = clinDoc;
            commonParsing(xAD);
            getTemplates(xAD);
            id = new II(xAD.Element(ns + "id"));
            XElement time = xAD.Element(ns + "effectiveTime");
            // Start and end dates both come from the single effectiveTime element, through
            // getLowDate and getHighDate.
            startDate = getLowDate(time);
            endDate = getHighDate(time);
            try
            {
                // The description is the text of the single act whose code is 288790002; if none
                // or more than one matches, or it lacks a text element, the exception is
                // swallowed and description stays null.
                description =
                    (
                    from er in xAD.Descendants(ns + "entryRelationship").Descendants(ns + "act")
                    where er.safeElementAttributeValue(ns + "code", "code") == "288790002"
                    select er.Element(ns + "text").Value.ToString()
                ).Single<string>();
            }
            catch { }
        }
        
		//Renders an xml Entry Element.
        public XElement Render()
        {
            XElement entry =
                new XElement(ns + "entry",
                    new XElement(ns + "observation",
                        new XAttribute("classCode", "OBS"),
                        new XAttribute("moodCode", "EVN"),
                        from t in templates
                        select getTemplateElement(t),
                        getId(id),
                        code.Render(""),
                        getEffectiveTime(startDate, endDate),
                        renderDescription(),
                        from s in commonRendering() select s
                    )
                )
            ;
            return entry;
        }
        
		//Renders an xml Description Element.
        private XElement renderDescription()
        {
            XElement description = null;
            // A null or empty description yields null, which LINQ to XML skips as content, so
            // Render then emits no entryRelationship at all.
            if (!string.IsNullOrEmpty(this.description))
            {
                description =
                    new XElement(ns + "entryRelationship",
                        new XAttribute("typeCode", "COMP"),
                        new XElement(ns + "act",
                            new XAttribute("classCode", "ACT"),
                            new XAttribute("moodCode", "EVN"),
                            new XElement(ns + "code", 
                                new XAttribute("code", "288790002"),
                                new XAttribute("codeSystem", "2.16.840.1.113883.6.96")
                            ),
                            new XElement(ns + "text", this.description)
                        )
                    )
                ;                    
            }
            return description;
        }
        
		//Validates Derscription codes.
        public override void Validate()
        {
            // Clearing first keeps repeated calls from piling up the same errors.
            _errors.Clear();
            _errors.AddRange(code.validate("advancedirective"));
        }
	}
}
