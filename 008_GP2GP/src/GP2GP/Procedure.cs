/*
 * Models a clinical procedure entry that is either built empty or parsed from a procedure XML
 * element, and can be rendered back to XML. Both constructors run setUp first, so the procedure
 * starts with a fresh identifier, a default code, the fixed template and an empty performer.
 * Parsing then replaces these with whatever the source supplies. Failures while reading the name
 * and location are collected in _parsingErrors, which Validate later copies into _errors.
 * RenderOneProcedure writes the same element paths the parser reads, so name, location and comment
 * survive a parse-and-render cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GP2GP.Utility;

namespace GP2GP
{
    public class Procedure : Entry
    {
        public string procedureName
        {
            get { return _procedureName; }
            set { _procedureName = value; }
        }

        public Performer performer
        {
            get { return _performer; }
            set { _performer = value; }
        }

        public string location
        {
            get { return _location; }
            set { _location = value; }
        }

        public II locationId
        {
            get
            {
                return _locationId;
            }

            set
            {
                _locationId = value;
            }
        }

        public string comment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        public string display
        {
            get
            {
                string text = procedureName;
                foreach (var extra in _extras)
                {
                    text += extra.code.displayName + " " + extra.text;
                }

                return code.displayName;
            }
        }

        /// <summary>
        /// Gives each instance a GUID-based id and a non-null code and performer, so a procedure
        /// made with the parameterless constructor still has values to render.
        /// </summary>
        void setUp()
        {
            code = new Code();
            id = new II(Guid.NewGuid().ToString());
            templates.Add(new Template { oid = "2.16.840.1.113883.2.18.7.2.16.1" });

            performer = new Performer();
        }

        public Procedure()
        {
            setUp();
        }

        public Procedure(XElement xobservation, ClinicalDocument clinDoc)
        {
            setUp();
            clinicalDocument = clinDoc;

            commonParsing(xobservation);

            // Replaces the GUID id from setUp with the id held in the source element.
            id = new II(xobservation.Element(ns + "id"));

            code = new Code(xobservation.Element(ns + "code"));

            // Procedure name

            try
            {
                // The name is read from code/originalText, the same place RenderOneProcedure
                // writes it back to.
                procedureName = xobservation.Element(ns + "code").Element(ns + "originalText").safeValue();
            }
            catch
            {
                _parsingErrors.Add("error getting procedure name");
            }

            startDate = getLowDate(xobservation.Element(ns + "effectiveTime"));
            endDate = getHighDate(xobservation.Element(ns + "effectiveTime"));


            //Procedure Performer
            try
            {
                // If the performer element cannot be parsed, the exception is swallowed and the
                // empty performer created in setUp stays in place.
                performer = new Performer(xobservation.Element(ns + "performer"));
            }
            catch { }

            // templates

            foreach (XElement item in xobservation.Elements(ns + "templateId"))
            {
                templates.Add(new Template { oid = item.Attribute("root").Value });
            }

            //participants

            var participants = from p in xobservation.Descendants(ns + "participant") select p;

            foreach (XElement participant in participants)
            {
                string code = participant.Attribute("typeCode").Value;
                switch (code)
                {
                    case "LOC": // encounter location
                        try
                        {
                            location = participant.Element(ns + "participantRole")
                                .Element(ns + "playingEntity").Element(ns + "name").Value;

                            // When several LOC participants exist, the last one parsed sets both
                            // location and locationId.
                            locationId = new II(participant.Element(ns + "participantRole").Element(ns + "id"));
                        }
                        catch (Exception e)
                        {
                            _parsingErrors.Add("Error getting the location of the encounter " + e.Message);
                        }
                        break;


                }
            }

            // comment

            try
            {
                // Any observation under an entryRelationship whose code is 288790002 counts as a
                // comment, and the loop keeps the value of the last match. A match without a value
                // element throws, which ends the loop through the surrounding catch and keeps
                // whatever earlier matches set.
                var comments = from ob in xobservation.Descendants(ns + "entryRelationship").Descendants(ns + "observation")
                               where ob.safeElementAttributeValue(ns + "code", "code") == "288790002" // observation comment
                               select ob;

                foreach (var item in comments)
                {
                    comment = item.Element(ns + "value").Value;
                }
            }
            catch { }

        }

        public XElement RenderOneProcedure()
        {
            // Copies the name into the code's originalText so the parser's code/originalText path
            // finds it again.
            code.originalText = procedureName;

            // LINQ to XML ignores null content, so a null performer or a null comment element
            // simply adds nothing to the procedure element.
            XElement xAct = new XElement(ns + "procedure",
                new XAttribute("classCode", "PROC"),
                new XAttribute("moodCode", "EVN"),
                (from t in templates select getTemplateElement(t)),

                getId(id),

                code.Render(""),

                getEffectiveTime(startDate, endDate),

                getPerformer(),
                getLocation(location, locationId),
                renderComment(),
                from s in commonRendering() select s
                );

            return xAct;
        }

        /// <summary>
        /// Builds a REFR entryRelationship holding a SNOMED CT observation coded 288790002 with the
        /// comment as an ST value, the same shape the constructor searches for. Returns null when
        /// the comment is null or empty.
        /// </summary>
        XElement renderComment()
        {
            XElement comm = null;

            if (!string.IsNullOrEmpty(comment))
            {
                comm = new XElement(ns + "entryRelationship", new XAttribute("typeCode", "REFR"),
                new XElement(ns + "observation", new XAttribute("classCode", "OBS"), new XAttribute("moodCode", "EVN"),
                  new XElement(ns + "code", new XAttribute("code", "288790002"),
                    new XAttribute("codeSystem", "2.16.840.1.113883.6.96"),
                    new XAttribute("displayName", "comments")),
                  new XElement(ns + "value", new XAttribute(xsi + "type", "ST"), comment)
                ));
            }

            return comm;
        }

        /// <summary>
        /// Wraps the id and name in participant/participantRole/playingEntity, the path the
        /// constructor reads for LOC participants.
        /// </summary>
        XElement getLocation(string location, II Id)
        {
            XElement participant = new XElement(ns + "participant", new XAttribute("typeCode", "LOC"),
                new XElement(ns + "participantRole", new XAttribute("classCode", "SDLOC"),
                    getId(Id),
                    new XElement(ns + "playingEntity", new XAttribute("classCode", "PLC"),
                        new XElement(ns + "name", location))));

            return participant;
        }

        XElement getPerformer()
        {
            if (performer == null)
                return null;
            else
                return performer.Render();
        }

        string _procedureName;
        Performer _performer;
        string _location;
        II _locationId;
        string _comment;

        /// <summary>
        /// The error list is rebuilt from the parsing errors on every call, so repeated calls do
        /// not add duplicates.
        /// </summary>
        public override void Validate()
        {
            _errors.Clear();
            _errors.AddRange(_parsingErrors);
        }


    }

}
