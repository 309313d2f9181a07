/*
 * Models the responsibleParty participant in eDischarge: an assigned person's name, id, addresses
 * and telecoms, which can be parsed from XML, validated and rendered back. SetUp gives every
 * member a default before any parsing, so an instance still has a name, an id and empty lists when
 * the source XML is null, empty or only partly readable. Parse failures go into _parsingErrors,
 * while Validate fills _errors.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;


using GP2GP;
using GP2GP.Utility;

using ePrescribing;

namespace eDischarge
{
    public class ResponsibleParty : Common, IRender
    {
        public const string ROOT_NAME = "responsibleParty";
        private XElement _XmlAssignedEntity;
        private PersonName _name;
        private II _id;
        private List<Address> _addresses;
        private List<Tel> _telecoms;

        public PersonName name
        {
            get { return _name; }
            set { _name = value; }
        }
        public II id
        {
            get { return _id; }
            set { _id = value; }
        }
        public XElement XmlAssignedEntity
        {
            get { return _XmlAssignedEntity; }
        }
        public List<Address> addresses
        {
            get { return _addresses; }
            set { _addresses = value; }
        }
        public ArrayList addressArray
        {
            // Builds a new ArrayList copied from the list on each call, so adding to it does not
            // change addresses; the Address objects themselves are shared. telecomArray works the
            // same way.
            get { return new ArrayList(addresses); }
        }
        
        public void AddAddress(Address address)
        {
            addresses.Add(address);
        }
        public List<Tel> telecoms
        {
            get { return _telecoms; }
            set { _telecoms = value; }
        }
        public ArrayList telecomArray
        {
            get { return new ArrayList(telecoms); }
        }        
        public void AddTelecom(Tel tel)
        {
            telecoms.Add(tel);
        }
        #region Constructors
        public ResponsibleParty()
        {
            SetUp();
        }
        /// <summary>
        /// The argument is the parent element: the code reads its assignedEntity child, not the
        /// argument itself.
        /// </summary>
        public ResponsibleParty(XElement xAssignedEntity)
        {
            SetUp();
            // A null argument keeps the SetUp defaults and records no parsing error.
            if (xAssignedEntity != null)
            {
                _XmlAssignedEntity = xAssignedEntity;
                try //Require try/catch as some vendors provide empty <assignedEntity/> XML Elements, therefore calls to .Elements(sth) would result in an exception.
                {
                    // Replaces the SetUp id, so its NA nullFlavor is gone once this succeeds.
                    id = new II(xAssignedEntity.Element(ns + "assignedEntity").Element(ns + "id"));
                    XElement nameXml = xAssignedEntity.Element(ns + "assignedEntity").Element(ns + "assignedPerson").Element(ns + "name");
                    name = new PersonName(nameXml);
                    foreach (XElement addr in xAssignedEntity.Element(ns + "assignedEntity").Elements(ns + "addr"))
                    {
                        AddAddress(new Address(addr));
                    }
                    foreach (XElement tel in xAssignedEntity.Element(ns + "assignedEntity").Elements(ns + "telecom"))
                    {
                        AddTelecom(new Tel(tel));
                    }
                }
                catch
                {
                    // Values parsed before the failure stay. For example, if the name path throws,
                    // id is already set, name stays the empty default, and no addresses or
                    // telecoms are read.
                    _parsingErrors.Add("Assigned Performer: Unspecified Parsing error");
                }

            }
        }
        #endregion

        private void SetUp()
        {
            id = new II();
            // The default id carries nullFlavor NA, so an unparsed party still renders an id
            // element.
            id.nullFlavor = "NA";
            name = new PersonName();
            addresses = new List<Address>();
            telecoms = new List<Tel>();
        }
        /// <summary>
        /// Method to validate this element
        /// </summary>
        public override void Validate()
        {
            this._errors.Clear();
            string _s = "Responsible Party: ";
            // Only the name is checked; an NA id and empty address or telecom lists pass.
            if (string.IsNullOrEmpty(name.fullName)) this._errors.Add(_s + "Name missing.");
        }
        public XElement Render(XNamespace ns)
        {
            // Children are written as id, addresses, telecoms, then assignedPerson; the
            // constructor finds them by name, so parsing does not depend on this order.
            XElement ret = new XElement(ns + ROOT_NAME,
                new XElement(ns + "assignedEntity", id.Render(),
                addresses.Select(address => address.Render()),
                telecoms.Select(telecom => telecom.Render()),
                new XElement(ns + "assignedPerson", name.Render())));
            return ret;
        }
    }
    
}
