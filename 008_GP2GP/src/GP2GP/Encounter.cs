/*
 * Represents a clinical encounter that is either built in code or parsed from an XML encounter
 * element, and is written back to the same XML shape by Render. The parsing constructor reads the
 * code, the sequence reference, the effective time, optional base64 HTML notes, the ids,
 * performers, COV and LOC participants and one COND observation. It takes the note text from a
 * caller-supplied dictionary keyed by that sequence reference. Direct text and structured note
 * sections are mutually exclusive through checks in the text setter and addStructuredText. Parsing
 * problems collect in _parsingErrors, and Validate copies them into _errors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using GP2GP;
using GP2GP.Utility;

namespace GP2GP
{
    public class Encounter : Entry
    {
        /// <summary>
        /// Holds the entries attached to this encounter; AddPolicy strips Payer entries from it
        /// before adding the new payer.
        /// </summary>
        List<Entry> _entriesThisEncounter = new List<Entry>();
        Policy _policy;
        Payer _payer;
        /// <summary>
        /// Set only from a COV participant during parsing; the policy getter resolves it lazily and
        /// getPolicy renders it directly.
        /// </summary>
        string _policyNumber;
        internal StructuredNote _structuredNote = new StructuredNote();
        private string _text;

        public Policy policy
        {
            get
            {
                // The lookup goes through clinicalDocument, so that must be set before this getter
                // is used without a policy. A null result is not cached, so the lookup repeats on
                // every call.
                if (_policy == null)
                {
                    _policy = clinicalDocument.payers.getPolicyByNumber(_policyNumber);
                }
                return _policy;
            }
        }

        public void AddPolicy(Policy policy)
        {
            if (String.IsNullOrEmpty(policy.policyNumber)) throw new Exception("The policy must have a policy number");
            _policy = policy;
            _payer = policy.payer;
            // Iterates over a copy so that removing from the list does not break the enumeration;
            // the exact type comparison leaves subclasses of Payer in place.
            foreach (Entry entry in _entriesThisEncounter.ToList())
            {
                if (entry.GetType() == typeof(Payer))
                    _entriesThisEncounter.Remove(entry);
            }
            _entriesThisEncounter.Add(_payer);

        }

        internal void addEntry(Entry entry)
        {
            _entriesThisEncounter.Add(entry);

        }

        public ReadOnlyCollection<Entry> entriesThisEncounter
        {
            // Each call wraps the live list, so later additions show through an earlier wrapper.
            get { return new ReadOnlyCollection<Entry>(_entriesThisEncounter); }
        }

        public ArrayList entriesThisEncounterArray
        {
            // Unlike entriesThisEncounter, this is a snapshot copy that later additions do not
            // change.
            get { return new ArrayList(_entriesThisEncounter); }
        }

        public string date
        {
            // Alias for startDate, so the two always hold the same value.
            get { return startDate; }
            set { startDate = value; }
        }

        public string text
        {
            get
            {
                return _text;
            }
            set
            {
                // Only a non-empty value is refused, and only when the structured note already has
                // text; null or empty can always be assigned.
                if((!string.IsNullOrEmpty(value))&&(!string.IsNullOrEmpty(getStructuredNote.getText())))
                {
                    throw new Exception("Structured Text has already been entered for this Encounter.");
                }
                _text = value;
            }
        }

        public StructuredNote getStructuredNote
        {
            get
            {
                return _structuredNote;
            }
        }

        public string location { get; set; }
        public II locationId { get; set; }
        internal II internalId {
            get { return _internalId; }
        }

        public void addStructuredText(string key, string value)
        {
            // Mirrors the check in the text setter: an empty section value is still accepted after
            // direct text has been set.
            if((!string.IsNullOrEmpty(value))&&(!string.IsNullOrEmpty(text)))
            {
                throw new Exception("Text has already been entered directly for this Encounter.");
            }
            _structuredNote.addNoteSection(key, value);
        }

        internal string internalSequenceId { get; set; }
        public Code encounterType { get; set; }
        public Observation diagnosis
        {
            get { return _diagnosis; }
            set {
                // An Observation whose code is empty gets the ASSERTION code, so the default
                // diagnosis created in setUp always carries a code.
                if(string.IsNullOrEmpty(value.code.code))
                {
                    value.code = new Code { code="ASSERTION", codeSystem= "2.16.840.1.113883.5.4", displayName="Diagnosis" };
                }
                _diagnosis = value; }
        }
        List<Performer> _performers = new List<Performer>();

        public void addPerformer(Performer performer)
        {
            _performers.Add(performer);
        }

        public ReadOnlyCollection<Performer> performers
        {
            get { return new ReadOnlyCollection<Performer>(_performers); }
        }

        public ArrayList performersArray
        {
            get { return new ArrayList(_performers); }
        }

        public ArrayList drugsArray
        {
            get { return new ArrayList(_drugs); }
        }

        public ReadOnlyCollection<Drug> drugs
        {
            get { return new ReadOnlyCollection<Drug>(_drugs); }
        }

        List<Drug> _drugs = new List<Drug>();

        public string htmlNotes { get; set; }

        public void addDrug(Drug drug)
        {
            _drugs.Add(drug);
        }

        private Observation _diagnosis;

        private II _internalId;

        /// <summary>
        /// Both constructors call this first. In code-built encounters it supplies a random id, an
        /// internal id under the system root with a random extension, the template, an empty type
        /// and a default diagnosis. The parsing constructor overwrites most of these.
        /// </summary>
        public void setUp()
        {
            id = new II { root = Guid.NewGuid().ToString() };
            _internalId = new II { root = "2.16.840.1.113883.2.18.32", extension = Guid.NewGuid().ToString() };
            templates.Add(new Template { oid = "2.16.840.1.113883.2.18.7.2.1.1" });
            encounterType = new Code();
            diagnosis = new Observation();
        }

        public Encounter()
        {
            setUp();
        }
        public Encounter(XElement xEncounter, Dictionary<string, object> notes, ClinicalDocument clinDoc)
        {
            setUp();
            clinicalDocument = clinDoc;
            commonParsing(xEncounter);

            XElement xEncType = xEncounter.Element(ns + "code");
            code = new Code(xEncType);
            encounterType = code;

            // Nothing catches a missing code, originalText or reference element here, so the
            // exception leaves the constructor. The reference value becomes the key for the notes
            // dictionary.
            string internalId = xEncType.Element(ns + "originalText").Element(ns + "reference").Attribute("value").Value;
            this.internalSequenceId = internalId;
            startDate = getLowDate(xEncounter.Element(ns + "effectiveTime"));
            endDate = getHighDate(xEncounter.Element(ns + "effectiveTime"));
            string html;
            // The HTML notes are optional: a missing translation element or invalid base64 both
            // fall into the catch and leave an empty string.
            try
            {
                html = xEncType.Element(ns + "translation").Element(ns + "originalText").Value;
                byte[] data = Convert.FromBase64String(html);
                htmlNotes = System.Text.Encoding.UTF8.GetString(data);

            }
            catch
            {
                this.htmlNotes = string.Empty;
            }
            // The indexer throws if the key is absent. A StructuredNote supplies both the text and
            // the note sections; any other object supplies its ToString. Assigning the fields
            // directly skips the exclusivity check in the text setter.
            object fetchedNote = notes[internalId];
            if (fetchedNote is StructuredNote)
            {
                _text = (fetchedNote as StructuredNote).getText();
                _structuredNote = (fetchedNote as StructuredNote);
            }
            else
            {
                _text = fetchedNote.ToString();
            }

            // Discards the internal id made by setUp so that the null check below can detect XML
            // that lacks an id under the system root.
            _internalId = null;

            // An id under the system root becomes the internal id; any other id replaces id, so
            // the last one wins and the setUp value stays if there is none.
            foreach (XElement xId in xEncounter.Elements(ns + "id"))
            {
                if (xId.Attribute("root").Value == "2.16.840.1.113883.2.18.32")
                {
                    _internalId = new II(xId);
                }
                else
                {
                    id = new II(xId);
                }
            }

            if (this.internalId == null)
            {
                _parsingErrors.Add("Unable to locate the system assigned Id for an encounter");
            }

            // Descendants matches performer elements at any depth below the encounter, not only
            // direct children.
            IEnumerable<XElement> xPerformers =
                                from p in xEncounter.Descendants(ns + "performer")
                                select p;

            try
            {
                // A failure stops the loop; performers parsed before it are kept, and one error
                // message is recorded.
                foreach (XElement xPerformer in xPerformers.ToList())
                {
                    _performers.Add(new Performer(xPerformer));
                }
            }
            catch (Exception ex)
            {
                _parsingErrors.Add("Error parsing performer " + ex.Message);
            }


            IEnumerable<XElement> xParticipants =
                                from p in xEncounter.Descendants(ns + "participant")
                                select p;

            foreach (XElement xParticipant in xParticipants)
            {

                // A participant without a typeCode attribute throws here, outside any try.
                string typeCode = xParticipant.Attribute("typeCode").Value;

                switch (typeCode)
                {
                    case "COV":
                        try
                        {
                            // The policy number is the root attribute of the participant role's
                            // id.
                            _policyNumber = xParticipant.Element(ns + "participantRole").Element(ns + "id").Attribute("root").Value;
                        }
                        catch (Exception ex)
                        {
                            _parsingErrors.Add("Error getting the ACC number of the encounter " + ex.Message);
                        }
                        break;
                        
                    case "LOC":
                        try
                        {
                            location = xParticipant.Element(ns + "participantRole").Element(ns + "playingEntity").Element(ns + "name").Value;
                            locationId = new II(xParticipant.Element(ns + "participantRole").Element(ns + "id"));
                        }
                        catch (Exception ex)
                        {
                            _parsingErrors.Add("Error getting the location of the encounter " + ex.Message);
                        }
                        break;
                    default:
                        _parsingErrors.Add("There is a participant with an unknown typeCode(" + typeCode + ")");
                        break;
                }


                
            }
            // An observation without a classCode attribute makes this query throw.
            XElement[] xConditions = (from x in xEncounter.Descendants(ns + "observation")
                                        where (x.Attribute("classCode").Value == "COND")
                                        select x).ToArray();

            // Only exactly one COND observation replaces the default diagnosis; with zero or
            // several, the setUp default remains.
            if(xConditions.Count() == 1)
            {
                diagnosis = new Observation(xConditions.First());
            }
        }


        public XElement Render()
        {



            // The child order here fixes the element order of the output. Helpers that return null
            // add no child, while the location participant is always written, even when location
            // and locationId are unset.
            XElement output = new XElement(ns + "encounter",
                                            new XAttribute("classCode", "ENC"),
                                            new XAttribute("moodCode", "EVN"),
                                            from t in templates
                                            select getTemplateElement(t),
                                            getId(this.internalId),
                                            getId(id),
                                            getEncounterTypeAndReference(),
                                            getEffectiveTime(startDate, endDate),
                                            from performer in performers
                                            select performer.Render(),
                                            getLocation(location, locationId),
                                            getPolicy(),
                                            getDiagnosis(),
                                            from s in commonRendering()
                                            select s
                                            );
            return output;

        }

        XElement getEncounterTypeAndReference()
        {
            // For the local code system, a missing code throws and the display name falls back to
            // the code.
            if (encounterType.codeSystem == "2.16.840.1.113883.2.18.18")
            {
                if (String.IsNullOrEmpty(encounterType.code)) throw new Exception("Missing an Encounter Code");
                if (String.IsNullOrEmpty(encounterType.displayName)) { encounterType.displayName = encounterType.code; }
            }

            // This overwrites the display name, including any fallback set just above.
            encounterType.displayName = encounterType.getTextFromCode();

            XAttribute xCode = String.IsNullOrEmpty(encounterType.code) ? null : new XAttribute("code", Code.RenderCodeValue(encounterType.code));

            // Written as the local code system whenever a code exists, whatever
            // encounterType.codeSystem holds.
            XAttribute xCodeSystem = String.IsNullOrEmpty(encounterType.code) ? null : new XAttribute("codeSystem", "2.16.840.1.113883.2.18.18");
            XAttribute xDisplayName = String.IsNullOrEmpty(encounterType.displayName) ? null : new XAttribute("displayName", encounterType.displayName);

            // The HTML branch writes the base64 translation that the parsing constructor reads
            // back, so the two must stay in step.
            if (string.IsNullOrEmpty(htmlNotes))
            {
                return new XElement(ns + "code",
                              xCode,
                              xCodeSystem,
                              xDisplayName,
                              new XElement(ns + "originalText",
                                  new XElement(ns + "reference",
                                      new XAttribute("value", internalSequenceId))));
            }
            else
            {
                byte[] data = System.Text.Encoding.UTF8.GetBytes(htmlNotes);
                string base64data = System.Convert.ToBase64String(data); 

                return new XElement(ns + "code",
                            xCode,
                            xCodeSystem,
                            xDisplayName,
                             new XElement(ns + "originalText",
                                    new XElement(ns + "reference",
                                        new XAttribute("value", internalSequenceId))),
                             new XElement(ns + "translation",
                                new XAttribute("code", "text/html"),
                                new XAttribute("displayName", "BASE64"),
                                    new XElement(ns + "originalText", base64data)));
            }
        }

        private XElement getLocation(string location, II Id)
        {
            XElement xLocation = new XElement(ns + "participant",
                                    new XAttribute("typeCode", "LOC"),
                                        new XElement(ns + "participantRole",
                                            new XAttribute("classCode", "SDLOC"),
                                            getId(Id),
                                            new XElement(ns + "playingEntity",
                                                new XAttribute("classCode", "PLC"),
                                                new XElement(ns + "name", location))));
            return xLocation;
        }


        private XElement getPolicy()
        {
            // Reads the field rather than the property; a policy known only by number is rendered
            // from that number without resolving it.
            if (_policy == null && String.IsNullOrEmpty(_policyNumber)) return null;
            // A resolved or added policy takes precedence over the parsed number.
            string policyNumber = _policy != null ? _policy.policyNumber : _policyNumber;
            XElement xLocation = new XElement(ns + "participant",
                                        new XAttribute("typeCode", "COV"),
                                            new XElement(ns + "participantRole",
                                                new XElement(ns + "id",
                                                    new XAttribute("root", policyNumber)),
                                                new XElement(ns + "code",
                                                    new XAttribute("nullFlavor", "NA"))));

            return xLocation;
        }
       

        private XElement getDiagnosis()
        {
            // The diagnosis is wrapped as a RSON entryRelationship holding a COND observation, the
            // same classCode the parsing constructor looks for.
            if (diagnosis == null) return null;
            XElement xLocation = new XElement(ns + "entryRelationship",
                                    new XAttribute("typeCode", "RSON"),
                                    new XElement(ns + "observation",
                                            new XAttribute("classCode", "COND"),
                                            new XAttribute("moodCode", "EVN"),
                                            new XElement(ns + "code").safeGetCode(diagnosis.code),
                                            diagnosis.value.Render()));
            return xLocation;
        }

        public override void Validate()
        {
            // Clearing first keeps repeated calls from duplicating messages; only parsing errors
            // are reported.
            _errors.Clear();
            _errors.AddRange(_parsingErrors);
        }
    }
}
