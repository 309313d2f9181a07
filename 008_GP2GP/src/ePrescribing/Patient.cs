/*
 * Holds a patient's identity and demographics and converts them to and from a recordTarget XML
 * element. Both constructors run SetUp so the NHI, name, gender and date of birth start with
 * placeholder values. The XML constructor then parses the recordTarget and logs any exception as a
 * parsing error instead of throwing it. Addresses and telecoms accumulate through addAddress and
 * addTelecom and are exposed only as copies or a read-only view. Render writes the same structure
 * back, and Validate checks name, gender and birth date against the placeholders into _errors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using GP2GP;
using GP2GP.Utility;

namespace ePrescribing
{
    public class Patient : Common
    {

        /// <summary>
        /// The root is fixed here; the nhi property reads and writes only the extension, so the
        /// root cannot change through it.
        /// </summary>
        private II _nhi = new II
        {
            root = "2.16.840.1.113883.2.18.2",
            extension = string.Empty
        };


        public string nhi
        {
            get { return _nhi.extension; }
            set { _nhi.extension = value; }
        }


        private PersonName _name;
        public PersonName name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        private string _gender;
        public string gender
        {
            get
            {
                return _gender;
            }

            set
            {
                _gender = value;
            }
        }

        private DateTime _dob;
        public DateTime dob
        {
            get
            {
                return _dob;
            }

            set
            {
                _dob = value;
            }
        }

        Code _maritalStatus;
        public Code maritalStatus
        {
            get
            {
                return _maritalStatus;
            }

            set
            {
                _maritalStatus = value;
            }
        }

        private List<Address> _addresses = new List<Address>();
        /// <summary>
        /// A new ArrayList is built on each read, so adding to it leaves the patient unchanged; use
        /// addAddress instead.
        /// </summary>
        public ArrayList addresses
        {
            get { return new ArrayList(_addresses); }
        }


        private List<Tel> _telecoms = new List<Tel>();
        /// <summary>
        /// AsReadOnly wraps the live list, so this view shows telecoms added later but cannot be
        /// changed through it.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<Tel> telecoms
        {
            get { return _telecoms.AsReadOnly(); }
        }

        /// <summary>
        /// Unlike telecoms, this is a snapshot copy taken at the moment of the read.
        /// </summary>
        public ArrayList telecomsArray
        {
            get { return new ArrayList(_telecoms); }
        }



        public Patient()
        {
            SetUp();
        }

        /// <summary>
        /// Fields parsed before an exception keep their values; the rest stay at SetUp defaults.
        /// </summary>
        public Patient(XElement xRecordTarget)
        {
            SetUp();

            try
            {
                recordTargetParse(xRecordTarget);
            }
            catch (Exception e)
            {
                _parsingErrors.Add("Patient: There was a parsing error: " + e.Message);
            }

        }

        private void SetUp()
        {
            nhi = string.Empty;
            name = new PersonName();
            // UN is the default and passes Validate's gender check; emptyDob marks a birth date
            // that has not been set, which Validate reports.
            gender = "UN";
            dob = emptyDob;
        }


        private void recordTargetParse(XElement xRecordTarget)
        {

            // A missing id or extension is ignored and nhi stays empty.
            try
            {
                nhi = xRecordTarget.Element(ns + "patientRole").Element(ns + "id").Attribute("extension").Value;
            }
            catch { };

            // Unlike the NHI, a missing patientRole, patient, administrativeGenderCode or code
            // attribute throws here and is caught by the constructor.
            XElement aPatientRole = xRecordTarget.Element(ns + "patientRole");

            foreach (XElement xAddress in aPatientRole.Elements(ns + "addr"))
            {
                addAddress(new Address(xAddress));
            }

            foreach (XElement xTelecom in aPatientRole.Elements(ns + "telecom"))
            {
                addTelecom(new Tel(xTelecom));
            }

            XElement xPatient = aPatientRole.Element(ns + "patient");
            XElement xName = xPatient.Element(ns + "name");

            name = new PersonName(xName);
            gender = xPatient.Element(ns + "administrativeGenderCode").Attribute("code").Value;
            dob = xPatient.Element(ns + "birthTime").safeGetDate();
            // Marital status is optional; when absent it stays null and getMaritalStatus returns
            // null.
            if (xPatient.Element(ns + "maritalStatusCode") != null)
            {
                maritalStatus = new Code(xPatient.Element(ns + "maritalStatusCode"));
            }
        }


        public void addAddress(Address addr)
        {
            _addresses.Add(addr);
        }

        public void addTelecom(Tel tel)
        {
            _telecoms.Add(tel);
        }

        public XElement Render()
        {
            // The Select sequences expand into one child per address and telecom, and the null
            // from getMaritalStatus is dropped. The birth date is written as yyyyMMdd, e.g. 5
            // March 1980 becomes 19800305.
            XElement recordTarget = new XElement(ns + "recordTarget",
                                                    new XElement(ns + "patientRole",
                                                                    _nhi.Render(),
                                                                    _addresses.Select(ad => ad.Render()),
                                                                    _telecoms.Select(tel=>tel.Render()),
                                                                    new XElement(ns + "patient",
                                                                        name.Render(),
                                                                        new XElement(ns + "administrativeGenderCode",
                                                                                        new XAttribute("code", gender),
                                                                                        new XAttribute("codeSystem", "2.16.840.1.113883.5.1")
                                                                                    ),
                                                                        new XElement(ns + "birthTime",
                                                                                        new XAttribute("value", dob.ToString("yyyyMMdd"))),
                                                                           getMaritalStatus()
                                                                        )));
            return recordTarget;
        }

        private XElement getMaritalStatus()
        {
            XElement element = null;
            if (maritalStatus != null)
            {
                element = maritalStatus.Render("maritalStatusCode");
            }
            return element;
        }


        /// <summary>
        /// Gender "?" adds two errors, "missing" and "must be M, F or UN", because both checks run.
        /// </summary>
        public override void Validate()
        {
            _errors.Clear();
            if (string.IsNullOrEmpty(name.firstName))
            {
                _errors.Add("Patient: First name missing");
            }

            if (string.IsNullOrEmpty(name.lastName))
            {
                _errors.Add("Patient: Last name missing");
            }

            if (gender == "?")
            {
                _errors.Add("Patient: Gender missing");
            }

            if (gender != "M" && gender != "F" && gender != "UN")
            {
                _errors.Add("Patient: Gender must be 'M', 'F' or 'UN'");
            }

            if (dob == emptyDob)
            {
                _errors.Add("Patient: There must be a Date of Birth in the format YYYYMMDD");
            }
        }
    }
}
