/*
 * Models the organisation participant on a discharge document: an id, a name, and lists of
 * addresses and telecoms. These are filled either through the Add helpers or by parsing a
 * participant element's associatedEntity. SetUp gives every field a non-null default, so Render
 * and Validate work without parsing. Parse failures go to _parsingErrors instead of being thrown.
 * Render writes the internal typeCode and the fixed PROV class code.
 */
namespace eDischarge
{
	using GP2GP;
	using GP2GP.Utility;
	using MimeHandler;
	using System.Linq;
	using System.Xml.Linq;
	using System.Collections;
	using System.Collections.Generic;


	/// <summary>
	/// This participant is used to determine the responsible organisation i.e. the source facility
	/// </summary>
	public class OrganisationParticipant : Common, IRender
    {
        internal const string ROOT_NAME = "participant";
        internal const string CLASS_CODE = "PROV";

        #region fields

        private XElement _XmlParticipant;
        /// <summary>
        /// Empty by default and not read during parsing; Render always writes it as the typeCode
        /// attribute, even when empty.
        /// </summary>
        internal string typeCode;
        private string _name;
        private GP2GP.Utility.II _id;
        private List<GP2GP.Utility.Address> _addresses;
        private List<GP2GP.Utility.Tel> _telecoms;
        #endregion

        public string name { get { return _name; } set { _name = value; } }
        public GP2GP.Utility.II id { get { return _id; } set { _id = value; } }

        public XElement XmlParticipant { get { return _XmlParticipant; } }

        public List<GP2GP.Utility.Address> addresses { get { return _addresses; } set { _addresses = value; } }

        /// <summary>
        /// Builds a new copy on each call, so edits to the ArrayList never reach the list. A null
        /// addresses list makes the ArrayList constructor throw.
        /// </summary>
        public ArrayList addressArray { get { return new ArrayList(addresses); } }

        /// <summary>
        /// Adds to whatever list the property holds now, including one a caller assigned.
        /// </summary>
        public void AddAddress(GP2GP.Utility.Address address)
        {
            addresses.Add(address);
        }

        public List<GP2GP.Utility.Tel> telecoms { get { return _telecoms; } set { _telecoms = value; } }

        public ArrayList telecomArray { get { return new ArrayList(telecoms); } }

        public void AddTelecom(GP2GP.Utility.Tel tel)
        {
            this.telecoms.Add(tel);
        }

        #region Constructors

        public OrganisationParticipant()
        {

            SetUp();

        }

        /// <summary>
        /// A null element leaves the defaults in place, including the default id and empty lists.
        /// </summary>
        public OrganisationParticipant(XElement xParticipant)
        {

            SetUp();

            if (xParticipant != null)
            {
                _XmlParticipant = xParticipant;

                // Read outside the try: if associatedEntity is missing this is null, and the first
                // dereference inside the try throws and is caught.
                XElement assocEntity = xParticipant.Element(ns + "associatedEntity");

                // Resets every field to its defaults a second time just before parsing.
                SetUp();

                try
                {    
                    this.id = new GP2GP.Utility.II(assocEntity.Element(ns + "id"));
                    // The name is read from the text of associatedPerson's name element; if that
                    // path is missing, the catch is reached with both lists still empty.
                    this.name = assocEntity.Element(ns + "associatedPerson").Element(ns + "name").Value;

                    // Telecoms are read before addresses; a failure partway keeps the entries
                    // already added.
                    foreach (XElement xTelecom in assocEntity.Elements(ns + "telecom"))
                    {
                        this.telecoms.Add(new GP2GP.Utility.Tel(xTelecom));
                    }

                    foreach (XElement xAddress in assocEntity.Elements(ns + "addr"))
                    {
                        this.addresses.Add(new GP2GP.Utility.Address(xAddress));
                    }               

                }

                catch
                {
                    _parsingErrors.Add("Participant: Unspecified Parsing error");
                }


            }//If Null

        }//Method

        #endregion

        private void SetUp()
        {
            // lets set some defaults for this part of the discharge
            this.id = new GP2GP.Utility.II();
            this.id.nullFlavor = "NA";
            this.name = string.Empty;
            this.addresses = new List<GP2GP.Utility.Address>();
            this.telecoms = new List<GP2GP.Utility.Tel>();
            this.typeCode = string.Empty;
        }

        /// <summary>
        /// Only the name is checked; the id, addresses and telecoms are not.
        /// </summary>
        public override void Validate()
        {

            _errors.Clear();

            string sentinel = "Participant: ";

            if (string.IsNullOrEmpty(this.name))
                _errors.Add(sentinel + "Name missing.");
        }

        #region IRender Members

        /// <summary>
        /// Always writes the id, then addresses, then telecoms, then associatedPerson, whatever
        /// order the source used. The name goes back under associatedPerson, the same path the
        /// parser reads it from.
        /// </summary>
        public XElement Render(XNamespace ns)
        {
            XElement xParticipant = new XElement
            (
                ns + ROOT_NAME,
                new XAttribute("typeCode", this.typeCode),
                new XElement
                (
                    ns + "associatedEntity",
                    new XAttribute("classCode", CLASS_CODE),
                    this.id.Render(),
                    from a in this.addresses select a.Render(),
                    from c in this.telecoms select c.Render(),
                    new XElement
                    (
                        ns + "associatedPerson",
                        new XElement(ns + "name", this.name)
                    )

                )

            );
            return xParticipant;
        }

        #endregion
    }
}
