/*
 * Reads and writes one plan-of-care entry as an XML "act" element. Both constructors start from
 * the defaults set in SetUp. The XElement constructor then runs the shared commonParsing and this
 * class's Parse, which overwrite those defaults with whatever the element holds. Parse failures
 * are not thrown; they go into _parsingErrors, and Validate later merges them with the code check.
 * renderSingleItem writes the values back, and getMoodCode maps intendedUse the opposite way to
 * Parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GP2GP.Utility;

namespace eDischarge
{
    public sealed class PlanOfCareItem : Level3Entry
    {
        internal const string CLASS_CODE = "ACT";
        internal const string ENTRY_TEMPLATE = "2.16.840.1.113883.2.18.7.3.14.1";
        internal const string ENTRY_NAME = "Plan of Care Item: ";
        
        #region Properties
        public PlanUse intendedUse { get; set; }
        public string comment { get; set; }
        public ePrescribing.AssignedPerformer performedBy { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new plan of care item
        /// </summary>
        public PlanOfCareItem()
        {
            // Defaults are set here so that an item built in code can be rendered without
            // assigning every property first.
            SetUp();
        }
        /// <summary>
        /// Parses an already existing plan of care item
        /// </summary>
        /// <param name="xEntry">An xml element containing the plan of care item</param>
        public PlanOfCareItem(XElement xEntry)
        {
            // SetUp runs before parsing so that any value the element lacks keeps its default
            // rather than staying null.
            SetUp();
            commonParsing(xEntry);
            Parse(xEntry);
        }
        private void SetUp()
        {
            code = new Code();
            // A new item's code holds no value, only the nullFlavor "NA".
            code.nullFlavor = "NA";
            
            // Each construction generates a fresh random GUID root, so two new items never share
            // an id.
            id = new II
            {
                root = Guid.NewGuid().ToString()
            };
            intendedUse = PlanUse.intent;
            startDate = String.Empty;
            endDate = String.Empty;
            description = String.Empty;
            performedBy = new ePrescribing.AssignedPerformer();
        }
        #endregion

        #region Parsing
        private void Parse(XElement xAct)
        {
            try
            {
                // A missing moodCode attribute makes .Value throw; the outer catch records this,
                // and the rest of the parse is skipped. An unrecognised mood code leaves
                // intendedUse at its SetUp default of intent.
                string moodCode = xAct.Attribute("moodCode").Value;
                if (moodCode == "APT") { intendedUse = PlanUse.appointment; }
                else if (moodCode == "INT") { intendedUse = PlanUse.intent; }
                else if (moodCode == "RQO") { intendedUse = PlanUse.request; }

                description = xAct.Element(ns + "text").Value;

                performedBy = new ePrescribing.AssignedPerformer(xAct.Element(ns + "performer"));

                try
                {
                    // The inner try keeps a malformed comment observation from discarding the
                    // values already parsed. Where is lazy, so an observation with no code element
                    // throws during the foreach, which is still inside this try.
                    IEnumerable<XElement> commentElement = xAct.Descendants(ns + "entryRelationship").Descendants(ns + "observation").Where(cmt => cmt.Element(ns + "code").Attribute("code").Value == "288790002");
                    foreach (XElement cmt in commentElement)
                    {
                        // When several observations match, each overwrites comment, so the last
                        // one wins.
                        comment = cmt.Element(ns + "value").Value;
                    }
                }
                catch { }
            }
            catch (Exception e)
            {
                _parsingErrors.Add(ENTRY_NAME + "General Parsing Error - " + e.Message);
            }
        }
        #endregion

        #region Render
        internal override XElement renderSingleItem()
        {
            XElement entry = new XElement(ns + "act",
                new XAttribute("classCode", CLASS_CODE),
                new XAttribute("moodCode", getMoodCode()),
                new XElement(ns + "templateId", new XAttribute("root", ENTRY_TEMPLATE)),
                getId(id),
                code.Render(),
                new XElement(ns + "text", description),
                getEffectiveTime(startDate, endDate),
                performedBy.Render(ns),
                renderComment(comment)
                );
            return entry;
        }
        private string getMoodCode()
        {
            string result = string.Empty;
            // Mirrors the mapping in Parse; any PlanUse value not listed here gives an empty
            // moodCode attribute.
            if (intendedUse == PlanUse.appointment) { result = "APT"; }
            else if (intendedUse == PlanUse.intent) { result = "INT"; }
            else if (intendedUse == PlanUse.request) { result = "RQO"; }
            return result;
        }
        #endregion

        #region Validate
        /// <summary>
        /// Validates this plan of care item against the GP2GP specification and adds all found errors to the errors collection
        /// </summary>
        public override void Validate()
        {
            // Clearing first keeps repeated Validate calls from piling up the same messages.
            _errors.Clear();
            _errors.AddRange(_parsingErrors);
            _errors.AddRange(localValidate());
        }

        internal List<string> localValidate()
        {
            List<string> error = new List<string>();
            // SetUp always assigns code, so this branch fires only if code was later set to null.
            if (code == null) { error.Add(ENTRY_NAME + "Code missing."); }
            else
            {
                // checkValid returns the code's problems as text; an empty or null string means no
                // problems.
                string cErrors = code.checkValid;
                if (!string.IsNullOrEmpty(cErrors))
                { error.Add(ENTRY_NAME + "Code validity check failed:" + cErrors); }
            }
            return error;
        }
        #endregion
    }
}
