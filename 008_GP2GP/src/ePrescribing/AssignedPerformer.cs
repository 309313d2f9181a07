/*
 * Models a performer element: up to two ids, a code, a person name and a represented organisation
 * with its id, name, addresses and telecoms. It reads these from XML and writes them back in the
 * same nesting. Both constructors start from SetUp's defaults (NA null flavours, an empty name,
 * empty lists), and the parsing constructor then overwrites them field by field. Render writes
 * representedOrganization only when an organisation name is known, and Validate checks that name
 * and the person name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GP2GP;
using GP2GP.Utility;
using System.Collections;

namespace ePrescribing
{
    public class AssignedPerformer : Common, IRender
    {
        internal const string ROOT_NAME = "performer";
        internal const string TYPE_CODE = "PRF";

        /// <summary>
        /// Holds the element passed to the parsing constructor, as received; it is null after the
        /// default constructor or a null argument.
        /// </summary>
        private XElement _XmlAssignedEntity;
        
        private Code _code;
        
        private PersonName _name;
        
        private II _id;
        
        /// <summary>
        /// Second id from the source. It stays null unless the element carries at least two ids,
        /// and RenderID2 writes it only when set.
        /// </summary>
        private II _id2;
        
        private II _organisationID;
        
        private string _organisationName;
        
        private List<Address> _organisationAddresses;
        
        private List<Tel> _organisationTelecoms;
        
        internal Code code
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
            }
        }
        
        public PersonName name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        
        public II id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
        
        internal II id2
        {
            get
            {
                return _id2;
            }
            set
            {
                _id2 = value;
            }
        }

        public XElement XmlAssignedEntity
        {
            get
            {
                return _XmlAssignedEntity;
            }
        }

        public II organisationID
        {
            get
            {
                return _organisationID;
            }
            set
            {
                _organisationID = value;
            }
        }
        
        public string organisationName
        {
            get
            {
                return _organisationName;
            }
            set
            {
                _organisationName = value;
            }
        }
        
        public List<Address> organisationAddresses
        {
            get
            {
                return _organisationAddresses;
            }
            set
            {
                _organisationAddresses = value;
            }
        }
        
        /// <summary>
        /// Copies the list into a new ArrayList on every read; edits to the copy do not reach the
        /// organisation.
        /// </summary>
        public ArrayList organisationAddressArray
        {
            get
            {
                ArrayList retList = new ArrayList(organisationAddresses);
                return retList;
            }
        }
        
        /// <summary>
        /// Appends to the live list; SetUp creates the list, so this works on a freshly built
        /// instance.
        /// </summary>
        public void AddOrganisationAddress(Address address)
        {
            organisationAddresses.Add(address);
        }
        
        public List<Tel> organisationTelecoms
        {
            get
            {
                return _organisationTelecoms;
            }
            set
            {
                _organisationTelecoms = value;
            }
        }
        
        public ArrayList organisationTelecomArray
        {
            get
            {
                ArrayList retList = new ArrayList(organisationTelecoms);
                return retList;
            }
        }
        
        public void AddOrganisationTelecom(Tel tel)
        {
            organisationTelecoms.Add(tel);
        }

        public AssignedPerformer()
        {
            SetUp();
        }

        /// <summary>
        /// Defaults are set first, so a null element keeps them all, including the empty lists,
        /// and any field not reached before a parsing exception keeps its NA null flavour.
        /// </summary>
        public AssignedPerformer(XElement xPerformer)
        {            
            SetUp();
            if (xPerformer != null)
            {
                this._XmlAssignedEntity = xPerformer;
                
                try
                {
                    int idCount = 0;
                    // The first id fills id and the second fills id2; a third or later id is
                    // counted but dropped.
                    foreach (XElement xId in xPerformer.Element(ns + "assignedEntity").Elements(ns + "id"))
                    {
                        idCount++;
                        if (idCount == 1) { id = new II(xId); }
                        else if (idCount == 2){ id2 = new II(xId); }
                    }

                    code = new Code(xPerformer.Element(ns + "assignedEntity").Element(ns + "code"));

                    XElement xName = xPerformer.Element(ns + "assignedEntity").Element(ns + "assignedPerson").Element(ns + "name");
                    name = new PersonName(xName);
                    
                    XElement xOrg = xPerformer.Element(ns + "assignedEntity").Element(ns + "representedOrganization");                    
                    // A missing organisation id is swallowed and keeps the NA flavour. If
                    // representedOrganization itself is absent, this line throws too, and the name
                    // line below then throws to the outer catch, which records the parsing error.
                    try { organisationID = new II(xOrg.Element(ns + "id")); }
                    catch { }
                    organisationName = xOrg.Element(ns + "name").safeValue();
                    foreach (XElement xOrgAddr in xOrg.Elements(ns + "addr")) { AddOrganisationAddress(new Address(xOrgAddr)); }
                    foreach (XElement xOrgTele in xOrg.Elements(ns + "telecom")) { AddOrganisationTelecom(new Tel(xOrgTele)); }
                }
                catch { _parsingErrors.Add("Assigned Performer: Unspecified Parsing error"); }              
            }
        }
        
        private void SetUp()
        {
            code = new Code();
            code.nullFlavor = "NA";
            
            id = new II();
            // id2 stays null by default, so no second id is rendered.
            id2 = null;
            id.nullFlavor = "NA";
            
            name = new PersonName();

            organisationID = new II();
            organisationID.nullFlavor = "NA";
            organisationName = string.Empty;
            organisationAddresses = new List<Address>();
            organisationTelecoms = new List<Tel>();
        }
        
        /// <summary>
        /// The name must be present. An organisation name is required only when addresses or
        /// telecoms exist: one address, no telecoms and an empty name gives an error, because
        /// RenderOrganisation would leave that address out.
        /// </summary>
        public override void Validate()
        {
            _errors.Clear();
            string errorHeader = "Assigned Performer: ";
            if (String.IsNullOrEmpty(name.fullName)) _errors.Add(errorHeader + "Name missing.");
            if (String.IsNullOrEmpty(organisationName) && organisationAddressArray.Count + organisationTelecomArray.Count > 0)
            {
                _errors.Add(errorHeader + "Organisation Name missing.");
            }
        }
        
        /// <summary>
        /// Builds performer, then assignedEntity, with the fixed PRF type code; the id, code and
        /// name elements come from their own Render methods.
        /// </summary>
        public XElement Render(XNamespace ns)
        {
            XElement retElement = new XElement(ns + ROOT_NAME,
                new XAttribute("typeCode", TYPE_CODE),
                    new XElement(ns + "assignedEntity",
                        id.Render(),
                        RenderID2(ns),
                        code.Render(),
                        new XElement(ns + "assignedPerson", name.Render()),
                        RenderOrganisation(ns)
                    )
                );
               
            return retElement;
        }

        internal XElement RenderID2(XNamespace ns)
        {
            XElement ret = null;
            if (id2 != null)
            {
                ret = id2.Render();
            }
            return ret;
        }

        /// <summary>
        /// Telecoms are written before addresses. With an empty name the whole organisation,
        /// including its id, addresses and telecoms, is left out.
        /// </summary>
        internal XElement RenderOrganisation(XNamespace ns)
        {
            XElement ret = null;
            if (!String.IsNullOrEmpty(organisationName))
            {
                ret = new XElement(ns + "representedOrganization",
                    organisationID.Render(),
                    new XElement(ns + "name", organisationName),
                    organisationTelecoms.Select(telecom => telecom.Render()),
                    organisationAddresses.Select(address => address.Render())
                );
            }
            return ret;
        }
    }
}
