/*
 * Holds the organisation that keeps a record, read from or written as an HL7 v3 custodian element.
 * It is either filled in by hand or loaded from XML. Validate then collects errors for a missing
 * id root or name, and Render builds the assignedCustodian and representedCustodianOrganization
 * nesting with the id and name.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using GP2GP.Utility;


namespace GP2GP
{
    public class Custodian : Common, IRender
    {


        public Utility.II id { get; set; }

        public string custodianName { get; set; }

        private void setUp()
        {
            // Starts with an II in nullFlavor NI, so an id that is never loaded renders as
            // nullFlavor NI.
            id = new Utility.II();

        }


        private XElement _XmlCustodian;
        public XElement XmlCustodian
        { get { return _XmlCustodian; } }

        public Custodian()
        {
            setUp();
        }

        /// <summary>
        /// Constructor to load the Custodian from an Xml element
        /// </summary>
        /// <param name="xCustodian">The Xml element for the Custodian</param>
        public Custodian(XElement xCustodian)
        {
            // Kept as loaded, so callers can reach the source element through XmlCustodian.
            _XmlCustodian = xCustodian;
            setUp();
            XNamespace ns = "urn:hl7-org:v3";
            var org = xCustodian.Element(ns + "assignedCustodian").Element(ns + "representedCustodianOrganization");
            // Reading stops at the first missing element, so values read before it stay. For
            // example, if the name is present but the id is absent, custodianName is set and id
            // keeps nullFlavor NI.
            try
            {
                custodianName = org.Element(ns + "name").Value;
                // Setting root clears the II's nullFlavor, so the id renders with its attributes.
                id.root = org.Element(ns + "id").Attribute("root").Value;
                id.extension = org.Element(ns + "id").Attribute("extension").Value;
            }
            catch { }

        }

        /// <summary>
        /// Validation
        /// </summary>
        public override void Validate()
        {
            // Cleared first so repeated calls do not pile up old messages.
            _errors.Clear();
            string prefix = "Custodian:";

            if (String.IsNullOrEmpty(id.root)) _errors.Add(prefix+"There needs to be an Id Root");
            if (String.IsNullOrEmpty(custodianName)) _errors.Add(prefix+"There needs to be a custodian Name");
        }

        /// <summary>
        /// Render method to render the Custodian to an Xml element for inclusion in message
        /// </summary>
        /// <returns>Custodian Xml element</returns>
        public XElement Render(XNamespace ns)
        {
            var cust = new XElement(ns + "custodian", new XElement(ns+"assignedCustodian",
                new XElement(ns + "representedCustodianOrganization",id.Render(),
                new XElement(ns + "name", custodianName))));
            return cust;

        }

    }
}
