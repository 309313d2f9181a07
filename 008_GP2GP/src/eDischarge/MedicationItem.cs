/*
 * Wraps one medication entry so it can be read from and written to XML. The XElement constructor
 * applies the defaults in SetUp, then runs commonParsing, then Parse. Parse fills the code, name,
 * instructions, status, status comment, supply and close-control flag from nested elements. Each
 * Parse step has its own try block, so a missing or malformed part keeps its SetUp default. Only a
 * failure to read the code or the name is recorded in _parsingErrors. renderSingleItem writes the
 * fields back in the shapes Parse searches for, and Validate merges the parsing errors with checks
 * on code and description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GP2GP;
using GP2GP.Utility;

namespace eDischarge
{
    /// <summary>
    /// This class has been added for the GP2GP transfer project.
    /// This class is a wrapper object for medicationitem data.  It takes data from either
    /// the Home (H) or Discharge (D) medication items.
    /// </summary>
    public sealed class MedicationItem : Level3Entry
    {
        #region Static variables
        internal const string CLASS_CODE = "SBADM";
        /// <summary>
        /// Written as the moodCode of the rendered elements here. Parse also uses it to pick which
        /// supply element to read, so rendering and parsing select the same supply.
        /// </summary>
        internal const string MOOD_CODE = "EVN";
        internal const string ENTRY_TEMPLATE = "2.16.840.1.113883.2.18.7.3.11.1";
        /// <summary>
        /// Prefix of every parsing and validation message this class produces, e.g. "Medication
        /// Item: Code missing.".
        /// </summary>
        internal const string ENTRY_NAME = "Medication Item: ";
        #endregion

        #region Instance variables
        private bool _closeControl;
        private DrugStatus _status;
        private string _statusComment;
        private string _instructions;
        private Supply _supply;
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the <see cref="bool"/> value that indicates whether the 
        /// medication is a drug of concern or not.
        /// </summary>
        public bool closeControl
        {
            get { return _closeControl; }
            set { _closeControl = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="DrugStatus"/> that represents the drug status.
        /// </summary>
        public DrugStatus status
        {
            get { return _status; }
            set { _status = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="string"/> comment that accompanies the closecontrol flag.
        /// </summary>
        public string statusComment
        {
            get { return _statusComment; }
            set { _statusComment = value; }
        }

        /// <summary>
        /// Gets or sets the <see cref="string"/> detailing instructions on how to use this drug.
        /// </summary>
        public string instructions
        {
            get { return _instructions; }
            set { _instructions = value; }
        }

        /// <summary>
        /// Gets or sets a <see cref="Supply"/> object.
        /// </summary>
        public Supply supply
        {
            get { return _supply; }
            set { _supply = value; }
        }
        #endregion

        /// <summary>
        /// This is a standard HL7 structure and hence hard coded.
        /// </summary>
        internal Code closeControlCode = new Code { code = "CLOSE", codeSystem = "2.16.840.1.113883.2.18.22", displayName = "Close Control" };

        /// <summary>
        /// Defined by the R2 team to make SDS dependancies easier.
        /// </summary>
        internal Code statusCode = new Code { code = "DRUG_STATUS", codeSystem = "2.16.840.1.113883.2.18.22", displayName = "Drug Status" };

        /// <summary>
        /// Default constructor.  Sets the MedicationItem up with default values.
        /// </summary>
        public MedicationItem()
        {
            SetUp();
        }

        /// <summary>
        /// Constructor that takes a standard element node.
        /// </summary>
        /// <param name="xEntry"></param>
        public MedicationItem(XElement xEntry)
        {
            // SetUp must run before parsing. Parse only overwrites the fields it manages to read,
            // so any part missing from the XML keeps the default set here.
            SetUp();
            commonParsing(xEntry);
            this.Parse(xEntry);
        }

        private void SetUp()
        {
            code = new Code();
            // Each item starts with a freshly generated GUID string as its id root, so default
            // items get distinct ids.
            id = new GP2GP.Utility.II { root = System.Guid.NewGuid().ToString() };
            startDate = string.Empty;
            endDate = string.Empty;
            description = string.Empty;
            instructions = string.Empty;
            supply = new Supply();
            closeControl = false;
            // This status is used whenever the XML has no readable DRUG_STATUS act.
            status = DrugStatus.continued;
            statusComment = string.Empty;
        }

        private void Parse(XElement xDrug)
        {
            try
            {
                // Cleared before reading, so a missing name element leaves description empty.
                // localValidate then reports it, in addition to the parsing error recorded below.
                description = string.Empty;
                // A missing text element keeps the default instructions.
                try
                {
                    instructions = xDrug.Element(ns + "text").Value;
                }
                catch { }
                try
                {
                    // If any element on this path is missing, Element returns null and the next
                    // call throws. The catch records a parsing error, and code keeps the empty
                    // Code from SetUp.
                    XElement codeNode = xDrug.Element(ns + "consumable").Element(ns + "manufacturedProduct").Element(ns + "manufacturedMaterial").Element(ns + "code");
                    code = new Code(codeNode);
                }
                catch { _parsingErrors.Add(ENTRY_NAME + "Unable to read the Drug Code");}
                try
                {
                    XElement desc = xDrug.Element(ns + "consumable").Element(ns + "manufacturedProduct").Element(ns + "manufacturedMaterial").Element(ns + "name");
                    description = desc.Value;
                }
                catch { _parsingErrors.Add(ENTRY_NAME + "Unable to read the Drug Name");}
                try
                {
                    // Matches acts under entryRelationship elements whose code attribute equals
                    // statusCode.code, which is the shape renderStatus writes. The query runs
                    // lazily inside the foreach, so an act without a code element throws there and
                    // abandons the whole status step.
                    IEnumerable<XElement> diffResults = from myobs in xDrug.Descendants(ns + "entryRelationship").Descendants(ns + "act")
                                                        where myobs.Element(ns + "code").Attribute("code").Value == statusCode.code
                                                        select myobs;
                    foreach (XElement item in diffResults)
                    {
                        XElement node = item;
                        Code status = new Code(node.Element(ns + "entryRelationship").Element(ns + "observation").Element(ns + "code"));
                        // Prefers displayName and falls back to originalText. Enum.Parse is
                        // case-sensitive: "continued" parses, but "Continued" throws and leaves
                        // the status as it was. When several acts match, the last one parsed wins.
                        string value = string.IsNullOrEmpty(status.displayName) ? status.originalText : status.displayName;
                        this.status = (DrugStatus)Enum.Parse(typeof(DrugStatus),value);
                    }
                }
                catch
                {
                    // we ignore the status code as this is an referenceData item and realistically should not be mandatory for us.
                }

                try
                {
                    // Uses the same pattern as the status step: the value of the last observation
                    // whose code attribute equals the fixed value here becomes the status comment.
                    IEnumerable<XElement> diffResults = from myobs in xDrug.Descendants(ns + "entryRelationship").Descendants(ns + "observation")
                                                        where myobs.Element(ns + "code").Attribute("code").Value == "288790002"
                                                        select myobs;
                    foreach (XElement item in diffResults)
                    {
                        XElement node = item;
                        statusComment = node.Element(ns + "value").Value;
                    }
                }
                catch { }
                try
                {
                    // EVN and RQO may exist - use EVN
                    XElement supplyNode = xDrug.Descendants(ns + "entryRelationship").Descendants(ns + "supply").Where(supp => supp.Attribute("moodCode").safeValue() == MOOD_CODE).Single();
                    // unit is assigned before quantity is parsed. For example, a value of "2.5"
                    // makes Int32.Parse throw after unit has already changed, so quantity keeps
                    // its default.
                    supply.unit = supplyNode.Element(ns + "quantity").Attribute("unit").Value.ToString();
                    supply.quantity = Int32.Parse(supplyNode.Element(ns + "quantity").Attribute("value").Value.ToString());
                }
                catch { }
                try
                {
                    IEnumerable<XElement> diffResults = from myaction in xDrug.Descendants(ns + "entryRelationship").Descendants(ns + "act")
                                                        where myaction.Element(ns + "code").Attribute("code").Value == closeControlCode.code
                                                        select myaction;
                    foreach (XElement item in diffResults)
                    {
                        XElement node = item;
                        // The text is compared after ToUpper, so "True" or "true" gives true and
                        // anything else gives false. renderSingleItem writes "True" or "False" via
                        // bool.ToString, so the flag survives rendering and parsing again.
                        closeControl = (node.Element(ns + "text").Value.ToUpper()== "TRUE") ? true : false;
                    }
                }
                catch { }
            }
            catch(Exception ex)
            {
                // Any exception that escapes the per-step try blocks is recorded here instead of
                // being rethrown.
                _parsingErrors.Add(MedicationItem.ENTRY_NAME + "General Parsing Error - " + ex.Message);
            }
        }

        internal override XElement renderSingleItem()
        {
             // The XElement constructor skips null children, such as renderSupply's result when
             // there is no supply, so optional parts are simply left out of the output.
             XElement substanceAdministration = new XElement(ns + "substanceAdministration",
                    new XAttribute("classCode", CLASS_CODE),
                    new XAttribute("moodCode", MOOD_CODE),
                    new XElement(ns + "templateId", new XAttribute("root", ENTRY_TEMPLATE)),
                    getId(id),
                    new XElement(ns + "text", instructions),
                    getEffectiveTime(startDate, endDate),
                    new XElement(ns + "consumable",
                        new XElement(ns + "manufacturedProduct",
                            new XElement(ns + "manufacturedMaterial",
                                code.Render(""),
                                new XElement(ns + "name", description)))),
                     renderStatus(),
                     renderComment(statusComment),
                    renderSupply(),
                    renderER(closeControlCode, closeControl.ToString())
            );
            return substanceAdministration;
        }
        private XElement renderSupply()
        {
            XElement supply = null;
            // When present is false, the method returns null and no supply entryRelationship is
            // written.
            if (this.supply.present)
            {
                Code code = new Code {code = "codeForSupply", displayName = "Supply"};
                supply = new XElement(ns + "entryRelationship",new XAttribute("typeCode","COMP"),
                    new XElement(ns+"supply",
                        new XAttribute("classCode","SPLY"),
                        new XAttribute("moodCode",MOOD_CODE),
                        new XElement(ns+"quantity",
                            new XAttribute("value",this.supply.quantity),
                            new XAttribute("unit",this.supply.unit)
                        )
                    )
                );
            }

            return supply;
        }
        private XElement renderStatus()
        {
            XElement statusComponent = null;
            Code statusCode = new Code();
            // Maps each status to a fixed code. new and transient share one value, and so do
            // continued and current. A value not listed falls to default and keeps the code that
            // new Code() gave it.
            switch (status)
            {
                case DrugStatus.continued:
                    statusCode.code = "15240007";
                    break;
                case DrugStatus.changed:
                    statusCode.code = "182838006";
                    break;
                case DrugStatus.stopped:
                    statusCode.code = "182840001";
                    break;
                case DrugStatus.@new:
                    statusCode.code = "14803004";
                    break;
                case DrugStatus.transient:
                    statusCode.code = "14803004";
                    break;
                case DrugStatus.current:
                    statusCode.code = "15240007";
                    break;
                default:
                    break;
            }
            statusCode.codeSystem = "2.16.840.1.113883.6.96";
            // The enum name becomes displayName, which Parse reads back with Enum.Parse, so
            // rendering and then parsing restores the same status.
            statusCode.displayName = status.ToString();
            
            // The local statusCode hides the field, so this.statusCode is needed for the outer
            // act's DRUG_STATUS code that Parse matches on. The inner observation carries the
            // local, status-specific code.
            statusComponent = new XElement(ns + "entryRelationship", new XAttribute("typeCode", "COMP"),
                new XElement(ns + "act",
                    new XAttribute("classCode", "ACT"),
                    new XAttribute("moodCode", MOOD_CODE),
                    this.statusCode.Render(),
                    new XElement(ns + "entryRelationship", new XAttribute("typeCode", "COMP"),
                        new XElement(ns + "observation",
                            new XAttribute("classCode", "OBS"),
                            new XAttribute("moodCode", MOOD_CODE),
                            statusCode.Render()
                        )
                    )
                )
            );

            return statusComponent;
        }
        public override void Validate()
        {
            // Cleared first so repeated calls do not pile up duplicate messages. The parsing
            // errors stay in _parsingErrors and are copied in again on each call.
            _errors.Clear();
            // keep the parsing errors and append all the rest we find.
            _errors.AddRange(_parsingErrors);
            _errors.AddRange(localValidate());
        }

        internal List<string> localValidate()
        {
            List<string> myErrors = new List<string>();

            // A null code is reported on its own. Otherwise any non-empty text from checkValid is
            // appended after "Code validity check failed:".
            if (code == null)
            {
                myErrors.Add(ENTRY_NAME + "Code missing.");
            }
            else
            {
                string status = code.checkValid;
                if (!string.IsNullOrEmpty(status))
                {
                    myErrors.Add(ENTRY_NAME + "Code validity check failed:" + status);
                }
            }
            if (string.IsNullOrEmpty(this.description))
            {
                 myErrors.Add(ENTRY_NAME + "Name/Description missing.");
            }
            return myErrors;
        }
    }
}
