using System;
using System.Collections;
using System.Xml.Linq;
using GP2GP;
using GP2GP.Utility;
using System.Linq;
using System.Collections.Generic;

namespace ePrescribing {
    /// <summary>
    /// NZ ePrescribing Clinical Document Architecture (NZePRESCRIBING-CDA-Prescription-v1) per the specification:
    /// Ministry of Health (NZ) HISO 10084.2 HISO 10084.2:2013 ePrescribing Message Specifications V1. v1.0 Feb 2013
    /// </summary>
    public sealed class PrescriptionDocument : Common {


        private readonly ArrayList _errorsArray = new ArrayList();
        private Prescription _prescription;

        // Constants
        internal const string DOCUMENT_TYPE_ID_ROOT = "2.16.840.1.113883.1.3";
        internal const string DOCUMENT_TYPE_ID_EXTENSION = "POCD_HD000040";
        internal const String DOCUMENT_TITLE = "Prescription Order";
        internal const String DOCUMENT_CODE_CODE = "29305-0";
        internal const String DOCUMENT_CODE_SYSTEM_NAME = "LOINC STATIC";
        internal const String DOCUMENT_CODE_DISPLAY_NAME = "Medication prescribed";
        internal const String CONFIDENTIALITY_CODE = "N";
        internal const String CONFIDENTIALITY_CODE_SYSTEM = "2.16.840.1.113883.5.25";
        internal const String LANGUAGE_CODE = "en-NZ";
        internal const int VERSION_NO = 1;
        internal Int32 _versionNumber;
        internal RelatedDocument _relatedDocument;

        // Properties included in XML Rendering
        // Infrastructure Root
        internal int prescriptionTemplateVersion { get; set; }
        internal int headerTemplateVersion { get; set; }
        internal II typeId { get; set; }
        internal II templateId { get; set; }
        // Header
        public String id { get; set; }  // GUID
        internal Code code { get; set; }
        internal String title { get; set; }
        public DateTime documentDate { get; set; }
        internal Code confidentialityCode { get; set; }
        internal Code languageCode { get; set; }
        public String batchNo { get; set; } //Either at the the document level or - if there are multiple items - at the item level. The summary document does not contain the full detail of a prescription to enable a pharmacist to decide which item in the prescription to change the status for.
        public String originalSCID { get; set; }
        public String SCID { get; set; }
        public int versionNumber {
            get { return _versionNumber; }
        }
        public Patient patient { get; set; }
        public AuthoringPerson author { get; set; }
        public Custodian custodian { get; set; }
        internal Participant normalGP { get; set; }
        public RelatedDocument relatedDocument {
            get {
                return _relatedDocument;
            }
        }
        public FunctionType functionType { get; set; } //02. CDA</Function>Mandatory
        public Boolean notificationConsent { get; set; } //03. CDA2.PRES.NOTIF_CONSENT</notificationConsent> True if the prescriber has consent to notify. Mandatory
        public StatusType statusType { get; set; } //037. CDA2.PRES.STATUS</Status> Mandatory
        internal String prescriberToNotify { get; set; } //039. CDA2.PRES.STATUS.NC2</Notify><!-- only where status= 11, 21, 31, 41, 51, 91 --> Conditional
        public SourceType sourceType { get; set; } //038. CDA2.PRES.SOURCE</sourceType>
        public List<String> consolidatedSCID { // One or multiple Summary Care Record Transaction Identifiers of other (related) Prescriptions. Mandatory
            get; set;
        }
        /// <summary>
        /// Rebuilt on every read from allErrors and schemaErrors, so the list returned earlier is
        /// the same object and changes under the caller on the next read; it reflects Validate and
        /// ValidateSchema only as of their last run.
        /// </summary>
        public ArrayList errorsArray {
            get {
                _errorsArray.Clear();
                _errorsArray.AddRange(allErrors);
                _errorsArray.AddRange(schemaErrors);
                return _errorsArray;
            }
        }
        
        public List<String> schemaErrors { get; set; }
        public Prescription prescription {
            get {
                return _prescription;
            }
        }

        // Constructer - empty document
        public PrescriptionDocument() {
            SetUp();
        }

        // Constructer - existing ePrescribing document file
        public PrescriptionDocument(String fileName) {
            // Parsing errors are cleared before SetUp and Load so that only problems from this
            // file reach Validate, which copies _parsingErrors into the error list.
            _parsingErrors.Clear();
            SetUp();
            XDocument xDoc = XDocument.Load(fileName);
            // Load throws if a templateId is not one of the two known OIDs, or if the root has no
            // component/structuredBody, so a bad file fails construction rather than only adding
            // parsing errors.
            Load(xDoc.Root);
        }

        // Constructer - existing ePrescribing document XElement
        public PrescriptionDocument(XElement root) {
            _parsingErrors.Clear();
            SetUp();
            Load(root);
         }

        /// <summary>
        /// Fills every header field with a default so a new document renders without nulls; Load
        /// then overwrites only the elements it finds in the file, so anything missing from the
        /// file keeps these defaults.
        /// </summary>
        private void SetUp() {
            // Infrastructure
            prescriptionTemplateVersion = VERSION_NO;
            headerTemplateVersion = VERSION_NO;
            _prescription = new Prescription();
            batchNo = String.Empty;
            code = new Code { code = DOCUMENT_CODE_CODE, codeSystem = Constants.LOINC, codeSystemName = DOCUMENT_CODE_SYSTEM_NAME, displayName = DOCUMENT_CODE_DISPLAY_NAME };
            confidentialityCode = new Code { code = CONFIDENTIALITY_CODE, codeSystem = CONFIDENTIALITY_CODE_SYSTEM };
            consolidatedSCID = new List<string>();
            documentDate = DateTime.Now;
            functionType = FunctionType.Create;
            // New GUID for ID of document
            id = Guid.NewGuid().ToString();

            languageCode = new Code { code = LANGUAGE_CODE };
            notificationConsent = true;
            prescriberToNotify = String.Empty;
            _relatedDocument = new RelatedDocument();
            originalSCID = String.Empty;
            schemaErrors = new List<String>();
            SCID = String.Empty;
            statusType = StatusType.Valid;
            sourceType = SourceType.prescriber;
            templates = new List<Template>();
            title = DOCUMENT_TITLE;
            typeId = new II { root = DOCUMENT_TYPE_ID_ROOT, extension = DOCUMENT_TYPE_ID_EXTENSION };
            _versionNumber = VERSION_NO;
        }
        /// <summary>
        /// Reads the header elements in document order, then the single prescription section from
        /// the body. Elements already fixed by SetUp (typeId, languageCode, title,
        /// confidentialityCode) are skipped and keep their defaults.
        /// </summary>
        private void Load(XElement root) {
            // Load Header
            IEnumerable<XElement> xDocs = from comp in root.Elements()  //For each 1st level child in the top-level document
                                          select comp;
            foreach(XElement child in xDocs) {
                String elementName = child.Name.LocalName;
                switch(elementName) {
                    case "typeId":
                        // Already set
                        break;
                    case "id":
                        id = child.Attribute("root").safeValue();
                        break;
                    case "setId":
                        SCID = child.Attribute("extension").safeValue();
                        break;
                    case "code":
                        code = new Code(child);
                        break;
                    case "templateId":
                        // Agent Authoring Device, Prescription Document
                        Template template = new Template { oid = child.Attribute("root").safeValue() };
                        // Set the current Header Template Version Number
                        if (template.oid == "2.16.840.1.113883.2.18.7.5") {
                            // Both known template OIDs map to version 1, so a recognised
                            // templateId leaves both versions unchanged. An unknown OID throws,
                            // which stops the load of the whole document.
                            headerTemplateVersion = VERSION_NO;
                        }
                        else if (template.oid == "2.16.840.1.113883.2.18.7.12") {
                            prescriptionTemplateVersion = VERSION_NO;
                        }
                        else {
                            Exception ex = new Exception("ERROR - Template ID : " + template.oid + " is not recognised by Toolkit Version (" + Toolkit.version + ") for NZ ePrescribing");
                            throw ex;
                        }
                        templates.Add(template);
                        break;
                    case "languageCode":
                        // Already set
                        break;
                    case "title":
                        // Already set
                        break;
                    case "effectiveTime":
                        // Value: DateTime
                        documentDate = child.safeGetDate();
                        // safeGetDate yields DateTime.MinValue when the date cannot be read; the
                        // error is recorded but the document still loads, holding that minimum
                        // date.
                        if (documentDate == DateTime.MinValue) _parsingErrors.Add("Document date was not recognised");
                        break;
                    case "confidentialityCode":
                        // Already set
                        break;
                    case "versionNumber":
                        {   // Version of the prescription.
                            String ver = child.safeAttributeValue("value");
                            Int32 n = VERSION_NO;
                            // When parsing fails, TryParse sets n to 0, replacing the VERSION_NO
                            // it was given, so an unreadable version is stored as 0 and not as 1.
                            if (!Int32.TryParse(ver, out n)) {
                                _parsingErrors.Add("Unknown document version:" + ver);
                            }
                            _versionNumber = n;
                        }
                        break;
                    case "recordTarget":
                        // Patient Details
                        patient = new Patient(child);
                        _parsingErrors.AddRange(patient.parsingErrors);
                        break;

                    case "author":
                        // Authoring Clinician
                        if (author == null) {
                            author = new AuthoringPerson(child);
                            _parsingErrors.AddRange(author.parsingErrors);
                        }
                        break;

                    case "custodian":
                        // Custodian
                        custodian = new Custodian(child);
                        _parsingErrors.AddRange(custodian.parsingErrors);
                        break;

                    case "participant":
                        // Normal GP for Patient (optional)
                        normalGP = new Participant(child);
                        _parsingErrors.AddRange(normalGP.parsingErrors);
                        break;

                    // This replaces the empty RelatedDocument created in SetUp, so relatedDocument
                    // is never null after loading and the null branch in Validate is never taken.
                    case "relatedDocument":     //Optional - a link to a prescription in the case of an Update
                        _relatedDocument = new RelatedDocument(child);
                        _parsingErrors.AddRange(relatedDocument.parsingErrors);
                        break;

                    case "component":
                        // Body - no action
                        break;
                    default:
                        _parsingErrors.Add("There was a top level tag - '" + elementName + "' that was not recognised");
                        break;
                }
            }

            // ===============================================================================
            // BODY
            // Get Section and Call relevant Section Parse
            // ===============================================================================

            // Get the component structuredBody Element
            XElement xStructBody = root.Element(ns + "component").Element(ns + "structuredBody");
            
            // We process all the section elements and then select the one we need.
            IEnumerable<XElement> xAllSection = from section in xStructBody.Descendants(ns + "section")
                                                select section;
            
            // NOTE: Only one section allowed for Prescription.
            if (xAllSection.Count() < 1) {
                _parsingErrors.Add("No Section.");
            }
            else if (xAllSection.Count() > 1){
                _parsingErrors.Add("Multiple Sections found - only one permitted.");
            }
            else {
                // Get the prescription section by its section code.
                IEnumerable<XElement> xPrescriptionSection = from prescription in xAllSection
                                                             where prescription.safeElementAttributeValue(ns + "code", "code") == "10160-0"
                                                             select prescription;	
			    if (xPrescriptionSection.Count() == 0) {
				    _parsingErrors.Add("No Prescription Section.");
			    } else {
					// Create a Prescription Section instance and pass in the Prescription Section Element.
					_prescription = new Prescription(xPrescriptionSection.Single());

				    // Now we have constructed the Prescription Document in Toolkit Memory from XML from an external system. 

				    // Handle the Batch No, Original SCID and increment the Sequence Numbers, as appropriate.
				    // First increment the sequence numbers and grab the batch no and SCID from any item if they are there.
				    Int32 i = 0;
                    // Items are renumbered 1, 2, 3 in file order, so sequence numbers from the
                    // file are overwritten. Batch number and original SCID take the value of the
                    // last item that has one, which lifts an item-level value to the document
                    // level.
                    foreach (PrescriptionItem item in prescription.items) {
					    i++;
					    if (!string.IsNullOrEmpty(item.batchNo)) {
						    batchNo = item.batchNo;
					    }
					    if (!string.IsNullOrEmpty(item.originalSCID)) {
						    originalSCID = item.originalSCID;
					    }
					    if (item.sequenceNumber != i) {
						    item.sequenceNumber = i;
					    }
				    }
			    }
		    }
	    }

         // Render the document and save it as an XML file
        public void Save(String fileName) {
            // Save always renders from the current properties, so edits made after loading are
            // written and unrecognised elements from the source file are dropped.
            XDocument xDoc = this.Render();
            xDoc.Save(fileName);
        }

        public XDocument Render() {
            XDeclaration xDeclaration = new XDeclaration("1.0", "utf-8", "no");
         
            // Null child elements returned by the render helpers are ignored by LINQ to XML, so
            // missing optional parts leave no empty tags. Elements are added in the order the CDA
            // header needs.
            XDocument xDoc = new XDocument( 
                xDeclaration,
                
                new XElement(
                    ns + "ClinicalDocument",
                    new XAttribute("xmlns", "urn:hl7-org:v3"),
                    new XAttribute(XNamespace.Xmlns + "xsi", xsi),
                    new XElement(ns + "typeId", new XAttribute("root", typeId.root), new XAttribute("extension", typeId.extension)),

                    // New header Template Id
                    new XElement(ns + "templateId", new XAttribute("root", "2.16.840.1.113883.2.18.7.5")),
                    // Item 19 Pres.05 - New prescription template Id
                    new XElement(ns + "templateId", new XAttribute("root", "2.16.840.1.113883.2.18.7.12")),
                    
                    new XElement(ns + "id", new XAttribute("root", id)),
                    code.Render(),
                    new XElement(ns + "title", title),
                    new XElement(ns + "effectiveTime", new XAttribute("value", documentDate.ToString("yyyyMMddHHmmss"))),
                    confidentialityCode.Render("confidentialityCode"),
                    languageCode.Render("languageCode"),
                    
                    // Item 22 Pres.08 - Set ID (SCID)
                    new XElement(ns + "setId", new XAttribute("root", "2.16.840.1.113883.2.18.36"), new XAttribute("extension", SCID)),
                    
                    // Item 23 Pres.09 - version
                    new XElement(ns + "versionNumber", new XAttribute("value", versionNumber.ToString())),
                    
                    patientRender(ns),
                    authorRender(ns),
                    // AgentAuthoringDevice (10)
                    Toolkit.RenderAsAuthoringDevice(ns),
                    //custodian
                    custodianRender(ns),
                    // Normal GP
                    normalGpRender(ns),
                    relatedDocumentRender(ns),

                    new XElement(ns + "component",
                        new XElement(ns + "structuredBody",
                                prescriptionRender(ns)
                        )
                    )
                )
            );
            return xDoc;
        }

        private XElement prescriptionRender(XNamespace ns) {
            // Create Prescription section for doc
            XElement summary = null;
            if (this.prescription != null) {
                try {
                    // The document-level batch number and original SCID are loaded into each PrescriptionItem
                    // so that they get rendered into the document

                    foreach (PrescriptionItem item in this.prescription.items) {
                        item.batchNo = this.batchNo;
                        item.originalSCID = this.originalSCID;
                    }
                    summary = this.prescription.Render(ns);
                }
                catch (Exception e) {
                    throw new Exception("Error rendering Prescription: " + e.Message);
                }
            }
            return summary;
        }
        private XElement relatedDocumentRender(XNamespace ns) {
            // Create related Document section for doc
            XElement related = null;
            // The related document is written only for an Update; for other function types it is
            // left out even when it holds data.
            if (this.functionType == FunctionType.Update) {
                // Only render if there is an Update
                try {
                    // The parent SCID is taken from the document at render time, so changes to
                    // SCID after loading still reach the related document.
                    relatedDocument._parentDocumentSCID = this.SCID;    // Set the parent document SCID
                    related = relatedDocument.Render(ns);
                }
                catch (Exception e) {
                    throw new Exception("Error rendering Related Document: " + e.Message);
                }
            }
            return related;
        }
        private XElement patientRender(XNamespace ns) {
            // Create Patient section for Doc
            XElement patientDetails = null;

            if (this.patient != null) {
                try {
                    patientDetails = this.patient.Render();
                }
                catch (Exception e) {
                    throw new Exception("Error rendering Patient: " + e.Message);
                }
            }
            return patientDetails;
        }

        private XElement authorRender(XNamespace ns) {
            // Create Author Person section for Doc
            XElement authorDetails = null;
            if (this.author != null) {
                try {
                    authorDetails = this.author.Render(ns);
                }
                catch (Exception e) {
                    throw new Exception("Error rendering Author: " + e.Message);
                }
            }
            return authorDetails;
        }

        private XElement custodianRender(XNamespace ns) {
            // Create Custodian section for Doc
            XElement cust = null;

            if (this.custodian != null) {
                try {
                    cust = this.custodian.Render(ns);
                }
                catch (Exception e) {
                    throw new Exception("Error rendering Custodian: " + e.Message);
                }
            }

            return cust;
        }

        private XElement normalGpRender(XNamespace ns) {
            // Create Normal GP section for Doc
            XElement gp = null;

            if (normalGP != null) {
                try {
                    // ePrescribing CDA template does not require the custodian and specifies that nullFlavor be used in the participant element
                    normalGP = new Participant();
                    gp = normalGP.Render(ns);
                }
                catch (Exception e) {
                    throw new Exception("Error rendering Normal GP: " + e.Message);
                }
            }
            return gp;
        }
        /// <summary>
        /// Rebuilds the content error list from scratch each time, starting with parsing errors;
        /// schema errors are kept apart in schemaErrors and only merged in errorsArray.
        /// </summary>
        public override void Validate() {
            _errors.Clear();
            // Add any errors from parsing to the list
            _errors.AddRange(_parsingErrors);

            // Doc Assertions

            // id Mandatory
            if (String.IsNullOrEmpty(id)) {
                _errors.Add("Header: Id must be present with a string representation of a GUID.");
            }

            // SCID - a set ID (Summary Care Identifier) is mandatory.
            if (String.IsNullOrEmpty(SCID)) {
                _errors.Add("Header: SCID must be present.");
            }

            // Author Mandatory and valid
            if (author == null) {
                _errors.Add("Header: Author missing.");
            }
            else {
                author.Validate();
                _errors.AddRange(author.allErrors);
            }

            // Custodian Mandatory and valid
            if (custodian == null) {
                _errors.Add("Header: Custodian missing.");
            }
            else {
                custodian.Validate();
                _errors.AddRange(custodian.allErrors);
            }

            // Patient Mandatory and valid
            if (patient == null) {
                _errors.Add("Header: Patient (Record Target) missing.");
            }
            else {
                patient.Validate();
                _errors.AddRange(patient.allErrors);
            }

            // Related Document [Conditional]
            if (relatedDocument == null) {
                // Item 19 - Pres.05 a related file, prescription file for this update.
                if (functionType == FunctionType.Update) {
                    _errors.Add("Header: Related Document (prescription) missing - this is mandatory for an Update.");
                }
            }
            else {
                 relatedDocument.Validate();
                _errors.AddRange(relatedDocument.allErrors);
            }

            // Prescription Mandatory
            if (prescription == null) {
                _errors.Add("Body: There is no Prescription entry.");
            }
            else {
                // An exception from prescription validation is turned into an error entry, so one
                // bad item does not stop the remaining checks.
                try {
                    prescription.Validate();
                    _errors.AddRange(prescription.allErrors);
                }
                catch (Exception e) {
                    _errors.Add("Serious error checking Prescription: " + e.Message);
                }
            }
            // Notification Consent Flag.  Now mandatory.
            if (functionType == FunctionType.Create || statusType == StatusType.Unsigned) {
                // 4.2.5	If the status is 0, the notification consent flag must be set to ‘True’ for new prescriptions
                if (notificationConsent == false) {
                    _errors.Add("Prescription: The Notification Consent Flag must be set to True for all New and Unsigned Prescriptions.");
                }
            }
        }

        public void ValidateSchema(String schemaLocation) {
            // Validate the XML structure of the document
            XDocument xDoc = this.Render();
            Validator validator = new Validator();
            schemaErrors.Clear();
            // The validator's result replaces the list, so the Clear just before only affects any
            // earlier reference to the old list.
            schemaErrors = validator.validate(xDoc, schemaLocation);
        }

        public void ValidateAll(String schemaLocation) {
            // Validate the XML structure of the document and its content
            ValidateSchema(schemaLocation);
            Validate();
        }
    }
}
