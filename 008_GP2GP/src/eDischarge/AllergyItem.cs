/*
 * Models one allergy entry: it is either built empty or read from an XML entry, then written back
 * out as an observation element and validated. Both constructors run SetUp first so the code, id
 * and every Code property are non-null before any parsing starts. The XML constructor then passes
 * the element to the inherited commonParsing and to Parse, which fills allergen and reaction.
 * Parse records problems in _parsingErrors, and Validate later merges them with its own code check
 * into _errors. Rendering nests the allergen as a participant and the reaction as an
 * entryRelationship that holds its own observation.
 */
using System.Collections.Generic;
using GP2GP.Utility;
using System.Xml.Linq;
using System;


namespace eDischarge
{
    public sealed class AllergyItem : Level3Entry
    {
        internal const string CLASS_CODE = "OBS";
        internal const string MOOD_CODE = "EVN";
        internal const string ENTRY_TEMPLATE = "2.16.840.1.113883.2.18.7.3.15.1";
        internal const string ENTRY_NAME = "Allergy Item: ";

        Code _allergyType;
        public Code allergyType
        {
            get
            {
                return _allergyType;
            }

            set
            {
                _allergyType = value;
            }
        }

        Code _allergen;
        public Code allergen
        {
            get
            {
                return _allergen;
            }

            set
            {
                _allergen = value;
            }
        }

        Code _reaction;
        public Code reaction
        {
            get
            {
                return _reaction;
            }

            set
            {
                _reaction = value;
            }
        }

        public AllergyItem()
        {
            SetUp();
        }

        public AllergyItem(XElement xEntry)
        {
            SetUp();
            commonParsing(xEntry);

            Parse(xEntry);
        }

        private void SetUp()
        {
            code = new Code();
            // Until a real code is assigned, the entry's code carries nullFlavor NA.
            code.nullFlavor = "NA";
            // Each new item gets a fresh GUID as its id root, so two items built in code never
            // share an identifier.
            id = new II() { root = Guid.NewGuid().ToString() };
            startDate = string.Empty;
            endDate = string.Empty;
            description = string.Empty;
            allergen = new Code();
            reaction = new Code();
            allergyType = new Code();
        }


        private void Parse(XElement xObservation)
        {
            try
            {
                // The allergy type is taken from the entry's own code, and it is what
                // renderSingleItem writes in the observation's code position.
                allergyType = code;
                // If participant, participantRole or playingEntity is absent, Element returns null
                // and the chained call throws; the empty catch swallows this, so allergen keeps
                // the empty Code from SetUp.
                try
                {
                    XElement xplayingEntity = xObservation.Element(ns + "participant").Element(ns + "participantRole").Element(ns + "playingEntity");
                    allergen = new Code(xplayingEntity.Element(ns + "code"));
                }
                catch { };

                // Same pattern for the reaction: a missing entryRelationship or nested observation
                // leaves reaction as its empty Code, with no error recorded.
                try
                {
                    XElement xobservation = xObservation.Element(ns + "entryRelationship").Element(ns + "observation");
                    reaction = new Code(xobservation.Element(ns + "code"));
                }
                catch { };

            }
            catch (Exception e)
            {
                // Only exceptions that escape the inner blocks reach this point, and they are
                // recorded with the ENTRY_NAME prefix.
                _parsingErrors.Add(ENTRY_NAME + "General Parsing Error - " + e.Message);
            }
        }

        /// <summary>
        /// XElement ignores null content, so when renderAllergen or renderReaction returns null,
        /// that child is simply left out of the observation.
        /// </summary>
        internal override XElement renderSingleItem()
        {
            XElement item = new XElement(ns + "observation",
                                                    new XAttribute("classCode", CLASS_CODE),
                                                    new XAttribute("moodCode", MOOD_CODE),
                                                    new XElement(ns + "templateId",
                                                        new XAttribute("root", ENTRY_TEMPLATE)),
                                                    getId(id),
                                                    allergyType.Render(),
                                                    new XElement(ns + "text", description),
                                                    getEffectiveTime(startDate, endDate),
                                                        renderAllergen(),
                                                        renderReaction()
            );
            return item;
        }

        private XElement renderAllergen()
        {
            XElement xparticipant = null;
            // Non-null after SetUp, so it is skipped only when a caller has set allergen to null.
            if (allergen != null)
            {
                xparticipant = new XElement(ns + "participant",
                    new XAttribute("typeCode", "CSM"),
                        new XElement(ns + "participantRole",
                            new XAttribute("classCode", "MANU"),
                                new XElement(ns + "playingEntity",
                                    new XAttribute("classCode", "MMAT"),
                                    allergen.Render()
                                )
                            )
                );
            }
            return xparticipant;
        }

        private XElement renderReaction()
        {
            XElement entryrelationship = null;
            if (reaction != null)
            {
                // The reaction is wrapped in a nested observation that reuses this entry's class
                // and mood codes.
                entryrelationship = new XElement(ns + "entryRelationship",
                    new XAttribute("typeCode", "MFST"),
                            new XAttribute("inversionInd", "true"),
                                new XElement(ns + "observation",
                                    new XAttribute("classCode", CLASS_CODE),
                                    new XAttribute("moodCode", MOOD_CODE),
                                    reaction.Render()
                        )
                );
            }
            return entryrelationship;
        }

        /// <summary>
        /// Clearing first means repeated calls do not pile up duplicates; parsing errors are listed
        /// before the local checks.
        /// </summary>
        public override void Validate()
        {
            _errors.Clear();
            _errors.AddRange(_parsingErrors);
            _errors.AddRange(localValidate());
        }

        /// <summary>
        /// Only the entry's code is checked, not allergen or reaction; a null or empty checkValid
        /// result counts as a pass.
        /// </summary>
        internal List<string> localValidate()
        {
            List<string> errors = new List<string>();
            if (code == null)
            {
                errors.Add("Allergy Item: Code missing.");
            }
            else
            {
                string failures = code.checkValid;
                if (!string.IsNullOrEmpty(failures))
                {
                    errors.Add("Allergy Item: Code validity check failed:" + failures);
                }
            }
            return errors;
        }
    }
}
