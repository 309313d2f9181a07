/*
 * Models one additional discharge details entry. It is an insurance-cover observation that may
 * carry an ACC number, a provider the patient is discharged to and an organisation discharged to.
 * Building from XML runs SetUp first so every field has a default, then commonParsing, then Parse,
 * which fills the three parts independently and leaves any part it cannot find at its default.
 * renderSingleItem emits the observation with a fixed insurance cover code and appends each
 * participant only when its key value is non-empty. Validate merges the errors gathered while
 * parsing with a check of the code field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GP2GP;
using GP2GP.Utility;
using ePrescribing;

namespace eDischarge
{
    public sealed class DischargeDetailsAdditionalItem : Level3Entry
    {
        // CONSTANTS
        internal const string CLASS_CODE = "COND";
        internal const string MOOD_CODE = "EVN";
        /// <summary>
        /// REFT marks both discharged-to participants on output. COV marks the ACC cover
        /// participant and is also the typeCode Parse searches for.
        /// </summary>
        internal const string TYPE_CODE_REFER = "REFT";
        internal const string TYPE_CODE_COVER = "COV";
        /// <summary>
        /// When parsing, PSN and ORG tell the person playing entity from the organisation; PROV is
        /// written on the participantRole of both rendered participants.
        /// </summary>
        internal const string CLASS_CODE_PERSON = "PSN";
        internal const string CLASS_CODE_ORG = "ORG";
        internal const string CLASS_CODE_PROVIDER = "PROV";
        internal const string ENTRY_TEMPLATE = "2.16.840.1.113883.2.18.7.3.1.1";
        /// <summary>
        /// Prefix on every parsing and validation message so errors from this entry can be told
        /// apart.
        /// </summary>
        internal const string ENTRY_NAME = "Additional Discharge Details Item: ";

        private string _accNumber;
        private ProviderParticipant _providerDischargedTo;
        private OrganisationParticipant _organisationDischargedTo;

        /// <summary>
        /// Always rendered as the observation code in renderSingleItem, in place of the code field
        /// set in SetUp.
        /// </summary>
        internal Code insuranceCoverCode = new Code { code = "185952002", codeSystem = "2.16.840.1.113883.6.96", displayName = "Insurance Cover" };
        /// <summary>
        /// Rendered as the participantRole code of the ACC participant.
        /// </summary>
        internal Code accCode = new Code { code = "ACC", codeSystem = "2.16.840.1.113883.2.18.19", displayName = "ACC" };

        public string accNumber { get { return _accNumber; } set { _accNumber = value; } }
        public ProviderParticipant providerDischargedTo { get { return _providerDischargedTo; } set { _providerDischargedTo = value; } }
        public OrganisationParticipant organisationDischargedTo { get { return _organisationDischargedTo; } set { _organisationDischargedTo = value; } }

        public DischargeDetailsAdditionalItem()
        {
            SetUp();
        }

        public DischargeDetailsAdditionalItem(XElement xEntry)
        {
            // SetUp must run before parsing because Parse writes into providerDischargedTo and
            // organisationDischargedTo, which would otherwise be null; any part Parse skips keeps
            // these defaults.
            SetUp();
            commonParsing(xEntry);
            Parse(xEntry);
        }

        private void SetUp()
        {
            // The code field gets nullFlavor NA rather than a coded value, and each instance gets
            // a fresh GUID as its id root.
            code = new Code();
            code.nullFlavor = "NA";
            id = new II() { root = Guid.NewGuid().ToString() };
            startDate = String.Empty;
            endDate = String.Empty;
            description = String.Empty;

            accNumber = String.Empty;
            providerDischargedTo = new ProviderParticipant();
            organisationDischargedTo = new OrganisationParticipant();
        }

        private void Parse(XElement xObs)
        {
            try
            {
                // accNumber
                try
                {
                    // Single requires exactly one participant with typeCode COV. Zero or several
                    // matches throw, as does any participant lacking a typeCode attribute, and the
                    // empty catch then leaves accNumber as an empty string. For example, a single
                    // COV participant whose participantRole id has extension 12345 sets accNumber
                    // to 12345.
                    XElement xAccParty = (from part in xObs.Descendants(ns + "participant")
                                          where part.Attribute("typeCode").Value == TYPE_CODE_COVER
                                          select part).Single();

                    accNumber = xAccParty.Element(ns + "participantRole").Element(ns + "id").Attribute("extension").Value;
                }
                catch
                {
                    // do nothing
                }

                // organisation
                try
                {
                    // Matches playingEntity elements at any depth under any participant, whatever
                    // that participant's typeCode is. Exactly one ORG entity is required,
                    // otherwise the name stays at its default.
                    XElement xOrgPlayerEntityParty = (from part in xObs.Descendants(ns + "participant").Descendants(ns + "participantRole").Descendants(ns + "playingEntity")
                                                      where part.Attribute("classCode").Value == CLASS_CODE_ORG
                                                      select part).Single();


                    organisationDischargedTo.name = xOrgPlayerEntityParty.Element(ns + "name").Value;

                }
                catch
                {
                    // do nothing
                }

                // provider dtd
                try
                {
                    // Selecting part.Parent yields the participantRole, because id, addr and
                    // telecom are its children while the name sits one level down under
                    // playingEntity. An exception partway through leaves on providerDischargedTo
                    // whatever was set before it, for example an id with no addresses.
                    XElement xProvPlayerEntityParty = (from part in xObs.Descendants(ns + "participant").Descendants(ns + "participantRole").Descendants(ns + "playingEntity")
                                                       where part.Attribute("classCode").Value == CLASS_CODE_PERSON
                                                       select part.Parent).Single();

                    providerDischargedTo.id = new II(xProvPlayerEntityParty.Element(ns + "id"));

                    // Every addr and then every telecom child of the role is added in document
                    // order.
                    foreach (var addr in xProvPlayerEntityParty.Elements(ns + "addr"))
                    {
                        var item = new Address(addr);
                        providerDischargedTo.AddAddress(item);
                    }

                    foreach (var tel in xProvPlayerEntityParty.Elements(ns + "telecom"))
                    {
                        var item = new Tel(tel);
                        providerDischargedTo.AddTelecom(item);
                    }

                    var name = new ePrescribing.PersonName(xProvPlayerEntityParty.Element(ns + "playingEntity").Element(ns + "name"));
                    providerDischargedTo.name = name;

                }
                catch
                {
                    // do nothing
                }
            }
            catch (Exception ex)
            {
                // Stored in _parsingErrors so Validate can report it later, instead of the
                // constructor throwing.
                _parsingErrors.Add(ENTRY_NAME + "General Parsing Error - " + ex.Message );
            }
        }

        #region Rendering

        internal override XElement renderSingleItem()
        {
            // The XElement constructor skips null content, so when a render helper returns null
            // the matching participant element is simply left out.
            var xObservation = new XElement(ns + "observation", new XAttribute("classCode", CLASS_CODE), new XAttribute("moodCode", MOOD_CODE),
                                              new XElement(ns + "templateId", new XAttribute("root", ENTRY_TEMPLATE)),
                                              getId(id),
                                              insuranceCoverCode.Render(),
                                              new XElement(ns + "text", this.description),
                                              getEffectiveTime(this.startDate, this.endDate),
                                              renderAccNumber(),
                                              renderDischargedToProvider(),
                                              renderDischargedToOrganisation()
                                          );
            return xObservation;
        }

        private XElement renderAccNumber()
        {
            XElement xAccParticipant = null;

            // An empty or null accNumber, including the SetUp default, omits the COV participant.
            if (!String.IsNullOrEmpty(this.accNumber))
            {
                xAccParticipant = new XElement(ns + "participant",
                                                  new XAttribute("typeCode", TYPE_CODE_COVER),
                                                  new XElement(ns + "participantRole",
                                                                  new XElement(ns + "id", new XAttribute("extension", this.accNumber)),
                                                                  accCode.Render()
                                                               )
                                                  );
            }
            return xAccParticipant;
        }

        private XElement renderDischargedToProvider()
        {
            XElement xProvParticipant = null;
            // The provider is emitted only when its name has a non-empty fullName; an id,
            // addresses or telecoms alone do not produce a participant.
            if (!String.IsNullOrEmpty(providerDischargedTo.name.fullName))
            {
                xProvParticipant = new XElement(ns + "participant",
                                                     new XAttribute("typeCode", TYPE_CODE_REFER),
                                                     new XElement(ns + "participantRole",
                                                                    new XAttribute("classCode", CLASS_CODE_PROVIDER),
                                                                    providerDischargedTo.id.Render(),
                                                                    from a in providerDischargedTo.addresses select a.Render(),
                                                                    from c in providerDischargedTo.telecoms select c.Render(),
                                                                    new XElement(ns + "playingEntity",
                                                                                   new XAttribute("classCode", CLASS_CODE_PERSON),
                                                                                   providerDischargedTo.name.Render()
                                                                                )
                                                                )
                                                       );
            }

            return xProvParticipant;
        }
        private XElement renderDischargedToOrganisation()
        {
            XElement xProvParticipant = null;
            // Keyed on the organisation name. The rendered participantRole reuses PROV as its
            // class code and marks the entity ORG, the same class code that Parse looks up.
            if (!String.IsNullOrEmpty(organisationDischargedTo.name))
            {
                xProvParticipant = new XElement(ns + "participant",
                                                     new XAttribute("typeCode", TYPE_CODE_REFER),
                                                     new XElement(ns + "participantRole",
                                                                        new XAttribute("classCode", CLASS_CODE_PROVIDER),
                                                                        organisationDischargedTo.id.Render(),
                                                                        from a in organisationDischargedTo.addresses select a.Render(),
                                                                        from c in organisationDischargedTo.telecoms select c.Render(),
                                                                        new XElement(ns + "playingEntity",
                                                                                       new XAttribute("classCode", CLASS_CODE_ORG),
                                                                                       new XElement(ns + "name", organisationDischargedTo.name)
                                                                                    )
                                                     )
                                           );
            }
            return xProvParticipant;
        }

        #endregion

        #region Validation
        /// <summary>
        /// Validates current state of DischargeDetailsAdditionalItem
        /// </summary>
        public override void Validate()
        {
            // Clearing first makes Validate repeatable: each call rebuilds the list from the
            // parsing errors plus a fresh local check instead of appending to earlier results.
            _errors.Clear();
            _errors.AddRange(_parsingErrors);
            
            _errors.AddRange(localValidate());
        }

        internal List<string> localValidate()
        {
            var errors = new List<string>();
            // SetUp always assigns a code, so this branch is reached only if code is set to null
            // afterwards.
            if (code == null)
            {
                errors.Add(ENTRY_NAME + "Code missing.");
            }
            else
            {
                // checkValid reports problems as a string; any non-empty value counts as a failure
                // and is quoted in the message.
                var codeResult = code.checkValid;
                if (!String.IsNullOrEmpty(codeResult))
                {
                    errors.Add(ENTRY_NAME + "Code validity check failed:" + codeResult);
                }
            }

            return errors;
        }
        #endregion
    }
}
