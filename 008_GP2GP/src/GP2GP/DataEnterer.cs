/*
 * Holds the dataEnterer participant of a CDA document, keeping only the id of its assignedEntity.
 * It can be built empty or parsed from an existing dataEnterer element, checked with Validate, and
 * written back with Render.
 */
using System.Xml.Linq;
using GP2GP.Utility;


namespace GP2GP
{
    public class DataEnterer : Common, IRender
    {
        private XElement _XmlDataEnterer;
        private II _id;


        public II id
        {
            get { return _id; }
            set { _id = value; }
        }


        public XElement XmlDataEnterer
        {
            get { return _XmlDataEnterer; }
        }

        private void setUp()
        {
            id = new II();
        }

        public DataEnterer()
        {
            setUp();
        }

        public DataEnterer(XElement xDataEnterer)
        {
            _XmlDataEnterer = xDataEnterer;
            setUp();
            XNamespace _ns = "urn:hl7-org:v3";
            // This lookup runs outside the try, so a null xDataEnterer throws here; a missing
            // assignedEntity is caught below instead.
            XElement xAssignedEntity = xDataEnterer.Element(_ns + "assignedEntity");

            // A missing id element or attribute throws and is swallowed, keeping whatever was
            // already set: with a root but no extension, root is kept and extension stays as the
            // new II left it.
            try
            {
                id.root = xAssignedEntity.Element(_ns + "id").Attribute("root").Value;
                id.extension = xAssignedEntity.Element(_ns + "id").Attribute("extension").Value;
            }
            catch
            {
                // empty source //
            }
        }

        /// <summary>
        /// Validate the DataEnterer
        /// </summary>
        public override void Validate()
        {
            // Clears earlier errors so repeated calls do not pile up; only an empty id root is
            // reported.
            _errors.Clear();
            string prefix = "DataEnterer: ";

            if (string.IsNullOrEmpty(id.root))
                _errors.Add(prefix + "An ID Root value must be supplied");
        }
        public XElement Render(XNamespace ns)
        {
            XElement ret = new XElement(ns + "dataEnterer",
                        new XElement(ns + "assignedEntity", 
                            id.Render()));
            return ret;
        }
    }
}
