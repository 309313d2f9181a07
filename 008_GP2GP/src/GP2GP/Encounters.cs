/*
 * Holds the encounters section of a clinical document. Parse first collects every narrative note
 * in the section text into _notes, both plain content and structured lists, keyed by their ID
 * attribute. It then builds each Encounter from its entry using that shared note cache. Encounters
 * can also be added in code through Add, which gives each one a sequence ID that avoids the parsed
 * note keys. Validate gathers parsing errors, base section checks and each encounter's own errors.
 * Render produces a narrative table sorted newest first plus one entry per encounter in list
 * order, or null when there are none.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Linq;
using GP2GP.Utility;
using System.Linq;
using System.Collections;

namespace GP2GP
{
    public class Encounters : Section
    {
        //---
        #region Visible Members

        //----------------------------------------

        public ReadOnlyCollection<Encounter> encounters
        {
            // Wraps the live list, so later additions show through the returned collection, but
            // callers cannot change it.
            get { return new ReadOnlyCollection<Encounter>(_encounters); }
        }

        //----------------------------------------

        public ArrayList encountersArray
        {
            // Copies the current items into a new ArrayList, so adding to or removing from the
            // copy leaves this section unchanged.
            get { return new ArrayList(_encounters); }
        }

        public Encounter getEncounterById(II id)
        {
            // Single throws when no encounter or more than one encounter has the extension, or
            // when id is null and there is an encounter to compare; each of these cases is
            // swallowed and the method returns null.
            try
            {
                Encounter encounter = _encounters.Single(e => e.internalId.extension == id.extension);
                return encounter;
            }
            catch { }
            return null;
        }


        //----------------------------------------

        public void AddEncounter(Encounter encounter)
        {
            Add(encounter);
        }


        //----------------------------------------

        public void Add(Encounter encounter)
        {
            _encounters.Add(encounter);
            // Make up an ID
            string id = "enc" + _encounters.Count.ToString();
            // The check is only against parsed note keys. With two encounters already held, the
            // new one makes the count 3 and gets "enc3", unless a note in the section text also
            // has ID "enc3", in which case a GUID is used instead.
            if (_notes.ContainsKey(id))
            {
                id = Guid.NewGuid().ToString();

            }
            encounter.internalSequenceId = id;
        }
        #endregion Visible members

        #region Setup

        private void setup()
        {
            // Section code and template are set once per instance; both constructors call setup
            // before any parsing.
            sectionCode = new Code()
            {
                code = "46240-8",
                displayName = "Encounters",
                codeSystem = "2.16.840.1.113883.6.1",
                codeSystemName = "LOINC STATIC"
            };

            templates.Add(new Template()
            {
                oid = "2.16.840.1.113883.2.18.7.2.1"
            });
        }
        #endregion Initialization


        //---
        #region Private Members
        private Dictionary<string, object> _notes = new Dictionary<string, object>();
        /// <summary>
        /// Note cache shared with every Encounter built in Parse: keys are ID attributes from the
        /// section text, values are either the content's string or a StructuredNote.
        /// </summary>
        private List<Encounter> _encounters = new List<Encounter>();
        #endregion

        //---
        #region Constructor
        public Encounters():base()
        {
            setup();
        }

        public override void Parse(XElement xSection)
        {
            try
            {
                // We need a proper cache of all the notes.
                // The Encounters object gets built before the Event objects (which contain the notes).
                // So we need to preload the notes.
                // The transit message always has all notes for an encounter before the encounter
                // so it lets us do it in a stream.
                XElement xtext = xSection.Element(ns + "text");
                // A missing text element makes xtext null and this query throws, which lands in
                // the outer catch before any encounter is read.
                IEnumerable<XElement> notes = from usn in xtext.Descendants(ns + "content")
                                              where usn.Attribute("ID") != null
                                              select usn;
                foreach (XElement xnote in notes)
                {
                    string id = xnote.Attribute("ID").Value;
                    // Dictionary.Add throws on a repeated ID, so a duplicate content ID ends the
                    // parse through the outer catch with no encounters loaded.
                    _notes.Add(id, xnote.Value);

                }

                // Structured notes are lists in the encounters
                IEnumerable<XElement> lists = from sn in xtext.Descendants(ns + "list")
                                              where sn.Attribute("ID") != null
                                              select sn;

                foreach (XElement xlist in lists)
                {
                    // We stack them all up against the note number
                    // should collide with nothing
                    // The StructuredNote constructor does the work.
                    string id = xlist.Attribute("ID").Value;
                    // A list whose ID matches a content ID already cached also throws here and
                    // stops the whole parse.
                    _notes.Add(id, new StructuredNote(xlist));
                }

                // NOw that we have all the notes, run through the actual encounters and interpret them
                // This order should always preserve note creation order
                // We are doing in a loop because we want to make sure that one bad encounter
                // does not wreck the whole import
                foreach (XElement xe in xSection.Elements(ns + "entry"))
                {
                    try
                    {
                        XElement xenc = xe.Element(ns + "encounter");
                        // Each encounter receives the full note cache, which is why all notes must
                        // be loaded before this loop.
                        var encounter = new Encounter(xenc, _notes, clinicalDocument);
                        // Parsed encounters go straight into the list rather than through Add, so
                        // no "enc" sequence ID is assigned to them here.
                        _encounters.Add(encounter);
                    }
                    catch (Exception ex)
                    {
                        // Only this entry is lost; the loop moves on to the next entry.
                        _parsingErrors.Add("Encounter Parsing error:" + ex.Message);
                    }
                }
                }
            catch (Exception e)
            {
                // A failure outside a single encounter ends the parse, and encounters added before it
                // are kept; the message is shown by Validate.
                _parsingErrors.Add("Encounter Parsing error:" + e.Message);
            }
            }

        /// <summary>
        /// If we have been given and XML element, we need to use it otherwise
        /// we just constructor the objects
        /// </summary>
        /// <param name="xencounters"></param>
        public Encounters(XElement xencounters)
        {
            setup();
            // Parse records failures in _parsingErrors instead of letting them escape, so
            // construction succeeds even on a bad section; Validate is what surfaces the messages.
            Parse(xencounters);
        }

        #endregion

        public override Dictionary<int, string> getSampleList()
        {
            var dic = new Dictionary<int, string>()
            {
                { 1, "Basic Sample" }
            };
            return dic;
        }

        #region Validate
        public override void Validate()
        {
            // _errors is rebuilt from scratch on each call, starting with the messages kept from
            // Parse, so repeated calls start from the same base.
            _errors.Clear();
            _errors.AddRange(_parsingErrors);
            base.Validate();

            foreach (Encounter enc in _encounters)
            {
                enc.Validate();
                // Each encounter is validated before its errors are read, so the collected list
                // reflects the encounter's current state.
                errors.AddRange(enc.errors);
            }
        }
        #endregion


        #region Render
        public override XElement Render(XNamespace ns)
        {
            // An empty section renders nothing rather than an empty table.
            if (_encounters.Count == 0)
                return null;

            var v = new voRender();
            v.text = getList(ns);
            v.title = "Encounters";
            v.entries = getEntries(ns);
            return base.BaseRender(v);
        }

        private XElement getList(XNamespace ns)
        {
            // Four columns: the unnamed third holds each encounter's name-value pair text and "+"
            // holds its attachment text.
            var xlist = new XElement(ns + "table",
                new XElement(ns + "thead",
                    new XElement(ns + "tr",
                        new XElement(ns + "th", "Basic Details"),
                        new XElement(ns + "th", "Notes"),
                        new XElement(ns + "th", ""),
                        new XElement(ns + "th", "+")
                        )
                    ),
                new XElement(ns + "tbody",
                from enc in _encounters.OrderByDescending(d => d.startDate)
                select new XElement(ns + "tr",
                    new XElement(ns + "td", getBasicDetails(enc)),
                    new XElement(ns + "td", getNotes(enc)),
                    new XElement(ns + "td", enc.nvp.getText()),
                    new XElement(ns + "td", enc.getAttachmentText()))
                    )
                    );
            return xlist;
        }

        private XElement getContent(Encounter enc)
        {
           // Returns plain content when there is no structured note, otherwise the structured
           // note's own rendering; both are tagged with the encounter's sequence ID. The ns used
           // here, in getBasicDetails and in getNotes is the section's inherited member, not a
           // parameter.
           if (enc._structuredNote.Count == 0)
            {
                return new XElement(ns + "content",
                    new XAttribute("ID", enc.internalSequenceId),
                    enc.text);
            }
           return enc._structuredNote.Render(enc.internalSequenceId);

        }

        private XElement getBasicDetails(Encounter enc)
        {
            XElement xr = null;
            var dic = new Dictionary<string, string>();
            // Date/Time is always added, but like every other pair it is dropped below if its text
            // is empty.
            dic.Add("Date/Time", enc.startDate.dateTimeDisplayFormatter());
            if (!string.IsNullOrEmpty(enc.location))
                dic.Add("Location", enc.location);
            if (enc.encounterType != null)
                dic.Add("Type", enc.encounterType.getTextFromCode());
            int index = 1;
            string description;
            foreach (Performer perf in enc.performers)
            {
                // Performers are labelled in order as "Provider", then "Provider2", "Provider3"
                // and so on, which keeps the dictionary keys distinct.
                description = index == 1 ? "Provider" : "Provider" + index;
                dic.Add(description, perf.name);
                index = index + 1;
            }
            if (enc.diagnosis != null)
                dic.Add("Diagnosis", enc.diagnosis.value.getTextFromValue());


            // Each pair with a non-empty value becomes an item with a bold "Key: " label followed
            // by the value.
            xr = new XElement(ns + "list",
                from bd in dic
                where String.IsNullOrEmpty(bd.Value) == false
                select new XElement(ns + "item",
                        new XElement(ns + "content",
                            new XAttribute("styleCode", "Bold"),
                            bd.Key + ": "
                            ),
                        bd.Value
                     )
                );

            return xr;
        }

        private XElement getNotes(Encounter enc)
        {
            XElement xNotes = null;
            // Without structured content the note is one content element holding the encounter
            // text. Otherwise each structured part becomes an item labelled with its displayName
            // and styled with its code. Both forms carry the encounter's sequence ID as their ID.
            if (enc._structuredNote.Count == 0)
            {
                xNotes = new XElement(ns + "content",
                    new XAttribute("ID", enc.internalSequenceId),
                    enc.text);
            }
            else
            {
                xNotes = new XElement(ns + "list",
                    new XAttribute("ID", enc.internalSequenceId),
                    from sn in enc._structuredNote.contents
                    select new XElement(ns + "item",
                        new XElement(ns + "content",
                            new XAttribute("styleCode", sn.code),
                            sn.displayName + " "
                            ),
                        sn.text
                        )
                    );
            }
            return xNotes;
        }


        private IEnumerable getEntries(XNamespace ns)
        {
            // Deferred query: each encounter's Render runs only when the result is enumerated, and
            // entries follow list order, not the date order used in the table.
            var xr = from enc in _encounters
                     select new XElement(ns + "entry",
                         enc.Render());
            return xr;
        }
        #endregion
    }

}
