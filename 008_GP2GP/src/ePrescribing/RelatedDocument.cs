/*
 * Represents the relatedDocument link to a parent document, held as an id, a set id and a version
 * number. The parameterless constructor fills these with fresh GUIDs and version 1. The XML
 * constructor keeps the raw element, parses the values and records a parsing error on any failure.
 * Validate and Render both act only when parentDocumentId is non-empty, so an object without a
 * parent id validates cleanly and renders nothing.
 */
using System;
using System.Xml.Linq;
using GP2GP;

namespace ePrescribing
{
    public sealed class RelatedDocument : Common, IRender
    {
        internal const string ROOT_NAME = "relatedDocument";
        internal const string TYPE_CODE = "RPLC";
        /// <summary>
        /// These fields are internal, so code in the same assembly can set them directly; the
        /// public properties only read them.
        /// </summary>
        internal string _parentDocumentId;
        internal string _parentDocumentSCID;
        internal int _parentDocumentVersionNumber;
        private XElement _XmlRelatedDocument;
        internal string typeCode { get; set; }

        // accessors
        public string parentDocumentId { get { return _parentDocumentId; } }
        public string parentDocumentSCID { get { return _parentDocumentSCID; } }
        public int parentDocumentVersionNumber { get { return _parentDocumentVersionNumber; } }

        /// <summary>
        /// The original raw structure.
        /// </summary>
        public XElement XmlRelatedDocument { get { return _XmlRelatedDocument; } }

        public RelatedDocument()
        {
            SetUp();
        }

        public RelatedDocument(XElement xRelatedDocument)
        {
            // A null element sets no fields and skips SetUp, leaving both ids and typeCode null
            // and the version 0, so Render returns null.
            if (xRelatedDocument != null)
            {
                _XmlRelatedDocument = xRelatedDocument;
                // Only the type code default is set before parsing; any id not reached after an
                // exception stays null and the version number stays 0.
                typeCode = TYPE_CODE;
                try
                {
                    // The steps run in order, and a failure stops at that point. For example, a
                    // versionNumber value of "abc" makes int.Parse throw after both ids are set,
                    // so Validate then reports a missing version number.
                    typeCode = xRelatedDocument.Attribute("typeCode").Value;
                    XElement parentDocument = xRelatedDocument.Element(ns + "parentDocument");
                    _parentDocumentId = parentDocument.Element(ns + "id").Attribute("root").Value;
                    _parentDocumentSCID = parentDocument.Element(ns + "setId").Attribute("extension").Value;
                    _parentDocumentVersionNumber = int.Parse(parentDocument.Element(ns + "versionNumber").Attribute("value").Value);
                }
                catch
                {
                    _parsingErrors.Add("Related Document: Unspecified Parsing error");
                }
            }
        }

        private void SetUp()
        {
            typeCode = TYPE_CODE;
            // Fresh GUIDs give a new object a non-empty parent id, so it renders and passes
            // Validate without further setup.
            _parentDocumentId = Guid.NewGuid().ToString();
            _parentDocumentSCID = Guid.NewGuid().ToString();
            _parentDocumentVersionNumber = 1;
        }

        /// <summary>
        /// Validates the RelatedDocument for common required elements
        /// </summary>
        public override void Validate()
        {
            _errors.Clear();
            string errBase = "Related Document: ";
            // The SCID and version number are required only once a parent id exists.
            if (!string.IsNullOrEmpty(parentDocumentId))
            {
                if (string.IsNullOrEmpty(parentDocumentSCID)) _errors.Add(errBase + "needs a Parent Document SCID");
                if (parentDocumentVersionNumber < 1) _errors.Add(errBase + "needs a Parent Document Version Number");
            }
        }

        public XElement Render(XNamespace ns)
        {
            XElement xRelatedDocument = null;

            if (!string.IsNullOrEmpty(parentDocumentId))
            {
                // The setId root is a fixed value with the SCID as its extension; any setId root
                // in parsed input is not read, so this root is always written.
                xRelatedDocument = new XElement(ns + ROOT_NAME,
                                                    new XAttribute("typeCode", typeCode),
                                                    new XElement(ns + "parentDocument",
                                                                    new XElement(ns + "id",
                                                                                    new XAttribute("root", parentDocumentId)),
                                                                    new XElement(ns + "setId",
                                                                                    new XAttribute("root", "2.16.840.1.113883.2.18.36"),
                                                                                    new XAttribute("extension", parentDocumentSCID)),
                                                                    new XElement(ns + "versionNumber",
                                                                                    new XAttribute("value", parentDocumentVersionNumber.ToString()))));

            }

            return xRelatedDocument;
        }
    }
}
