/*
 * Models one payer entry: an organisation plus the policies it holds. A payer is either built
 * empty with defaults or read from an act element, and RenderEntry writes it back out as an act.
 * Both constructors run setUp first, so a parsed payer keeps the default template and code, but
 * its id and organisation are then replaced from the XML. Every policy goes through addPolicy,
 * which rejects a policy with no policy number and points it back at this payer. As a result, the
 * parsing constructor throws if any REFR policy lacks a number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GP2GP.Utility;
using System.Collections.ObjectModel;

namespace GP2GP{
    /// <summary>
    /// This represents the HL7 Payer entry
    /// </summary>
    public class Payer : Entry{

        /// <summary>
        /// Internal so that Payers can walk the policies directly when building its table; outside
        /// code sees only the read-only wrapper below.
        /// </summary>
        internal List<Policy> _policies = new List<Policy>();

        private Code code;
        public AssignedEntity organisation { get; set; }

        public ReadOnlyCollection<Policy> policies{
            // Each call returns a new wrapper over the live list, so callers cannot add to it but
            // later addPolicy calls still show through.
            get { return new ReadOnlyCollection<Policy>(_policies); }
        }

        public void addPolicy(Policy policy){
            if (policy.localValidation().Count > 0)
            {
                throw new Exception(policy.localValidation().showAll());
            }
            policy._payer = this;
            _policies.Add(policy);
        }

        public Payer(){
            setUp();
        }

        public Payer(XElement xpayer, ClinicalDocument clinDoc){
            setUp();

            clinicalDocument = clinDoc;

            commonParsing(xpayer);
            getTemplates(xpayer);

            // Replaces the GUID-based id that setUp generated.
            id = new II(xpayer.Element(ns + "id"));
            try
            {
                organisation = new AssignedEntity(xpayer.Element(ns + "performer").Element(ns + "assignedEntity"));
            }catch{_parsingErrors.Add("Payer: error parsing organisation");}

            // Only REFR relationships are read as policies, which matches the typeCode RenderEntry
            // writes, so a rendered payer parses back into the same policies.
            var pols = xpayer.Elements(ns + "entryRelationship").Where(p => p.Attribute("typeCode").Value == "REFR");

            foreach (var pol in pols){
                addPolicy(new Policy(pol.Element(ns + "act")));
            }
        }

        private void setUp(){
            organisation = new AssignedEntity();
            code = new Code { nullFlavor = "NA" };
            id = new II(System.Guid.NewGuid().ToString());

            templates.Add(new Template
                              {
                                  oid = "2.16.840.1.113883.2.18.7.2.8.1"
                              });

        }

        /// <summary>
        /// Returns a payer's XML representation as a HL7 entry
        /// </summary>
        /// <returns></returns>
        public XElement RenderEntry(){
            XElement xPayer = new XElement(ns + "act",
                new XAttribute("classCode", "ACT"),
                new XAttribute("moodCode", "DEF"),
                templates.Select(t => getTemplateElement(t)),
                id.Render(),
                new Code
                    {
                        code = "48768-6",
                        codeSystem = "2.16.840.1.113883.6.1",
                        displayName = "Payment sources"
                    }.Render(),
                new XElement(ns + "performer",
                    new XAttribute("typeCode", "PRF"),
                    organisation.Render()
                ),
                _policies.Cast<Policy>()
                    .Select(policy =>
                            new XElement(ns + "entryRelationship",
                                    new XAttribute("typeCode", "REFR"),
                                    policy.Render()
                                )
                        ),
                commonRendering().Select(s => s)
            );
            return xPayer;
        }

        public override void Validate(){
            // The list is rebuilt on each call, so validating twice does not duplicate the parsing
            // messages.
            _errors.Clear();
            _errors.AddRange(_parsingErrors);
        }
    }
}
