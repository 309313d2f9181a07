/*
 * Models the intended recipient of a clinical document: a person id and name, plus an optional
 * receiving organisation with its own id and name. It is filled either by setting properties or by
 * parsing an informationRecipient element, and Render writes the same element shape back. Parse
 * failures go into _parsingErrors and are not thrown. Validate requires an id root and a full
 * name. Render adds the receivedOrganization block only when the organisation id has a root.
 */
namespace GP2GP
{
	using GP2GP.Utility;
	using System;
	using System.Xml.Linq;

    public class InformationRecipient : Common, IRender
    {
        private XElement _XmlInformationRecipient;

         #region Fields

        /// <summary>
        /// Element name that Render writes as the outer element; setup sets it.
        /// </summary>
        internal string rootName;
        private Utility.Name _name;
        private Utility.II _id;
        private Utility.II _organisationId;
        private string _orgName;
        private DateTime _date;
        #endregion

        public Utility.Name name { get { return _name; } set { _name = value; } }
        public Utility.II id { get { return _id; } set { _id = value; } }
        public Utility.II organisationId { get { return _organisationId; } set { _organisationId = value; } }

        public string orgName {get { return _orgName; }set{_orgName = value;}}
        
        public DateTime date
        {
            get { return _date; }
            set { _date = value; }
        }

        public XElement XmlInformationRecipient { get { return _XmlInformationRecipient; } }

        /// <summary>
        /// Gives every reference field a non-null default, so Validate and Render work on an empty
        /// or partly parsed object.
        /// </summary>
        private void setup()
        {
			this.id = new Utility.II();
            this.organisationId = new Utility.II();
            this.orgName = string.Empty; 
			this.name = new Utility.Name();
            this.rootName = "informationRecipient";
        }

        public InformationRecipient()
        {
            setup();
        }

        public InformationRecipient(XElement xInformationRecipient)
        {
            setup();

            // A null element keeps the defaults and records no parsing error.
            if (xInformationRecipient != null)
            {

                _XmlInformationRecipient = xInformationRecipient;

		        // A missing intendedRecipient, id or name path throws a null reference and ends
		        // here. Fields assigned before the failure keep their parsed values.
		        try 
		        {
	
                    //get the InformationRecipient ii
                    XElement intendedRecipient = xInformationRecipient.Element(ns + "intendedRecipient");
                    this.id = new Utility.II(intendedRecipient.Element(ns + "id"));

                    XElement xrecipient = xInformationRecipient.Element(ns + "intendedRecipient").Element(ns + "informationRecipient").Element(ns + "name");
                    this.name = new Utility.Name(xrecipient);

                    XElement recOrg = intendedRecipient.Element(ns + "receivedOrganization");
                    if (recOrg != null)
                    {
                        // A missing extension attribute is skipped silently. A missing root or org
                        // name jumps to the outer catch, which can leave organisationId holding
                        // only an extension.
                        try
                        {
                            organisationId.extension = recOrg.Element(ns + "id").Attribute("extension").Value;
                        }
                        catch
                        {
                        }
                        organisationId.root = recOrg.Element(ns + "id").Attribute("root").Value;
                        orgName = recOrg.Element(ns + "name").Value;
                    }
                }

                catch
                {
                    _parsingErrors.Add("InformationRecipient:Unspecified Parsing error");
                }

            }//If Null
        }//Method

        /// <summary>
        /// Checks id.root but not id.extension. Each message starts with the
        /// "InformationRecipient:" prefix.
        /// </summary>
        public override void Validate()
        {
            
            _errors.Clear();

            string sentinel = "InformationRecipient:";
		    
            if(string.IsNullOrEmpty(id.root))
                _errors.Add(sentinel +"The InformationRecipient needs an Id");
		    
            if(string.IsNullOrEmpty(name.fullName))
                _errors.Add(sentinel + "The InformationRecipient needs a name");				


        }


        #region IRender Members

        /// <summary>
        /// Writes only the first and last name parts. A null from receivedOrganisation is skipped
        /// as XElement content.
        /// </summary>
        public XElement Render(XNamespace ns)
        {

            XElement xIR = new XElement
            (
                ns + this.rootName,
                new XElement
                (
                    ns + "intendedRecipient",
                    id.Render(),
                    new XElement
                        (
                            ns + "informationRecipient",
                            new XElement
                                (
                                    ns + "name",
                                    new XElement(ns + "given",this.name.fname),
									new XElement(ns + "family",this.name.lname)
                                )
                        ),
                    receivedOrganisation(ns)

                )

            );

            return xIR;

        }

        #endregion

        private XElement receivedOrganisation(XNamespace ns)
        {
            // With no root, no organisation element is written, even when orgName holds text.
            if (string.IsNullOrEmpty(organisationId.root))
                return null;

            XElement ro = new XElement
            (
                ns + "receivedOrganization",
                this.organisationId.Render(),
                new XElement
                    (
                        ns + "name",
                        this.orgName
                    )

             );

            return ro;
        }

    }//Class
}//Namespace
