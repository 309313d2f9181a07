/*
 * Models a provider taking part in the document as an associatedEntity with an id, a person name,
 * and any number of addresses and telecoms. SetUp gives defaults first, the XElement constructor
 * then fills the fields from a participant element, Validate checks the name, and Render writes a
 * participant element with the same structure back out.
 */
#region using
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using ePrescribing;
using GP2GP;
using GP2GP.Utility;

#endregion

namespace eDischarge
{
    public class ProviderParticipant : Common, IRender
    {
        internal const string ROOT_NAME = "participant";
        internal const string CLASS_CODE = "PROV";

        /// <summary>
        /// The participant element this instance was parsed from, or null when built empty or from
        /// a null element.
        /// </summary>
        XElement _XmlParticipant;

        string _typeCode;
        internal string typeCode
        {
            get { return _typeCode; }
            set { _typeCode = value; }
        }

        PersonName _name;
        public PersonName name
        {
            get { return _name; }
            set { _name = value; }
        }

        II _id;
        public II id
        {
            get { return _id; }
            set { _id = value; }
        }

        public XElement XmlParticipant
        {
            get { return _XmlParticipant; }
        }

        List<Address> _addresses;
        public List<Address> addresses
        {
            get { return _addresses; }
            set { _addresses = value; }
        }
        /// <summary>
        /// Returns a new ArrayList copied from addresses on each call, so changes to it do not
        /// reach the provider's list; telecomArray works the same way for telecoms.
        /// </summary>
        public ArrayList addressArray
        {
            get { return new ArrayList(_addresses); }
        }
        /// <summary>
        /// Adds the specified address to the list of addresses for this provider.
        /// </summary>
        /// <param name="address"></param>
        public void AddAddress(Address address)
        {
            this.addresses.Add(address);
        }

        List<Tel> _telecoms;
        public List<Tel> telecoms
        {
            get { return _telecoms; }
            set { _telecoms = value; }
        }
        public ArrayList telecomArray
        {
            get { return new ArrayList(_telecoms); }
        }
        /// <summary>
        /// Adds the specified telecom to the list of contact telephone numbers for this provider.
        /// </summary>
        /// <param name="tel"></param>
        public void AddTelecom(Tel tel)
        {
            this.telecoms.Add(tel);
        }

        /// <summary>
        /// Creates an instance of ProviderParticipant
        /// </summary>
        public ProviderParticipant()
        {
            SetUp();
        }

         /// <summary>
        /// Creates an instance of ProviderParticipant from an XML element
        /// </summary>
        public ProviderParticipant(XElement xParticipant)
        {
            // With a null element only SetUp is run, so id, name, typeCode and both lists keep
            // their default values.
            SetUp();
            if (xParticipant != null)
            {
                _XmlParticipant = xParticipant;

                SetUp();

                // Type Code
                typeCode = xParticipant.Attribute("typeCode").Value;

                // Provider
                XElement xProvider = xParticipant.Element(ns + "associatedEntity");
                // typeCode and xProvider are read before this block, so a missing typeCode
                // attribute throws out of the constructor rather than being recorded; inside it, a
                // missing associatedEntity, associatedPerson or name element throws on the chained
                // Element call and becomes one generic parsing error, leaving the later fields at
                // their defaults.
                try
                {
                    id = new II(xProvider.Element(ns + "id"));
                    XElement xName = xProvider.Element(ns + "associatedPerson").Element(ns + "name");
                    name = new PersonName(xName);

                    // Telecoms and Addresses
                    foreach (XElement xAddress in xProvider.Elements(ns + "telecom"))
                    {
                        // Entries are added in document order, and the lists start empty because
                        // SetUp ran again just before parsing.
                        telecoms.Add(new Tel(xAddress));
                    }
                    foreach (XElement xAddress in xProvider.Elements(ns + "addr"))
                    {
                        addresses.Add(new Address(xAddress));
                    }
                }
                catch
                {
                    _parsingErrors.Add("Participant: Unspecified Parsing error");
                }
            }
        }

        private void SetUp()
        {
            id = new II();
            id.nullFlavor = "NA";
            name = new PersonName();
            addresses = new List<Address>();
            telecoms = new List<Tel>();
            typeCode = String.Empty;
        }
        
        /// <summary>
        /// Checks only the person name; typeCode, id, addresses and telecoms are not checked.
        /// </summary>
        public override void Validate()
        {
            _errors.Clear();

            string componentTitle = "Participant: ";

            if (String.IsNullOrEmpty(name.fullName)) _errors.Add(componentTitle + "Name missing.");
        }

        /// <summary>
        /// Render the provider participant of the document
        /// </summary>
        public XElement Render(XNamespace ns)
        {
            // The address and telecom queries are added as sequences, so empty lists add nothing;
            // the output order is id, addr elements, telecom elements, then associatedPerson, with
            // classCode always PROV.
            XElement xParticipant =
                new XElement(ns + ROOT_NAME,
                   new XAttribute("typeCode", typeCode),
                        new XElement(ns + "associatedEntity",
                            new XAttribute("classCode", CLASS_CODE), 
                            id.Render(),
                            from a in addresses select a.Render(),
                            from c in telecoms select c.Render(),
                            new XElement(ns + "associatedPerson", name.Render())));
            return xParticipant;
        }
    }
}
