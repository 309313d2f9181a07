/*
 * ReferralItem is a level 3 entry for an intended referral act, with fixed class and mood codes
 * and a template oid. The parsing constructor applies defaults and then lets commonParsing
 * overwrite them. renderSingleItem writes the act back out. Validate merges parsing errors with a
 * check on the code.
 */
using System;
using System.Xml.Linq;
using System.Collections.Generic;
using GP2GP;
using GP2GP.Utility;

namespace eDischarge
{
    public sealed class ReferralItem : Level3Entry
    {
        internal const String CLASS_CODE = "ACT";
        internal const String MOOD_CODE = "INT";
        internal const String ENTRY_TEMPLATE = "2.16.840.1.113883.2.18.7.3.10.1";
        internal const String ENTRY_NAME = "Referral Item: ";
        public ReferralItem() {
            SetUp();
        }
        /// <summary>
        /// Defaults are applied first, so elements missing from xEntry leave the GUID id, the
        /// not-applicable code and empty strings in place.
        /// </summary>
        public ReferralItem(XElement xEntry) {
            SetUp();
            commonParsing(xEntry);
            Parse(xEntry);
        }
        /// <summary>
        /// A fresh GUID root gives each unparsed referral its own id.
        /// </summary>
        private void SetUp() {
            code = new Code();
            code.nullFlavor = "NA";
            id = new II() { root = Guid.NewGuid().ToString()};
            startDate = string.Empty;
            endDate = string.Empty;
            description = string.Empty;
        }

        private void Parse(XElement xObservation) {
            try {
            } catch (Exception e) {
                _parsingErrors.Add(ENTRY_NAME + "General Parsing Error - " + e.Message);
            }
        }
        /// <summary>
        /// The element holds the templateId, id, code, text and effectiveTime; it carries no
        /// comment or entryRelationship children.
        /// </summary>
        internal override XElement renderSingleItem()
        {
            XElement element = new XElement(ns + "act",
                                new XAttribute("classCode", CLASS_CODE), new XAttribute("moodCode", MOOD_CODE),
                                    new XElement(ns + "templateId", new XAttribute("root", ENTRY_TEMPLATE)),
                                    getId(id),
                                    code.Render(),
                                    new XElement(ns + "text", description),
                                    getEffectiveTime(startDate, endDate)
            );
            return element;
        }
        /// <summary>
        /// Clearing first keeps repeated calls from duplicating messages. Parsing errors are listed
        /// before code errors.
        /// </summary>
        public override void Validate()
        {
            _errors.Clear();
            _errors.AddRange(_parsingErrors);
            _errors.AddRange(localValidate());
        }
        /// <summary>
        /// A null code is reported as missing. Otherwise any non-empty text from code.checkValid is
        /// appended to the message; a default code built in SetUp is checked like any other.
        /// </summary>
        internal List<String> localValidate() {
            List<String> localErrors = new List<string>();
            if (code == null) {
                localErrors.Add(ENTRY_NAME + "Code missing.");
            }
            else {
                String localCheckValid = code.checkValid;
                if (!String.IsNullOrEmpty(localCheckValid)) {
                    localErrors.Add(ENTRY_NAME + "Code validity check failed:" + localCheckValid);
                }
            }
            return localErrors;
        }
    }
}
