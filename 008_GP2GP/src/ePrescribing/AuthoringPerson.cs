using System;
using System.Linq;
using System.Xml.Linq;
using GP2GP;
using GP2GP.Utility;

namespace ePrescribing
{
    /// <summary>
    /// Author person
    /// </summary>
    public class AuthoringPerson : Common, IRender
    {
        /// <summary>
        /// Stores the root name of the author element
        /// </summary>
        internal const string ROOT_NAME = "author";

        private XElement _XmlAuthor;

        private PersonName _name;
        private II _id;
        private DateTime _date;

        #region Properties
        /// <summary>
        /// Author name
        /// </summary>
        public PersonName name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// Author id
        /// </summary>
        public II id
        {
            get { return _id; }
            set { _id = value; }
        }
        /// <summary>
        /// Date at which the document was created
        /// </summary>
        public DateTime date
        {
            get { return _date; }
            set { _date = value; }
        }

        /// <summary>
        /// XML element of the author
        /// </summary>
        public XElement XmlAuthor
        {
            get
            {
                return _XmlAuthor;
            }
        }
        #endregion

        /// <summary>
        /// Default constructor for an author person
        /// </summary>
        public AuthoringPerson()
        {
            SetUp();
        }

        /// <summary>
        /// Constructor from an xml element
        /// </summary>
        /// <param name="xAuthor">The xml element containing the author data</param>
        public AuthoringPerson(XElement xAuthor)
        {
            SetUp();
            if (xAuthor != null)
            {
                _XmlAuthor = xAuthor;
                try
                {
                    // Each step can throw if an element is missing; the catch keeps the defaults
                    // from SetUp for anything not yet read.
                    date = xAuthor.Element(ns + "time").safeGetDate();
                    XElement xau = xAuthor.Element(ns + "assignedAuthor");
                    id = new II(xau.Element(ns + "id"));
                    XElement xp = xAuthor.Element(ns + "assignedAuthor").Element(ns + "assignedPerson").Element(ns + "name");
                    name = new PersonName(xp);
                }
                catch
                {
                    _parsingErrors.Add("Author: Unspecified Parsing error");
                }
            }
        }
        /// <summary>
        /// Set the default id, author person name and date
        /// </summary>
        private void SetUp()
        {
            // Defaults: an id with nullFlavor "NA", an empty name, and the current time, so a bare
            // author still renders.
            id = new II();
            id.nullFlavor = "NA";
            name = new PersonName();
            date = DateTime.Now;
        }

        /// <summary>
        /// Clear the errors list and add errors if required
        /// </summary>
        public override void Validate()
        {
            _errors.Clear();
            string prefix = "Author: ";
                
            // Only a date of DateTime.MinValue counts as missing here.
            if (date == DateTime.MinValue)
                _errors.Add(prefix + "date missing or invalid.");
            if (string.IsNullOrEmpty(name.fullName))
                _errors.Add(prefix + "name missing.");
        }

        /// <summary>
        /// Set the format in which the XML element to be outputted.
        /// </summary>
        /// <param name="ns">Namespace of the xml to render.</param>
        /// <returns>Returns the XML element to render as author element</returns>
        public XElement Render(XNamespace ns)
        {
            XElement xml = new XElement(ns + ROOT_NAME,
                new XElement(ns + "time", 
                    new XAttribute("value", date.ToString("yyyyMMddHHmmsss"))),
                new XElement(ns + "assignedAuthor", 
                    id.Render(),
                    new XElement(ns + "assignedPerson", 
                        name.Render())
                        ));
            return xml;
        }
    }
}
