/*
 * Represents the person who legally authenticates a discharge document: authentication time,
 * person id and name, and the organisation they represent. Both constructors apply SetUp defaults:
 * current time, an id with nullFlavor "NA", an empty name and an empty organisation. The parsing
 * constructor then overwrites those defaults from a legalAuthenticator element and records any
 * failure in _parsingErrors instead of throwing. Render writes the time, the fixed signature code
 * and the assignedEntity. The organisation block appears only when an organisation name is set,
 * and Validate requires that name and the person's full name.
 */
namespace eDischarge
{
    using GP2GP;
    using GP2GP.Utility;
	using System;
	using System.Xml.Linq;

    /// <summary>
    /// Represents the Legal Authenticator
    /// </summary>
    /// 
    public class LegalAuthenticator : Common, IRender
    {
        /// <summary>
        /// Outer element name written by Render.
        /// </summary>
        internal const string ROOT_NAME = "legalAuthenticator";
        /// <summary>
        /// Written as the signatureCode code attribute on every render.
        /// </summary>
        internal const string SIGNATURE_CODE = "S";


        #region Fields

        private XElement _XmlAssignedEntity;
        private DateTime _authenticationDate;
        private ePrescribing.PersonName _name;
        private GP2GP.Utility.II _id;
        private GP2GP.Utility.II _organisationId;
        private string _organisationName;

        #endregion

        #region Properties

        /// <summary>
        /// Date and Time the document was authenticated
        /// </summary>
        public DateTime authenticationDate { get { return _authenticationDate; } set { _authenticationDate = value; } }
        /// <summary>
        /// Full name of the person who created/authenticated the document
        /// </summary>
        public ePrescribing.PersonName name { get { return _name; } set { _name = value; } }
        /// <summary>
        /// Local Practitioner Number of person authenticating the document. 
        /// e.g. Root=""; Extension="";
        /// </summary>
        public GP2GP.Utility.II id { get { return _id; } set { _id = value; } }

        public XElement XmlAssignedEntity { get { return _XmlAssignedEntity; } }

        /// <summary>
        /// Id of organisation of which the clinician is a member
        /// </summary>
        public GP2GP.Utility.II organisationId { get { return _organisationId; } set { _organisationId = value; } }

        /// <summary>
        /// Full name of organisation
        /// </summary>
        public string organisationName { get { return _organisationName; } set { _organisationName = value; } }


        #endregion

        #region Constructors

        /// <summary>
        /// Constructor to build Legal Authenticator
        /// </summary>
        /// 
        public LegalAuthenticator()
        {
            SetUp();
        }



        /// <summary>
        /// Constructor to build to parse existing XLinq for Legal Authenticator
        /// </summary>
        /// 

        public LegalAuthenticator(XElement xAssignedEntity)
        {
            // SetUp runs in both branches, so the defaults exist whether or not an element was
            // supplied.
            if (xAssignedEntity != null)
            {
                this._XmlAssignedEntity = xAssignedEntity;

                SetUp();

                // On failure, properties set before the failing step keep their parsed values and
                // the rest keep SetUp defaults.
                try
                {
                    //Add the date and time
                    XElement xAuthenticationTime = xAssignedEntity.Element(ns + "time");
                    this.authenticationDate = xAuthenticationTime.safeGetDate();

                    this.id = new GP2GP.Utility.II(xAssignedEntity.Element(ns + "assignedEntity").Element(ns + "id"));

                    XElement xLegalAuthenticatorName = xAssignedEntity.Element(ns + "assignedEntity").Element(ns + "assignedPerson").Element(ns + "name");
                    this.name = new ePrescribing.PersonName(xLegalAuthenticatorName);

                    // A missing assignedEntity or representedOrganization makes the next
                    // dereference throw, so control goes to the catch and the organisation keeps
                    // its defaults.
                    XElement xLegalAuthenticatorOrg = xAssignedEntity.Element(ns + "assignedEntity").Element(ns + "representedOrganization");

                    this.organisationId = new GP2GP.Utility.II(xLegalAuthenticatorOrg.Element(ns + "id"));
                    // safeValue is used for the organisation name, while the other values are read
                    // through direct element chains.
                    this.organisationName = xLegalAuthenticatorOrg.Element(ns + "name").safeValue();

                }

                catch
                {
                    _parsingErrors.Add("Legal Authenticator: Unspecified Parsing error");
                }
            }//If Null
            else
            {
                SetUp();
            }

        }//Method

        #endregion

        #region Methods

        /// <summary>
        /// authenticationDate defaults to the local time at construction, so an object never parsed
        /// renders the moment it was built.
        /// </summary>
        private void SetUp()
        {
            // lets set some defaults for this part of the discharge
            this.authenticationDate = DateTime.Now;

            this.id = new GP2GP.Utility.II();
            // The parsing constructor replaces the whole II object, so this nullFlavor remains
            // only when no id was parsed or assigned.
            this.id.nullFlavor = "NA";
            this.name = new ePrescribing.PersonName();

            this.organisationId = new GP2GP.Utility.II();
            this.organisationName = string.Empty;
        }

        /// <summary>
        /// Only the person's full name and the organisation name are checked; the id and date are
        /// not.
        /// </summary>
        public override void Validate()
        {

            _errors.Clear();

            string sentinel = "Legal Authenticator: ";

            if (string.IsNullOrEmpty(this.name.fullName))
            {
                _errors.Add(sentinel + "Name missing.");
            }

            if (string.IsNullOrEmpty(this.organisationName))
            {
                _errors.Add(sentinel + "Organisation Name missing.");
            }
        }

        #region IRender Members

        public XElement Render(XNamespace ns)
        {
            XElement xLegalAuthenticator = new XElement
            (
                ns + ROOT_NAME,
                new XElement(ns + "time", new XAttribute("value", this.authenticationDate.ToString("yyyyMMddHHmmss"))),
                new XElement(ns + "signatureCode", new XAttribute("code", SIGNATURE_CODE)),
                new XElement
                (
                    ns + "assignedEntity",
                    this.id.Render(),
                    new XElement
                    (
                        ns + "assignedPerson",
                        this.name.Render()
                    ),
                    RenderOrganisation(ns)

                )


            );
            return xLegalAuthenticator;
        }

        #endregion

        /// <summary>
        /// Returns null when organisationName is empty; XElement drops null content, so
        /// assignedEntity then ends at assignedPerson. organisationId is written even if it still
        /// holds its default.
        /// </summary>
        private XElement RenderOrganisation(XNamespace ns)
        {
            XElement xOrganisation = null;


            if (!string.IsNullOrEmpty(this.organisationName))
            {
                xOrganisation =
                    new XElement
                    (
                        ns + "representedOrganization",
                        this.organisationId.Render(),
                        new XElement
				            (
					            ns + "name",
					            this.organisationName
				            )
                    );
            }
            return xOrganisation;
        }
        #endregion
    }//Class
}
