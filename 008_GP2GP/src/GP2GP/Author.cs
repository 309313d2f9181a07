/*
 * Author maps an author element to and from plain properties: the author's id, the authoring
 * software (code, name and version), the time, and an optional represented organisation. The
 * parameterless constructor only applies defaults. The XElement constructor applies the same
 * defaults first and then overwrites them with whatever it manages to read. Validate checks the
 * date and the software name and version. Render writes the properties back out as an element
 * named by rootName, which defaults to "author".
 */
using System;
using System.Xml.Linq;
using GP2GP.Utility;

namespace GP2GP
{
    public class Author : Common, IRender
    {
        /// <summary>
        /// Holds the element given to the parsing constructor; it stays null when the default
        /// constructor is used.
        /// </summary>
        private XElement _XmlAuthor = null;
        public String rootName { get; set; }
        internal Name name { get; set; }
        public II id { get; set; }
        public II organisationId { get; set; }
        public String orgName { get; set; }
        public DateTime date { get; set; }
        public Code softwareCode { get; set; }
        public String softwareName { get; set; }
        public String softwareVersion { get; set; }
        public XElement XmlAuthor
        {
            get
            {
                return _XmlAuthor;
            }
        }
        /// <summary>
        /// Shared defaults for both constructors, so every property a render reads is non-null
        /// except softwareName and softwareVersion. A new Author without a represented organisation
        /// renders none, because organisationId.root starts unset.
        /// </summary>
        private void setup()
        {
            id = new II(){nullFlavor = "NA"};
            organisationId = new II();
            orgName = string.Empty;
            name = new Name();
            rootName = "author";
            softwareCode = new Code() {nullFlavor = "NA"};
            date = DateTime.Now;
        }
        public Author()
        {
            setup();
        }
        /// <summary>
        /// A null element leaves the setup defaults, and the XmlAuthor getter returns null.
        /// </summary>
        public Author(XElement xAuthor) {
            setup();
            if (xAuthor == null) return;
            _XmlAuthor = xAuthor;
            // Each mandatory lookup is chained, so a missing assignedAuthor or
            // assignedAuthoringDevice throws a NullReferenceException on the next call. Properties
            // assigned before the failure keep their parsed values, the rest keep the setup
            // defaults, and a single generic message is recorded.
            try {
                date = xAuthor.Element(ns + "time").safeGetDate();
                XElement xAssignedAuthor = xAuthor.Element(ns + "assignedAuthor");
                id = new II(xAssignedAuthor.Element(ns + "id"));
                softwareCode = new Code(xAssignedAuthor.Element(ns + "assignedAuthoringDevice").Element(ns + "code"));
                softwareName = xAssignedAuthor.Element(ns + "assignedAuthoringDevice").Element(ns + "softwareName").Value;
                softwareVersion = xAssignedAuthor.Element(ns + "assignedAuthoringDevice").Element(ns + "manufacturerModelName").Value;
                XElement xRepresentedOrganisation = xAssignedAuthor.Element(ns + "representedOrganization");
                // A missing representedOrganization is not an error; organisationId and orgName
                // then keep their empty defaults.
                if (xRepresentedOrganisation != null) {
                    //Not Mandatory
                    try {
                        //Organisation might not have an extension - which is legitimate
                        organisationId.extension = xRepresentedOrganisation.Element(ns + "id").Attribute("extension").Value;
                    }
                    catch {}
                    // Unlike the extension, a missing id or root attribute here throws into the
                    // outer catch. orgName is then left empty.
                    organisationId.root = xRepresentedOrganisation.Element(ns + "id").Attribute("root").Value;
                    orgName = xRepresentedOrganisation.Element(ns + "name").Value;
                }
            }
            catch {
                _parsingErrors.Add("Author:Unspecified Parsing error");
            }
        }
        public override void Validate()
        {
            // Clearing first keeps repeated Validate calls from piling up duplicate messages.
            _errors.Clear();
            String errorText = "Author:";
            // DateTime.MinValue is the only date rejected, so any other value, including the
            // DateTime.Now default, passes.
            if (date == DateTime.MinValue)
                _errors.Add(errorText + "There should be a valid date");
            if (String.IsNullOrEmpty(softwareName))
                _errors.Add(errorText + "The author needs a software name");
            if (String.IsNullOrEmpty(softwareVersion))
                _errors.Add(errorText + "The author needs a software version");
        }
        public XElement Render(XNamespace ns)
        {
            // The rendered order is time, assignedAuthor (id, device, organisation). Inside the
            // device the order is code, manufacturerModelName, softwareName. The version is
            // written into manufacturerModelName, which mirrors how the constructor reads it.
            XElement element = new XElement(ns + rootName,
                              new XElement(ns + "time", new XAttribute("value", date.ToString("yyyyMMddHHmmsss"))),
                                new XElement(ns + "assignedAuthor",
                                    id.Render(),
                                    new XElement(ns + "assignedAuthoringDevice",
                                        softwareCode.Render(),
                                        new XElement(ns + "manufacturerModelName", softwareVersion),
                                        new XElement(ns + "softwareName", softwareName)
                                    ), representedOrganisation(ns)
                                )
                            );
            return element;
        }
        /// <summary>
        /// Returns null when there is no organisation root. LINQ to XML drops null content, so the
        /// element is left out of the output.
        /// </summary>
        private XElement representedOrganisation(XNamespace ns)
        {
            if (String.IsNullOrEmpty(organisationId.root))
                return null;
            XElement element = new XElement(ns + "representedOrganization", organisationId.Render(), new XElement(ns + "name", orgName));
            return element;
        }
    }
}
