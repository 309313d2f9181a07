namespace GP2GP
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;

    using GP2GP.Utility;

    /// <summary>
    /// Represents an entry containing a medication prescribed by GP during the encounter event being discharged.
    /// OID:2.16.840.1.113883.2.18.7.2.*
    /// </summary>
    public class Drug : Entry
    {
        /// <summary>
        /// Code of the Extra entry that holds the reason a drug was changed or stopped; the getter
        /// and setter for statusReason look it up by this code.
        /// </summary>
        internal const string DRUG_RSN_CODE = "CHGRSON";
        internal const string DRUG_LTI_CODE = "416239002";
        internal const string DRUG_SA_CODE  = "SPECAUTH";
        internal const string DRUG_SE_CODE  = "SPECEND";

        private List<DrugComponent> _componentDrugs = new List<DrugComponent>();

        private double _doseQuantity;
        private List<GP2GP.Utility.II> _encounterIds;
        private string _encounterLinks;
        private GP2GP.Utility.Code _routeCode;
        private string _mixture;
        /// <summary>
        /// Status travels as its own Extra under this code and code system. The parser reads it
        /// back into the status enum instead of adding it to _extras, so it is never written twice.
        /// </summary>
        internal Extra _drugStatus = new Extra() { code = new GP2GP.Utility.Code { code = "DRUG_STATUS", codeSystem = "2.16.840.1.113883.2.18.22" } };
        private string _instructions;
        private int _freq;
        private Supply _supply;
        private GP2GP.Utility.Code _administrationUnit;
        private Drug _oldDrug;
        private DrugStatus _status;
        private XElement _XmlDrug;
        private int _repeats;

        /// <summary>
        /// Gets the name of the drug. This comes from the code object.
        /// </summary>
        /// <value>Returns the name of the drug as a String.</value>
        public string name {
            // The display name is preferred and the original text is the fallback, so a drug coded
            // only by free text still has a name. This throws if code has not been set.
            get {
                string s = code.displayName;
                if (String.IsNullOrEmpty(s)) s = code.originalText;
                return s;
            }
        }

        /// <summary>
        /// Gets or sets the dose quantity. Note that there is a separate item for quantity of manufactured supply.
        /// </summary>
        /// <value>A double which represents the dose size.</value>
        public double doseQuantity {
            get {
                return _doseQuantity;
            }
            set {
                _doseQuantity = value;
            }
        }

        /// <summary>
        /// Gets or sets the IDs of the encounters where this medication was issued. In some systems this is used to link the
        /// discharge summary back to the encounter information.
        /// </summary>
        /// <value>A list of GP2GP.Utility.II objects holding the encounter IDs. An ID is comprised of a string holding a GUID,
        /// and an optional string holding a local identifier.</value>
        public List<GP2GP.Utility.II> encounterIds {
            get {
                return _encounterIds;
            }
            set {
                _encounterIds = value;
            }
        }

        internal string encounterLinks {
            get {
                return _encounterLinks;
            }
            set {
                _encounterLinks = value;
            }
        }

        /// <summary>
        /// Gets or sets the route of administration.
        /// </summary>
        /// <value>A GP2GP.Utility.Code object containing the route code.</value>
        public GP2GP.Utility.Code routeCode {
            get {
                return _routeCode;
            }
            set {
                _routeCode = value;
            }
        }

        public string mixture
        {
            get
            {
                return _mixture;
            }
            set
            {
                _mixture = value;
            }
        }

        internal void addComponentDrug(DrugComponent drug)
        {
            _componentDrugs.Add(drug);
        }

        internal ReadOnlyCollection<DrugComponent> componentDrugs
        {
            get
            {
                // A fresh read-only wrapper on each call, so callers cannot add to the list except
                // through addComponentDrug.
                return new ReadOnlyCollection<DrugComponent>(_componentDrugs);
            }
        }

        internal ArrayList componentDrugsCollection
        {
            get
            {
                return new ArrayList(_componentDrugs);
            }
        }

        /// <summary>
        /// Gets or sets the reason for changing a medication.
        /// </summary>
        /// <value>An Extra object to hold the reason text.</value>
        public Extra statusReason {
            get {
                return getExtra(DRUG_RSN_CODE);
            }
            set {
                setDrugExtra(DRUG_RSN_CODE, "Reason", value);
            }
        }

        /// <summary>
        /// Gets or sets the long term indicator.
        /// </summary>
        /// <value>An Extra object to hold the lti.</value>
        public Extra longTermIndicator {
            get {
                return getExtra(DRUG_LTI_CODE);
            }
            set {
                setDrugExtra(DRUG_LTI_CODE, "Long Term Indicator", value);
            }
        }

        /// <summary>
        /// Gets or sets the special authority for this medication. This can be text or a URL that will link
        /// to a form to fill out for gaining approval to prescribe prior to prescribing.
        /// </summary>
        /// <value>An Extra object to hold the special authority notes.</value>
        public Extra specialAuthority {
            get {
                return getExtra(DRUG_SA_CODE);
            }
            set {
                setDrugExtra(DRUG_SA_CODE, "Special Authority", value);
            }
        }

        /// <summary>
        /// Gets or sets the specialist endorsement. This can be text or a URL that supplies a form that the patient
        /// should fill out and sign with a specialist's approval before prescribing. 
        /// </summary>
        /// <value>An Extra object to hold the specialist endorsement.</value>
        public Extra specialistEndorsement {
            get {
                return getExtra(DRUG_SE_CODE);
            }
            set {
                setDrugExtra(DRUG_SE_CODE, "Specialist Endorsment", value);
            }
        }

        /// <summary>
        /// Gets or sets the last prescribed date. This indicates the date the medication was last prescribed, it might
        /// be used by a receiving GP to draw conclusions about whether the patient is likely to be still taking the
        /// medication, or whether it is more likely their prescription has ended.
        /// </summary>
        /// <value>An Extra object to hold the last prescribed date. It is added as an Original Text item.</value>
        public Extra lastPrescribed {
            get {
                return getExtra("drg_lp");
            }
            set {
                setDrugExtra("drg_lp", "Last Prescribed", value);
            }
        }

        /// <summary>
        /// Overwrites the code, display name and code system on the Extra it is given before
        /// storing it. The same instance passed in is changed, and a null Extra throws.
        /// </summary>
        private void setDrugExtra(string code, string displayName, Extra extra) {
            extra.code.code = code;
            extra.code.displayName = displayName;
            extra.code.codeSystem = "2.16.840.1.113883.2.18.22";
            this.setExtra(extra);
        }

        /// <summary>
        /// Gets or sets the instructions for administering the medication.
        /// </summary>
        /// <value>A string with administration instructions (eg Before Breakfast)</value>
        public string instructions {
            get {
                return _instructions;
            }
            set {
                _instructions = value;
            }
        }

        /// <summary>
        /// Gets or sets the frequency with which the medication should be administered.
        /// </summary>
        /// <value>An integer present the hours between administration. For instance, how often a patient
        /// should take a tablet. (eg, 4  = every 4 hours)</value>
        public int freq {
            get {
                return _freq;
            }
            set {
                _freq = value;
            }
        }

        /// <summary>
        /// Gets or sets the amount of medication supplied to dispense to the patient.
        /// </summary>
        /// <value>A Supply object. This holds an amount, and a unit of measurement.</value>
        public Supply supply {
            get {
                return _supply;
            }
            set {
                _supply = value;
            }
        }

        /// <summary>
        /// Gets or sets the unit in which the medication is administered to the patient.
        /// </summary>
        /// <value>A GP2GP.Utility.Code object that holds the administration unit. This might contain
        /// the code and text of something like a dessert spoon.</value>
        public GP2GP.Utility.Code administrationUnit {
            get {
                return _administrationUnit;
            }
            set {
                _administrationUnit = value;
            }
        }

        internal Drug oldDrug {
            get {
                return _oldDrug;
            }
            set {
                _oldDrug = value;
            }
        }

        public string display {
            get {
                string txt = String.Empty;
                // Every Extra with display text is joined with a trailing "; " separator. With no
                // such extras the result is the empty string.
                foreach (Extra e in _extras) {
                    if (!String.IsNullOrEmpty(e.display)) {
                        txt += e.display + "; ";
                    }
                }
                return txt;
            }
        }
        public XElement displayList() {
            // Returns null when there are no extras, so the caller gets no element at all rather
            // than an empty list.
            XElement span = null;

            if (_extras.Count > 0) {
                // An Extra is skipped unless it has text or a coded display name. Text wins over
                // the coded display name when both are present.
                span = new XElement(ns + "list", from ext in _extras
                                                 where !String.IsNullOrEmpty(ext.text) ||
                                                 !String.IsNullOrEmpty(ext.codedValue.displayName)
                                                 select new XElement(ns + "item",
                                                                new XElement(ns + "content", new XAttribute("styleCode", "Bold"), ext.code.displayName + ": "),
                                                                String.IsNullOrEmpty(ext.text)
                                                                ? ext.codedValue.displayName : ext.text));
            }
            return span;
        }
        /// <summary>
        /// Gets or sets the drug status.
        /// </summary>
        /// <value>A DrugStatus enum for the current status.</value>
        public DrugStatus status {
            get {
                return _status;
            }
            set {
                _status = value;
            }
        }

        /// <summary>
        /// Gets or sets the XML of the drug section (for debugging purposes, typically).
        /// </summary>
        /// <value>An XElement holding the XML for the raw drug.</value>
        public XElement XmlDrug {
            get {
                return _XmlDrug;
            }
            set {
                _XmlDrug = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of repeat uses of a prescription.
        /// </summary>
        /// <value>An integer that holds the number of allowable repeated uses. (eg, 2 would mean
        /// that the prescription could be used three times in all, the original and two repeats.</value>
        public int repeats {
            get {
                return _repeats;
            }
            set {
                _repeats = value;
            }
        }

        /// <summary>
        /// Reads as hours, for example dose 2 and freq 4 give "2 every 4 hours". The rendered
        /// PIVL_TS period carries the unit "h".
        /// </summary>
        internal string doseQuantityFrequencyText {
            get {
                return doseQuantity.ToString() + " every " + freq.ToString() + " hours";
            }
        }

        /// <summary>
        /// Two drugs count as the same when their rendered XML strings match exactly. Each side
        /// gets its own id at set-up, so the ids must match too.
        /// </summary>
        internal bool isTheSame(Drug drug) {
            string a = renderSingleDrug().ToString();
            string b = drug.renderSingleDrug().ToString();
            return (a == b);
        }

        /// <summary>
        /// Checks whether this drug is present prior to arrival at the ED.
        /// </summary>
        /// <value>True if the drug is present on arrival at the ED, otherwise false.</value>
        /// <remarks>
        /// Drugs that are still prescribed when the patient presents at the ED are typically a pre-morbid condition,
        /// even if, such as Warfarin, they were just started.
        /// </remarks>
        public bool presentOnAdmission
        {
            get
            {
                bool poa = false;
                // Any status whose name starts with "stopped" counts, along with changed and
                // continued. current and any other status count as not present on admission.
                if (this.status == DrugStatus.changed || this.status == DrugStatus.continued || this.status.ToString().StartsWith("stopped")) poa = true;
                return poa;
            }
        }

        public Drug() {
            setUp();
        }

        /// <summary>
        /// Constructor that parses XML to create a Drug object. A drug usually represents a prescription that the
        /// patient will leave the ED with.
        /// </summary>
        /// <param name="drug">The XML representation of the drug. If the drug is for taking on leaving the ED the
        /// XML should be from the discharge summary document; if it is a drug already being taken before the
        /// patient arrives in the ED it would be part of the ED-Provided Information document.</param>
        public Drug(XElement drug, ClinicalDocument clinDoc) {
            // Defaults are set first, so any field the XML lacks keeps its set-up value.
            setUp();
            XElement el;

            this.clinicalDocument = clinDoc;
            commonParsing(drug);

            XmlDrug = drug;
            try {
                // Everything down to the component drugs shares one try. A missing text, id,
                // doseQuantity or routeCode stops the rest of this block and records only a
                // parsing error.
                instructions = drug.Element(ns + "text").Value;
                id = new GP2GP.Utility.II(drug.Element(ns + "id"));
                this.encounterLinks = String.Empty;
                try {
                    // Single() throws when there is not exactly one PIVL_TS effectiveTime. In that
                    // case freq silently stays 0.
                    el = drug.Elements(ns + "effectiveTime").Where(d => d.Attribute(xsi + "type").Value == "PIVL_TS").Single();
                    freq = Int32.Parse(el.Element(ns + "period").Attribute("value").Value);
                } catch {
                }

                try {
                    // Start and end dates come from low and high. Each is caught on its own, so a
                    // missing high still keeps low.
                    el = drug.Elements(ns + "effectiveTime").Where(d => d.Attribute(xsi + "type").Value == "IVL_TS").Single();
                    try {
                        startDate =
                            el.Element(ns + "low").safeAttributeValue("value");
                    }catch {};

                    try {
                        endDate = el.Element(ns + "high").safeAttributeValue("value");
                    } catch { };
                } catch {
                }

                doseQuantity = Double.Parse(drug.Element(ns + "doseQuantity").Attribute("value").Value);
                try {
                    // Repeats are optional, and an absent repeatNumber leaves repeats at 0.
                    repeats = Int32.Parse(drug.Element(ns + "repeatNumber").Element(ns + "high").Attribute("value").Value);
                } catch { }
                routeCode = new Code(drug.Element(ns + "routeCode"));
                try { administrationUnit = new Code(drug.Element(ns + "administrationUnitCode")); } catch { }

                IEnumerable<XElement> a = drug.Elements(ns + "entryRelationship");
                foreach (XElement dr in a) {
                    XElement sub = dr.Element(ns + "substanceAdministration");
                    if (sub != null) {
                        _componentDrugs.Add(new DrugComponent(sub));
                    }
                }
            } catch (Exception e) {
                _parsingErrors.Add("Parsing drug error:" + e.Message);
            }
            // Template ids are appended after the default template added in setUp.
            foreach (XElement e in drug.Elements(ns + "templateId")) {
                Template t = new Template();
                t.oid = e.Attribute("root").Value;
                templates.Add(t);
            }

            try {
                // Any missing link in the consumable chain leaves code unset and records an error.
                // localValidate later reports it as a missing drug code.
                XElement comp = drug.Element(ns + "consumable").Element(ns + "manufacturedProduct").Element(ns + "manufacturedLabeledDrug").Element(ns + "code");
                code = new GP2GP.Utility.Code(comp);
            } catch {
                _parsingErrors.Add("Unable to read the drug code");
            }
            List<XElement> entryRel = (from er in drug.Elements(ns + "entryRelationship") select er).ToList();
            foreach (XElement er in entryRel) {
                // Only ids whose root matches this encounter OID are collected. Descendants is
                // used, so nested entryRelationships contribute as well.
                IEnumerable<XElement> iD = er.Descendants(ns + "id").Where(id => (string)id.Attribute("root") == "2.16.840.1.113883.2.18.32");
                foreach (XElement iDel in iD) {
                    encounterIds.Add(new II(iDel));
                }
            }
            try {
                // Single() means that zero mixture acts, or more than one, leave mixture unset.
                XElement mix = drug.Descendants(ns + "entryRelationship").Descendants(ns + "act").Where(mx => mx.safeElementAttributeValue(ns + "code", "code") == "272163001").Single();  // Mixture
                mixture = mix.Element(ns + "text").Value.ToString();
            } catch { }

            try {
                // Exactly one supply quantity must exist, otherwise the supply keeps its defaults.
                XElement supp = (from quantity in drug.Descendants(ns + "entryRelationship").Descendants(ns + "supply").Descendants(ns + "quantity") select quantity).Single();
                supply.unit = supp.Attribute("unit").Value.ToString();
                supply.quantity = Int32.Parse(supp.Attribute("value").Value.ToString());
            } catch { };
            var ers = from er in drug.Elements(ns + "entryRelationship") select er;
            foreach (XElement er in ers) {
                try {
                    // Entry relationships that do not parse into an Extra are skipped silently.
                    Extra extra = new Extra(er);
                    if (extra.code.codeSystem == "2.16.840.1.113883.2.18.22") {
                        switch (extra.code.code) {
                            case "DRUG_STATUS": string s = String.IsNullOrEmpty(extra.codedValue.displayName) ? extra.codedValue.originalText : extra.codedValue.displayName;
                                // An unknown status name makes Enum.Parse throw. The outer catch
                                // then swallows it and the status stays at its default, continued.
                                status = (DrugStatus)System.Enum.Parse(typeof(DrugStatus), s);
                                break;
                            default:
                                if (extra.parsed) {
                                    _extras.Add(extra);
                                }
                                break;
                        }
                    } else {
                        if (extra.parsed) {
                            _extras.Add(extra);
                        }
                    }
                } catch { };
            }
            foreach (XElement er in entryRel) {
                XElement xDrug = er;
                // The first child of each entryRelationship is cast to XElement, so a leading text
                // or comment node throws here uncaught.
                XElement valEl = (XElement)xDrug.FirstNode;
                string valName = valEl.Name.LocalName.ToLower();
                switch (valName) {
                    case "substanceadministration":
                        // A nested substanceAdministration under an RSON entryRelationship is
                        // parsed recursively as the earlier version of this drug. If there are
                        // several, the last one wins.
                        if ((string)xDrug.Attribute("typeCode") == "RSON") {
                            oldDrug = new Drug(valEl, clinicalDocument);
                        }
                        break;
                }
            }
        }
        public override void Validate() {
            // Errors are rebuilt on each call: the parsing errors first, then the rule checks.
            this._errors.Clear();
            this._errors.AddRange(this._parsingErrors);
            this._errors.AddRange(localValidate());
        }

        internal List<string> localValidate() {
            List<string> errs = new List<string>();
            if (code == null) {
                errs.Add("Drug: Missing Drug Code");
            } else {
                string c = code.checkValid;
                if (!String.IsNullOrEmpty(c)) {
                    errs.Add("Drug code validity check failed:" + c);
                }
                // A change reason is required only when status is changed or starts with
                // "stopped". This check is skipped entirely when code is null.
                if (statusReason == null) {
                    if (this.status == DrugStatus.changed || this.status.ToString().StartsWith("stopped")) {
                        errs.Add("Drug: Missing change reason");
                    }
                }
            }
            return errs;

        }

        /// <summary>
        /// Intended for internal use. Renders a drug into an xml element.
        /// </summary>
        /// <returns>An XElement representing the drug.</returns>
        public XElement renderSingleDrug() {
            XName xName = ns + "substanceAdministration";
            // Element order follows the document schema. Reordering these arguments changes the
            // XML written and the result of isTheSame.
            XElement en = new XElement(xName,
                            new XAttribute("classCode", "SBADM"),
                            new XAttribute("moodCode", "EVN"),
                            getTemplateElement(this.getEntryTemplate()),
                            getId(id),
                            new XElement(ns + "text", instructions),
                            new XElement(ns + "effectiveTime", new XAttribute(xsi + "type", "PIVL_TS"), new XElement(ns + "period", new XAttribute("value", freq), new XAttribute("unit", "h"))),
                            getEffectiveDrugTime(startDate, endDate),
                            getRepeats(),
                            routeCode.Render("routeCode"),
                            new XElement(ns + "doseQuantity", new XAttribute("value", doseQuantity), new XAttribute("unit", "u")),
                            renderAdministrationUnit(),                        
                            new XElement(ns + "consumable",
                                new XElement(ns + "manufacturedProduct",
                                    new XElement(ns + "manufacturedLabeledDrug",
                                        code.Render(""))))
                              , renderSupply(), renderMixture(), renderDrugComponents(),
                                    getOldDrug(this.oldDrug),
                                   getStatus(),
                                   getLongTermIndicator(),
                                   from er in _extras
                                          where er.code.code != DRUG_LTI_CODE
                                          select er.Render(),
                                   getEncounterId(encounterIds),

                                   from s in commonRendering() select s



                            );
            return en;
        }


        private XElement renderAdministrationUnit() {
            XElement el = null;
            // The unit is emitted only if it has a code or original text, so a default empty Code
            // writes nothing.
            if (!String.IsNullOrEmpty(administrationUnit.code) || !String.IsNullOrEmpty(administrationUnit.originalText))
            {
                el = administrationUnit.Render("administrationUnitCode");
            }
            return el;
        }
        private XElement renderSupply() {
            XElement sup = null;
            if (supply.present) {
                Code c = new Code();
                c.code = "codeForSupply";
                c.displayName = "Supply";
                sup = new XElement(ns + "entryRelationship",
                    new XAttribute("typeCode", "COMP"),
                    new XElement(ns + "supply",
                        new XAttribute("classCode", "SPLY"),
                        new XAttribute("moodCode", "EVN"),
                        new XElement(ns + "quantity", new XAttribute("value", supply.quantity), new XAttribute("unit", supply.unit))
                ));
            }
            return sup;
        }

        private Template getEntryTemplate() {
            Template t = new Template();
            t.oid = "2.16.840.1.113883.2.18.7.2.2.1";
            // When encounter ids are present, the entry is stamped with the encounter-linked
            // template instead of the plain one.
            if (getEncounterId(encounterIds) != null) {
                t = new Template();
                t.oid = "2.16.840.1.113883.2.18.7.2.14.1";
            }
            return t;
        }

        private XElement getStatus() {
            switch (status) {
                case DrugStatus.current:
                    // Only current and changed get coded values. Every other status is written as
                    // original text holding the enum name.
                    _drugStatus.codedValue.code = "15240007";
                    _drugStatus.codedValue.codeSystem = "2.16.840.1.113883.6.96";
                    _drugStatus.codedValue.displayName = status.ToString();
                    break;

                case DrugStatus.changed:
                    _drugStatus.codedValue.code = "182838006";
                    _drugStatus.codedValue.codeSystem = "2.16.840.1.113883.6.96";
                    _drugStatus.codedValue.displayName = status.ToString();
                    break;

                default:
                    _drugStatus.codedValue.code = null;
                    _drugStatus.codedValue.codeSystem = null;
                    _drugStatus.codedValue.displayName = null;
                    _drugStatus.codedValue.originalText = status.ToString();
                    break;
            }
            return _drugStatus.Render();
        }

        private XElement getLongTermIndicator() {
            XElement ltiEl = null;
            if (longTermIndicator != null) {
                // Sets the code system on the stored Extra itself, so the change persists after
                // rendering.
                longTermIndicator.code.codeSystem = "2.16.840.1.113883.6.96";
                ltiEl = longTermIndicator.Render();
            }
            return ltiEl;
        }

        private XElement getRepeats() {
            // Zero repeats means no repeatNumber element. On parsing, an absent element comes back
            // as 0.
            if (repeats == 0) return null;
                return new
                    XElement(ns + "repeatNumber", new XElement(ns + "high", new XAttribute("value", repeats)));
                   
        }


        private XElement renderMixture() {
            XElement xMix = null;
            if (!String.IsNullOrEmpty(mixture)) {
                Code c = new Code();
                c.code = "272163001";
                c.codeSystem = "2.16.840.1.113883.6.96";
                c.displayName = "Mixture";
                xMix = new XElement(ns + "entryRelationship",
                            new XAttribute("typeCode", "COMP"),
                            new XElement(ns + "act",
                            new XAttribute("classCode", "ACT"),
                            new XAttribute("moodCode", "EVN"),
                            c.Render(),
                            new XElement(ns + "text", mixture)


                        ));

            }
            return xMix;
        }

        private System.Collections.IEnumerable renderDrugComponents() {

            // Returns null rather than an empty sequence when there are no components.
            if (_componentDrugs.Count == 0) return null;
            IEnumerable<XElement> e = from dc in _componentDrugs
                                select new XElement(ns + "entryRelationship", new XAttribute("typeCode", "COMP"), dc.render);
            return e;
        }

        private XElement getEncounterId(List<II> encounterIds) {
            // Returns null when there are no encounter ids, which also makes getEntryTemplate pick
            // the plain template.
            if (encounterIds.Count == 0) return null;
            XElement encId =  new XElement(ns + "entryRelationship",
                                           new XAttribute("typeCode", "COMP"),
                                           new XAttribute("inversionInd", "true"),
                                           new XElement(ns + "act",
                        new XAttribute("classCode", "ACT"),
                        new XAttribute("moodCode", "EVN"),
                        (from eid in encounterIds select getId(eid)),
                        new XElement(ns + "code", new XAttribute("nullFlavor", "NA"))
                  ));
            return encId;
        }

        private XElement getOldDrug(Drug drug) {
            if (drug == null) return null;
            // The earlier version is nested with typeCode RSON, and it renders its own oldDrug
            // recursively.
            XElement eDrug = new XElement(ns + "entryRelationship", new XAttribute("typeCode", "RSON")
                , drug.renderSingleDrug());

            return eDrug;
        }

        private void setUp() {
            supply = new Supply();
            administrationUnit = new Code();
            routeCode = new Code();
            encounterIds = new List<II>();
            status = DrugStatus.continued;
            doseQuantity = 0.0;
            instructions = string.Empty;
            freq = 0;
            // Each new drug gets a fresh GUID root, so two separately built drugs never share an
            // id.
            id = new II { root = Guid.NewGuid().ToString() };
            templates.Add(new Template { oid = "2.16.840.1.113883.2.18.7.2.2.1" });
            startDate = String.Empty;
            endDate = String.Empty;
        }

        private string getDrugComponentText() {
            if (_componentDrugs.Count == 0) return "";
            string cCDrugs = " (Mixture:";
            foreach (var v in _componentDrugs) {

                cCDrugs += v.display + ",";
            }
            // Drops the trailing comma, for example " (Mixture:A,B," becomes " (Mixture:A,B)".
            return cCDrugs.Substring(0, cCDrugs.Length - 1) + ")";
        }

        internal string getDrugMixtureText() {
            return String.IsNullOrEmpty(mixture) ? String.Empty : " (Mixture:" + mixture + ")";
        }

        internal string getSupplyAdminText() {
            string displayTxt = String.Empty;
            string unit = administrationUnit.getTextFromCode();
            if (supply.present) {
                if (supply.quantity > 0f) {
                    displayTxt = supply.quantity.ToString();
                }
                if (!String.IsNullOrEmpty(supply.unit)) {
                    displayTxt += " " + supply.unit;
                }
                // The administration unit is appended only when the supply unit does not already
                // contain it, compared without case. This throws if supply.unit is null.
                if (!String.IsNullOrEmpty(unit) && supply.unit.ToUpper().IndexOf(unit.ToUpper()) < 0) {

                    displayTxt += " : " + unit;
                }
            }
            return displayTxt;
        }
    }

}
