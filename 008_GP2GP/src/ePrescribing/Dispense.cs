/*
 * Represents one dispensing of a prescription item, read from and written to an XML supply entry.
 * Parse fills the fields from an element: core values come from fixed child elements, while the
 * optional text fields and endorsements come from act elements nested under entryRelationship,
 * organizer and component, recognised by their code and codeSystem. Render builds the same shape
 * back, placing each non-empty text field in its own component act under a CLUSTER organizer.
 * Parse failures collect in _parsingErrors, and Validate copies them into _errors before adding
 * its own field checks, so only Validate reports both.
 */
using GP2GP;
using GP2GP.Utility;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace ePrescribing
{
    public sealed class Dispense : BodyBase, IRender
    {
        #region Token Constants
        /// <summary>
        /// Attribute values that Render writes on the supply and organizer elements; the two
        /// template ids mark the supply entry and its organizer.
        /// </summary>
        internal const string CLASS_CODE = "SPLY"; //Per TCGiEPS1002
        internal const string MOOD_CODE_EVENT = "EVN";
        /// <summary>
        /// Prefixes most parse and validation messages so they can be traced back to this entry.
        /// </summary>
        internal const string ENTRY_NAME = "Prescription Item Dispense: ";
        internal const string TEMPLATE_ID = "2.16.840.1.113883.2.18.7.22.5";
        internal const string ORGANIZER_TEMPLATE_ID = "2.16.840.1.113883.2.18.7.58";
        internal const string ORGANIZER_CODE = "255203001";
        internal const string ORGANIZER_CLASS_CODE = "CLUSTER";
        internal const string ORGANIZER_STATUS_CODE = "active";
        #endregion

        #region Properties
        private II _id;
        public II id
        {
            get { return _id; }
            set { _id = value; }
        }

        private string _barcode;
        public string barcode
        {
            get { return _barcode; }
            set { _barcode = value; }
        }

        private string _category;
        public string category
        {
            get { return _category; }
            set { _category = value; }
        }

        private Code _code;
        public Code code
        {
            get { return _code; }
            set { _code = value; }
        }


        private string _dataEntererInitials;
        public string dataEntererInitials
        {
            get { return _dataEntererInitials; }
            set { _dataEntererInitials = value; }
        }

        private DateTime _dispenseDate;
        public DateTime dispenseDate
        {
            get { return _dispenseDate; }
            set { _dispenseDate = value; }
        }

        private AssignedPerformer _dispenser;
        public AssignedPerformer dispenser
        {
            get { return _dispenser; }
            set { _dispenser = value; }
        }

        private string _extemporaneousDescription;
        public string extemporaneousDescription
        {
            get { return _extemporaneousDescription; }
            set { _extemporaneousDescription = value; }
        }
        /// <summary>
        /// Derived rather than stored: true exactly when extemporaneousDescription is non-empty, so
        /// setting that text is the only way to change it.
        /// </summary>
        public bool isExtemporaneous
        {
            get { return !String.IsNullOrEmpty(extemporaneousDescription); }
        }

        private string _patientInstructions;
        public string patientInstructions
        {
           get { return _patientInstructions; }
            set { _patientInstructions = value; }
        }

        private string _pharmacyApprovalNoOriginal;
        public string pharmacyApprovalNoOriginal
        {
            get { return _pharmacyApprovalNoOriginal; }
            set { _pharmacyApprovalNoOriginal = value; }
        }

        private string _pharmacyNotes;
        public string pharmacyNotes //Dispensing Pharmacy's notes
        {
            get { return _pharmacyNotes; }
            set { _pharmacyNotes = value; }
        }

        private DateTime _pickupDate;
        public DateTime pickupDate
        {
            get { return _pickupDate; }
            set { _pickupDate = value; }
        }

        private string _scriptNoLocal;
        public string scriptNoLocal
        {
            get { return _scriptNoLocal; }
            set { _scriptNoLocal = value; }
        }

        private Supply _supply;
        public Supply supply
        {
            get { return _supply; }
            set { _supply = value; }
        }

        private int _supplyNumber;
        public int supplyNumber
        {
            get { return _supplyNumber; }
            set { _supplyNumber = value; }
        }

        private List<Endorsement> _endorsements;
        public List<Endorsement> endorsements
        {
            get { return _endorsements; }
            set { _endorsements = value; }
        }

        /// <summary>
        /// Each read builds a new non-generic ArrayList copied from endorsements, so adding to the
        /// returned list does not change this entry.
        /// </summary>
        public ArrayList endorsementArray
        {
            get { return new ArrayList(endorsements); }
        }

        /// <summary>
        /// Relies on the list created in SetUp and does not check for duplicates.
        /// </summary>
        public void AddEndorsement(Endorsement endorsement)
        {
            endorsements.Add(endorsement);
        }
        #endregion Properties

        #region Codes
        /// <summary>
        /// Codes for the additional-values organizer and its component acts. Render writes each
        /// with Code.Render, and Parse compares incoming acts against their code values together
        /// with the same codeSystem strings used here.
        /// </summary>
        internal Code OrganizerCode = new Code
        {
            code = ORGANIZER_CODE,
            codeSystem = "2.16.840.1.113883.6.96",
            displayName = "additional values"
        };

        /// <summary>
        /// Render assigns this to the dispenser on every call, replacing any code read into it
        /// during Parse.
        /// </summary>
        internal Code dispenserCode = new Code   //Per TCGiEPS1025
        {
            codeSystemName = "NUCC",
            code = "183500000X",
            codeSystem = "2.16.840.1.113883.6.101",
            displayName = "Pharmacist"
        };

        internal Code barcodeCode = new Code    //Per COCD_TP146232GB04
        {
            code = "BRCD",
            codeSystem = "2.16.840.1.113883.2.18.39",
            displayName = "Bar Code"
        };

        internal Code itemCategoryCode = new Code   //Per TCGiEPS1025
        {
            code = "FCAT",
            codeSystem = "2.16.840.1.113883.2.18.39",
            displayName = "Category"
        };

        internal Code dataEntererInitialsCode = new Code    //Per SHCASDBS10012
        {           
            code = "DEINIT",
            codeSystem = "2.16.840.1.113883.2.18.39",
            displayName = "Data Enterer Initials"
        };

        internal Code extemporaneousCode = new Code //Per SHCASDBS10012
        {
            code = "EXTEMP",
            codeSystem = "2.16.840.1.113883.2.18.39",
            displayName = "Extemporaneous Description"
        };

        internal Code pharmacyApprovalNoOriginalCode = new Code //Per SHCASDBS10012
        {
            code = "ORPHANO",
            codeSystem = "2.16.840.1.113883.2.18.39",
            displayName = "Original Pharmacy Approval Number"
        };

        /// <summary>
        /// The originalText set here is what Parse requires before accepting a comment act as the
        /// pharmacy notes.
        /// </summary>
        internal Code pharmacyNotesCode = new Code //Per TCGiEPS1002
        {
            code = "288790002",
            codeSystem = "2.16.840.1.113883.6.96",
            originalText = "dispenserNotes",
            displayName = "comments"
        };

        internal Code scriptNoLocalCode = new Code  //Per SHCASDBS10012
        {
            code = "LSCID",
            codeSystem = "2.16.840.1.113883.2.18.39",
            displayName = "Local PMS Script Number"
        };

        /// <summary>
        /// Parse accepts an act as an endorsement only when its id carries both this root and this
        /// extension.
        /// </summary>
        internal II endorsementID = new II
        {
            root = "2.16.840.1.113883.2.18.39",
            extension = "DRUGENDORSE"
        };
        #endregion

        #region Constructors
        public Dispense()
        {
            SetUp();
        }

        /// <summary>
        /// If the element is null, only SetUp is run, so every property keeps its default.
        /// </summary>
        public Dispense(XElement xDispense)
        {
            SetUp();
            if (xDispense != null)
            {
                Parse(xDispense);
            }
        }

        /// <summary>
        /// Gives every field a non-null starting value so Parse and Render can run when elements
        /// are absent: strings empty, dates DateTime.MinValue, which Validate treats as missing, a
        /// Code flagged with nullFlavor NA, and a fresh GUID as the id root so each new entry is
        /// distinct. supplyNumber starts at 0, which fails Validate until a repeat number is parsed
        /// or set.
        /// </summary>
        private void SetUp()
        {
            this.barcode = string.Empty;
            this.category = string.Empty;
            this.code = new Code();
            this.code.nullFlavor = "NA";
            this.dataEntererInitials = string.Empty;
            this.dispenseDate = DateTime.MinValue;

            this.dispenser = new AssignedPerformer();
            this.endorsements = new List<Endorsement>();
            this.extemporaneousDescription = string.Empty;

            this.id = new II { root = Guid.NewGuid().ToString() };
            this.patientInstructions = string.Empty;
            this.pharmacyApprovalNoOriginal = string.Empty;
            this.pharmacyNotes = string.Empty;
            this.pickupDate = DateTime.MinValue;

            this.scriptNoLocal = string.Empty;
            this.supply = new Supply();
            this.supplyNumber = 0;
        }

        /// <summary>
        /// Reads in a fixed order; the outer catch means a missing text, quantity or repeatNumber
        /// element stops the rest of the parse, leaving later fields at their SetUp values and
        /// recording one generic error. The drug code, dispenser, additional values and
        /// endorsements each have their own try, so a failure in one does not block the others.
        /// </summary>
        private void Parse(XElement xDispense)
        {
            try
            {
                // effectiveTime supplies both dates: its low value becomes the dispense date and
                // its high value, read below, the pickup date, matching the pair Render writes.
                this.dispenseDate = getLowDateAsDate(xDispense.Element(ns + "effectiveTime"));
                this.id = new II(xDispense.Element(ns + "id"));
                this.patientInstructions = xDispense.Element(ns + "text").Value;
                this.pickupDate = getHighDateAsDate(xDispense.Element(ns + "effectiveTime"));
                // float.Parse uses the invariant culture, so the quantity reads back in the same
                // format that Render writes.
                this.supply.quantity = float.Parse(xDispense.Element(ns + "quantity").Attribute("value").Value, CultureInfo.InvariantCulture);
                this.supply.unit = xDispense.Element(ns + "quantity").Attribute("unit").Value;
                this.supplyNumber = int.Parse(xDispense.Element(ns + "repeatNumber").Attribute("value").Value);
                try
                {
                    // The drug code sits four levels down under product; any missing level throws,
                    // is reported as an unreadable drug code, and leaves the NA-flagged default in
                    // place.
                    var xBlock1 = xDispense.Element(ns + "product").Element(ns + "manufacturedProduct").Element(ns + "manufacturedMaterial").Element(ns + "code");
                    this.code = new Code(xBlock1);
                }
                catch
                {
                    this._parsingErrors.Add(ENTRY_NAME + "Unable to read the Drug Code");
                }

                try
                {
                    var xBlock2 = xDispense.Element(ns + "performer");
                    this.dispenser = new AssignedPerformer(xBlock2);
                    // Errors the AssignedPerformer collected while parsing itself are carried up
                    // so Validate reports them too.
                    this._parsingErrors.AddRange(dispenser.parsingErrors);
                }
                catch
                {
                    this._parsingErrors.Add(ENTRY_NAME + "Unable to read the Dispenser");
                }
                string codeText = string.Empty;
                try
                {
                    // Selects every act under the organizer components whose code attribute is
                    // non-empty, endorsement acts included; those match none of the branches below
                    // because their codeSystem differs.
                    var xDDProblems = xDispense.Descendants(ns + "entryRelationship").Descendants(ns + "organizer").Descendants(ns + "component").Descendants(ns + "act")
                        .Where(st => st.Element(ns + "code").Attribute("code").safeValue().Length > 0);

                    foreach (var item in xDDProblems)
                    {
                        string code = item.Element(ns + "code").Attribute("code").safeValue();
                        string codeSystem = item.Element(ns + "code").Attribute("codeSystem").safeValue();
                        // codeText lives outside the loop so the catch can name the field being
                        // read when an item fails; fields already assigned keep their values and
                        // later items are skipped.
                        codeText = item.Element(ns + "code").Attribute("displayName").safeValue();
                        string originalText = item.Element(ns + "code").Element(ns + "originalText").safeValue();
                        // Single throws unless the act has exactly one text descendant, which ends
                        // the loop through the catch below.
                        string itemText = item.Descendants(ns + "text").Single().safeValue();
                        // Each field is recognised by both code and codeSystem; if two acts share
                        // a code, the later one overwrites the earlier.
                        if (code == scriptNoLocalCode.code && codeSystem == "2.16.840.1.113883.2.18.39")
                        {
                            this.scriptNoLocal = itemText;
                        }
                        else if (code == pharmacyApprovalNoOriginalCode.code && codeSystem == "2.16.840.1.113883.2.18.39")
                        {
                            this.pharmacyApprovalNoOriginal = itemText;
                        }
                        else if (code == pharmacyNotesCode.code && codeSystem == "2.16.840.1.113883.6.96")
                        {
                            if (originalText == "dispenserNotes") this.pharmacyNotes = itemText; //we cannot parse item name because the same code is used for all comments, hence the checking of original text.                                                   
                        }
                        else if (code == barcodeCode.code && codeSystem == "2.16.840.1.113883.2.18.39")
                        {
                            this.barcode = itemText;
                        }
                        else if (code == itemCategoryCode.code && codeSystem == "2.16.840.1.113883.2.18.39")
                        {
                            this.category = itemText;
                        }
                        else if (code == extemporaneousCode.code && codeSystem == "2.16.840.1.113883.2.18.39")
                        {
                            this.extemporaneousDescription = itemText;
                        }
                        else if (code == dataEntererInitialsCode.code && codeSystem == "2.16.840.1.113883.2.18.39")
                        {
                            this.dataEntererInitials = itemText;
                        }
                    }
                }
                catch (Exception ex)
                {
                    this._parsingErrors.Add(ENTRY_NAME + "Unable to read the " + codeText + " " + ex.Message);
                }

                try
                {
                    // An act counts as a possible endorsement only if its codeSystem is in this
                    // list; the id check below narrows it further.
                    string[] conditionList = { "2.16.840.1.113883.2.18.22", "2.16.840.1.113883.2.18.61", "2.16.840.1.113883.2.18.60" };
                    var xEndorsements = xDispense.Descendants(ns + "entryRelationship").Descendants(ns + "organizer").Descendants(ns + "component")
                               .Descendants(ns + "act").Where(end => conditionList.Contains(end.Element(ns + "code").Attribute("codeSystem").safeValue()));// Endorsements                                                
                    foreach (var xEnd in xEndorsements)
                    {
                        // Each endorsement has its own try with an empty catch, so a malformed one
                        // is dropped without recording any error and the loop moves on.
                        try
                        {
                            if (xEnd.Element(ns + "id").Attribute("root").safeValue() == "2.16.840.1.113883.2.18.39" && xEnd.Element(ns + "id").Attribute("extension").safeValue() == "DRUGENDORSE")
                            {
                                Endorsement endorsement = new Endorsement();
                                // The identifier comes from the act text, the expiry from its
                                // effectiveTime and the type from the code's displayName.
                                endorsement.identifier = xEnd.Element(ns + "text").safeValue();
                                endorsement.expiryDate = xEnd.Element(ns + "effectiveTime").safeGetDate();
                                endorsement.type = xEnd.Element(ns + "code").Attribute("displayName").safeValue();
                                this.AddEndorsement(endorsement);
                            }
                        }
                        catch { }
                    }
                }
                catch (Exception ex)
                {
                    this._parsingErrors.Add(ENTRY_NAME + "Unable to read the Endorsements " + ex.Message);
                }
            }
            catch
            {
                this._parsingErrors.Add("Dispense: Unspecified Parsing error");
            }
        }

        #endregion

        #region Render Functions
       /// <summary>
       /// Builds the entryRelationship and supply element. Dates are formatted as yyyyMMddHHmmss
       /// strings, so a dispense time of 14:05:30 contributes the trailing digits 140530, and dates
       /// still at DateTime.MinValue are passed through as formatted values.
       /// </summary>
       public XElement Render(XNamespace ns)
        {
            //<entryRelationship typeCode="COMP">

            XElement xEntry;
            // Setting the dispenser code here means Render changes the object it renders.
            dispenser.code = dispenserCode;
            // The seven renderComponentAct calls may return null; LINQ to XML ignores null
            // content, so only non-empty text fields appear as components, followed by one
            // component per endorsement rendered with the DispenseItem source.
            xEntry = new XElement(ns + "entryRelationship", new XAttribute("typeCode", "COMP"),
                new XElement(ns + "supply",new XAttribute("classCode", CLASS_CODE),
                    new XAttribute("moodCode", MOOD_CODE_EVENT),
                    new XElement(ns + "templateId", 
                        new XAttribute("root", TEMPLATE_ID )),
                    getId(id),
                    new XElement(ns + "text", this.patientInstructions),
                    getEffectiveTime(this.dispenseDate.ToString("yyyyMMddHHmmss"), this.pickupDate.ToString("yyyyMMddHHmmss")),
                    new XElement(ns + "repeatNumber", new XAttribute("value", this.supplyNumber)),
                    new XElement(ns + "quantity", new XAttribute("value", this.supply.quantity), new XAttribute("unit", this.supply.unit)),
                    new XElement(ns + "product",
                        new XElement(ns + "manufacturedProduct",
                            new XElement(ns + "manufacturedMaterial",
                                this.code.RenderDrugCode(""))
                            )
                        ),
                    dispenser.Render(ns),
                    new XElement(ns + "entryRelationship",new XAttribute("typeCode", "COMP"),
                        new XElement(ns + "organizer", new XAttribute("classCode", ORGANIZER_CLASS_CODE),
                            new XAttribute("moodCode", MOOD_CODE_EVENT),
                            new XElement(ns + "templateId",
                                new XAttribute("root", ORGANIZER_TEMPLATE_ID)
                                ),
                                OrganizerCode.Render(),
                            new XElement(ns + "statusCode", new XAttribute("code", ORGANIZER_STATUS_CODE)),

                            renderComponentAct(dataEntererInitialsCode, dataEntererInitials),                                                      
                            renderComponentAct(itemCategoryCode, category.ToString()),
                            renderComponentAct(scriptNoLocalCode, scriptNoLocal),
                            renderComponentAct(pharmacyApprovalNoOriginalCode, pharmacyApprovalNoOriginal),
                            renderComponentAct(pharmacyNotesCode, pharmacyNotes),
                            renderComponentAct(barcodeCode, barcode),
                            renderComponentAct(extemporaneousCode, extemporaneousDescription),  
                            endorsements.Select(end => end.Render(ns, EndorsementSource.DispenseItem))
                        ))));
            return xEntry;
        }

        /// <summary>
        /// Returns null for null or empty text so the caller can pass the result straight into an
        /// XElement. For example, barcode 123 yields a component holding an ACT act with the BRCD
        /// code and text 123, while an empty barcode yields nothing.
        /// </summary>
        private XElement renderComponentAct(Code erCode, string erText)
        {
            XElement xItem = null;
            if(!string.IsNullOrEmpty(erText))
            {
                xItem = new XElement(ns + "component",
                        new XElement(ns + "act", new XAttribute("classCode", "ACT"),
                                    new XAttribute("moodCode", MOOD_CODE_EVENT),
                                    erCode.Render(),
                                    new XElement(ns + "text", erText)
                                    ));
            }
            return xItem;
        }
        #endregion
        #region Validate
        /// <summary>
        /// Rebuilds _errors from scratch on each call, starting with the parse errors, so repeated
        /// calls do not pile up messages.
        /// </summary>
        public override void Validate()
        {
            _errors.Clear();
            _errors.AddRange(_parsingErrors);
            // The default code from SetUp is not null, so the usual path is checkValid, whose
            // message is appended when non-empty.
            if (code == null) _errors.Add("Dispensed Drug Code is missing.");
            else
            {
                string s = code.checkValid;
                if (!String.IsNullOrEmpty(s)) _errors.Add("Dispensed Drug Code validity check failed: " + s);
            }
            
            // These checks mirror the SetUp defaults: an entry built without input fails on the
            // dispense date and on the supply number, which must be 1 or more.
            if (dispenseDate == DateTime.MinValue) _errors.Add("Dispense Date is missing.");
            if (supplyNumber < 1) _errors.Add("Dispense Supply Number must be greater than 0");
            if (dispenser == null) _errors.Add("Dispenser is missing");
            else
            {
                if (string.IsNullOrEmpty(dispenser.name.fullName)) _errors.Add(ENTRY_NAME + "Dispenser Name is missing");
                if (string.IsNullOrEmpty(dispenser.organisationName)) _errors.Add(ENTRY_NAME + "Dispenser Organisation Name is missing");
            }
            // A zero quantity passes; only negative values are rejected.
            if (supply.quantity < 0) _errors.Add("Dispense Supply Quantity cannot be less than zero");
            if (string.IsNullOrEmpty(supply.unit)) _errors.Add("Dispense Supply Unit missing");
        }
        #endregion
    }


}
