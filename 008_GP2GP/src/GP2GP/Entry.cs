/*
 * Links clinical entries to their attachments, related encounters and coded extras, and parses and
 * renders the parts of an entry that every entry type shares. Attachments live in the clinical
 * document's correspondence and are tied back to an entry by matching the entry's id root and
 * extension. Encounter links are read from nested act elements during commonParsing and written
 * back out by commonRendering. Extras are kept in a list keyed by code, where setExtra replaces
 * any existing item with the same code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

using GP2GP.Utility;

namespace GP2GP
{
    public abstract class Entry : BodyBase
    {
        /// <summary>
        /// Holds one "+" per attachment added through addAttachment, and is used only when the
        /// entry has no clinical document.
        /// </summary>
        internal String attachmentText = string.Empty;

        /// <summary>
        /// Builds a marker string with one "+" per attachment, so two linked attachments give "++";
        /// with a document, the count comes from matching correspondence items, otherwise from
        /// attachmentText.
        /// </summary>
        internal string getAttachmentText()
        {
            var s = string.Empty;
            // Any exception during the scan returns the marks counted so far instead of throwing.
            try
            {
                if (clinicalDocument != null)
                {
                    foreach (var ed in clinicalDocument.correspondence.externalDocuments)
                    {
                        // Both root and extension must match; the same test is used in
                        // GetAttachments and GetAttachmentsArrary.
                        if (ed.relatedEntryID.root == id.root &&
                            ed.relatedEntryID.extension == id.extension)
                        {
                            s += "+";
                        }
                    }
                }
                else
                {
                    s = attachmentText;
                }
            }
            catch
            {
            }

            return s;
        }


        /// <summary>
        /// Add attachment
        /// </summary>
        public void addAttachment(ExternalDocument attachment, ClinicalDocument cd)
        {
            // Contents are loaded and the entry id is stamped before the attachment is stored, so
            // later id-based lookups find it.
            attachment.LoadContents();
            attachment.relatedEntryID = id;

            // Add attachment to correspondence
            cd.correspondence.AddExternalDocument(attachment);
            // Keeps the local marker count in step for entries rendered without a clinical
            // document.
            attachmentText += "+";
        }


        /// <summary>
        /// Returns a new list of the correspondence documents whose related entry id matches this
        /// entry's id; it is empty when none match.
        /// </summary>
        public List<ExternalDocument> GetAttachments(ClinicalDocument cd)
        {
            var rt = new List<ExternalDocument>();
            foreach (var ed in cd.correspondence.externalDocuments)
            {
                if (ed.relatedEntryID.root == id.root && ed.relatedEntryID.extension == id.extension)
                {
                    rt.Add(ed);
                }
            }
            return rt;
        }
        /// <summary>
        /// Same match as GetAttachments, returned as an untyped ArrayList.
        /// </summary>
        public ArrayList GetAttachmentsArrary(ClinicalDocument cd)
        {
            var rt = new ArrayList();
            foreach (var ed in cd.correspondence.externalDocuments)
            {
                if (ed.relatedEntryID.root == id.root && ed.relatedEntryID.extension == id.extension)
                {
                    rt.Add(ed);
                }
            }
            return rt;
        }


        NVP _nvp = new NVP();
        public NVP nvp
        {
            get
            {
                return _nvp;
            }
            set
            {
                _nvp = value;
            }
        }


        /// <summary>
        /// Filled both by addRelatedEncounter and by getRelatedEncounters during parsing, and
        /// drives the encounter link in commonRendering.
        /// </summary>
        internal List<Encounter> _relatedEncounters = new List<Encounter>();
        public ReadOnlyCollection<Encounter> relatedEncounters
        {
            get
            {
                // Each read wraps the live list in a new read-only view; the ArrayList variant
                // below copies it instead.
                return (new ReadOnlyCollection<Encounter>(_relatedEncounters));
            }
        }
        public ArrayList relatedEncountersArray
        {
            get
            {
                return (new ArrayList(_relatedEncounters));
            }
        }
        public void addRelatedEncounter(Encounter encounter)
        {
            _relatedEncounters.Add(encounter);
        }


        ClinicalDocument _clinicalDocument;
        internal ClinicalDocument clinicalDocument
        {
            get => _clinicalDocument;
            set => _clinicalDocument = value;
        }


        II _id;
        public II id
        {
            get => _id;
            set => _id = value;
        }

        string _startDate;
        public string startDate
        {
            get => _startDate;
            set => _startDate = value;
        }

        string _endDate;
        public string endDate
        {
            get => _endDate;
            set => _endDate = value;
        }

        Author _author;
        public Author author
        {
            get => _author;
            set => _author = value;
        }

        Code _code;
        public Code code
        {
            get => _code;
            set => _code = value;
        }

        /// <summary>
        /// Reads the shared id, code and name-value pairs from a clinical statement; id and code
        /// keep their previous values when the element is absent.
        /// </summary>
        internal void commonParsing(XElement xClinicalStatement)
        {
            if (xClinicalStatement.Element(ns + "id") != null)
            {
                id = new II(xClinicalStatement.Element(ns + "id"));
            }
            if (xClinicalStatement.Element(ns + "code") != null)
            {
                code = new Code(xClinicalStatement.Element(ns + "code"));
            }
            nvp = NVPFactory.getNVP(xClinicalStatement);
            // Encounter lookup needs the owning document, so links are resolved only when
            // clinicalDocument is already set before parsing.
            if (clinicalDocument != null) getRelatedEncounters(xClinicalStatement);
        }
        /// <summary>
        /// Looks in every descendant act, including nested ones, for an act coded with the
        /// encounter-link code, and resolves each of its id extensions to an encounter in the
        /// document.
        /// </summary>
        private void getRelatedEncounters(XElement xClinicalStatement)
        {
            IEnumerable<XElement> s = from x in xClinicalStatement.Descendants(ns + "act") select x;
            if (s.Count() != 0)
            {
                foreach (var xEntry in s)
                {
                    XElement xCode = xEntry.Element(ns + "code");
                    if (xCode != null && xCode.Attribute("code") != null)
                    {
                        if (xCode.Attribute("code").Value == Constants.encLinkCode.code)
                        {
                            var i = from x in xEntry.Elements(ns + "id") select x;
                            foreach (var xID in i)
                            {
                                var e = xID.Attribute("extension").Value;
                                var enc = clinicalDocument.getEncounter(e);
                                if (enc != null)
                                {
                                    // The link is recorded on both sides: the encounter is added
                                    // here and this entry is added to the encounter.
                                    _relatedEncounters.Add(enc);
                                    enc.addEntry(this);
                                }
                            }

                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the name-value pair element and, for any type other than Drug, an encounter link
        /// when at least one encounter is related.
        /// </summary>
        internal List<XElement> commonRendering()
        {
            List<XElement> rt = new List<XElement>();
            rt.Add(nvp.Render());
            if (GetType() != typeof(Drug) && _relatedEncounters.Count > 0)
            {
                rt.Add(renderEncounterLink());
            };
            return rt;

        }
        private XElement renderEncounterLink()
        {
            // Emits one id per related encounter inside a single act that carries the
            // encounter-link code.
            XElement rt = new XElement(ns + "entryRelationship",
                new XAttribute("typeCode", "COMP"),
                new XAttribute("inversionInd", "true"),
                new XElement(ns + "act",
                    new XAttribute("classCode", "ACT"),
                    new XAttribute("moodCode", "EVN"),
                    from eid in _relatedEncounters
                    select (getId(eid.internalId)),
                    Constants.encLinkCode.Render()
                    )
                );

            return rt;
        }




        /// <summary>
        /// Set extras
        /// </summary>
        protected void parseExtras(XElement xSection)
        {
            // Takes every descendant entryRelationship and keeps only those that Extra reports as
            // parsed; results are appended without checking for duplicate codes.
            var xEntryRelationshipEntries = (from er in xSection.Descendants(ns + "entryRelationship")
                                             select er).ToList();
            foreach (var xEntryRelationship in xEntryRelationshipEntries)
            {
                Extra extra = new Extra(xEntryRelationship);
                if (extra.parsed)
                {
                    _extras.Add(extra);
                }
            }
        }

        protected List<Extra> _extras = new List<Extra>();
        internal void addExtra(Extra extra)
        {
            _extras.Add(extra);
        }
        internal ReadOnlyCollection<Extra> extras
        {
            get
            {
                return (new ReadOnlyCollection<Extra>(_extras));
            }
        }
        internal ArrayList extrasArray
        {
            get
            {
                return (new ArrayList(_extras));
            }
        }
        /// <summary>
        /// Returns the first extra whose code matches, or null; getExtraText turns that null into
        /// an empty string.
        /// </summary>
        internal Extra getExtra(string code)
        {
            foreach (Extra e in _extras)
            {
                if (e.code.code == code) return e;
            }
            return null;
        }
        internal string getExtraText(string code)
        {
            Extra e = getExtra(code);
            if (e != null) return e.text; else return "";
        }
        /// <summary>
        /// Overwrites the code fields of the given extra with a fixed code system before storing it
        /// by code.
        /// </summary>
        protected void setExtra(String code, String displayName, Extra extra)
        {
            extra.code.code = code;
            extra.code.displayName = displayName;
            extra.code.codeSystem = "2.16.840.1.113883.2.18.11.99";
            setExtra(extra);
        }
        /// <summary>
        /// Replaces by code: if an extra coded "A" exists, it is removed and the new one is
        /// appended, so the replacement moves to the end of the list.
        /// </summary>
        internal void setExtra(Extra newExtra)
        {
            Extra e = getExtra(newExtra.code.code);
            if (e == null)
            {
                _extras.Add(newExtra);
            }
            else
            {
                _extras.Remove(e);
                _extras.Add(newExtra);
            }
        }


        /// <summary>
        /// Returns null for an empty or null value; LINQ to XML ignores null content, so the
        /// caller's element simply gets no such child.
        /// </summary>
        protected XElement getSimpleElement(string elementName, string attributeName, string attributeValue)
        {
            if (string.IsNullOrEmpty(attributeValue)) return null;
            XElement rt = new XElement(ns + elementName, new XAttribute(attributeName, attributeValue));
            return rt;
        }

        /// <summary>
        /// Handles only entryRelationship elements whose first child node is an act; parsed ones
        /// become extras, and unparsed ones produce a message string in the returned list.
        /// </summary>
        protected List<string> getExtras(XElement xEntry)
        {
            List<string> rt = new List<string>();
            IEnumerable<XElement> s = from e in xEntry.Descendants(ns + "entryRelationship") select e;
            foreach (XElement xEntryRelationship in s)
            {

                XElement xClinicalStatement = (XElement)xEntryRelationship.FirstNode;
                string nodeName = xClinicalStatement.Name.LocalName.ToLower();
                if (nodeName == "act")
                {
                    Extra extra = new Extra(xEntryRelationship);
                    if (extra.parsed)
                    {
                        _extras.Add(extra);
                    }
                    else
                    {
                        rt.Add("Drug: Unknown entryRelationship:" + xEntryRelationship.ToString());
                    }

                }
            }
            return rt;
        }
    }

}
