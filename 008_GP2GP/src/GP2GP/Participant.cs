/*
 * Models one HL7 CDA participant: a type code, an associated entity with a role class code, an
 * optional coded entity, addresses, telecoms and a person name. It is filled either through its
 * setters or by parsing a participant element, and Render writes the same structure back out.
 * Validate clears the error list, puts in a placeholder name and checks for a role. The internal
 * Validate_ methods then append role and type checks for next of kin, document creator and usual
 * GP without clearing, so they must run after Validate or their messages are lost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace GP2GP
{
    using GP2GP.Utility;
    
    public class Participant : Common
    {
        public Code associatedEntity;

        public string
            role { get; set; }
        public string
            partType { get; set; }

        public List<Address>
            addresses { get; set; }

        public List<Tel> telecoms { get; set; }
        public string name { get; set; }

        public Participant()
        {
            setup();
        }

        public void AddAddress(Address address)
        {
            addresses.Add(address);
        }

        public void AddTelecom(Tel tel)
        {
            telecoms.Add(tel);
        }

        /// <summary>
        /// Both constructors start here, so the lists are never null and the type code defaults to
        /// IND even if parsing fails early.
        /// </summary>
        private void setup()
        {
            addresses = new List<Address>();
            telecoms = new List<Tel>();
            partType = "IND";
            role = string.Empty;
            name = string.Empty;
            associatedEntity = new Code();
        }


        public override void Validate()
        {
            _errors.Clear();
            string header = "Participant: ";
            // A missing name is replaced rather than reported, so Render always has name text;
            // only a missing role becomes an error.
            if (string.IsNullOrEmpty(name)) {
                name = "notProvided";      
            }
            if (string.IsNullOrEmpty(role)) {
                _errors.Add(header + " There needs to be a Participant Role");
            }       
        }

        /// <summary>
        /// Runs the same checks as Validate(), with the section name prefixed to each message.
        /// </summary>
        public void Validate(string sectionName)
        {
            _errors.Clear();
            string header = sectionName + " Section: Participant: ";
            if (string.IsNullOrEmpty(name))
            {
                name = "notProvided";
            }
            if (string.IsNullOrEmpty(role))
            {
                _errors.Add(header + " There needs to be a Participant Role");
            }
        }

        internal void Validate_NextOfKin()
        {
            // Appends without clearing, so calling Validate() after this discards these messages.
            if (role != "NOK") {
                errors.Add("Invalid Next of Kin Role Code - must be NOK");
            }
            if(partType!="IND"){
                errors.Add("Invalid Next of Kin Type Code - must be IND");
            }
        }

        internal void Validate_DocumentCreator()
        {
            if (role != "PSN")
            {
                errors.Add("Invalid Document Creator Role Code - must be PSN");
            }
            if (partType != "DIST")
            {
                errors.Add("Invalid Document Creator Type Code - must be DIST");
            }
        }

        internal void Validate_UsualGP()
        {
            if (role != "PROV")
            {
                errors.Add("Invalid Usual GP Role Code - must be PROV");
            }
            if (partType != "ATND")
            {
                errors.Add("Invalid Usual GP Type Code - must be ATND");
            }

        }

        internal void Validate_SingleFixedParticipant()
        {
            // Adds a message whenever this participant matches one of the three single-instance
            // role and type pairs; it counts nothing itself, so choosing which participant is
            // surplus rests with the caller.
            if (role == "PSN" && partType == "DIST")
            {
                errors.Add("Only one Document Creator is permitted");
            }

            if (role == "PROV" && partType == "ATND")
            {
                errors.Add("Only one Usual GP is permitted");
            }

            if (role == "NOK" && partType == "IND")
            {
                errors.Add("Only one Next of Kin is permitted");
            }
        }

        public Participant(XElement xParticipant)
        {
            setup();

            // A missing element or attribute on this path raises a NullReferenceException, and an
            // empty name or role throws too; every such failure lands in the catch, so fields read
            // before it keep their parsed values and the rest keep the setup defaults.
            try
            {
                string _name = xParticipant.Element(ns + "associatedEntity").Element(ns + "associatedPerson").Element(ns + "name").Value;
                if (string.IsNullOrEmpty(_name)) {
                    throw new Exception("Participant must have a name.");
                }
                name = _name;
                string _role = xParticipant.Element(ns + "associatedEntity").Attribute("classCode").Value;
                if (string.IsNullOrEmpty(_role)) {
                    throw new Exception("Participant must have a role.");
                }
                role = _role;
                name = xParticipant.Element(ns + "associatedEntity").Element(ns + "associatedPerson").Element(ns + "name").Value;
                partType = xParticipant.Attribute("typeCode").Value;

                // The coded entity is optional; without it associatedEntity stays the empty Code
                // from setup, which getAssociatedEntity then skips.
                if (xParticipant.Element(ns + "associatedEntity").Element(ns + "code") != null)
                {
                    associatedEntity = new Code(xParticipant.Element(ns + "associatedEntity").Element(ns + "code"));
                }


                foreach (XElement xTel in xParticipant.Element(ns + "associatedEntity").Elements(ns + "telecom"))
                {
                    telecoms.Add(new Tel(xTel));
                }

                foreach (XElement xAddress in xParticipant.Element(ns + "associatedEntity").Elements(ns + "addr"))
                {
                    addresses.Add(new Address(xAddress));
                }


            }
            catch (Exception ex)
            {
                // Failures are recorded, not rethrown, so callers must inspect parsingErrors to
                // know whether the object was fully read.
                _parsingErrors.Add("There was a parsing error:" + ex.Message);
            }
        }

        public XElement Render()
        {
            // Null content such as an absent coded entity is ignored by XElement and adds no
            // child; addresses and telecoms render in list order ahead of the person name.
            XElement rtn = new XElement(ns + "participant",
                new XAttribute("typeCode", partType),
                new XElement(ns + "associatedEntity",
                    new XAttribute("classCode", role),
                    getAssociatedEntity(),
                    addresses.Select(a => a.Render()),
                    telecoms.Select(c => c.Render()),
                    new XElement(ns + "associatedPerson",
                        new XElement(ns + "name", name))
                )
            );

            return rtn;
        }

        private XElement getAssociatedEntity() {
            XElement rtn = null;
            if (associatedEntity !=null) {
                // The coded entity is rendered only when it carries a code or original text.
                if (!string.IsNullOrEmpty(associatedEntity.code) || !string.IsNullOrEmpty(associatedEntity.originalText)) {
                    rtn = associatedEntity.Render();
                }
            }
            return rtn; 
        }
    }
}
