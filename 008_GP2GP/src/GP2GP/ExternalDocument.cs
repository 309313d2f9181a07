/*
 * Models one external document (correspondence) entry: its file bytes and file name, media type,
 * date, direction, description, sender and recipient. setUp runs first in both constructors and
 * gives defaults: a fresh GUID id, the template, and "unknown" sender and recipient. The XML
 * constructor then overrides each field from coded acts under entryRelationship (DIRN, SNDR, RCVR,
 * NAME) and from reference/externalDocument. Each lookup sits in its own try, so a missing or
 * malformed part leaves that field at its default. Render writes the same coded acts back, so
 * parsing and rendering share the code constants.
 */
namespace GP2GP
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using MimeHandler;

    using Utility;
    /// <summary>
    /// Represents an External Document of the EHR Extract
    /// </summary>
    public class ExternalDocument : Entry 
	{
        private const string NAME_CODE = "NAME";
        private const string SENDER_CODE = "SNDR";
        private const string RECEIVER_CODE = "RCVR";
        private const string DIRECTION_CODE = "DIRN";

        /// <summary>
        /// A null value means the bytes are not loaded yet. LoadContents fills it from fileName
        /// only while it is null.
        /// </summary>
        public byte[] contents { get; set; }
        public string fileName { get; set; }            // when this is set and contents is empty, the contents is read from this file
        public MediaType_enum mimeType { get; set; }    // type of document in mime-type
        public DateTime fileDate { get; set; }
        public Code correspondenceType { get; set; }
        public Performer sender { get; set; }
        public Performer recipient { get; set; }
        public bool incoming { get; set; }
        /// <summary>
        /// Taken from externalDocument/id when parsing, and rendered back only when it is not null.
        /// </summary>
        public II relatedEntryID { get; set; }
        public string description { get; set; }

		public ExternalDocument() 
		{
            setUp();
        }

        public MediaType_enum getMediaTypeEnum(string TypeName)
        {
            // This parse is case-sensitive and throws ArgumentException for a name that is not a
            // member of MediaType_enum.
            return (MediaType_enum)Enum.Parse(typeof(MediaType_enum), TypeName, false); ;
        }

        public string getMediaTypeString()
        {
            // For a value with no named member, the enum's ToString gives its number rather than
            // this fallback.
            string Result = "Unknown";
            try
            {
                Result = mimeType.ToString();
            }
            catch { }

            return Result;
        }

        /// <summary>
        /// Load the contents from the file if the contents are not set
        /// </summary>
        internal void LoadContents()
        {
            // fileName is checked first, so a missing name throws even when contents is already
            // set.
            if (string.IsNullOrEmpty(fileName))
                throw new Exception("External Document: no file name supplied");
            // Bytes that are already set are never replaced by the file.
            if (contents == null)
            {
                if (!File.Exists(fileName))
                    throw new Exception("External Document: cannot locate " + fileName);
                contents = File.ReadAllBytes(fileName);
            }
        }

        /// <summary>
        /// Creates a new Entry based on an Xml fragment
        /// </summary>
        /// <param name="xCorresp">A GP2GP External Document compound</param>
        /// <param name="clinDoc">The owning clinical document</param>
        public ExternalDocument(XElement xCorresp, ClinicalDocument clinDoc)
		{
            setUp(); 
            clinicalDocument = clinDoc;

            commonParsing(xCorresp);
            getTemplates(xCorresp);

            id = new II(xCorresp.Element(ns + "id"));
            code = new Code(xCorresp.Element(ns + "code"));
            correspondenceType = code;
            fileDate = ExtensionMethods.safeGetDate(xCorresp.Element(ns + "effectiveTime"));

            // incoming - from entry/act where code = DIRN Direction
            try
            {
                // Single throws when there is no DIRN act or more than one, and the catch leaves
                // incoming false. Only the exact text "incoming" sets true; "Incoming" gives
                // false.
                var direction = xCorresp.Descendants(ns + "entryRelationship").Descendants(ns + "act").Where(er => er.safeElementAttributeValue(ns + "code", "code") == DIRECTION_CODE).Select(er => er.Element(ns + "text").Value.ToString()).Single();
                incoming = direction == "incoming" ? true : false;
            }
            catch { }

            // sender -- from entry/act where code = SNDR Sender contained within a performer/assignedEntity
            try
            {
                // A performer matches when its typeCode is PRF and its parent act has code SNDR. A
                // performer without a typeCode attribute throws here, which ends the whole lookup
                // and keeps the "unknown" default.
                IEnumerable<XElement> senderNode = xCorresp.Descendants(ns + "entryRelationship").Descendants(ns + "act").Descendants(ns + "performer").Where(send => send.Attribute("typeCode").Value == "PRF" && send.Parent.safeElementAttributeValue(ns + "code", "code") == SENDER_CODE);
                // When several performers match, the last one wins. With none, the default sender
                // stays.
                foreach (XElement PRF in senderNode)
                {
                    XElement assignedEntity = PRF;
                    // The Performer constructor is given the performer element itself.
                    sender = new Performer(assignedEntity);
                }
            }
            catch { }

            // recipient
            try
            {
                // This is the same lookup as for the sender, keyed on RCVR, with the last match
                // winning.
                IEnumerable<XElement> recipientNode = xCorresp.Descendants(ns + "entryRelationship").Descendants(ns + "act").Descendants(ns + "performer").Where(send => send.Attribute("typeCode").Value == "PRF" && send.Parent.safeElementAttributeValue(ns + "code", "code") == RECEIVER_CODE);
                foreach (XElement PRF in recipientNode)
                {
                    XElement assignedEntity = PRF;
                    recipient = new Performer(assignedEntity);
                }
            }
            catch { }

            // documentDescription
            try
            {
                // The text of the single NAME act becomes the description. On zero or several
                // matches it stays null.
                description = xCorresp.Descendants(ns + "entryRelationship").Descendants(ns + "act").Where(er => er.safeElementAttributeValue(ns + "code", "code") == NAME_CODE).Select(er => er.Element(ns + "text").Value.ToString()).Single();
            }
            catch { }

            // fileName - must be pulled from separate compound from reference
            try
            {
                //setup fileName
                XElement node = xCorresp.Descendants(ns + "reference").Descendants(ns + "externalDocument").Select(ed => ed).Single();
                
                //Maintains related entry ID.
                relatedEntryID = new II(node.Element(ns + "id"));

                // The value attribute has its double quotes stripped, so "\"letter.pdf\"" becomes
                // letter.pdf. Everything runs in one try, so a failure at the id step skips
                // fileName and mimeType too.
                fileName = xCorresp.Descendants(ns + "reference").Descendants(ns + "externalDocument").Descendants(ns + "text").Descendants(ns + "reference").Select(ed => ed.Attribute("value").Value.ToString()).Single().Replace("\"", "");
                
                //set mimetype
                var InString = xCorresp.Descendants(ns + "reference").Descendants(ns + "externalDocument").Descendants(ns + "text").Select(ed => ed.Attribute("mediaType").Value.ToString()).Single().Replace("\"", "");
                // An unknown media type name throws inside getMediaTypeEnum and is caught, so
                // mimeType keeps its default enum value.
                mimeType = getMediaTypeEnum(InString);

            }
            catch { }

            // A missing file name or file is swallowed here, leaving contents null so the document
            // can still be built.
            try
            {
                LoadContents();     // no exception if the contents is empty - as the control may not have been supplied previously
            }
            catch { }

        }

		private void setUp() 
		{
            // A new document gets a unique id. The XML constructor replaces it with the parsed id.
            id = new II(Guid.NewGuid().ToString());

            templates.Add(new Template() { oid = "2.16.840.1.113883.2.18.7.2.18.1" });
            correspondenceType = new Code();

            // These placeholders have an empty II, so Render always emits sender and recipient
            // acts even when parsing found none.
            sender = new Performer();
            sender.name = "unknown";
            sender.id = new II();
            recipient = new Performer();
            recipient.name = "unknown";
            recipient.id = new II();
        }

        public XElement Render()
        {
            // Child order is templates, id, code, effectiveTime, direction, description, sender,
            // recipient, common elements, reference. A null from a helper, such as an empty
            // description, adds nothing. The time format drops seconds, so 14:07:59 ends in
            // "1407".
            XElement txEntry = new XElement(ns + "entry",
                                    new XElement(ns + "observation",
                                        new XAttribute("classCode", "OBS"),
                                        new XAttribute("moodCode", "EVN"),
                                        templates.Select(t => getTemplateElement(t)),
                                        getId(id),
                                        correspondenceType.Render(),
                                        new XElement(ns + "effectiveTime", new XAttribute("value", fileDate.ToString("yyyyMMddHHmm"))),
                                        renderIncoming(),
                                        renderDescription(),
                                        getSender(),
                                        getRecipient(),
                                        commonRendering().Select(s => s),
                                        renderExternalDocumentReference())
                                    );
            return txEntry;
        }

        /// <summary>
        /// render the External Document reference/externalDocument/reference
        /// </summary>
        /// <returns>root node 'reference'</returns>
        private XElement renderExternalDocumentReference()
        {
            // A null id or fileName is left out, but the reference, externalDocument and text
            // elements are always written.
            var ed = new XElement(ns + "reference",
                new XAttribute("typeCode", "REFR"),
                new XElement(ns + "externalDocument",
                    relatedEntryID == null ? null : relatedEntryID.Render(),
                    new XElement(ns + "text",
                        new XAttribute("mediaType", getMediaTypeString()),
                        new XElement(ns + "reference",
                            fileName == null ? null : new XAttribute("value", fileName)))
                            )); 

            return ed;
        }

        private XElement renderDescription()
        {
            XElement description = null;

            // The NAME act is written only for a non-empty description, which the constructor
            // reads back through the same code.
            if (!string.IsNullOrEmpty(this.description))
            {
                description =
                new XElement(ns + "entryRelationship",
                    new XAttribute("typeCode", "COMP"),
                    new XElement(ns + "act",
                        new XAttribute("classCode", "ACT"),
                        new XAttribute("moodCode", "EVN"),
                        new XElement(ns + "code",
                            new XAttribute("code", NAME_CODE),
                            new XAttribute("codeSystem", "2.16.840.1.113883.2.18.29")),
                        new XElement(ns + "text", this.description)
                        ));
            }

            return description;
        }

        private XElement getSender()
        {
            XElement element = null; 

            // The sender is null here only if a caller cleared it after setUp. This act uses
            // moodCode DEF, while the direction and name acts use EVN.
            if (sender != null) 
                element = new XElement(ns + "entryRelationship",
                        new XAttribute("typeCode", "COMP"),
                        new XElement(ns + "act",
                                new XAttribute("classCode", "ACT"),
                                new XAttribute("moodCode", "DEF"),
                                new Code() { code = SENDER_CODE, codeSystem = "2.16.840.1.113883.2.18.29", displayName = "Sender" }.Render(),
                                RenderSender()));
            return element;
        }

        private XElement RenderSender()
        {
            // Builds performer/assignedEntity/assignedPerson/name with typeCode PRF, the shape the
            // SNDR lookup in the constructor matches.
            XElement author = new XElement(ns + "performer",
                                new XAttribute("typeCode", "PRF"),
                                    new XElement(ns + "assignedEntity",
                                        sender.id.Render(),
                                        new XElement(ns + "assignedPerson",
                                            new XElement(ns + "name", sender.name))));
            return author;
        }

        private XElement getRecipient()
        {
            XElement element = null;

            // This mirrors getSender, with the RCVR code and display name "Recipient".
            if (recipient != null)
                element = new XElement(ns + "entryRelationship",
                        new XAttribute("typeCode", "COMP"),
                        new XElement(ns + "act",
                                new XAttribute("classCode", "ACT"),
                                new XAttribute("moodCode", "DEF"),
                                new Code() { code = RECEIVER_CODE, codeSystem = "2.16.840.1.113883.2.18.29", displayName = "Recipient" }.Render(),
                                RenderRecipient()));
            return element;
        }

        private XElement RenderRecipient()
        {
            XElement author = new XElement(ns + "performer",
                                new XAttribute("typeCode", "PRF"),
                                    new XElement(ns + "assignedEntity",
                                        recipient.id.Render(),
                                        new XElement(ns + "assignedPerson",
                                            new XElement(ns + "name", recipient.name))));
            return author;
        }

        private XElement renderIncoming()
        {
            // Direction is always written. false gives "outgoing", and the constructor maps any
            // text other than "incoming" back to false.
            return
            new XElement(ns + "entryRelationship",
                    new XAttribute("typeCode", "COMP"),
                    new XElement(ns + "act",
                        new XAttribute("classCode", "ACT"),
                        new XAttribute("moodCode", "EVN"),
                        new XElement(ns + "code",
                            new XAttribute("code", DIRECTION_CODE),
                            new XAttribute("codeSystem", "2.16.840.1.113883.2.18.29")),
                        new XElement(ns + "text", incoming ? "incoming" : "outgoing")
                        ));
        }
	}
}
