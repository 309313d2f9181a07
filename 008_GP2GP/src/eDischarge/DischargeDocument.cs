/*
 * Holds a hospital discharge summary as an HL7-style ClinicalDocument and moves it between XML and
 * objects. Each constructor first calls SetUp, which fills default header values and empty section
 * objects; the XML constructors then call Load, which replaces header parts and sections with
 * objects parsed from the file and collects their parsing errors. Render builds the XML again from
 * the header fields, the people and the two section lists, and Save writes that result to a file.
 * Validate starts from the parsing errors and adds the errors of each header part and section.
 * ValidateSchema keeps its own list, and errorsArray joins the two lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GP2GP;
using GP2GP.Utility;
using ePrescribing;

namespace eDischarge
{
    /// <summary>
    /// Class for storing and rendering a Discharge Document
    /// </summary>
    public sealed class DischargeDocument : Common
    {
        /// <summary>
        /// Fixed header values that Render writes. Load skips typeId, languageCode, title and
        /// confidentialityCode, so a loaded document always takes these values from here rather
        /// than from its file.
        /// </summary>
        internal const string DOCUMENT_TYPE_ID_ROOT = "2.16.840.1.113883.1.3";
        internal const string DOCUMENT_TYPE_ID_EXTENSION = "POCD_HD000040";
        internal const string DOCUMENT_TEMPLATE_ID_ROOT = "2.16.840.1.113883.2.18.7.3";
        internal const string DOCUMENT_TITLE = "Discharge Summary";
        internal const string DOCUMENT_CODE_CODE = "18761-7";
        internal const string DOCUMENT_CODE_SYSTEM_NAME = "LOINC STATIC";
        internal const string DOCUMENT_CODE_DISPLAY_NAME = "Transfer Summarisation Note";
        internal const string CONFIDENTIALITY_CODE = "N";
        internal const string CONFIDENTIALITY_CODE_SYSTEM = "2.16.840.1.113883.5.25";
        internal const string LANGUAGE_CODE = "en-NZ";
        internal const int VERSION_NO = 1;
        internal const string REFERRING_PROVIDER_TYPE_CODE = "REF";
        internal const string USUAL_GP_TYPE_CODE = "PRCP";

        /// <summary>
        /// Filled from the constants in SetUp and never read from XML, so Render always writes the
        /// same typeId and templateId.
        /// </summary>
        internal II typeId { get; set; }
        internal II templateId { get; set; }
        /// <summary>
        /// Starts as a new GUID string from SetUp, is replaced by the id element's root attribute
        /// on load, and must be non-empty for Validate to add no error.
        /// </summary>
        public string id { get; set; }
        internal Code code { get; set; }
        internal string title { get; set; }
        public DateTime documentDate { get; set; }
        internal Code confidentialityCode { get; set; }
        internal Code languageCode { get; set; }
        /// <summary>
        /// Read from the setId element's extension attribute and written back as that attribute; it
        /// is empty until a loaded document sets it.
        /// </summary>
        public string setId { get; set; }
        /// <summary>
        /// Decides whether a related document is written and required: relatedDocumentRender and
        /// Validate only act on it when this is greater than 1.
        /// </summary>
        public int versionNumber { get; set; }

        public Patient patient { get; set; }
        public AuthoringPerson author { get; set; }
        public LegalAuthenticator legalAuthenticator { get; set; }
        public Custodian custodian { get; set; }
        public ProviderParticipant usualGP { get; set; }
        public ProviderParticipant referringProvider { get; set; }
        public EncompassingEncounter admissionDetails { get; set; }
        public RelatedDocument relatedDocument { get; set; }
        /// <summary>
        /// Each read clears and refills the same ArrayList from allErrors and then schemaErrors, so
        /// a reference kept from an earlier read changes on the next read. Call Validate and
        /// ValidateSchema first or the list is stale.
        /// </summary>
        public ArrayList errorsArray
        {
            get
            {
                _errorsArray.Clear();
                _errorsArray.AddRange(allErrors);
                _errorsArray.AddRange(schemaErrors);
                return _errorsArray;
            }
        }
       
        /// <summary>
        /// Shared backing list that errorsArray clears and refills on every get.
        /// </summary>
        private ArrayList _errorsArray = new ArrayList();
        /// <summary>
        /// Set to an empty list in SetUp and replaced by the validator's result in ValidateSchema;
        /// Validate does not touch it.
        /// </summary>
        public List<string> schemaErrors { get; set; }

        /// <summary>
        /// The section objects are only replaced inside this class, by SetUp or Load. The read-only
        /// properties below expose the current instances so callers can fill them in place.
        /// </summary>
        private PresentingComplaint _presentingComplaint;
        private HospitalCourse _hospitalCourse;
        private FamilyConsultation _familyConsultation;
        private PalliativeCare _palliativeCare;
        private WarfarinManagement _warfarinManagement;
        private DocumentChanges _documentChanges;
        private SignificantResults _significantResults;
        private Allergies _allergies;
        private DischargeDetailsAdditional _dischargeDetailsAdditional;
        private DischargeDiagnoses _dischargeDiagnoses;
        private Medications _medications;
        private PlanOfCare _planOfCare;
        private ProblemList _problemList;
        private Procedures _procedures;
        private Referrals _referrals;

        public PresentingComplaint presentingComplaint { get { return _presentingComplaint; } }
        public HospitalCourse hospitalCourse { get { return _hospitalCourse; } }
        public FamilyConsultation familyConsultation { get { return _familyConsultation; } }
        public PalliativeCare palliativeCare { get { return _palliativeCare; } }
        public WarfarinManagement warfarinManagement { get { return _warfarinManagement; } }
        public DocumentChanges documentChanges { get { return _documentChanges; } }
        public SignificantResults significantResults { get { return _significantResults; } }
        public Allergies allergies { get { return _allergies; } }
        public DischargeDetailsAdditional dischargeDetailsAdditional { get { return _dischargeDetailsAdditional; } }
        public DischargeDiagnoses dischargeDiagnoses { get { return _dischargeDiagnoses; } }
        public Medications medications { get { return _medications; } }
        public PlanOfCare planOfCare { get { return _planOfCare; } }
        public ProblemList problemList { get { return _problemList; } }
        public Procedures procedures { get { return _procedures; } }
        public Referrals referrals { get { return _referrals; } }

        /// <summary>
        /// Hold the same objects as the private section fields, in the order they are rendered and
        /// validated. Any code that replaces a section field must rebuild these lists through
        /// SectionLoader, or rendering and validation will still use the old objects.
        /// </summary>
        internal List<Level2Section> level2Sections = new List<Level2Section>();
        internal List<Level3Section> level3Sections = new List<Level3Section>();

        /// <summary>
        /// Initialises empty document
        /// </summary>
        public DischargeDocument()
        {
            // Leaves a blank document with default header values and empty sections, ready to be
            // filled through the public properties.
            SetUp();
        }

        /// <summary>
        /// Create a Document from an xml file - it will be parsed and loaded into this instance of DischargeDocument
        /// </summary>
        /// <param name="fileName"></param>
        public DischargeDocument(string fileName)
        {
            // Errors from reading the file or from malformed XML are not caught here and reach the
            // caller. Parse problems inside a readable document are collected instead.
            SetUp();
            XDocument doc = XDocument.Load(fileName);
            Load(doc.Root);
        }

        /// <summary>
        /// Loads an XElement (already loaded by an XDocument) into a DischargeDocument
        /// </summary>
        /// <param name="root"></param>
        public DischargeDocument(XElement root)
        {
            // The error list is cleared before parsing, so only problems from this root end up in
            // the parsing errors.
            _parsingErrors.Clear();
            SetUp();
            Load(root);
        }

        /// <summary>
        /// Initialises new Discharge Document
        /// </summary>
        private void SetUp()
        {
            // Every section is created before SectionLoader runs so the two lists point at these
            // instances. Load may later replace them with parsed ones.
            _presentingComplaint = new PresentingComplaint();
            _hospitalCourse = new HospitalCourse();
            _familyConsultation = new FamilyConsultation();
            _palliativeCare = new PalliativeCare();
            _warfarinManagement = new WarfarinManagement();
            _documentChanges = new DocumentChanges();
            _significantResults = new SignificantResults();
            _dischargeDiagnoses = new DischargeDiagnoses();
            _problemList = new ProblemList();
            _medications = new Medications();
            _planOfCare = new PlanOfCare();
            _referrals = new Referrals();
            _procedures = new Procedures();
            _allergies = new Allergies();
            _dischargeDetailsAdditional = new DischargeDetailsAdditional();
            // Must follow the section construction above; before this call the lists would hold
            // nothing or null.
            SectionLoader();

            
            admissionDetails = new EncompassingEncounter();
            author = new AuthoringPerson();
            // Uses the document code constants; Load replaces this whole object when the XML has a
            // code element.
            code = new Code() { code = DOCUMENT_CODE_CODE, codeSystem = "2.16.840.1.113883.6.1", codeSystemName = DOCUMENT_CODE_SYSTEM_NAME, displayName = DOCUMENT_CODE_DISPLAY_NAME };
            confidentialityCode = new Code() { code = CONFIDENTIALITY_CODE, codeSystem = CONFIDENTIALITY_CODE_SYSTEM };
            custodian = new Custodian();
            // Local time. Render writes it as 14 digits, year first, on a 24-hour clock, with no
            // zone offset.
            documentDate = DateTime.Now;
            id = Guid.NewGuid().ToString();
            languageCode = new Code() { code = LANGUAGE_CODE };
            legalAuthenticator = new LegalAuthenticator();
            referringProvider = new ProviderParticipant();
            // The typeCode marks this participant as the referring provider. Load uses the same
            // code to choose which slot a parsed participant fills.
            referringProvider.typeCode = REFERRING_PROVIDER_TYPE_CODE;
            relatedDocument = new RelatedDocument();
            schemaErrors = new List<string>();
            setId = string.Empty;
            templateId = new II() { root = DOCUMENT_TEMPLATE_ID_ROOT };
            // Collects the root of each templateId element that Load meets, in document order.
            templates = new List<Template>();
            title = DOCUMENT_TITLE;
            typeId = new II() { root = DOCUMENT_TYPE_ID_ROOT, extension = DOCUMENT_TYPE_ID_EXTENSION };
            usualGP = new ProviderParticipant();
            usualGP.typeCode = USUAL_GP_TYPE_CODE;
            // A new document counts as version 1, so no related document is rendered or required
            // until this is raised.
            versionNumber = 1;
        }

        /// <summary>
        /// Load all sections, giving them each the opportunity to load their stuff
        /// </summary>
        private void SectionLoader()
        {
            // reset these, then repopulate
            level2Sections.Clear();
            // The order here is the order of sections in the rendered body and in the validation
            // errors.
            level2Sections.Add(presentingComplaint);
            level2Sections.Add(hospitalCourse);
            level2Sections.Add(familyConsultation);
            level2Sections.Add(palliativeCare);
            level2Sections.Add(warfarinManagement);
            level2Sections.Add(documentChanges);
            level2Sections.Add(significantResults);

            // reset these, then repopulate
            level3Sections.Clear();
            // Level 3 sections are added and rendered after all level 2 sections.
            level3Sections.Add(dischargeDiagnoses);
            level3Sections.Add(problemList);
            level3Sections.Add(medications);
            level3Sections.Add(planOfCare);
            level3Sections.Add(referrals);
            level3Sections.Add(procedures);
            level3Sections.Add(allergies);
            level3Sections.Add(dischargeDetailsAdditional);
        }

        /// <summary>
        /// This could be a bit subjective, not all fields verbatim adopted
        /// </summary>
        /// <param name="root"></param>
        private void Load(XElement root)
        {
            // Header
            foreach (var x in root.Elements())
            {
                // The match uses only the local name, so a child element is recognised whatever
                // namespace it is in.
                var tag = x.Name.LocalName;
                switch (tag)
                {
                    case "typeId":
                        // no need to load it, this is always hardcoded
                        break;
                    case "id":
                        // A missing root attribute is read through safeValue rather than failing
                        // on a null attribute.
                        this.id = x.Attribute("root").safeValue();
                        break;
                    case "setId":
                        this.setId = x.Attribute("extension").safeValue();
                        break;
                    case "code":
                        // The parsed code replaces the default set in SetUp, so a document's own
                        // code is kept when it is saved.
                        this.code = new Code(x);
                        break;
                    case "templateId":
                        // Each templateId adds an entry, so repeated templateId elements give
                        // several templates.
                        this.templates.Add(new Template() { oid = x.Attribute("root").safeValue() });
                        break;
                    case "languageCode":
                        // no need to load it, hardcoded
                        break;
                    case "title":
                        // no need to load it
                        break;
                    case "effectiveTime":
                        // A date that safeGetDate cannot read comes back as DateTime.MinValue.
                        // That value is recorded as an error and is still stored, so the document
                        // date becomes MinValue.
                        this.documentDate = x.safeGetDate();
                        if (documentDate == DateTime.MinValue) _parsingErrors.Add("Document date was not recognised");
                        break;
                    case "confidentialityCode":
                        // no need to load it, hardcoded, alwways "N"
                        break;
                    case "versionNumber":
                        // not completely sold on this, forcing a read will fail
                        string versionNumberString = x.safeAttributeValue("value");
                        // The 1 is not kept on failure. TryParse sets the out value to 0 when
                        // parsing fails, so "abc" gives versionNumber 0 and an error; "3" gives 3,
                        // which then requires and renders a related document.
                        int fmcVersion = 1;
                        if (!int.TryParse(versionNumberString, out fmcVersion)) {
                            _parsingErrors.Add("Unknown document version:"+ versionNumberString);
                        }
                        this.versionNumber = fmcVersion;
                        break;
                    case "recordTarget":
                        // Each header part parses itself from its element, and its own parsing
                        // errors are copied into this document's list so Validate reports them
                        // together.
                        this.patient = new Patient(x);
                        this._parsingErrors.AddRange(patient.parsingErrors);
                        break;
                    case "author":
                        this.author = new AuthoringPerson(x);
                        this._parsingErrors.AddRange(author.parsingErrors);
                        break;
                    case "legalAuthenticator":
                        this.legalAuthenticator = new LegalAuthenticator(x);
                        this._parsingErrors.AddRange(legalAuthenticator.parsingErrors);
                        break;
                    case "custodian":
                        this.custodian = new Custodian(x);
                        this._parsingErrors.AddRange(custodian.parsingErrors);
                        break;
                    case "participant":
                        ProviderParticipant part = new ProviderParticipant(x);
                        // The typeCode decides the slot: REF goes to referringProvider and PRCP to
                        // usualGP. Any other code is dropped, but its parsing errors are still collected.
                        // A later participant with the same code replaces an earlier one.
                        if (part.typeCode == REFERRING_PROVIDER_TYPE_CODE)
                        {
                            this.referringProvider = part;
                        }
                        else if (part.typeCode == USUAL_GP_TYPE_CODE)
                        {
                            this.usualGP = part;
                        }
                        this._parsingErrors.AddRange(part.parsingErrors);
                        break;
                    case "relatedDocument":
                        this.relatedDocument = new RelatedDocument(x);
                        this._parsingErrors.AddRange(relatedDocument.parsingErrors);
                        break;
                    case "componentOf":
                        // Admission details come from componentOf and replace the empty encounter
                        // set up earlier.
                        this.admissionDetails = new EncompassingEncounter(x);
                        this._parsingErrors.AddRange(admissionDetails.parsingErrors);
                        break;
                    case "component":
                        // everything after this
                        break;
                    default:
                        // Unknown header elements are recorded as parsing errors and otherwise
                        // ignored; parsing goes on.
                        _parsingErrors.Add("There was a top level tag - '" + tag + "' that was not recognised");
                        break;
                }
            }

            // Extract each section (always a level2, then maybe a level3)

            //Presenting Complaint
            XElement body = root.Element(ns + "component").Element(ns + "structuredBody");
            // Descendants finds section elements at any depth, including nested ones. The code
            // element's code attribute picks which field a section replaces. A section with an
            // unmatched code is skipped without an error, and a later section with the same code
            // replaces an earlier one.
            var all = from s in body.Descendants(ns + "section") select s;
            foreach (var section in all)
            {
                string sectionLoincCode = "?";
                // Any exception while reading one section is turned into a parsing error, and the
                // loop moves on to the next section.
                try // to read the code
                {
                    // When the code element or its attribute is missing, safeElementAttributeValue
                    // is used instead of a direct lookup; the section only loads if the value it
                    // returns matches one of the codes below.
                    sectionLoincCode = section.safeElementAttributeValue(ns + "code", "code");
                    if (sectionLoincCode == "46239-0")
                    {
                        // Each matched section is built from its element and its allErrors are
                        // merged, as with the header parts. The new object replaces the field
                        // only, not the list entries, until SectionLoader runs after the loop.
                        this._presentingComplaint = new PresentingComplaint(section); 
                        this._parsingErrors.AddRange(_presentingComplaint.allErrors);
                    }
                    else if (sectionLoincCode == "8648-8")
                    {
                        this._hospitalCourse = new HospitalCourse(section);
                        this._parsingErrors.AddRange(_hospitalCourse.allErrors);
                    }
                    else if (sectionLoincCode == "34843-3")
                    {
                        this._familyConsultation = new FamilyConsultation(section);
                        this._parsingErrors.AddRange(_familyConsultation.allErrors);
                    }
                    else if (sectionLoincCode == "42123-0")
                    {
                        this._palliativeCare = new PalliativeCare(section);
                        this._parsingErrors.AddRange(_palliativeCare.allErrors);
                    }
                    else if (sectionLoincCode == "44610-0")
                    {
                        this._warfarinManagement = new WarfarinManagement(section);
                        this._parsingErrors.AddRange(_warfarinManagement.allErrors);
                    }
                    else if (sectionLoincCode == "48767-8")
                    {
                        this._documentChanges = new DocumentChanges(section);
                        this._parsingErrors.AddRange(_documentChanges.allErrors);
                    }
                    else if (sectionLoincCode == "30954-2")
                    {
                        this._significantResults = new SignificantResults(section);
                        this._parsingErrors.AddRange(_significantResults.allErrors);
                    }

                    else if (sectionLoincCode == "11535-2")
                    {
                        // From here the codes select level 3 sections, which SectionLoader puts in
                        // the second list.
                        this._dischargeDiagnoses = new DischargeDiagnoses(section);
                        this._parsingErrors.AddRange(_dischargeDiagnoses.allErrors);
                    }
                    else if (sectionLoincCode == "11450-4")
                    {
                        this._problemList = new ProblemList(section);
                        this._parsingErrors.AddRange(_problemList.allErrors);
                    }
                    else if (sectionLoincCode == "18605-6")
                    {
                        this._medications = new Medications(section);
                        this._parsingErrors.AddRange(_medications.allErrors);
                    }
                    else if (sectionLoincCode == "18664-3")
                    {
                        this._planOfCare = new PlanOfCare(section);
                        this._parsingErrors.AddRange(_planOfCare.allErrors);
                    }
                    else if (sectionLoincCode == "34140-4")
                    {
                        this._referrals = new Referrals(section);
                        this._parsingErrors.AddRange(_referrals.allErrors);
                    }
                    else if (sectionLoincCode == "47519-4")
                    {
                        this._procedures = new Procedures(section);
                        this._parsingErrors.AddRange(_procedures.allErrors);
                    }
                    else if (sectionLoincCode == "48765-2")
                    {
                        this._allergies = new Allergies(section);
                        this._parsingErrors.AddRange(_allergies.allErrors);
                    }
                    else if (sectionLoincCode == "34105-7")
                    {
                        this._dischargeDetailsAdditional = new DischargeDetailsAdditional(section);
                        this._parsingErrors.AddRange(_dischargeDetailsAdditional.allErrors);
                    }
                }
                catch (Exception e) // If something went wrong, don't abort, just note it and continue
                {
                    _parsingErrors.Add("Error Parsing Section:" + e.Message);
                }
            }
            // Vitally important
            SectionLoader();
        }

        /// <summary>
        /// Saves to file
        /// Simply calls Render()
        /// </summary>
        /// <param name="fileName"></param>
        public void Save(string fileName)
        {
            // Rendering happens before any file is opened, so a render exception leaves the target
            // file untouched.
            XDocument doc = Render();
            doc.Save(fileName);
        }

        /// <summary>
        /// Render and return as an XDocument
        /// </summary>
        /// <returns></returns>
        public XDocument Render()
        {
            // The declaration makes Save write an XML 1.0, utf-8 header with standalone set to
            // "no".
            string version = "1.0";
            var decl = new XDeclaration(version, "utf-8", "no");

            // The root is a ClinicalDocument whose default namespace is urn:hl7-org:v3. Header
            // elements follow in a fixed order, then the people, then a single component holding
            // the structured body. A render helper that returns null adds nothing, because LINQ to
            // XML ignores null content; this is how optional parts are left out.
            XDocument doc = new XDocument(decl,
                    new object[]    // Not sure why this is the way it works
                    {
                        // ROOT of document
                        new XElement(ns + "ClinicalDocument",
                            new XAttribute("xmlns"  ,"urn:hl7-org:v3"),
                            new XAttribute(XNamespace.Xmlns + "xsi", xsi),
                            // Header
                            new XElement(ns+"typeId",           new XAttribute("root",typeId.root), new XAttribute("extension",typeId.extension)),
                            new XElement(ns+"templateId",       new XAttribute("root",templateId.root)),
                            new XElement(ns+"id",               new XAttribute("root",id)),        
                            code.Render(),
                            new XElement(ns + "title",          this.title),
                            new XElement(ns+"effectiveTime",    new XAttribute("value",documentDate.ToString("yyyyMMddHHmmss"))),
                             confidentialityCode.Render("confidentialityCode"),
                             languageCode.Render("languageCode"),
                            new XElement(ns+"setId",            new XAttribute("extension",setId)),
                            new XElement(ns+"versionNumber",    new XAttribute("value",versionNumber.ToString())),
                            // People
                            patientRender(ns),
                            authorRender(ns),
                            custodianRender(ns),
                            legalAuthenticatorRender(ns),
                            usualGpRender(ns),
                            referringProviderRender(ns),
                            relatedDocumentRender(ns),
                            admissionDetailsRender(ns),
                            // Body
                            new XElement(ns+"component",
                                new XElement(ns+"structuredBody",
                                    renderL2_Sections(ns),
                                    renderL3_Sections(ns)
                                    )))
                    });
            return doc;
        }

        /// <summary>
        /// Render all 'level2 sections'
        /// </summary>
        /// <param name="ns"></param>
        /// <returns></returns>
        private IEnumerable renderL2_Sections(XNamespace ns)
        {
            // The query is lazy. Each section's Render runs when the XElement constructor in
            // Render enumerates it, so a section exception is raised from there.
            return from l2 in level2Sections select l2.Render(ns);
        }

        /// <summary>
        /// Smark wrap for rendering L3 Sections with one call
        /// </summary>
        /// <param name="ns"></param>
        /// <returns></returns>
        private IEnumerable renderL3_Sections(XNamespace ns)
        {
            return from l3 in level3Sections select l3.Render(ns);
        }

        /// <summary>
        /// Render the Patient
        /// </summary>
        /// <param name="ns"></param>
        /// <returns></returns>
        private XElement patientRender(XNamespace ns)
        {
            // Stays null when there is no patient, so no recordTarget is written. A render failure
            // is rethrown with a "Patient" prefix on its message so the caller knows which part
            // failed.
            XElement x = null;
            if (patient != null)
            {
                try
                {
                    x = patient.Render();
                }
                catch (Exception e)
                {
                    throw new Exception("Error rendering Patient: " + e.Message);
                }
            }

            return x;
        }

        /// <summary>
        /// Shortcut
        /// </summary>
        /// <param name="ns"></param>
        /// <returns></returns>
        private XElement authorRender(XNamespace ns)
        {
            // Same pattern as patientRender: null when there is no author, and any render
            // exception is rethrown with the part name added to the message.
            XElement x = null;
            if (author != null)
            {
                try
                {
                    x = this.author.Render(ns);
                }
                catch (Exception e)
                {
                    throw new Exception("Error rendering Author: " + e.Message);
                }
            }
            return x;
        }

        /// <summary>
        /// Shortcut
        /// </summary>
        /// <param name="ns"></param>
        /// <returns></returns>
        private XElement legalAuthenticatorRender(XNamespace ns)
        {
            XElement x = null;
            if (legalAuthenticator != null)
            {
                try
                {
                    x = this.legalAuthenticator.Render(ns);
                }
                catch (Exception e)
                {
                    throw new Exception("Error rendering Legal Authenticator: " + e.Message);
                }
            }
            return x;
        }

        /// <summary>
        /// Returns null to leave out the custodian when none is set. Other render exceptions are
        /// rethrown with the part name added.
        /// </summary>
        private XElement custodianRender(XNamespace ns)
        {
            XElement x = null;
            if (custodian != null)
            {
                try
                {
                    x = this.custodian.Render(ns);
                }
                catch (Exception e)
                {
                    throw new Exception("Error rendering Custodian: " + e.Message);
                }
            }
            return x;
        }

        /// <summary>
        /// The usual GP is written only when its name has a non-empty fullName. A participant with
        /// no name is left out of the XML even though it exists.
        /// </summary>
        private XElement usualGpRender(XNamespace ns)
        {
            XElement x = null;
            if (!string.IsNullOrEmpty(usualGP.name.fullName))
            {
                try
                {
                    x = this.usualGP.Render(ns);
                }
                catch (Exception e)
                {
                    throw new Exception("Error rendering Usual GP: " + e.Message);
                }
            }
            return x;
        }

        /// <summary>
        /// Uses the same rule as the usual GP: no full name means no referring provider element.
        /// </summary>
        private XElement referringProviderRender(XNamespace ns)
        {
            XElement x = null;
            if (!string.IsNullOrEmpty(referringProvider.name.fullName))
            {
                try
                {
                    x = this.referringProvider.Render(ns);
                }
                catch (Exception e)
                {
                    throw new Exception("Error rendering Referring Provider: " + e.Message);
                }
            }
            return x;
        }

        /// <summary>
        /// Returns null, so no componentOf is written, only when admissionDetails has been set to
        /// null by a caller.
        /// </summary>
        private XElement admissionDetailsRender(XNamespace ns)
        {
            XElement x = null;
            if (admissionDetails != null)
            {
                try
                {
                    x = this.admissionDetails.Render(ns);
                }
                catch (Exception e)
                {
                    throw new Exception("Error rendering Admission Details: " + e.Message);
                }
            }
            return x;
        }

        /// <summary>
        /// Tied to the version number rather than to whether relatedDocument is set. At version 1
        /// or below it is never written, even if one was loaded.
        /// </summary>
        private XElement relatedDocumentRender(XNamespace ns)
        {
            XElement x = null;

            if (versionNumber > 1)
            {
                try
                {
                    x = this.relatedDocument.Render(ns);
                }
                catch (Exception e)
                {
                    throw new Exception("Error rendering Related Document: " + e.Message);
                }
            }
            return x;
        }

        /// <summary>
        /// Rebuilds the error list from scratch on each call, so calling it twice does not
        /// duplicate errors. Each header part and section validates itself, and its errors are
        /// appended in a fixed order: parsing errors first, then header checks, then level 2
        /// sections, then level 3 sections.
        /// </summary>
        public override void Validate()
        {
            // Load in any parsing errors
            _errors.Clear();
            // Parsing errors from Load are copied first, so a document that loaded badly stays
            // invalid even if every part validates.
            _errors.AddRange(this._parsingErrors);

            // HEADER
            if (string.IsNullOrEmpty(id))                                  _errors.Add("Header: Id must be present with a valid root");
            if (this.author == null)                                    _errors.Add("Header: There was no Author.");
            else
            {
                this.author.Validate();
                _errors.AddRange(this.author.allErrors);
            }
            if (this.custodian == null)                                 _errors.Add("Header: There was no Custodian.");
            else
            {
                this.custodian.Validate();
                this._errors.AddRange(this.custodian.allErrors);
            }
            
            if (this.legalAuthenticator == null)                        _errors.Add("Header: There was no Legal Authenticator.");
            else
            {
                this.legalAuthenticator.Validate();
                this._errors.AddRange(this.legalAuthenticator.allErrors);
            }
            
            if (this.patient == null)                                   _errors.Add("Header: There was no Record Target (patient).");
            else 
            {
                this.patient.Validate();
                // A patient with no NHI is an error here even when the patient's own validation
                // passes.
                if (string.IsNullOrEmpty(patient.nhi))                  _errors.Add("Patient: NHI missing");
                this._errors.AddRange(this.patient.allErrors);
            }
            if (this.usualGP == null)                                   _errors.Add("Header: There was no Usual GP.");
            else
            {
                this.usualGP.Validate();
                this._errors.AddRange(this.usualGP.allErrors);
            }
            if (this.referringProvider == null)                         _errors.Add("Header: There was no Referring Provider.");
            else
            {
                this.referringProvider.Validate();
                this._errors.AddRange(this.referringProvider.allErrors);
            }
            if (this.admissionDetails == null)                          _errors.Add("Header: There were no Admission Details.");
            else
            {
                this.admissionDetails.Validate();
                this._errors.AddRange(this.admissionDetails.allErrors);
            }
            
            // A missing related document is only an error above version 1. When one exists it is
            // always validated, whatever the version.
            if (this.relatedDocument == null)
            {
                if (versionNumber > 1) _errors.Add("Header: There was no Related Document (discharge) - this is mandatory if the Version Number is greater than 1.");
            }
            else
            {
                this.relatedDocument.Validate();
                this._errors.AddRange(this.relatedDocument.allErrors);
            }

            // The lists must hold the current section objects; this is why SectionLoader runs at
            // the end of Load.
            foreach (Level2Section l2 in level2Sections)
            {
                l2.Validate();
                _errors.AddRange(l2.errors);
            }
            foreach (Level3Section l3 in level3Sections)
            {
                l3.Validate();
                _errors.AddRange(l3.errors);
            }
        }

        public void ValidateSchema(string schemaLocation)
        {
            // Validates the document as Render would produce it now, not as it was loaded. A
            // render exception stops this method before schemaErrors is changed.
            var xml = this.Render();

            var v = new Validator();
            this.schemaErrors.Clear();
            // The list from the validator replaces schemaErrors. The Clear above empties the
            // previous list object before it is dropped.
            this.schemaErrors = v.validate(xml, schemaLocation);

        }

        public void ValidateAll(string schemaLocation)
        {
            // The schema check runs first. If rendering throws there, Validate is not reached and
            // the earlier errors are left as they were.
            ValidateSchema(schemaLocation);
            Validate();
        }
    }
    
}
