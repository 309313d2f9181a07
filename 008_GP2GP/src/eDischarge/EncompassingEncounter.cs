/*
 * Models the encounter that the discharge document sits within: admission and discharge times,
 * discharge method, responsible clinician, and the healthcare facility with its address and
 * department. An instance is either filled from a componentOf element or built with defaults and
 * then set through its properties; SetUp runs first in both constructors, so each property starts
 * with a placeholder object. Validate checks the dates, the clinician name and the facility codes,
 * and Render writes the componentOf element back in the shape that parsing reads.
 */
#region using
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using ePrescribing;
using GP2GP;
using GP2GP.Utility;
#endregion

namespace eDischarge
{
    /// <summary>
    /// Encompassing encounter of the document, rendered inside the componentOf element.
    /// </summary>
    public class EncompassingEncounter : Common, IRender
    {
        #region Internal Elements

        internal const string ROOT_NAME = "encompassingEncounter";

        #endregion

        #region Private Fields

        /// <summary>
        /// Holds the encompassingEncounter child of the parsed element, or null when the instance
        /// was built empty, from a null element, or when that child is absent; exposed read-only
        /// through XmlEncompassingEncounter.
        /// </summary>
        XElement _XmlEncompassingEncounter;

        #endregion

        #region Public Properties

        ResponsibleParty _clinicianResponsible;
        public ResponsibleParty clinicianResponsible
        {
            get { return _clinicianResponsible; }
            set { _clinicianResponsible = value; }
        }

        II _encounterID;
        public II encounterID
        {
            get { return _encounterID; }
            set { _encounterID = value; }
        }

        DateTime _admissionDate;
        public DateTime admissionDate
        {
            get { return _admissionDate; }
            set { _admissionDate = value; }
        }

        DateTime _dischargeDate;
        public DateTime dischargeDate
        {
            get { return _dischargeDate; }
            set { _dischargeDate = value; }
        }

        Code _dischargeMethod;
        public Code dischargeMethod
        {
            get { return _dischargeMethod; }
            set { _dischargeMethod = value; }
        }

        Code _healthcareFacility;
        public Code healthcareFacility
        {
            get { return _healthcareFacility; }
            set { _healthcareFacility = value; }
        }

        Address _healthcareFacilityAddress;
        public Address healthcareFacilityAddress
        {
            get { return _healthcareFacilityAddress; }
            set { _healthcareFacilityAddress = value; }
        }
        Code _healthcareFacilityDepartment;
        public Code healthcareFacilityDepartment
        {
            get { return _healthcareFacilityDepartment; }
            set { _healthcareFacilityDepartment = value; }
        }
        /// <summary>
        /// XML representation of the whole encompassingEncounter element
        /// </summary>
        public XElement XmlEncompassingEncounter
        {
            get { return _XmlEncompassingEncounter; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an instance of Encounter 
        /// </summary>
        public EncompassingEncounter()
        {
            SetUp();
        }

        /// <summary>
        /// Creates an instance of the Encounter
        /// </summary>
        public EncompassingEncounter(XElement xComponentOf)
        {
            // Defaults are set first, so a null element still leaves every property usable by
            // Validate and Render.
            SetUp();
            if (xComponentOf != null)
            {
                _XmlEncompassingEncounter = xComponentOf.Element(ns + EncompassingEncounter.ROOT_NAME);

                SetUp();
                // Each lookup below chains Element calls, so a missing element on a path
                // (encompassingEncounter itself, effectiveTime, location, healthCareFacility or
                // serviceProviderOrganization) throws a NullReferenceException that the catch
                // records as one generic parsing error; properties assigned before the throw keep
                // their parsed values and the rest keep the SetUp defaults.
                try
                {
                    // Set Encounter ID
                    encounterID = new II(_XmlEncompassingEncounter.Element(ns + "id"));


                    // Set Admission Date
                    admissionDate = _XmlEncompassingEncounter.Element(ns + "effectiveTime").Element(ns + "low").safeGetDate();

                    // Set Discharge Date
                    dischargeDate = _XmlEncompassingEncounter.Element(ns + "effectiveTime").Element(ns + "high").safeGetDate();

                    // Set Discharge Method
                    dischargeMethod = new Code(_XmlEncompassingEncounter.Element(ns + "dischargeDispositionCode"));

                    // Set Clinician Responsible
                    clinicianResponsible = new ResponsibleParty(_XmlEncompassingEncounter.Element(ns + "responsibleParty"));
                    
                    // Set healthcareFacility
                    XElement hcf = _XmlEncompassingEncounter.Element(ns + "location").Element(ns + "healthCareFacility");
                    healthcareFacility = new Code(hcf.Element(ns + "code"));
                    healthcareFacilityAddress = new Address(hcf.Element(ns + "location").Element(ns + "addr"));
                    healthcareFacilityDepartment = new Code(hcf.Element(ns + "serviceProviderOrganization").Element(ns + "standardIndustryClassCode"));
                }
                catch
                {
                    _parsingErrors.Add("Encompassing Encounter: Unspecified Parsing error");
                }
            }
        }

        /// <summary>
        /// DateTime.MinValue marks a date as unset, which Validate reports as missing; the
        /// encounter id defaults to nullFlavor NA, so an unparsed encounter carries that flavor
        /// instead of an id.
        /// </summary>
        private void SetUp()
        {
            admissionDate = DateTime.MinValue;
            clinicianResponsible = new ResponsibleParty();
            dischargeDate = DateTime.MinValue;
            dischargeMethod = new Code();
            encounterID = new II();
            encounterID.nullFlavor = "NA";
            healthcareFacility = new Code();
            healthcareFacilityAddress = new Address();
            healthcareFacilityDepartment = new Code();
        }

        #endregion

        #region Validation
        
        /// <summary>
        /// Rebuilds _errors on each call; the two facility codes report their own messages through
        /// Code.validate, labelled with the text passed in.
        /// </summary>
        public override void Validate()
        {
            _errors.Clear();

            string componentTitle = "Encompassing Encounter: ";

            if (admissionDate == DateTime.MinValue) _errors.Add(componentTitle + "Admission Date missing.");
            if (dischargeDate == DateTime.MinValue) _errors.Add(componentTitle + "Discharge Date missing.");
            if (String.IsNullOrEmpty(clinicianResponsible.name.fullName)) _errors.Add(componentTitle + "Clinician Responsible Name missing.");

            _errors.AddRange(healthcareFacility.validate("Healthcare Facility"));
            _errors.AddRange(healthcareFacilityDepartment.validate("Healthcare Facility Department"));
        }
        #endregion

        #region Rendering

        /// <summary>
        /// Render the encompassing encounter part of the document
        /// </summary>
        public XElement Render(XNamespace ns)
        {
            // Despite the indentation, dischargeDispositionCode, responsibleParty and location are
            // siblings of effectiveTime inside encompassingEncounter. Dates are written as 14
            // digits: four-digit year, then month, day, 24-hour hour, minute and second. An unset
            // date is still written, formatted from DateTime.MinValue, because Render does not
            // consult Validate.
            XElement xEncompassingEncounter =
                new XElement(ns + "componentOf",
                new XElement(ns + ROOT_NAME,
                    encounterID.Render(),
                    new XElement(ns + "effectiveTime",
                        new XElement(ns + "low",new XAttribute("value", admissionDate.ToString("yyyyMMddHHmmss"))),
                        new XElement(ns + "high",new XAttribute("value", dischargeDate.ToString("yyyyMMddHHmmss")))),
                        dischargeMethod.Render("dischargeDispositionCode"),
                        clinicianResponsible.Render(ns),
                        RenderHealthcareFacility(ns)
                    )
                );

            return xEncompassingEncounter;
        }


        /// <summary>
        /// Returns null when displayName and originalText are both null or empty, since their
        /// concatenation is then an empty string; XElement ignores null content, so the location
        /// element is left out of the encounter. Example: displayName null and originalText "Ward"
        /// concatenate to "Ward", so the whole facility block, with address and department, is
        /// rendered.
        /// </summary>
        private XElement RenderHealthcareFacility(XNamespace ns)
        {
            XElement hcf = null;
            if (!string.IsNullOrEmpty(healthcareFacility.displayName 
                + healthcareFacility.originalText))
            { 
                hcf = new XElement(ns + "location",
                    new XElement(ns + "healthCareFacility",
                        healthcareFacility.Render(),
                        new XElement(ns + "location",
                            healthcareFacilityAddress.Render()),
                        new XElement(ns + "serviceProviderOrganization",
                            healthcareFacilityDepartment.Render("standardIndustryClassCode"))
                ));
            }
            return hcf;
        }

        #endregion
    }
}
