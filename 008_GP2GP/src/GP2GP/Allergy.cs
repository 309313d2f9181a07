using System;
using System.Collections.Generic;
using System.Xml.Linq;

using MimeExport;

using GP2GP.Utility;
using GP2GP.Rendering;

namespace GP2GP
{
    /// <summary>
    /// An allergy entry whose substance and reaction are each held as an Observation. code and
    /// allergyType are filled from the same parsed code element.
    /// </summary>
    public class Allergy : Entry
    {
        Observation _reaction;
        Observation _substance;

        /// <summary>
        /// The allergy type
        /// </summary>
        public Code allergyType { get; set; }

        /// <summary>
        /// sets the date started
        /// </summary>
        public string dateStarted
        {
            get { return startDate; }
            set { startDate = value; }
        }

        /// <summary>
        /// sets the date ended
        /// </summary>
        public string dateEnded
        {
            get { return endDate; }
            set { endDate = value; }
        }

        /// <summary>
        /// reaction getter and setter, if any one of values. displayName, or originalText is defaulted then
        /// they are all defaulted
        /// </summary>
        public Observation reaction
        {
            // The getter changes the stored observation and returns null when _reaction is not assigned.
            // When code has neither a code nor original text, it is rebuilt from value. For
            // example, a value with code "X" and display "Rash" gives code X shown as "Rash"; a
            // value with no code but original text "itchy" gives a code whose originalText is
            // "itchy".
            get
            {
                if (_reaction == null)
                    return null;

                // code is now either a code or an original text or neither!
                if ((string.IsNullOrEmpty(_reaction.code.code)) &&
                    (string.IsNullOrEmpty(_reaction.code.originalText)))
                {
                    var displayText = string.IsNullOrEmpty(_reaction.value.displayName) ? _reaction.value.originalText : _reaction.value.displayName;
                    _reaction.code = new Code()
                    {
                        code = _reaction.value.code,
                        codeSystem = _reaction.value.codeSystem,
                        displayName = string.IsNullOrEmpty(_reaction.value.code) ? string.Empty : displayText,
                        originalText = string.IsNullOrEmpty(_reaction.value.code) ? displayText : string.Empty
                    };
                }

                // value is now either a code or an original text or nethier!
                if ((string.IsNullOrEmpty(_reaction.value.code)) &&
                    (string.IsNullOrEmpty(_reaction.value.originalText)))
                {
                    // This runs after the code step, so an empty value is copied back from the
                    // code just filled. If both were empty, both stay empty.
                    _reaction.value.code = _reaction.code.code;
                    _reaction.value.codeSystem = _reaction.code.codeSystem;
                    _reaction.value.displayName = _reaction.code.displayName;
                    _reaction.value.originalText = _reaction.code.originalText;
                }
                return _reaction;
            }
            set
            {
                _reaction = value;
            }
        }

        public Observation substance
        {
            get
            {
                if (_substance == null)
                    return null;

                // This is the same defaulting as reaction: an empty code is filled from value, and
                // then an empty value is filled from code.
                if ((string.IsNullOrEmpty(_substance.code.code)) &&
                    (string.IsNullOrEmpty(_substance.code.originalText)))
                {
                    var displayText = string.IsNullOrEmpty(_substance.value.displayName) ? _substance.value.originalText : _substance.value.displayName;
                    _substance.code = new Code()
                    {
                        code = _substance.value.code,
                        codeSystem = _substance.value.codeSystem,
                        displayName = string.IsNullOrEmpty(_substance.value.code) ? string.Empty : displayText,
                        originalText = string.IsNullOrEmpty(_substance.value.code) ? displayText : string.Empty
                    };
                }

                if ((string.IsNullOrEmpty(_substance.value.code)) &&
                    (string.IsNullOrEmpty(_substance.value.originalText)))
                {
                    _substance.value.code = _substance.code.code;
                    _substance.value.codeSystem = _substance.code.codeSystem;
                    _substance.value.displayName = _substance.code.displayName;
                    _substance.value.originalText = _substance.code.originalText;
                }
                return _substance;
            }
            set
            {
                _substance = value;
            }
        }

        public string display
        {
            get
            {
                // Reading display goes through both getters, so it also applies their defaulting
                // to the stored observations.
                return (substance == null ? "" : substance.value.displayName) + " (" + (reaction == null ? "" : reaction.value.displayName) + ")";
            }
        }

        // initialize
        void setUp()
        {
            code = new Code();
            // The GUID id is only a default; the parsing constructor replaces it with the id
            // element.
            id = new II(Guid.NewGuid().ToString());
            templates.Add(new Template() { oid = "2.16.840.1.113883.2.18.7.2.3.1" });
            allergyType = new Code();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Allergy()
        {
            setUp();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="xObservation"></param>
        /// <param name="clinDoc"></param>
        public Allergy(XElement xObservation, ClinicalDocument clinDoc)
        {
            setUp();
            clinicalDocument = clinDoc;

            //these would be true for all observations:
            commonParsing(xObservation);
            getTemplates(xObservation);

            id = new II(xObservation.Element(ns + "id"));

            //HealthReport dates level 2+
            code = new Code(xObservation.Element(ns + "code"));
            // allergyType refers to the same Code instance as code, so a change made through one
            // shows through the other.
            allergyType = code;
            XElement effectiveTime = xObservation.Element(ns + "effectiveTime");
            startDate = getLowDate(effectiveTime);
            endDate = getHighDate(effectiveTime);


            try
            {
                // A missing participant, participantRole or playingEntity throws, and the catch
                // records it; substance is then left unassigned.
                XElement pElement = xObservation.Element(ns + "participant").Element(ns + "participantRole").Element(ns + "playingEntity");
                substance = new Observation(pElement);
            }
            catch (Exception err)
            {
                _parsingErrors.Add("allergy:error parsing substance " + err.Message);
            }

            try
            {
                // Only the first entryRelationship's observation is read as the reaction.
                XElement rElement = xObservation.Element(ns + "entryRelationship").Element(ns + "observation");
                reaction = new Observation(rElement);
            }

            catch (Exception err)
            {
                _parsingErrors.Add("allergy:error parsing reaction " + err.Message);
            }
        }

        /// <summary>
        /// Validates the allergy
        /// </summary>
        public override void Validate()
        {
            _errors.Clear();
            // Validation only reports the parsing errors; no further checks are made here.
            _errors.AddRange(_parsingErrors);
        }

    }
}
