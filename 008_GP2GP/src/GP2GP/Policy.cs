/*
 * Models one policy held by a payer: an id whose extension is the policy number, a policy type
 * code, start and end dates, a coverage text, an optional parent policy number and a group of
 * name-value pairs. A policy is either built empty with defaults or read from a policy act, and
 * Render writes the act back in the same shape the parser reads. The back-reference to the owning
 * Payer is set only by Payer.addPolicy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GP2GP.Utility;

namespace GP2GP{
    /// <summary>
    /// This represents the HL7 Policy entry
    /// </summary>
    public class Policy : BodyBase{
        public Policy(){
            setup();
        }

        public Policy(XElement xPolicyAct){
            setup();
            var effectiveTime = xPolicyAct.Element(ns + "effectiveTime");
            startDate = getLowDate(effectiveTime);
            endDate = getHighDate(effectiveTime);

            // Overwrites the II created in setup, so the default root is replaced by whatever the
            // XML holds.
            _id = new II(xPolicyAct.Element(ns + "id"));
            _policyType = new Code(xPolicyAct.Element(ns + "code"));

            // Takes only the first observation carrying the NVP template, or an empty group when
            // there is none.
            nvp = NVPFactory.getNVP(xPolicyAct);

            // Single throws when no act, or more than one act, carries the coverage code, and the
            // empty catch then leaves coverage null. Descendants also reaches acts nested deeper
            // inside an entryRelationship.
            try{
                var cov = xPolicyAct
                    .Descendants(ns + "entryRelationship")
                    .Descendants(ns + "act")
                    .Where(ind => ind.safeElementAttributeValue(ns + "code", "code") == "288790002")
                    .Select(ind => ind.Element(ns + "text"))
                    .Single();
                coverage = cov.Value;
            }
            catch {}
            // Uses the same lookup for the parent policy number, which stays null when there is no
            // match or more than one.
            try {
                var ppNum = xPolicyAct
                    .Descendants(ns + "entryRelationship")
                    .Descendants(ns + "act")
                    .Where(ind => ind.safeElementAttributeValue(ns + "code", "code") == "2.16.840.1.113883.2.18.19")
                    .Select(ind => ind.Element(ns + "text"))
                    .Single();
                parentPolicyNumber = ppNum.Value;
            } catch {}
        }

        /// <summary>
        /// Set by Payer.addPolicy, and null for a policy that was never added to a payer.
        /// </summary>
        internal Payer _payer;

        public Payer payer{
            get { return _payer; }
        }

        private Code _policyType;

        private NVP _nvp = new NVP();
        public NVP nvp{
            get{ return _nvp; }
            set{ _nvp = value; }
        }

        private II _id
        {
            get;
            set;
        }

        public string startDate { get; set; }

        public string endDate { get; set; }

        public string coverage { get; set; }

        /// <summary>
        /// Reads and writes straight through to the id's extension, so setting it changes the id
        /// that Render emits.
        /// </summary>
        public string policyNumber
        {
            get { return _id.extension; }
            set { _id.extension = value; }
        }

        public string policyType
        {
            get { return _policyType.code; }
            set { _policyType.code = value; }
        }

        public string parentPolicyNumber { get; set; }

        private void setup(){
            // Defaults that the parsing constructor then replaces from the XML.
            _id = new II{root = "2.16.840.1.113883.2.18.19"};
            _policyType = new Code{codeSystem = "2.16.840.1.113883.2.18.33", nullFlavor = "NA"};
        }

        /// <summary>
        /// Only the policy number is checked; an empty list means Payer.addPolicy will accept the
        /// policy.
        /// </summary>
        internal List<string> localValidation()
        {
            List<string> errors = new List<string>();
            if (string.IsNullOrEmpty(policyNumber))
                errors.Add("Policy Number is required");

            return errors;
        }

        /// <summary>
        /// Creates an XML representation of a Policy according to the HL7 spec.
        /// </summary>
        /// <returns></returns>
        public XElement Render(){
            // The child order fixes the output: id, type, effective time, coverage, parent policy,
            // then NVP. Helpers that return null add nothing, because LINQ to XML ignores null
            // content.
            return new XElement(ns + "act",
                new XAttribute("classCode", "ACT"),
                new XAttribute("moodCode", "DEF"),
                _id.Render(),
                _policyType.Render(),
                getEffectiveTime(startDate, endDate),
                RenderPolicyCoverage(),
                RenderParentPolicy(),
                nvp.Render()
            );
        }

        private XElement RenderPolicyCoverage()
        {
            XElement value = null;
            // Always emitted, even when coverage is null, with the same code the parsing
            // constructor searches for.
            value = new XElement(ns + "entryRelationship",
                    new XAttribute("typeCode", "COMP"),
                    new XElement(ns + "act",
                        new XAttribute("classCode", "ACT"),
                        new XAttribute("moodCode", "EVN"),
                        new Code
                            {
                                code = "288790002",
                                codeSystem = "2.16.840.1.113883.6.96",
                                displayName = "coverage"
                            }.Render(),
                        new XElement(ns + "text", coverage)
                    )
                );
            return value;
        }
        private XElement RenderParentPolicy()
        {
            XElement value = null;
            // Written only when a parent number is set; otherwise null is returned and no element
            // appears.
            if (!string.IsNullOrEmpty(parentPolicyNumber))
            {
                value = new XElement(ns + "entryRelationship",
                new XAttribute("typeCode", "COMP"),
                new XElement(ns + "act",
                    new XAttribute("classCode", "ACT"),
                    new XAttribute("moodCode", "EVN"),
                    new Code
                        {
                            code = "2.16.840.1.113883.2.18.19",
                            displayName = "parent policy number"
                        }.Render(),
                    new XElement(ns + "text", parentPolicyNumber)
                )
            );
            }
            return value;
        }
    }
}
