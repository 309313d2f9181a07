/*
 * Models one medication item on a prescription and converts it between objects and a clinical XML
 * substanceAdministration element. Reading runs in a fixed order: the constructor calls SetUp for
 * defaults, then commonParsing, then Parse. Parse fills the properties section by section and
 * records problems in _parsingErrors instead of throwing. Writing goes through renderSingleItem,
 * which builds the element from small helpers that return null for optional parts so LINQ to XML
 * leaves them out. Validate merges the parse errors with the localValidate checks, and both
 * directions find nested components by the code and codeSystem pairs held in the Code fields
 * below.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using GP2GP;
using GP2GP.Utility;
using MimeHandler;

namespace ePrescribing
{
    /// <summary>
    /// This class represents an item on a prescription.  It must be included in a Prescription object.
    /// </summary>
    public sealed class PrescriptionItem : EntryBase
    {
        /// <summary>
        /// Written as the classCode of the rendered substanceAdministration root element.
        /// </summary>
        internal const string CLASS_CODE = "SBADM";
        /// <summary>
        /// The two moods split supply elements apart: Parse reads the single request-mood supply as
        /// the ordered quantity and treats every event-mood supply as a dispense record. The event
        /// mood also marks the organizer, its components and the status observation when rendering.
        /// </summary>
        internal const string MOOD_CODE_REQUEST = "RQO";
        internal const string MOOD_CODE_EVENT = "EVN";
        /// <summary>
        /// Root of the templateId written on the item element. Parse does not check it.
        /// </summary>
        internal const string SUBSTANCE_ADMINISTRATION_TEMPLATE = "2.16.840.1.113883.2.18.7.22.3";
        internal const string ENTRY_NAME = "Prescription Item: ";
        internal const string STATUS_CODE = "26349005";
        internal const string LTI_CODE = "416239002";
        internal const string MED_PRACT_CODE = "208M00000X";
        /// <summary>
        /// These four values describe the one organizer that renderSingleItem always emits to hold
        /// the coded component acts and observations. Parse does not check them and only walks the
        /// organizer's components.
        /// </summary>
        internal const string ORGANIZER_TEMPLATE_ID = "2.16.840.1.113883.2.18.7.30";
        internal const string ORGANIZER_CODE = "255203001";
        internal const string ORGANIZER_CLASS_CODE = "CLUSTER";
        internal const string ORGANIZER_STATUS_CODE = "active";

        /// <summary>
        /// Repeats ORGANIZER_CODE as a literal and is rendered as the organizer's code element.
        /// </summary>
        internal Code OrganizerCode = new GP2GP.Utility.Code
        {
            code = "255203001",
            codeSystem = "2.16.840.1.113883.6.96",
            displayName = "additional values"
        };
        /// <summary>
        /// Assigned to prescriber.code on every render, after which its originalText is overwritten
        /// with the provider type name. That name is what Parse turns back into
        /// prescriberProviderType.
        /// </summary>
        internal Code prescriberCode = new Code
        {
            originalText = "Doctor",
            codeSystemName = "NUCC-PRESCRIBER",
            code = "208M00000X",
            codeSystem = "2.16.840.1.113883.3.88.12.3221.4",
            displayName = "Medical Practitioner"
        };
        /// <summary>
        /// Each Code from here on labels one organizer component. Parse compares an element's code
        /// against these fields but compares its codeSystem against literal strings. Changing a
        /// codeSystem here without changing the matching literal in Parse stops that value from
        /// being read back.
        /// </summary>
        internal Code batchNoCode = new Code { code = "BTCH", codeSystem = "2.16.840.1.113883.2.18.40", displayName = "Batch Number" };
        internal Code brandSubstitutionCode = new Code { code = "BRDSUB", codeSystem = "2.16.840.1.113883.2.18.38", displayName = "Brand Substitution Allowed" };
        internal Code barcodeCode = new Code { code = "BRCD", codeSystem = "2.16.840.1.113883.2.18.38", displayName = "Bar Code" };
        internal Code itemCategoryCode = new Code { code = "FCAT", codeSystem = "2.16.840.1.113883.2.18.38", displayName = "Category" };
        internal Code cancellationReasonCode = new Code { code = "CHGRSON", codeSystem = "2.16.840.1.113883.2.18.38", displayName = "Reason stopped or changed" };
        internal Code extemporaneousCode = new Code { code = "EXTEMP", codeSystem = "2.16.840.1.113883.2.18.38", displayName = "Extemporaneous Description" };
        /// <summary>
        /// Its code locates the status observation in Parse. The status value itself is rendered
        /// under a different code system in renderItemStatus.
        /// </summary>
        internal Code itemStatusCode = new Code { code = STATUS_CODE, codeSystem = "2.16.840.1.113883.6.96", displayName = "status" }; // SNOMED
        internal Code longTermIndicatorCode = new Code { code = LTI_CODE, codeSystem = "2.16.840.1.113883.6.96", displayName = "Long term indicator" }; // SNOMED
        internal Code originalSCIDCode = new Code { code = "ORIGSCID", codeSystem = "2.16.840.1.113883.2.18.36", displayName = "Original SCID" };
        internal Code patientViewConsentCode = new Code { code = "PATVW", codeSystem = "2.16.840.1.113883.2.18.38", displayName = "Patient View Consent" };
        /// <summary>
        /// The originalText matters: Parse takes a comment act only when its originalText equals
        /// prescribersComment.
        /// </summary>
        internal Code prescribersCommentCode = new Code { code = "288790002", codeSystem = "2.16.840.1.113883.6.96", displayName = "comment", originalText = "prescribersComment" }; // SNOMED
        internal Code prescribingReasonCode = new Code { code = "PRSON", codeSystem = "2.16.840.1.113883.2.18.38", displayName = "Reason for prescribing" };
        internal Code privateItemCode = new Code { code = "PRVTIND", codeSystem = "2.16.840.1.113883.2.18.38", displayName = "Private Item" };
        internal Code referredCode = new Code { code = "REFERRED", codeSystem = "2.16.840.1.113883.2.18.38", displayName = "Referred to Prescriber" };
        internal Code repeatIntervalCode = new Code { code = "RPTINT", codeSystem = "2.16.840.1.113883.2.18.38", displayName = "Repeat Interval" };
        internal Code supplyPeriodCode = new Code { code = "SPLYPRD", codeSystem = "2.16.840.1.113883.2.18.38", displayName = "Period of Supply" };
        internal Code unusualQuantityCode = new Code { code = "UNUSL", codeSystem = "2.16.840.1.113883.2.18.38", displayName = "Unusual Quantity" };
        internal Code useGenericNameCode = new Code { code = "USEGEN", codeSystem = "2.16.840.1.113883.2.18.38", displayName = "Use Generic Name" };
        /// <summary>
        /// The id root and extension that an act must carry before Parse treats it as an
        /// endorsement. Parse compares against the same literal strings, not this field.
        /// </summary>
        internal II endorsementID = new II { root = "2.16.840.1.113883.2.18.38", extension = "DRUGENDORSE" };
        /// <summary>
        /// Backing list for dispenses, replaced by a new empty list in SetUp. Public callers can
        /// add only through AddDispense, which validates first, and can remove only through
        /// DeleteLastDispense.
        /// </summary>
        internal List<Dispense> _dispenses = new List<Dispense>();

        // Public properties

        /// <summary>
        /// Administration Unit.
        /// </summary>
        public Code administrationUnit { get; set; }

        /// <summary>
        /// The batchNo is mandatory when the item is issued; it must be left blank otherwise.
        /// </summary>
        internal string batchNo { get; set; }

        /// <summary>
        /// Whether or not brand substitution is allowed for the Item.
        /// </summary>
        public bool brandSubstitutionOk { get; set; }

        /// <summary>
        /// An optional barcode for the prescription item.
        /// </summary>
        public string barcode { get; set; }

        /// <summary>
        /// A useful free text classification for the item on the prescription.
        /// </summary>
        public string category { get; set; }

        /// <summary>
        /// Reason that the item was cancelled.  Only compulsory when item is cancelled.
        /// </summary>
        public string cancellationReason { get; set; }      

        /// <summary>
        /// Get the dispense count.
        /// </summary>
        public Int32 dispenseTotal { get { return dispenses.Count(); } }

        /// <summary>
        /// Number of times the drug is given per day.  Zero indicates the drug should be given "as required" by the patient.
        /// </summary>
        public Int32 doseFrequencyPerDay { get; set; }

        /// <summary>
        /// The quantity of the drug given per dose.
        /// </summary>
        public Double doseQuantity { get; set; }

        /// <summary>
        /// Free text - describes a drug that is not listed in a vendor-supplied parametrized database.
        /// </summary>
        public string extemporaneousDescription{ get; set; }

        /// <summary>
        /// Indicate that the Item is extemporaneous.
        /// </summary>
        public bool isExtemporaneous
        {
            get
            {
                // Derived only from the description: any non-empty extemporaneousDescription makes
                // the item extemporaneous. There is no setter to force it.
                return (!string.IsNullOrEmpty(extemporaneousDescription));
            }
        }

        /// <summary>
        /// The status code (value), eg Active, DispensingComplete, Cancelled
        /// </summary>
        public ItemStatus itemStatus { get; set; }

        /// <summary>
        /// Whether or not the item is for a long term prescription - ie requiring manual repeat authorization from the prescriber.
        /// </summary>
        public bool longTermIndicator { get; set; }

        /// <summary>
        /// Unique identifier of the prescription item that has been revised.  Only compulsory when item has been revised.
        /// </summary>
        internal string originalSCID { get; set; }

        /// <summary>
        /// Free text field describing patient's instructions on how to take the drug.
        /// </summary>
        public string patientInstructions { get; set; }

        /// <summary>
        /// Whether or not the prescriber has consented to the patient being able to view the Item.
        /// </summary>
        public bool patientViewConsent { get; set; }

        /// <summary>
        /// The GP who prescribed the item.
        /// </summary>
        public AssignedPerformer prescriber { get; set; }

        /// <summary>
        /// The GP's NZ Registration number, or "Not in HPI-I".
        /// </summary>
        public string prescriberNzRegistrationNo { get; set; }

        /// <summary>
        /// The type of provider who prescribed the item.
        /// </summary>
        public PrescribingProviderType prescriberProviderType { get; set; }

        /// <summary>
        /// Free text comments from the prescriber about the item.
        /// </summary>
        public string prescribersComment { get; set; }

        /// <summary>
        /// Free text reason for prescribing the item.
        /// </summary>
        public string prescribingReason { get; set; }

        /// <summary>
        /// 14-digit date when the item was prescribed.
        /// </summary>
        public DateTime prescriptionDate { get; set; }

        /// <summary>
        /// Indicate whether the prescriber has flagged the item as private (don't display the item to any other practitioners).
        /// </summary>
        public bool privateItem { get; set; }

        /// <summary>
        /// Should this item be referred to the prescriber for advice before being dispensed?
        /// </summary>
        public bool referred { get; set; }

        /// <summary>
        /// Number of days between repeat authorizations by the prescriber.
        /// </summary>
        public Int32 repeatInterval { get; set; }

        /// <summary>
        /// The number of repeat authorizations permitted to be dispensed.
        /// </summary>
        public Int32 repeatNumber { get; set; }

        /// <summary>
        /// The route code.
        /// </summary>
        public Code routeCode { get; set; }

        /// <summary>
        /// The ordering of the items on the prescription.
        /// </summary>
        public Int32 sequenceNumber { get; set; }

        /// <summary>
        /// The substance may be supplied.  (Default value present and is unit count == 1.)
        /// </summary>
        public Supply supply { get; set; }

        /// <summary>
        /// Period of supply - to be used to calculate the number of repeat dispenses for a repeat item.
        /// </summary>
        public string supplyPeriod { get; set; }

        /// <summary>
        /// Whether or not the item has unusual quantities (?).
        /// </summary>
        public bool unusualQuantity { get; set; }

        /// <summary>
        /// Indicate that the dispensing clinician is to use the generic name of the drug.
        /// </summary>
        public bool useGenericName { get; set; }


        /// <summary>
        /// A generic list of endorsements.
        /// </summary>
        public List<Endorsement> endorsements { get; set; }

        /// <summary>
        /// An ArrayList of endorsements for use by COM users.
        /// </summary>
        public ArrayList endorsementArray
        {
            get
            {
                // Returns a new copy on each call, so adding to or removing from this ArrayList
                // does not change endorsements. Use AddEndorsement to add.
                return new ArrayList(endorsements);
            }
        }

        /// <summary>
        /// Add a single endorsement to the item.
        /// </summary>
        /// <param name="endorsement"></param>
        public void AddEndorsement(Endorsement endorsement)
        {
            // Nothing is validated here. Endorsement problems surface only through localValidate,
            // which calls each endorsement's own Validate.
            endorsements.Add(endorsement);
        }

        /// <summary>
        /// A read-only collection of the dispenses.
        /// </summary>
        public ReadOnlyCollection<Dispense> dispenses
        {
            get
            {
                // Wraps the live list without copying it. It reflects later AddDispense and
                // DeleteLastDispense calls but cannot be modified through the wrapper.
                return _dispenses.AsReadOnly();
            }
        }
        /// <summary>
        /// An ArrayList of dispenses for use by COM users.
        /// </summary>
        public ArrayList dispensesArray
        {
            get
            {
                // A copy, like endorsementArray, so changes to it are not reflected in the item.
                return new ArrayList(_dispenses);
            }
        }

        /// <summary>
        /// Add a dispense to the item.
        /// </summary>
        /// <param name="dispense"></param>
        public void AddDispense(Dispense dispense)
        {
            // The dispense validates itself before it is stored. Any text returned by
            // errors.showAll makes this method throw with that text and leaves _dispenses
            // unchanged.
            dispense.Validate();
            string errs = dispense.errors.showAll();
            if (!string.IsNullOrEmpty(errs))
            {
                throw new Exception(errs);
            }
            // Parse also adds through this method, so one invalid dispense event in the XML throws
            // here and stops the dispenses after it from loading.
            _dispenses.Add(dispense);
        }

        /// <summary>
        /// Remove the most recent dispense record.
        /// </summary>
        public void DeleteLastDispense()
        {
            // Picks the dispense with the highest supplyNumber as the most recent. Because the
            // comparison is >=, ties go to the later position: supply numbers 1, 3, 3 remove the
            // third entry. maxValue starts at 0, so only a dispense whose supplyNumber is zero or
            // more can be picked.
            int iPos = -1;
            int deletePos = -1;
            int maxValue = 0;
            foreach (Dispense dispense in dispenses)
            {
                iPos++;
                // Trace for supply numbers 2, 1, 2: position 0 sets max 2, position 1 is skipped,
                // position 2 matches 2 again, so deletePos ends at 2.
                if (dispense.supplyNumber >= maxValue)
                {
                    maxValue = dispense.supplyNumber;
                    deletePos = iPos;
                }
            }
            // deletePos stays -1 when the list is empty or no supplyNumber is zero or more. That
            // case throws rather than doing nothing.
            if (deletePos >= 0)
            {
                _dispenses.RemoveAt(deletePos);
            }
            else
            {
                throw new Exception("There Is No Dispense Record To Delete.");
            }
        }

        // Constructors

        /// <summary>
        /// The default constructor.
        /// </summary>
        public PrescriptionItem()
        {
            // Gives every property a usable default, so a freshly built item can be filled in,
            // rendered and validated without null checks.
            SetUp();
        }

        /// <summary>
        /// Creates an instance of the object from an xml string containing a substanceAdministration.
        /// </summary>
        /// <param name="xDrug">A valid Prescription Item element.</param>
        public PrescriptionItem(XElement xDrug)
        {            
            // SetUp must run first, because Parse only overwrites values it finds and appends to
            // the endorsements and dispenses lists that SetUp creates.
            SetUp();
            this.commonParsing(xDrug);
            // Parse does not let exceptions escape. Problems collect in _parsingErrors and reach
            // callers through the next Validate call.
            Parse(xDrug);
        }

        // Private functions

        private void SetUp()
        {
            // Resets each property to its default. Some defaults matter later: the drug code
            // carries nullFlavor NA until a real code is set, and id gets a fresh GUID root on
            // each construction. prescriptionDate starts at DateTime.MinValue, which localValidate
            // reports as missing. useGenericName starts true and sequenceNumber starts at 1.
            administrationUnit = new Code();
            batchNo = string.Empty;
            barcode = string.Empty;
            brandSubstitutionOk = false;
            category = string.Empty;
            cancellationReason = string.Empty;
            code = new Code();
            code.nullFlavor = "NA";
            _dispenses = new List<Dispense>();
            doseFrequencyPerDay = 0;
            doseQuantity = 0;
            endorsements = new List<Endorsement>();
            extemporaneousDescription = string.Empty;
            id = new II { root = System.Guid.NewGuid().ToString() };
            itemStatus = ItemStatus.Active;
            longTermIndicator = false;
            originalSCID = string.Empty;
            patientInstructions = string.Empty;
            patientViewConsent = false;
            prescriber = new AssignedPerformer();
            prescriberNzRegistrationNo = string.Empty;
            prescriberProviderType = PrescribingProviderType.Doctor;
            prescribersComment = string.Empty;
            prescribingReason = string.Empty;
            prescriptionDate = DateTime.MinValue;
            privateItem = false;
            referred = false;
            repeatInterval = 0;
            repeatNumber = 0;
            routeCode = new Code();
            sequenceNumber = 1;
            supply = new Supply();
            supplyPeriod = string.Empty;
            unusualQuantity = false;
            useGenericName = true;
        }

        /// <summary>
        /// Reads a substanceAdministration element into the properties. Each section after the
        /// first block has its own try, so an unreadable area records a message in _parsingErrors
        /// and the remaining sections still run.
        /// </summary>
        private void Parse(XElement xPrescripItem)
        {
            try
            {
                // These reads sit directly in the outer try. Element returns null for a missing
                // child, so a missing id, text, effectiveTime, repeatNumber or doseQuantity
                // throws, skips every later section and is logged once as a General Parsing Error.
                id = new II(xPrescripItem.Element(ns + "id"));
                patientInstructions = xPrescripItem.Element(ns + "text").Value;
                // Element returns the first effectiveTime, which renderSingleItem writes as the
                // prescription date; the PIVL_TS one follows it.
                prescriptionDate = xPrescripItem.Element(ns + "effectiveTime").safeGetDate();
                repeatNumber = int.Parse(xPrescripItem.Element(ns + "repeatNumber").Attribute("value").Value);
                routeCode = new Code(xPrescripItem.Element(ns + "routeCode"));
                // Parsed with InvariantCulture so a value such as 2.5 reads the same under any
                // locale. Rendering writes the double through XAttribute, which formats it
                // invariantly.
                doseQuantity = double.Parse(xPrescripItem.Element(ns + "doseQuantity").Attribute("value").Value, CultureInfo.InvariantCulture);
                administrationUnit = new Code(xPrescripItem.Element(ns + "administrationUnitCode"));
                try
                {
                    // Only the effectiveTime whose xsi:type is PIVL_TS carries the frequency,
                    // taken from its period value: period value 3 gives doseFrequencyPerDay 3. If
                    // no such element exists the SetUp default of 0 remains.
                    var effectiveTimes = xPrescripItem.Elements(ns + "effectiveTime");
                    foreach (var xET in effectiveTimes)
                    {
                        if (xET.Attribute(xsi + "type").safeValue() == "PIVL_TS")
                        {
                            doseFrequencyPerDay = int.Parse(xET.Element(ns + "period").Attribute("value").Value);
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure here affects only the frequency; the sections below still run.
                    _parsingErrors.Add(ENTRY_NAME + "Unable to read the Drug Dose Frequency: " + e.Message);
                }
                try
                {
                    // A missing step anywhere in this chain throws, which leaves the nullFlavor NA
                    // code from SetUp in place and adds a parsing error.
                    XElement xCode = xPrescripItem.Element(ns + "consumable").Element(ns + "manufacturedProduct").Element(ns + "manufacturedMaterial").Element(ns + "code");
                    code = new Code(xCode);
                }
                catch
                {
                    _parsingErrors.Add(ENTRY_NAME + "Unable to read the Drug Code");
                }
                try
                {
                    XElement xPerformer = xPrescripItem.Element(ns + "performer");
                    // prescriber is replaced before the provider type is read. If Enum.Parse then
                    // fails, the new prescriber stays, prescriberProviderType stays at Doctor and
                    // the prescriber's own parsing errors are not copied.
                    prescriber = new AssignedPerformer(xPerformer);
                    if (prescriber.id2 != null)
                    {
                        // The reverse of renderSingleItem, which writes prescriberNzRegistrationNo
                        // into id2.extension.
                        prescriberNzRegistrationNo = prescriber.id2.extension;
                    }
                    // Enum.Parse needs originalText to name a PrescribingProviderType member
                    // exactly, which renderSingleItem ensures by writing the enum's ToString.
                    prescriberProviderType = (PrescribingProviderType)Enum.Parse(typeof(PrescribingProviderType), prescriber.code.originalText);
                    _parsingErrors.AddRange(prescriber.parsingErrors);
                }
                catch
                {
                    _parsingErrors.Add(ENTRY_NAME + "Unable to read the Prescriber");
                }
                try
                {
                    // supply (request)
                    var xSupply = xPrescripItem.Descendants(ns + "entryRelationship").Descendants(ns + "supply").Where(supp => supp.Attribute("moodCode").safeValue() == MOOD_CODE_REQUEST).Single();
                    // Single above throws when there is not exactly one request-mood supply, so
                    // zero or several land in the catch with the message of that exception.
                    supply.unit = xSupply.Element(ns + "quantity").Attribute("unit").Value.ToString();
                    // InvariantCulture matches how renderSupply writes the float through
                    // XAttribute.
                    supply.quantity = float.Parse(xSupply.Element(ns + "quantity").Attribute("value").Value.ToString(), CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    _parsingErrors.Add(ENTRY_NAME + "Unable to read the Supply: " + e.Message);
                }
                try
                {
                    // item status
                    var xItemStatus = xPrescripItem.Descendants(ns + "entryRelationship").Descendants(ns + "observation").Where(stat => stat.Element(ns + "code").Attribute("code").safeValue() == itemStatusCode.code && stat.Element(ns + "code").Attribute("codeSystem").safeValue() == "2.16.840.1.113883.6.96").Single();
                    // The observation was chosen by the SNOMED status code. Its value's code is
                    // parsed into ItemStatus, which round-trips because renderItemStatus writes
                    // itemStatus.ToString(), such as DispensingComplete, as that code.
                    Value itemStat = new Value(xItemStatus.Element(ns + "value"));
                    itemStatus = (ItemStatus)Enum.Parse(typeof(ItemStatus), itemStat.code);
                }
                catch (Exception e)
                {
                    _parsingErrors.Add(ENTRY_NAME + "Unable to read the Item Status: " + e.Message);
                }
                // Holds the displayName of the component being read, so a failure message names
                // the field, for example Unable to read the Repeat Interval.
                string ErrPurpose = String.Empty;
                try
                {
                    // Observation value codes: repeatInterval, privateItem
                    var xObservations = xPrescripItem.Descendants(ns + "entryRelationship").Descendants(ns + "organizer").Descendants(ns + "component").Descendants(ns + "observation").Where(stat => stat.Element(ns + "code").Attribute("code").safeValue().Length > 0);
                    // Only repeatInterval and privateItem are read from observations. An exception
                    // on any observation, such as an unparsable integer, ends the loop, so the
                    // observations after it are skipped too.
                    foreach (var xO in xObservations)
                    {
                        var erCode = xO.Element(ns + "code").Attribute("code").safeValue();
                        var erSystem = xO.Element(ns + "code").Attribute("codeSystem").safeValue();
                        ErrPurpose = xO.Element(ns + "code").Attribute("displayName").safeValue();
                        var erText = xO.Element(ns + "code").Element(ns + "originalText").safeValue();
                        Value value = new Value();
                        try
                        {
                            // If the value element cannot be read, the failure is swallowed and
                            // the empty Value created above is kept.
                            value = new Value(xO.Element(ns + "value"));
                        }
                        catch
                        {
                            // do nothing, element missing
                        }
                        // Both code and codeSystem must match, and the codeSystem is compared with
                        // a literal rather than with repeatIntervalCode.codeSystem.
                        if (erCode == repeatIntervalCode.code && erSystem == "2.16.840.1.113883.2.18.38") // RPTINT
                        {
                            // Parsed as a whole number of days, matching the INT value that
                            // renderComponentObs writes, for example 28.
                            repeatInterval = Int32.Parse(value.value);
                        }
                        else if (erCode == privateItemCode.code && erSystem == "2.16.840.1.113883.2.18.38") // PRVTIND
                        {
                            // bool.Parse accepts true or false in any letter case, so the
                            // lowercase text written for privateItem reads back.
                            privateItem = bool.Parse(value.value);
                        }
                    }
                }
                catch (Exception e)
                {
                    _parsingErrors.Add(ENTRY_NAME + "Unable to read the " + ErrPurpose + ": " + e.Message);
                }
                try
                {
                    // String value codes: batchNo, originalSCID, itemCategory, prescribersComment, prescribingReason, brandSubstitutionOk, unusualQuantity, barcode, patientViewConsent, extemporaneousDescription, referred, cancellationReason, useGenericName, longTermIndicator, supplyPeriod
                    var xActs = xPrescripItem.Descendants(ns + "entryRelationship").Descendants(ns + "organizer").Descendants(ns + "component").Descendants(ns + "act").Where(st => st.Element(ns + "code").Attribute("code").safeValue().Length > 0);
                    // Each act carries one text value. Acts whose code and codeSystem match no
                    // branch are passed over, including endorsement acts, whose code systems
                    // differ from every pair here. One failure stops the loop, so later acts are
                    // not read.
                    foreach (var xA in xActs)
                    {
                        var erCode = xA.Element(ns + "code").Attribute("code").safeValue();
                        var erSystem = xA.Element(ns + "code").Attribute("codeSystem").safeValue();
                        ErrPurpose = xA.Element(ns + "code").Attribute("displayName").safeValue();
                        var erText = xA.Element(ns + "code").Element(ns + "originalText").safeValue();
                        var value = string.Empty;
                        try
                        {
                            // Single throws on zero or several text descendants. The catch then
                            // leaves value empty, which keeps a string field blank but makes
                            // bool.Parse throw in the boolean branches.
                            value = xA.Descendants(ns + "text").Single().safeValue();
                        }
                        catch
                        {
                            // do nothing, element missing
                        }
                        if (erCode == batchNoCode.code && erSystem == "2.16.840.1.113883.2.18.40") // BTCH
                        {
                            batchNo = value;
                        }
                        else if (erCode == originalSCIDCode.code && erSystem == "2.16.840.1.113883.2.18.36") // ORIGSCID
                        {
                            originalSCID = value;
                        }
                        else if (erCode == itemCategoryCode.code && erSystem == "2.16.840.1.113883.2.18.38") // FCAT
                        {
                            category = value;
                        }
                        else if (erCode == prescribersCommentCode.code && erSystem == "2.16.840.1.113883.6.96") // 288790002
                        {
                            // A comment-coded act is taken only if its originalText is
                            // prescribersComment, matching the originalText set on
                            // prescribersCommentCode.
                            if (erText == "prescribersComment") { prescribersComment = value; }
                        }
                        else if (erCode == prescribingReasonCode.code && erSystem == "2.16.840.1.113883.2.18.38") // PRSON
                        {
                            prescribingReason = value;
                        }
                        else if (erCode == brandSubstitutionCode.code && erSystem == "2.16.840.1.113883.2.18.38") // BRDSUB
                        {
                            // Rendering writes booleans with ToString, giving True or False, which
                            // bool.Parse reads back regardless of case.
                            brandSubstitutionOk = bool.Parse(value);
                        }
                        else if (erCode == unusualQuantityCode.code && erSystem == "2.16.840.1.113883.2.18.38") // UNUSL
                        {
                            unusualQuantity = bool.Parse(value);
                        }
                        else if (erCode == barcodeCode.code && erSystem == "2.16.840.1.113883.2.18.38") // BRCD
                        {
                            barcode = value;
                        }
                        else if (erCode == patientViewConsentCode.code && erSystem == "2.16.840.1.113883.2.18.38") // PATVW
                        {
                            patientViewConsent = bool.Parse(value);
                        }
                        else if (erCode == extemporaneousCode.code && erSystem == "2.16.840.1.113883.2.18.38") // EXTEMP
                        {
                            extemporaneousDescription = value;
                        }
                        else if (erCode == referredCode.code && erSystem == "2.16.840.1.113883.2.18.38") // REFERRED
                        {
                            referred = bool.Parse(value);
                        }
                        else if (erCode == cancellationReasonCode.code && erSystem == "2.16.840.1.113883.2.18.38") // CHGRSON
                        {
                            cancellationReason = value;
                        }
                        else if (erCode == useGenericNameCode.code && erSystem == "2.16.840.1.113883.2.18.38") // USEGEN
                        {
                            useGenericName = bool.Parse(value);
                        }
                        else if (erCode == longTermIndicatorCode.code && erSystem == "2.16.840.1.113883.6.96") // 416239002
                        {
                            longTermIndicator = bool.Parse(value);
                        }
                        else if (erCode == supplyPeriodCode.code && erSystem == "2.16.840.1.113883.2.18.38") // SPLYPRD
                        {
                            supplyPeriod = value;
                        }
                    }
                }
                catch (Exception e)
                {
                    _parsingErrors.Add(ENTRY_NAME + "Unable to read the " + ErrPurpose + ": " + e.Message);
                }
                try
                {
                    // endorsements
                    string[] conditionList = { "2.16.840.1.113883.2.18.22", "2.16.840.1.113883.2.18.61", "2.16.840.1.113883.2.18.60" };
                    // Endorsement acts are first filtered by codeSystem against the three values
                    // in conditionList. They are then checked for the fixed id root and extension
                    // that endorsementID also holds.
                    var xEnds = xPrescripItem.Descendants(ns + "entryRelationship").Descendants(ns + "organizer").Descendants(ns + "component").Descendants(ns + "act");
                    xEnds = xEnds.Where(end => conditionList.Contains(end.Element(ns + "code").Attribute("codeSystem").safeValue()));
                    foreach (var xE in xEnds)
                    {
                        // An endorsement that throws while being read is dropped without a parsing
                        // error, and the others still load.
                        try
                        {
                            if (xE.Element(ns + "id").Attribute("root").safeValue() == "2.16.840.1.113883.2.18.38" &&
                            xE.Element(ns + "id").Attribute("extension").safeValue() == "DRUGENDORSE")
                            {
                                // a valid endorsement
                                Endorsement endorsement = new Endorsement();
                                // The act's text becomes the identifier, its effectiveTime becomes
                                // the expiry date and its code displayName becomes the type.
                                endorsement.identifier = xE.Element(ns + "text").safeValue();
                                endorsement.expiryDate =  xE.Element(ns + "effectiveTime").safeGetDate();
                                endorsement.type = xE.Element(ns + "code").Attribute("displayName").safeValue(); // meds/items
                                AddEndorsement(endorsement);
                            }
                        }
                        catch { } // ignore this endorsement
                    }
                }
                catch (Exception e)
                {
                    _parsingErrors.Add(ENTRY_NAME + "Unable to read the Endorsements: " + e.Message);
                }
                try
                {
                    // dispenses
                    var disps = xPrescripItem.Descendants(ns + "entryRelationship").Descendants(ns + "supply").Where(st => st.Attribute("moodCode").safeValue() == MOOD_CODE_EVENT);
                    // Every event-mood supply under an entryRelationship is a dispense, and each
                    // one goes through AddDispense. The first that fails validation throws and
                    // ends the loop, keeping the dispenses already added.
                    foreach (var disp in disps)
                    {
                        Dispense d = new Dispense(disp);
                        AddDispense(d);
                    }
                }
                catch (Exception e)
                {
                    // The failure is recorded only when the status says dispensing has happened.
                    // For any other status an unreadable dispense is dropped silently.
                    if (itemStatus == ItemStatus.DispensingComplete || itemStatus == ItemStatus.RepeatsRemaining)
                    {
                        _parsingErrors.Add(ENTRY_NAME + "Unable to read the Dispense Events: " + e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                _parsingErrors.Add(ENTRY_NAME + "General Parsing Error - " + e.Message);
            }
        }

        /// <summary>
        /// Builds the substanceAdministration element. Null results from the helpers and empty
        /// endorsement or dispense sequences add nothing, because XElement skips null content and
        /// flattens sequences. Child order follows the argument order, and Parse depends on the
        /// date effectiveTime coming before the PIVL_TS one.
        /// </summary>
        internal override XElement renderSingleItem()
        {
            //populate prescriber contact elements according to the 'prescriber' property
            if (!string.IsNullOrEmpty(prescriberNzRegistrationNo))
            {
                // When prescriberNzRegistrationNo is set, prescriber.id2 is replaced with it under
                // a fixed root; otherwise any existing id2 is kept. Rendering therefore changes
                // the prescriber object itself.
                prescriber.id2 = new II { root = "2.16.840.1.113883.2.18.41", extension = prescriberNzRegistrationNo };
            }
            // Overwritten on every render, with originalText set to the enum name such as Doctor.
            // Anything previously held in prescriber.code is not what gets written.
            prescriber.code = prescriberCode;
            prescriber.code.originalText = prescriberProviderType.ToString();
            // The date uses the 14-digit yyyyMMddHHmmss form, so a time of 9:05:30 ends in 090530
            // after the eight date digits. In the organizer, boolean components are always written
            // as True or False, except privateItem, which is lowercased. repeatInterval is written
            // even when it is 0, while string components appear only when non-empty.
            return new XElement(
                ns + "substanceAdministration",
                new XAttribute("classCode", CLASS_CODE),
                new XAttribute("moodCode", MOOD_CODE_REQUEST),
                new XElement(ns + "templateId", new XAttribute("root", SUBSTANCE_ADMINISTRATION_TEMPLATE)),
                getId(id),
                new XElement(ns + "text", patientInstructions),
                new XElement(ns + "effectiveTime", new XAttribute("value", prescriptionDate.ToString("yyyyMMddHHmmss"))),
                new XElement(ns + "effectiveTime", new XAttribute(xsi + "type", "PIVL_TS"),
                    new XElement(ns + "period", new XAttribute("value", doseFrequencyPerDay), new XAttribute("unit", "d"))
                    ),
                new XElement(ns + "repeatNumber", new XAttribute("value", repeatNumber)),
                routeCode.Render("routeCode"),
                    new XElement(ns + "doseQuantity", new XAttribute("value", doseQuantity), new XAttribute("unit", "u")),
                renderAdministrationUnit(),
                new XElement(ns + "consumable",
                    new XElement(ns + "manufacturedProduct",
                        new XElement(ns + "manufacturedMaterial",
                            code.RenderDrugCode("")
                        )
                    )
                ),
                prescriber.Render(ns),
                renderSupply(),
                renderItemStatus(),
                // mandatory organizer for prescription item
                new XElement(ns + "entryRelationship", new XAttribute("typeCode", "COMP"),
                    new XElement(ns + "organizer",
                        new XAttribute("classCode", ORGANIZER_CLASS_CODE), new XAttribute("moodCode", MOOD_CODE_EVENT),
                        new XElement(ns + "templateId", new XAttribute("root", ORGANIZER_TEMPLATE_ID)),
                        OrganizerCode.Render(), new XElement(ns + "statusCode", new XAttribute("code", ORGANIZER_STATUS_CODE)),
                        renderComponentAct(batchNoCode, batchNo),
                        renderComponentAct(originalSCIDCode, originalSCID),
                        renderComponentAct(prescribingReasonCode, prescribingReason),
                        renderComponentAct(prescribersCommentCode, prescribersComment),
                        renderComponentAct(useGenericNameCode, useGenericName.ToString()),
                        renderComponentAct(brandSubstitutionCode, brandSubstitutionOk.ToString()),
                        renderComponentAct(unusualQuantityCode, unusualQuantity.ToString()),
                        renderComponentAct(barcodeCode, barcode),
                        renderComponentAct(itemCategoryCode, category),
                        renderComponentObs(repeatIntervalCode, repeatInterval.ToString(), "INT"),
                        renderComponentAct(patientViewConsentCode, patientViewConsent.ToString()),
                        renderComponentAct(extemporaneousCode, extemporaneousDescription),
                        renderComponentObs(privateItemCode, privateItem.ToString().ToLower(), "BL"),
                        renderComponentAct(longTermIndicatorCode, longTermIndicator.ToString()),
                        renderComponentAct(referredCode, referred.ToString()),
                        renderComponentAct(supplyPeriodCode, supplyPeriod),
                        renderComponentAct(cancellationReasonCode, cancellationReason),
                        endorsements.Select(end => end.Render(ns, EndorsementSource.PrescriptionItem))
                        )),
                dispenses.Select(disp => disp.Render(ns))
            );
        }

        /// <summary>
        /// Returns null, so no administrationUnitCode element is written, when the unit has neither
        /// a code nor originalText.
        /// </summary>
        private XElement renderAdministrationUnit()
        {
            XElement admUnitCode = null;
            if (!string.IsNullOrEmpty(administrationUnit.code) || !string.IsNullOrEmpty(administrationUnit.originalText))
            {
                admUnitCode = administrationUnit.Render("administrationUnitCode");
            }
            return admUnitCode;
        }

        /// <summary>
        /// Writes the requested supply only when supply.present is set. Parse finds this element
        /// again by its request moodCode.
        /// </summary>
        private XElement renderSupply()
        {
            XElement result = null;
            if (supply.present)
            {
                result =
                    new XElement(ns + "entryRelationship",
                        new XAttribute("typeCode", "COMP"),
                        new XElement(ns + "supply", new XAttribute("classCode", "SPLY"), new XAttribute("moodCode", MOOD_CODE_REQUEST),
                            new XElement(ns + "quantity",
                                new XAttribute("value", supply.quantity),
                                new XAttribute("unit", supply.unit)
                            )));
            }
            return result;
        }

        /// <summary>
        /// Renders the status as an observation whose code is the fixed SNOMED status code. Its
        /// value is the enum name, such as Active, under a separate code system, and Parse reads
        /// that name back with Enum.Parse.
        /// </summary>
        private XElement renderItemStatus()
        {
            XElement result = null;
            if (itemStatusCode != null)
            {
                // Ensure the Item Status dotNet Enum is rendered as a UML Enum
                Code itemStat = new Code { code = itemStatus.ToString(), codeSystem = "2.16.840.1.113883.2.18.37.3", displayName = "prescription item status" };
                result = new XElement(ns + "entryRelationship", new XAttribute("typeCode", "COMP"),
                    new XElement(ns + "observation", new XAttribute("classCode", "OBS"), new XAttribute("moodCode", MOOD_CODE_EVENT),
                        itemStatusCode.Render(), // 26349005
                        itemStat.RenderAsValue() // both the enum and the text name
                        )
                    );
            }
            return result;
        }

        /// <summary>
        /// Returns null for null or empty text, so empty string properties leave no component. The
        /// text goes in a text element, which Parse reads back through Single.
        /// </summary>
        private XElement renderComponentAct(Code erCode, string erText)
        {
            XElement result = null;
            if (!string.IsNullOrEmpty(erText))
            {
                result =
                    new XElement(ns + "component",
                        new XElement(ns + "act", new XAttribute("classCode", "ACT"), new XAttribute("moodCode", MOOD_CODE_EVENT),
                            erCode.Render(), // eg brandSubstitutionCode
                            new XElement(ns + "text", erText)
                        )
                    );
            }
            return result;
        }

        /// <summary>
        /// Works like renderComponentAct but puts the value in an attribute of a value element with
        /// the given xsi:type. For example, INT with value 30 renders a 30-day repeat interval.
        /// </summary>
        private XElement renderComponentObs(Code erCode, string erValue, string xsiType)
        {
            XElement result = null;
            if (!string.IsNullOrEmpty(erValue))
            {
                result =
                    new XElement(ns + "component",
                        new XElement(ns + "observation", new XAttribute("classCode", "OBS"), new XAttribute("moodCode", MOOD_CODE_EVENT),
                            erCode.Render(), // eg repeatIntervalCode
                            new XElement(ns + "value", new XAttribute(xsi + "type", xsiType), new XAttribute("value", erValue))
                        )
                    );
            }
            return result;
        }

        /// <summary>
        /// Rebuilds _errors from scratch on each call, parse errors first and then the current
        /// checks, so repeated calls do not pile up duplicates.
        /// </summary>
        public override void Validate()
        {
            _errors.Clear();
            _errors.AddRange(_parsingErrors);
            _errors.AddRange(localValidate());
        }

        /// <summary>
        /// Returns the problems found without throwing, and an empty list means the item passed.
        /// The checks cover the drug code, the date, the prescriber, the supply, then each
        /// endorsement and each dispense.
        /// </summary>
        internal List<String> localValidate()
        {
            List<string> errs = new List<string>();
            if (code == null)
            {
                errs.Add(ENTRY_NAME + "Drug Code is missing.");
            }
            else
            {
                string ckV = code.checkValid;
                if (!string.IsNullOrEmpty(ckV))
                {
                    errs.Add(ENTRY_NAME + "Drug Code validity check failed: " + ckV);
                }
            }
            // DateTime.MinValue is the SetUp default, so an item whose date was never set or
            // parsed fails here.
            if (prescriptionDate == DateTime.MinValue)
            {
                errs.Add(ENTRY_NAME + "Prescription Date is missing.");
            }
            if (prescriber == null)
            {
                errs.Add(ENTRY_NAME + "Prescriber is missing");
            }
            else
            {
                if (String.IsNullOrEmpty(prescriber.name.fullName))
                {
                    errs.Add(ENTRY_NAME + "Prescriber Name is missing");
                }
                if (string.IsNullOrEmpty(prescriber.organisationName))
                {
                    errs.Add(ENTRY_NAME + "Prescriber Organisation Name is missing");
                }
            }
            // Zero and negative quantities both fail this check.
            if (supply.quantity <= 0)
            {
                errs.Add(ENTRY_NAME + "Supply Quantity must be greater than 0");
            }
            if (String.IsNullOrEmpty(supply.unit))
            {
                errs.Add(ENTRY_NAME + "Supply Unit missing");
            }
            foreach (var end in endorsements)
            {
                errs.AddRange(end.Validate(ENTRY_NAME));
            }
            foreach (var disp in dispenses)
            {
                // Each dispense is revalidated so that allErrors reflects its current state. A
                // pickup date is compared only when one is set, meaning later than MinValue, and a
                // pickup before the dispense date adds an error.
                disp.Validate();
                if (disp.pickupDate > DateTime.MinValue)
                {
                    if (disp.pickupDate < disp.dispenseDate)
                    {
                        errs.Add("Pickup Date cannot be earlier than Dispense Date.");
                    }
                }
                errs.AddRange(disp.allErrors);
            }
            return errs;
        }
    }
}
