using System;
using System.Linq;
using System.Xml.Linq;

namespace eDischarge
{
    /// <summary>
    /// A related document relationship for eDischarges.
    /// </summary>
    public sealed class RelatedDocument : GP2GP.Common, GP2GP.IRender
    {
        internal const string ROOT_NAME = "relatedDocument";
        internal const string TYPE_CODE = "RPLC";
        private XElement _XmlRelatedDocument = null;

        internal string typeCode { get; set; }
        /// <summary>
        /// String parentDocumentId
        /// </summary>
        public string parentDocumentId { get; set; }
        /// <summary>
        /// String parentDocumentSetId
        /// </summary>
        public string parentDocumentSetId { get; set; }
        /// <summary>
        /// Int parentDocumentVersionNumber
        /// </summary>
        public int parentDocumentVersionNumber { get; set; }

        /// <summary>
        /// XElement the RelatedDocument was parsed from.
        /// </summary>
        public XElement XmlRelatedDocument
        {
            get
            {
                return _XmlRelatedDocument;
            }
        }

        #region constructors
        /// <summary>
        /// Uses the default structure and generates a new id.
        /// </summary>
        public RelatedDocument()
        {
            SetUp();
        }

        /// <summary>
        /// Parses the data from the given Element.
        /// </summary>
        public RelatedDocument(XElement xRelatedDocument)
        {
            if (xRelatedDocument != null)
            {
                _XmlRelatedDocument = xRelatedDocument;
                // Only the type code and an empty set id are set before parsing; any other field
                // the try block fails to reach stays null or 0 rather than a made-up value. The
                // fields assigned before a failure keep their parsed values.
                typeCode = TYPE_CODE;
                parentDocumentSetId = string.Empty;

                try
                {
                    typeCode = xRelatedDocument.Attribute("typeCode").Value;
                    XElement parentDocument = xRelatedDocument.Element(ns + "parentDocument");
                    parentDocumentId = parentDocument.Element(ns + "id").Attribute("root").Value;
                    parentDocumentSetId = parentDocument.Element(ns + "setId").Attribute("extension").Value;
                    // A versionNumber value that is not an integer throws and is reported through
                    // the single generic parsing error.
                    parentDocumentVersionNumber = Int32.Parse(parentDocument.Element(ns + "versionNumber").Attribute("value").Value);
                }
                catch
                {
                    _parsingErrors.Add("Related Document: Unspecified Parsing error");
                }
            }
        }
        #endregion constructors

        #region local methods
        /// <summary>
        /// Defaults are random GUIDs and version 1, so a new instance is valid and renderable
        /// without further setup.
        /// </summary>
        private void SetUp()
        {
            typeCode = TYPE_CODE;
            parentDocumentId = System.Guid.NewGuid().ToString();
            parentDocumentSetId = System.Guid.NewGuid().ToString();
            parentDocumentVersionNumber = 1;
        }

        #endregion

        #region interface implementations
        /// <summary>
        /// Checks that all required properties have data.
        /// </summary>
        public override void Validate()
        {
            _errors.Clear();
            string s = "Related Document:";
            if (!string.IsNullOrEmpty(parentDocumentId))
            {
                if (string.IsNullOrEmpty(parentDocumentSetId)) _errors.Add(s + "needs a Parent Document Set Id");
                if (parentDocumentVersionNumber < 1) _errors.Add(s + "needs a Parent Document Version Number");
            }
        }

        /// <summary>
        /// Renders the Related Document object into a complete Structured element for inclusion in the transfer.
        /// </summary>
        public XElement Render(XNamespace ns)
        {
            XElement relatedDocument = null;
            if (!string.IsNullOrEmpty(parentDocumentId)){
                relatedDocument = new XElement(ns + ROOT_NAME,
                    new XAttribute("typeCode", typeCode),
                    new XElement(ns + "parentDocument",
                        new XElement(ns + "id", new XAttribute("root", parentDocumentId)),
                        new XElement(ns + "setId", new XAttribute("extension", parentDocumentSetId)),
                        new XElement(ns + "versionNumber", new XAttribute("value", parentDocumentVersionNumber.ToString()))));
            }
            return relatedDocument;
        }
        #endregion
    }
}
