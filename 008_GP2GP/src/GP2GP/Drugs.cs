/*
 * Keeps the list of medication entries for a clinical document section. Entries arrive either
 * through AddDrug, which checks each drug first, or through Parse, which builds a Drug from each
 * HL7 v3 "entry" child without that check. Render joins two views of the same list into one
 * section through BaseRender: a readable table from getList and one entry element per drug from
 * getEntries. An empty list renders as null. Validate collects the base section errors, then each
 * drug's errors. Every constructor runs setup first, so the section code and template are always
 * present.
 */
namespace GP2GP
{
    using GP2GP.Utility;
    using MimeHandler;
    using System;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    public class Drugs:Section, IRender
    {
        /// <summary>
        /// Holds the element last given to Parse; stays null for objects built empty and filled
        /// through AddDrug.
        /// </summary>
        private XElement _XmlDrugs;

         /// <summary>
         /// Throws with the localValidate report text as the message when that text is non-empty,
         /// so a drug joins the list only after passing its own local checks.
         /// </summary>
         public void AddDrug(Drug drug)
        {
            string errmess = drug.localValidate().showAll();
            if (!string.IsNullOrEmpty(errmess))
            {
                throw new Exception(errmess);
            }

            _drugs.Add(drug);

        }//Method

        /// <summary>
        /// Wraps the live list rather than copying it, so later additions show through an earlier
        /// returned collection while callers still cannot add or remove.
        /// </summary>
        public ReadOnlyCollection<Drug> drugs
        {
            get
            {
               return  new ReadOnlyCollection<Drug>(_drugs);

            }

        }

        /// <summary>
        /// Builds a new non-generic copy on every call; changes to it never reach the internal
        /// list.
        /// </summary>
        public ArrayList drugArray
        {
            get
            {

                return new ArrayList(drugs);

            }

        }

        public XElement XmlDrugs { get { return this._XmlDrugs; } }

        private void setup()
        {
            sectionCode = new Code
            {
                code = "18605-6",
                displayName = "Medications Profile",
                codeSystem = "2.16.840.1.113883.6.1",
                codeSystemName = "LOINC STATIC"
            };
            templates.Add(new Template { oid = "2.16.840.1.113883.2.18.7.2.2" });
        }
        
            private List<Drug> _drugs = new List<Drug>();
 
        public Drugs()
        {
            setup();
            
        }//Method


        /// <summary>
        /// Appends to the existing list without clearing it. Each entry's substanceAdministration
        /// child goes to the Drug constructor together with clinicalDocument, and an entry lacking
        /// that child passes null. The namespace here is the fixed HL7 v3 urn, not the base ns
        /// field.
        /// </summary>
        public override void Parse(System.Xml.Linq.XElement xSection)
        {
           
            this._XmlDrugs = xSection;
            XNamespace Ns = (XNamespace)"urn:hl7-org:v3";
            Drug d;

            foreach (XElement e in xSection.Elements(Ns + "entry"))
            {
                d = new Drug(e.Element(Ns + "substanceAdministration"), clinicalDocument);

                _drugs.Add(d);

            }

        }//Method

        public Drugs(XElement xdrugs)
        {
            setup();
            // setup runs before Parse so the parsed drugs sit beside the fixed section code and
            // template.
            Parse(xdrugs);
        }

        /// <summary>
        /// Keys are the ids accepted by getSample.
        /// </summary>
        public override Dictionary<int, string> getSampleList()
        {
            return new Dictionary<int, string>()
            {
            
                {1,"Single Medication" }

            };
                
        }
        

        /// <summary>
        /// sampleId is not read: each call adds one more copy of the same sample drug to this
        /// instance, so repeated calls render a growing list, using the base ns field.
        /// </summary>
        public override XElement getSample(int sampleId)
        {

            Drug Med = new Drug ();
            Med.instructions = "Take 1 tab tds";
            Med.status = DrugStatus.changed;
            Med.code = new Code("frus","2.16.840.1.113883.2.18.6","Frusemide 40 mg");
            Med.doseQuantity = 1;
            Med.freq = 24;
            Med.statusReason = new Extra() {text="Dose lowered to improve fluid balance"};
            Med.longTermIndicator = new Extra() {text="No"};
            Med.specialAuthority = new Extra() {text="Dr. Sam Carter", startDate = DateTime.Now.AddYears(-1).ToString("yyyyMMdd")};
                 
            string sd, ed;

           
            sd = DateTime.Now.AddYears(-10).ToString("yyyyMMdd");
            ed = DateTime.Now.AddYears(-1).ToString("yyyyMMdd");
           
            // Goes through AddDrug, so the sample must pass localValidate or this call throws.
            AddDrug(Med);      

            return Render(ns);
        }//Method

        public override XElement Render(XNamespace ns)
        {
            // A null result lets the caller leave an empty medications section out of the
            // document.
            if (this._drugs.Count == 0)
            {
                return null;
            }
            else
            {
                voRender myVO = new voRender();
                
                myVO.text = getList(ns);
                myVO.title = "Medications Profile";
                myVO.entries = getEntries(ns);

                return BaseRender(myVO);
            }

        }//Method

        /// <summary>
        /// Rows follow startDate newest first, whatever the insertion order. Status text swaps
        /// underscores for hyphens, so an enum name like a_b shows as a-b.
        /// </summary>
        public XElement getList(XNamespace ns)
        {
            XElement list = new XElement
            (
              ns + "table",
                new XElement
                    (
                        ns + "thead",
                        new XElement
                        (
                            ns + "tr",
                            new XElement(ns + "th", "Drug"),
                            new XElement(ns + "th", "Qty/Freq"),
                            new XElement(ns + "th", "Route"),
                            new XElement(ns + "th", "Instructions"),
                            new XElement(ns + "th", "Status"),
                            new XElement(ns + "th", "Date(s)"),
                            new XElement(ns + "th", "Supply/Admin"),                   
                            new XElement(ns + "th", "Notes"),
                            new XElement(ns + "th", ""),
                            new XElement(ns + "th", "+")
                         )
                    ),
                new XElement
                    (
                        ns + "tbody",
                        from d in this._drugs
                        orderby d.startDate descending 
                        select new XElement(ns+"tr",
                                                new XElement(ns + "td", d.name + d.getDrugMixtureText()),
                                                new XElement(ns + "td", d.doseQuantityFrequencyText),
                                                new XElement(ns + "td", d.routeCode.getTextFromCode()),
                                                new XElement(ns + "td", d.instructions),
                                                new XElement(ns + "td", d.status.ToString().Replace("_","-")),
                                                new XElement(ns + "td", d.startDate.dateStartEndDisplayFormatter(d.endDate)),
                                                new XElement(ns + "td", d.getSupplyAdminText()),                                         
                                                new XElement(ns + "td", d.displayList()),
                                                new XElement(ns + "td", d.nvp.getText()),
                                                new XElement(ns + "td", d.getAttachmentText())                                        

                            )

                    )
            );

            return list;
        }

        /// <summary>
        /// The query is deferred, so drugs added after this call but before enumeration are
        /// included; rows keep insertion order, unlike the sorted table.
        /// </summary>
        public IEnumerable getEntries(XNamespace ns)
        {
            IEnumerable<XElement> entries =
                   from d in this._drugs
                   select new XElement(ns + "entry", d.renderSingleDrug());

            return entries;
        }

        public override void Validate()
        {
            // Clearing first drops errors from an earlier run, and base section errors come before
            // any drug errors.
            _errors.Clear();
            base.Validate();

            foreach (Drug entry in this._drugs)
            {
                entry.Validate();
                _errors.AddRange(entry.errors);
            }

        }




    }//Class

}//Namespace
