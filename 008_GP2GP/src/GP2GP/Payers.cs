/*
 * Holds the payers section of a clinical document: a list of Payer entries that can be filled by
 * hand or parsed from section XML. Parse builds each Payer from an entry's act and passes this
 * section's clinicalDocument along. Render hands BaseRender a readable table from getText and one
 * entry per payer from getEntries, and returns null when there are no payers. Both
 * getPolicyByNumber and the table reach through each payer into its policies.
 */
using GP2GP.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace GP2GP
{
    /// <summary>
    /// Payers is used to represent the HL7 Payers section
    /// </summary>
    public class Payers : Section{
        private List<Payer> _payers;

        private string _extraText;

        public Payers() {
            setup();
        }

        public Payers(XElement xpayer) {
            // setup must run before Parse, because Parse adds to the list that setup creates.
            setup();
            Parse(xpayer);
        }

        public string extraText{
            get { return _extraText; }
            set { _extraText = value; }
        }

        public ReadOnlyCollection<Payer> payers{
            get { return new ReadOnlyCollection<Payer>(_payers); }
        }

        public ArrayList payersArray{
            // A copy of the list, so changes made to it do not reach the section.
            get { return new ArrayList(_payers); }
        }

        public void AddPayer(Payer payer){
            // Unlike Payer.addPolicy, this performs no check on what is added.
            _payers.Add(payer);
        }

        /// <summary>
        /// Searches payers in insertion order, and each payer's policies in order, returning the
        /// first exact, case-sensitive match, or null when nothing matches or there are no payers.
        /// </summary>
        public Policy getPolicyByNumber(string policyNumber)
        {
            foreach (var payer in _payers)
            {
                foreach (var policy in payer.policies)
                {
                    if(policy.policyNumber == policyNumber)
                        return policy;
                }
            }
            return null;
        }
        public override void Parse(XElement xSection){
            // get payer entries
            Payer payer;
            foreach (var entry in xSection.Elements(ns + "entry")){
                payer = new Payer(entry.Element(ns + "act"), clinicalDocument);
                _payers.Add(payer);
                // Copies whatever errors the new payer reports at this point into the section's
                // errors.
                _errors.AddRange(payer.errors);
            }
        }

        private void setup(){
            _payers = new List<Payer>();
            // The same code that Payer.RenderEntry puts on each payer act.
            sectionCode = new Code
                              {
                                  code = "48768-6",
                                  displayName = "Payers",
                                  codeSystem = "2.16.840.1.113883.6.1",
                                  codeSystemName = "LOINC STATIC"
                              };
            templates.Add(new Template
            {
                oid = "2.16.840.1.113883.2.18.7.2.8"
            });
        }

        private IEnumerable getEntries(XNamespace ns){
            // Each payer becomes one entry element wrapping the act from RenderEntry.
            var entries = _payers.Select(pay => 
                    new XElement(ns + "entry", pay.RenderEntry())
                );
            return entries;
        }

        private XElement getText(){
            // The table has nine columns: the one with an empty header holds the combined
            // name-value pairs, and the '+' column holds the payer's attachment text. There is one
            // body row per payer-policy pair, so a payer with no policies gets no row; for
            // example, two payers holding 2 and 0 policies give two rows, both naming the first
            // payer's organisation.
            XElement text = new XElement(ns + "table",
                new XElement(ns + "thead", 
                    new XElement(ns + "tr",
                        new XElement(ns + "th", "Payer"),
                        new XElement(ns + "th", "Policy Type"),
                        new XElement(ns + "th", "Policy Number"),
                        new XElement(ns + "th", "Description"),
                        new XElement(ns + "th", "Start"),
                        new XElement(ns + "th", "End"),
                        new XElement(ns + "th", "Extends"),
                        new XElement(ns + "th", ""),
                        new XElement(ns + "th", "+")
                    )
                ),
                new XElement(ns + "tbody", 
                    _payers
                        .SelectMany(payer => payer._policies, (payer, policy) =>
                            new XElement(ns + "tr",
                                new XElement(ns + "td", payer.organisation.name),
                                new XElement(ns + "td", policy.policyType),
                                new XElement(ns + "td", policy.policyNumber),
                                new XElement(ns + "td", policy.coverage),
                                new XElement(ns + "td", policy.startDate.dateDisplayFormatter(string.Empty)),
                                new XElement(ns + "td", policy.endDate.dateDisplayFormatter(string.Empty)),
                                new XElement(ns + "td", policy.parentPolicyNumber),
                                new XElement(ns + "td", GetCombinedNvpText(payer, policy)),
                                new XElement(ns + "td", payer.getAttachmentText())
                            )
                        )
                )
            );
            return text;
        }

        public override XElement Render(XNamespace ns){
            // Returning null leaves the whole section out when there is nothing to show.
            if (_payers.Count == 0) return null;

            var renderClass = new voRender();
            renderClass.text = getText();
            renderClass.title = "Payers";
            renderClass.entries = getEntries(ns);
            renderClass.extraText = extraText;

            return BaseRender(renderClass);
        }

        /// <summary>
        /// Builds a throwaway NVP holding the payer's items first and then the policy's, without
        /// changing either source; for example, payer items A and B plus policy item C list as A,
        /// B, C. getText returns null when both sources are empty, so the table cell is left blank.
        /// </summary>
        private XElement GetCombinedNvpText(Payer payer, Policy policy)
        {
            var nvp = new NVP();

            foreach (var item in payer.nvp.items)
            {
                nvp.addItem(item);
            }

            foreach (var item in policy.nvp.items)
            {
                nvp.addItem(item);
            }


            return nvp.getText();
        }
    }
}
