/*
 * Holds a GP2GP patient record in memory and converts it to and from HL7 v3 clinical document XML.
 * Loading first reads the root's header children by tag name. It then parses every section under
 * component/structuredBody into either a typed level-3 section kept in _sections or a General
 * level-2 section keyed by its domain code, and finally attaches medication-history drugs to their
 * encounters. Typed sections are found by exact runtime type and created on first access, so
 * reading a section property adds an empty section that later renders and validates. Render
 * rebuilds the medication history from encounter drugs. Validate and ValidateSchema fill separate
 * error lists that errorsArray merges.
 */
using GP2GP.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Text;

namespace GP2GP {
  /// <summary>
  /// Relies on the inherited error lists, Validate override and namespace values of Common; every
  /// constructor calls setup, which creates the lists the members below use.
  /// </summary>
  public class ClinicalDocument : Common {
    public int apiMajorVersion {
      get {
        return 1;
      }
    }

    public int apiMinorVersion {
      get {
        return 7;
      }
    }

    public string id { get; set; }
    public string title { get; set; }
    public int version { get; set; }
    public Code code { get; set; }
    public DateTime documentDate { get; set; }
    public string startDate { get; set; }
    public string endDate { get; set; }
    public RecordTarget recordTarget { get; set; }
    public Author author { get; set; }
    internal DataEnterer dataEnterer { get; set; }
    public Custodian custodian { get; set; }
    public InformationRecipient informationRecipient { get; set; }
    /// <summary>
    /// Holds participants beyond the three named slots below; load puts one here only when its slot
    /// is already filled or its role and partType pair matches no slot.
    /// </summary>
    private List<Participant> _participants { get; set; }

    /// <summary>
    /// Appends without checking duplicates or role pairs, so a participant added here is rendered
    /// and validated as an extra participant even if it would fit a named slot.
    /// </summary>
    public void addParticipant(Participant participant) {
      _participants.Add(participant);
    }

    /// <summary>
    /// Each read wraps the live list, so later additions show through while callers cannot add
    /// through it.
    /// </summary>
    public ReadOnlyCollection<Participant> participants {
      get {
        return new ReadOnlyCollection<Participant>(_participants);
      }
    }

    public Participant usualGP { get; set; }
    public Participant nextOfKin { get; set; }
    public Participant docCreator { get; set; }

    private ArrayList _errorsArray = new ArrayList();

    /// <summary>
    /// Each read clears and refills one shared ArrayList from allErrors then schemaErrors, so a
    /// list obtained earlier changes on the next read; neither validation runs here, so call
    /// Validate and ValidateSchema, or ValidateAll, first.
    /// </summary>
    public ArrayList errorsArray {
      get {
        _errorsArray.Clear();
        _errorsArray.AddRange(this.allErrors);
        _errorsArray.AddRange(this.schemaErrors);

        return _errorsArray;
      }
    }

    public List<String> schemaErrors { get; set; }

    /// <summary>
    /// Renders the current state first, so it carries Render's side effects, such as rebuilding the
    /// medication history from encounter drugs; the validator's result then replaces schemaErrors.
    /// </summary>
    public void ValidateSchema(string schemaLocation) {
      var doc = this.Render();
      var v = new Validator();
      schemaErrors.Clear();
      schemaErrors = v.validate(doc, schemaLocation);
    }

    /// <summary>
    /// The schema check runs before Validate; the two error lists stay separate and errorsArray
    /// combines them.
    /// </summary>
    public void ValidateAll(string schemaLocation) {
      this.ValidateSchema(schemaLocation);
      this.Validate();
    }

    /// <summary>
    /// Matches on internalId.extension; Single throws if no encounter or more than one has that id,
    /// and reading encounters creates an empty Encounters section if none exists.
    /// </summary>
    internal Encounter getEncounter(string encounterId) {
      Encounter enc;
      enc = (from e in this.encounters.encounters where e.internalId.extension == encounterId select e).Single();
      return enc;
    }

    /// <summary>
    /// Covers only typed level-3 sections; General level-2 sections are reached through
    /// getLevel2ByDomainKey.
    /// </summary>
    public ReadOnlyCollection<Section> allSections {
      get {
        return new ReadOnlyCollection<Section>(_sections);
      }
    }

    public ArrayList allSectionsArray {
      get {
        return new ArrayList(_sections);
      }
    }

    /// <summary>
    /// Text of the section coded 48767-8, which load keeps here instead of as a level-2 section and
    /// renderAnnotationComment writes back under the same code.
    /// </summary>
    public string annotationComment { get; set; }

    /// <summary>
    /// Each typed section property goes through getSpecificSection, so the first read of a section
    /// that was not loaded adds an empty instance that Render and Validate then include.
    /// </summary>
    public Payers payers {
      get {
        return getSpecificSection(typeof(Payers)) as Payers;
      }
    }

    public Warnings warnings {
      get {
        return getSpecificSection(typeof(Warnings)) as Warnings;
      }
    }

    public AdvanceDirectives advanceDirectives {
      get {
        return getSpecificSection(typeof(AdvanceDirectives)) as AdvanceDirectives;
      }
    }

    public MedicalEquipment medicalEquipment {
      get {
        return getSpecificSection(typeof(MedicalEquipment)) as MedicalEquipment;
      }
    }

    public FunctionalStatus functionalStatus {
      get {
        return getSpecificSection(typeof(FunctionalStatus)) as FunctionalStatus;
      }
    }

    public CarePlan carePlan {
      get {
        return getSpecificSection(typeof(CarePlan)) as CarePlan;
      }
    }

    public FamilyHxs familyHxs {
      get {
        return getSpecificSection(typeof(FamilyHxs)) as FamilyHxs;
      }
    }

    public SocialHxs socialhxs {
      get {
        return getSpecificSection(typeof(SocialHxs)) as SocialHxs;
      }
    }

    public Vitals vitals {
      get {
        return getSpecificSection(typeof(Vitals)) as Vitals;
      }
    }

    public DiagnosticReports diagnosticReports {
      get {
        return getSpecificSection(typeof(DiagnosticReports)) as DiagnosticReports;
      }
    }

    public Maternity maternity {
      get {
        return getSpecificSection(typeof(Maternity)) as Maternity;
      }
    }

    public Procedures procedures {
      get {
        return getSpecificSection(typeof(Procedures)) as Procedures;
      }
    }

    public Problems problems {
      get {
        return getSpecificSection(typeof(Problems)) as Problems;
      }
    }

    public Immunisations immunisations {
      get {
        return getSpecificSection(typeof(Immunisations)) as Immunisations;
      }
    }

    public Correspondence correspondence {
      get {
        return getSpecificSection(typeof(Correspondence)) as Correspondence;
      }
    }

    /// <summary>
    /// Compares exact runtime types, so a subclass instance does not match; when load kept several
    /// sections of one type, the first in list order is returned.
    /// </summary>
    private Section getSpecificSection(Type type) {
      Type t;

      foreach (var section in _sections) {
        t = section.GetType();
        if (t == type) return section;
      }

      // Needs a parameterless constructor on the section type; the new section is kept, so later
      // reads return the same instance.
      var result = Activator.CreateInstance(type) as Section;
      _sections.Add(result);

      return result;
    }

    /// <summary>
    /// Linear search that returns the first section with that key, or null, without creating
    /// anything.
    /// </summary>
    public General getLevel2ByDomainKey(string domainKey) {
      foreach (var cur in _level2Sections) {
        if (cur.domainKey == domainKey) return cur;
      }

      return null;
    }

    /// <summary>
    /// Replaces at most one existing section with the same domainKey; the break leaves the foreach
    /// right after Remove, before it could go on enumerating a changed list. The new section goes
    /// to the end, which moves its place in render order.
    /// </summary>
    public void addLevel2(General level2) {
      foreach (var item in _level2Sections) {
        if (level2.domainKey == item.domainKey) {
          _level2Sections.Remove(item);
          break;
        }
      }

      _level2Sections.Add(level2);
    }
    /// <summary>
    /// _sections holds typed level-3 sections in load or first-access order, which is the order
    /// Render emits them; _level2Sections holds General sections keyed by domainKey.
    /// </summary>
    private List<Section> _sections = new List<Section>();
    private List<General> _level2Sections = new List<General>();

    private ReferenceItems _referenceItems = new ReferenceItems();

    public Allergies allergies {
      get {
        return getSpecificSection(typeof(Allergies)) as Allergies;
      }
    }

    public Drugs drugs {
      get {
        return getSpecificSection(typeof(Drugs)) as Drugs;
      }
    }

    public MedicationHx medicationHxs {
      get {
        return getSpecificSection(typeof(MedicationHx)) as MedicationHx;
      }
    }

    public Encounters encounters {
      get {
        return getSpecificSection(typeof(Encounters)) as Encounters;
      }
    }

    /// <summary>
    /// Sets defaults that a load may overwrite: a fresh GUID id, version 1 and the LOINC summary
    /// code. The three slot participants start with the role and partType pairs that load matches
    /// against and no name, so nothing is rendered or validated for a slot until a named
    /// participant fills it.
    /// </summary>
    private void setup() {
      this.title = "GP2GP Transfer Record";
      this.version = 1;
      this.id = Guid.NewGuid().ToString();

      this.code = new Code("34133-9", "2.16.840.1.113883.6.1", "Summarisation of episode note");
      this.code.codeSystemName = "LOINC STATIC";
      this.templates = new List<Template>();
      this._participants = new List<Participant>();
      this.docCreator = new Participant { role = "PSN", partType = "DIST" };
      this.usualGP = new Participant { role = "PROV", partType = "ATND" };
      this.nextOfKin = new Participant { role = "NOK", partType = "IND" };
      this.schemaErrors = new List<String>();
    }

    public ClinicalDocument() {
      this.setup();
    }

    /// <summary>
    /// Reads with DTDs ignored, no resolver for external resources and whitespace-only nodes
    /// dropped, then hands the root element to load.
    /// </summary>
    public ClinicalDocument(string fileName) {
      this.setup();
      using (var reader = XmlReader.Create(fileName, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null, IgnoreWhitespace = true })) {
        var doc = XDocument.Load(reader);
        this.load(doc.Root);
      }
    }

    /// <summary>
    /// Unlike the constructors, it neither calls setup nor clears parsing errors, so loaded
    /// templates, participants, sections and errors add to what this instance holds, while
    /// single-valued header fields are overwritten.
    /// </summary>
    public void LoadFile(string fileName) {
      using (var reader = XmlReader.Create(fileName, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null, IgnoreWhitespace = true })) {
        var doc = XDocument.Load(reader);
        this.load(doc.Root);
      }
    }

    /// <summary>
    /// Clears parsing errors before setup and load, so this instance starts with an empty parsing
    /// error list.
    /// </summary>
    public ClinicalDocument(XElement root) {
      this._parsingErrors.Clear();
      this.setup();
      this.load(root);
    }

    /// <summary>
    /// Problems found while reading are appended to _parsingErrors rather than thrown, so a load
    /// can finish with partial data; the body lookup expects both component and structuredBody
    /// elements to exist.
    /// </summary>
    private void load(XElement root) {
      string stag, value;
      int v;
      Participant par;

      foreach (var element in root.Elements()) {
        stag = element.Name.LocalName;

        // Tags listed with a bare break are accepted and ignored; title is among them, so the
        // title from setup is kept, and component is handled after this loop.
        switch (stag) {
          case "typeId":
          break;

          case "id":
            // Only the root attribute is kept as the document id.
            this.id = element.Attribute("root").safeValue();
            break;

          case "code":
            this.code = new Code(element);
            break;

          case "templateId":
            // Each templateId adds to the list created by setup; Render writes its own fixed
            // templateId instead of these.
            this.templates.Add(new Template() { oid = element.Attribute("root").safeValue() });
            break;

          case "languageCode":
          break;

          case "title":
          break;

          case "effectiveTime":
            // safeGetDate gives DateTime.MinValue when it can't read the value, and that is the
            // only case recorded as an error.
            this.documentDate = element.safeGetDate();

            if (this.documentDate == DateTime.MinValue) _parsingErrors.Add("Document date was not recognised");
            break;

          case "confidentialityCode":
          break;

          case "versionNumber":
            value = element.safeAttributeValue("value");
            v = 1;

            // When TryParse fails it sets v to 0, so an unreadable value such as "x" leaves
            // version 0 and records an error, while "3" gives version 3.
            if (!int.TryParse(value, out v)) {
              _parsingErrors.Add("Unknown document version:" + value);
            }

            this.version = v;
          break;

          case "recordTarget":
            // Each header part parses itself from its element and its errors are copied up, so
            // Validate later reports them through _parsingErrors.
            this.recordTarget = new RecordTarget(element);
            _parsingErrors.AddRange(recordTarget.parsingErrors);
            break;

          case "author":
            this.author = new Author(element);
            _parsingErrors.AddRange(author.parsingErrors);
            break;

          case "dataEnterer":
            this.dataEnterer = new DataEnterer(element);
            _parsingErrors.AddRange(dataEnterer.parsingErrors);
            break;

          case "custodian":
            this.custodian = new Custodian(element);
            _parsingErrors.AddRange(custodian.parsingErrors);
            break;

          case "informationRecipient":
            this.informationRecipient = new InformationRecipient(element);
            _parsingErrors.AddRange(informationRecipient.parsingErrors);
            break;

          case "participant":
            // The first participant with a matching role and partType fills a slot whose name is
            // still empty; later matches and all other pairs go to the extra list. With two named
            // PROV/ATND participants, the first becomes usualGP and the second an extra
            // participant.
            par = new Participant(element);

            if ((par.role == "PSN") && (par.partType == "DIST") && (string.IsNullOrEmpty(this.docCreator.name))) {
              this.docCreator = par;
            }
            else if ((par.role == "PROV") && (par.partType == "ATND") && (string.IsNullOrEmpty(this.usualGP.name))) {
              this.usualGP = par;
            }
            else if ((par.role == "NOK") && (par.partType == "IND") && (string.IsNullOrEmpty(this.nextOfKin.name))) {
              this.nextOfKin = par;
            }
            else this._participants.Add(par);

            _parsingErrors.AddRange(par.parsingErrors);
          break;

          case "component":
          break;

          default:
            // Any other top-level tag is recorded as a parsing error but does not stop the load.
            this._parsingErrors.Add("There was a top level tag - '" + stag + "' that was not recognised");
          break;
        }
      }

      // ReferenceItems maps each section code to a Domain and its processor type; Descendants also
      // yields nested section elements, so nested sections are looked up and stored on their own
      // too.
      var r3 = new ReferenceItems();
      var body = root.Element(ns + "component").Element(ns + "structuredBody");
      var secs = from s in body.Descendants(ns + "section") select s;
      string code;
      Domain d;
      Section sec;
      General gen;

      foreach (var sec1 in secs) {
        code = "?";

        // Each section is handled inside its own try, so a failing section records its message and
        // stack trace and the loop moves on to the next.
        try {
          code = sec1.safeElementAttributeValue(ns + "code", "code");
          d = r3.getDomainByCode(code);

          if (d != null) {
            if (d.Tprocessor != null) {
              // The processor is created, given its code and a back-reference to this document,
              // and parsed; it is stored only after Parse returns, so a throwing parse keeps
              // nothing.
              sec = Activator.CreateInstance(d.Tprocessor) as Section;
              sec.sectionCode.code = code;
              sec.clinicalDocument = this;
              sec.Parse(sec1);

              // General processors become level-2 sections keyed by code, apart from 48767-8,
              // whose text becomes annotationComment; other processors go straight into _sections,
              // so two sections of one type can both be kept.
              if (d.Tprocessor == typeof(General)) {
                if (code == "48767-8") {
                  this.annotationComment = sec1.Element(ns + "text").Value.ToString();
                }
                else {
                  gen = (General)sec;
                  gen.domainKey = code;
                  this._level2Sections.Add(gen);
                }
              }
              else this._sections.Add(sec);
            }
            else {
              _parsingErrors.Add("The section code '" + code + "'' has no processor assigned");
            }
          }
          else {
            // unknown domain code
            gen = new General();
            // Unknown codes still become General sections keyed by the raw code; here the section
            // is added before Parse, so it stays in _level2Sections even if Parse throws.
            gen.domainKey = code;
            this._level2Sections.Add(gen);
            gen.sectionCode.code = code;
            gen.clinicalDocument = this;
            gen.Parse(sec1);
          }
        }
        catch (Exception ex) {
          this._parsingErrors.Add("error parsing document:" + ex.Message);
          this._parsingErrors.Add("details:" + ex.StackTrace);
        }
      }

      // Each drug read into the medication history lists its encounters in encounterIds and is
      // attached to each matching encounter; an id with no encounter records an error, and reading
      // encounters creates an empty Encounters section if the document had none.
      var mHx = getSpecificSection(typeof(MedicationHx)) as MedicationHx;
      Encounter encl;

      foreach (var drug in mHx.drugs) {
        foreach (var key in drug.encounterIds) {
          encl = this.encounters.getEncounterById(key);

          if (encl == null) {
            _parsingErrors.Add("One of the drugs in the med history had an invalid encounterId");
          }
          else {
            encl.addDrug(drug);
          }
        }
      }
    }

    /// <summary>
    /// Saves the output of Render, so it shares Render's side effects and exceptions.
    /// </summary>
    public void save(string fileName) {
      var doc = this.Render();
      doc.Save(fileName);
    }

    /// <summary>
    /// Rebuilds _errors on each call, starting with the load errors, then header presence checks,
    /// then each part's own validation in header, participant and section order.
    /// </summary>
    public override void Validate() {
      _errors.Clear();
      _errors.AddRange(_parsingErrors);

      if (string.IsNullOrEmpty(this.id)) _errors.Add("Header:Id must be present with a valid root");
      if (this.author == null) { this._errors.Add("Header:There was no 'author' tag"); }
      if (this.custodian == null) { this._errors.Add("Header:There was no 'custodian' tag"); }
      if (this.recordTarget == null) { this._errors.Add("Header:There was no 'recordTarget' tag"); }
      if (this.informationRecipient == null) { this._errors.Add("Header:There was no 'informationRecipient' tag"); }

      if (this.recordTarget != null) {
        this.recordTarget.Validate();
        _errors.AddRange(this.recordTarget.allErrors);
      }

      if (this.author != null) {
        this.author.Validate();
        _errors.AddRange(this.author.allErrors);
      }

      if (this.dataEnterer != null) {
        this.dataEnterer.Validate();
        _errors.AddRange(this.dataEnterer.allErrors);
      }

      if (this.custodian != null) {
        this.custodian.Validate();
        _errors.AddRange(this.custodian.allErrors);
      }

      if (this.informationRecipient != null) {
        this.informationRecipient.Validate();
        _errors.AddRange(this.informationRecipient.allErrors);
      }

      // Extra participants validate with the "Header" context; the three slots use their own
      // checks and run only when named.
      if (this._participants.Count > 0) {
        foreach (var p in this._participants) {
          p.Validate("Header");

          if (p.allErrors.Count > 0) {
            this._errors.AddRange(p.allErrors);
          }
        }
      }

      if (!string.IsNullOrEmpty(nextOfKin.name)) {
        nextOfKin.Validate_NextOfKin();
        _errors.AddRange(nextOfKin.errors);
      }

      if (!string.IsNullOrEmpty(usualGP.name)) {
        usualGP.Validate_UsualGP();
        _errors.AddRange(usualGP.errors);
      }

      if (!string.IsNullOrEmpty(docCreator.name)) {
        docCreator.Validate_DocumentCreator();
        _errors.AddRange(docCreator.errors);
      }

      Section sec;
      Type sectionType;
      string secName;

      // A typed section that throws is reported as a serious error naming its type, and validation
      // goes on with the next section.
      foreach (var s in _sections) {
        sec = s;
        sectionType = sec.GetType();
        secName = sectionType.ToString();

        try {
          sec.Validate();
          _errors.AddRange(sec.errors);
        }
        catch (Exception e) {
          this._errors.Add("Serious error checking " + secName + " " + e.Message);
        }
      }

      // Unlike the loop above, exceptions from level-2 sections are not caught here and leave
      // Validate.
      foreach (var gen in _level2Sections) {
        sec = gen;
        sec.Validate();
        _errors.AddRange(sec.errors);
      }
    }

    /// <summary>
    /// typeId, templateId, code, confidentiality and language are written from fixed values rather
    /// than from this.code or templates, so a loaded code or template list does not change them.
    /// documentDate is written as fourteen digits from year to second, and helpers that return null
    /// for absent parts are skipped by LINQ to XML.
    /// </summary>
    public XDocument Render() {
      XDocument doc;
      var decl = new XDeclaration("1.0", "utf-8", "no");

      // The body arguments are evaluated before the enclosing XElement enumerates its deferred
      // queries, so sections created on first access by renderAnnotationComment and
      // renderAllMedications are already in _sections when the level-3 query runs; MedicationHx is
      // left out there because renderAllMedications emits it.
      doc = new XDocument(decl,
               new XElement(ns + "ClinicalDocument", new XAttribute("xmlns", "urn:hl7-org:v3"), new XAttribute(XNamespace.Xmlns + "xsi", xsi),
                           new XElement(ns + "typeId", new XAttribute("root", "2.16.840.1.113883.1.3"), new XAttribute("extension", "POCD_HD000040")),
                           new XElement(ns + "templateId", new XAttribute("root", "2.16.840.1.113883.2.18.7.2")),
                           new XElement(ns + "id", new XAttribute("root", this.id)),
                           new XElement(ns + "code", new XAttribute("code", "34133-9"), new XAttribute("codeSystem", "2.16.840.1.113883.6.1"), new XAttribute("codeSystemName", "LOINC STATIC"), new XAttribute("displayName", "Summarisation of episode note")),
                           new XElement(ns + "title", this.title),
                           new XElement(ns + "effectiveTime", new XAttribute("value", this.documentDate.ToString("yyyyMMddHHmmss"))),
                           new XElement(ns + "confidentialityCode", new XAttribute("code", "N"), new XAttribute("codeSystem", "2.16.840.1.113883.5.25")),
                           new XElement(ns + "languageCode", new XAttribute("code", "en-NZ")),
                           new XElement(ns + "versionNumber", new XAttribute("value", this.version.ToString())),
                           recordTargetRender(ns),
                           authorRender(ns),
                           dataEntererRender(ns),
                           custodianRender(ns),
                           this.informationRecipientRender(ns),
                           this.docCreatorRender(ns),
                           this.usualGpRender(ns),
                           this.nextOfKinRender(ns),
                           from p in this._participants select p.Render(),

                           new XElement(ns + "component",
                             new XElement(ns + "structuredBody",
                               this.renderAnnotationComment(), this.renderExtraDemographics(),
                               from l3 in _sections where l3.GetType() != typeof(MedicationHx) select this.renderL3Section(l3),
                               this.renderAllMedications(), this.renderL2_Sections()
                             )
                           )
                        )
               );

      return doc;
    }

    /// <summary>
    /// Rethrows any section failure as a new exception naming the section type and keeping only the
    /// original message, so the inner stack trace is not carried.
    /// </summary>
    private XElement renderL3Section(Section section) {
      Type t = section.GetType();

      try {
        return section.Render(this.ns);
      }
      catch (Exception ex) {
        var msg = "Error while rendering section " + t.ToString() + " Message:'" + ex.Message;
        msg += "'. This can be caused by child sections - eg drug rendering from an encounter";
        throw new Exception(msg);
      }
    }

    /// <summary>
    /// Returns a deferred query that runs when the structuredBody element enumerates it, in
    /// _level2Sections order.
    /// </summary>
    private IEnumerable renderL2_Sections() {
      return from l2 in _level2Sections select l2.Render(this.ns);
    }

    private XElement renderAnnotationComment() {
      var externalDocs = this.correspondence.externalDocumentArray;
      XElement elem = null;

      // Returns null, which Render omits, unless annotationComment has text; otherwise the section
      // is preceded by an XML comment banner showing the title between two lines of 50 asterisks.
      if (!string.IsNullOrEmpty(this.annotationComment)) {
        var title = "Annotation Comment";
        var cmtb = new StringBuilder();
        cmtb.AppendLine();
        cmtb.AppendLine(new string('*', 50));
        cmtb.AppendLine(title);
        cmtb.AppendLine(new string('*', 50));

        var c = new Code() { code = "48767-8", displayName = title, codeSystem = "2.16.840.1.113883.6.1", codeSystemName = "LOINC STATIC" };

        elem = new XElement(ns + "component", new XComment(cmtb.ToString()),
                              new XElement(ns + "section",
                                new XElement(ns + "templateId", new XAttribute("root", "2.16.840.1.113883.2.18.7.2.25")),
                                c.Render(), new XElement(ns + "title", title),
                                new XElement(ns + "text", this.annotationComment)
                              )
                           );
      }

      return elem;
    }

    private XElement renderExtraDemographics() {
      // Returns null without a record target; otherwise wraps its extra demographic codes in an
      // ExtraDemographics section.
      if (recordTarget == null) return null;

      try {
        var d = new ExtraDemographics { codes = recordTarget.extraDemographics };
        return d.Render(this.ns);
      }
      catch (Exception ex) {
        var msg = "Error rendering extraDemographics: '" + ex.Message + "'.";
        throw new Exception(msg);
      }
    }

    /// <summary>
    /// Rebuilds the medication history from the drugs held by encounters in two passes and returns
    /// null when the history then holds no drugs. Any exception, including a drug id conflict, is
    /// rethrown with a medication-history message, so Render fails as a whole.
    /// </summary>
    private XElement renderAllMedications() {
      List<Drug> drugs;
      MedicationHx mHxSection;
      Dictionary<string, Drug> checkDictionary;
      Encounter encl;
      Dictionary<string, Encounter> encDict;
      Drug currentEncounterDrug;
      string key;
      Drug aDrug;
      Drug encDrug;

      try {
        drugs = new List<Drug>();
        mHxSection = getSpecificSection(typeof(MedicationHx)) as MedicationHx;
        checkDictionary = new Dictionary<string, Drug>();

        // First pass: resets each encounter drug's encounter links and checks that drugs sharing
        // an id key within or across encounters are the same per isTheSame, throwing otherwise.
        foreach (var enc in this.encounters.encounters) {
          encl = enc;

          // check that drug id's are all unique
          foreach (var d in encl.drugs) {
            currentEncounterDrug = d;

            // clear these because EMIS uses this same data structure to regurgitate old gp500's
            currentEncounterDrug.encounterIds.Clear();
            currentEncounterDrug.encounterLinks = string.Empty;

            key = currentEncounterDrug.id.getKey;

            if (checkDictionary.ContainsKey(key)) {
              aDrug = checkDictionary[key];

              if (!aDrug.isTheSame(currentEncounterDrug)) {
                throw new Exception("Drug Id's are the same, but the drug contents are different");
              }
            }
            else {
              checkDictionary.Add(key, currentEncounterDrug);
            }
          }
        }

        // The check map is only needed by the first pass.
        checkDictionary.Clear();
        checkDictionary = null;

        // Second pass: InternalAddDrug returns the history's entry for the drug, and each
        // encounter holding it is appended. A drug in two encounters ends with both internal ids
        // in encounterIds and both formatted dates in encounterLinks, each followed by a space.
        foreach (var enc in this.encounters.encounters) {
          encl = enc;

          foreach (var d in encl.drugs) {
            currentEncounterDrug = d;
            encDrug = mHxSection.InternalAddDrug(currentEncounterDrug);
            encDrug.encounterIds.Add(encl.internalId);
            encDrug.encounterLinks = encDrug.encounterLinks + encl.date.dateTimeDisplayFormatter() + " ";
          }
        }

        // Returning null keeps the whole medication section out of the body.
        if (mHxSection.drugs.Count == 0) return null;

        // The section code is set here, replacing any code the section had, before the narrative
        // list and entries are built.
        mHxSection.sectionCode = new Code() { code = "10160-0", displayName = "Medication History", codeSystem = "2.16.840.1.113883.6.1", codeSystemName = "LOINC STATIC" };
        var vo = new voRender();

        vo.text = mHxSection.getList(this.ns);
        vo.title = "Medication History";
        vo.entries = mHxSection.getEntries(this.ns);

        return mHxSection.BaseRender(vo);
      }
      catch (Exception ex) {
        var msg = "Error rendering medication history: '" + ex.Message + "'. (Could come from encounters).";
        throw new Exception(msg);
      }
    }

    /// <summary>
    /// Lays out a table with one body row per drug, holding the drug's instructions.
    /// </summary>
    private XElement getList(List<Drug> drugs) {
      var list = new XElement(ns + "table",
                      new XElement(ns + "thead",
                        new XElement(ns + "tr",
                          new XElement(ns + "th", "Date"),
                          new XElement(ns + "th", "Location"),
                          new XElement(ns + "th", "Provider"),
                          new XElement(ns + "th", "Note")
                        )
                      ),
                      new XElement(ns + "tbody",
                        from drug in drugs select new XElement(ns + "tr", new XElement(ns + "td", drug.instructions))
                      )
                    );

      return list;
    }

    /// <summary>
    /// Each header render helper returns null when its part is absent, so Render omits the element,
    /// and rethrows failures with the part's name and the original message.
    /// </summary>
    private XElement recordTargetRender(XNamespace ns) {
      if (recordTarget == null) return null;

      try {
        return recordTarget.Render();
      }
      catch (Exception ex) {
        throw new Exception("Error rendering RecordTarget: " + ex.Message);
      }
    }

    private XElement authorRender(XNamespace ns) {
      if (author == null) return null;

      try {
        return author.Render(ns);
      }
      catch (Exception ex) {
        throw new Exception("Error rendering Author: " + ex.Message);
      }
    }

    private XElement dataEntererRender(XNamespace ns) {
      if (dataEnterer == null) return null;

      try {
        return dataEnterer.Render(ns);
      }
      catch (Exception ex) {
        throw new Exception("Error rendering Data Enterer: " + ex.Message);
      }
    }

    private XElement custodianRender(XNamespace ns) {
      if (custodian == null) return null;

      try {
        return custodian.Render(ns);
      }
      catch (Exception ex) {
        throw new Exception("Error rendering Custodian: " + ex.Message);
      }
    }

    private XElement informationRecipientRender(XNamespace ns) {
      XElement elem = null;

      if (this.informationRecipient != null) {
        try {
          elem = informationRecipient.Render(ns);
        }
        catch (Exception ex) {
          throw new Exception("Error rendering Information Recipient: " + ex.Message);
        }
      }

      return elem;
    }

    private XElement nextOfKinRender(XNamespace ns) {
      XElement elem = null;

      // The participant slots render only when named, matching the checks in Validate.
      if (!string.IsNullOrEmpty(this.nextOfKin.name)) {
        try {
          elem = nextOfKin.Render();
        }
        catch (Exception ex) {
          throw new Exception("Error rendering Next of Kin: " + ex.Message);
        }
      }

      return elem;
    }

    private XElement docCreatorRender(XNamespace ns) {
      XElement elem = null;

      if (!string.IsNullOrEmpty(this.docCreator.name)) {
        try {
          elem = docCreator.Render();
        }
        catch (Exception ex) {
          throw new Exception("Error rendering Doc Creator: " + ex.Message);
        }
      }

      return elem;
    }

    private XElement usualGpRender(XNamespace ns) {
      XElement elem = null;

      if (!string.IsNullOrEmpty(this.usualGP.name)) {
        try {
          elem = usualGP.Render();
        }
        catch (Exception ex) {
          throw new Exception("Error rendering Usual GP: " + ex.Message);
        }
      }

      return elem;
    }
  }
}
