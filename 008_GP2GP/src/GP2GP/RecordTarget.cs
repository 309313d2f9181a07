using System;
using System.Collections;
using System.Linq;
using System.Xml.Linq;
using GP2GP.Utility;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GP2GP
{
   /// <summary>
   /// This is the Patient object - It should hold all the patient demographics.
   /// 
   /// A copy of the xml element is stored so that after parsing the reminder of the message will be saved 
   /// for any metadata
   /// </summary>
   public class RecordTarget : Common
   {
      // private attributes
      private List<II> _ids = new List<II>();
      /// <summary>
      /// The OID is placed in root, and the NHI value stays empty until parsing
      /// or the nhi setter replaces it.
      /// </summary>
      private II _nhi = new II() { root = "2.16.840.1.113883.2.18.2", extension = "" };
      private List<Tel> _telecoms = new List<Tel>();
      private List<Address> _addresses = new List<Address>();
      private List<Code> _ethnicities = new List<Code>();
      private Code _iwi; //nz extension
      private Code _hapu; //nz extension

      public RecordTarget()
      {
         setUp();
      }

      /// <summary>
      /// Builds up a Record target element by parsing in a recordTarget parent element
      /// </summary>
      /// <param name="recordTarget">recordTarget element</param>
      public RecordTarget(XElement recordTarget)
      {
         _XmlRecordTarget = recordTarget;
         // setUp must run before parsing, because it creates the lists and codes that parsing
         // fills, and its defaults stay in place for fields the message lacks.
         setUp();

         XNamespace ns = "urn:hl7-org:v3";

         try
         {
            // Determine Ids - records might not have an NHI number
            try
            {
               // Ids are sorted by root: the NHI root replaces _nhi, the folder-number root sets
               // folderNumber, and any other root goes to _ids. A failure here is swallowed so the
               // rest of the demographics still parse.
               foreach (XElement id in recordTarget.Element(ns + "patientRole").Elements(ns + "id"))
               {
                  II ident = new II(id);
                  if (ident.root == "2.16.840.1.113883.2.18.2")
                  {
                     _nhi = ident;
                  }
                  else if (ident.root == "2.16.840.1.113883.2.18.31")// a dated version of the NZ folder number
                  {
                     folderNumber = ident.extension;
                  }
                  else
                  {
                     _ids.Add(ident);
                  }
               }
            }
            catch { }

            XElement patient = recordTarget.Element(ns + "patientRole").Element(ns + "patient");
            XElement fullName = patient.Element(ns + "name");
            name = new Name(fullName);
            // A missing administrativeGenderCode throws here and aborts every later field, which
            // is then recorded as a parsing error in the outer catch.
            gender = patient.Element(ns + "administrativeGenderCode").Attribute("code").Value;
            // A missing or unparseable birthTime gives MinValue, not emptyDob, so Validate's
            // emptyDob check may not flag it.
            dob = patient.Element(ns + "birthTime").safeGetDate();

            if (patient.Element(ns + "ethnicGroupCode") != null)
            { // this record is prehistoric it does not have an ethnicity
               Code eti = new Code(patient.Element(ns + "ethnicGroupCode"));
               // Only a single ethnicGroupCode is read from the message.
               _ethnicities.Add(eti);
            }

            // get all the addresses
            foreach (XElement add in recordTarget.Element(ns + "patientRole").Elements(ns + "addr"))
            {
               _addresses.Add(new Address(add));
            }

            try
            {
               // Any missing link in this chain leaves languageCode as the "" set by setUp.
               languageCode = patient.Element(ns + "languageCommunication").Element(ns + "languageCode").Attribute("code").Value;
            }
            catch { } // some records do not have languageCode

            if (patient.Element(ns + "maritalStatusCode") != null)
            {
               maritalStatus = new Code(patient.Element(ns + "maritalStatusCode"));
            }

            if (patient.Element(ns + "religiousAffiliationCode") != null)
            {
               religion = new Code(patient.Element(ns + "religiousAffiliationCode"));
            }

            if (patient.Element(ns + "birthplace") != null)
            {
               birthplace = patient.Element(ns + "birthplace").Element(ns + "place").Element(ns + "name").Value;
            }

            // get all telecoms
            foreach (XElement tel in recordTarget.Element(ns + "patientRole").Elements(ns + "telecom"))
            {
               addTelecom(new Tel(tel));
            }

         }
         catch (Exception gex)
         {
            // Whatever was parsed before the failure stays set; the error is only collected, not
            // thrown.
            _parsingErrors.Add("RecordTarget:There was a parsing error: " + gex.Message);
         }
      }

      // Public Methods

      /// <summary>
      /// Adds an id to this patient - The id will be extracted from the II input
      /// </summary>
      /// <param name="id">Unique Id for the patient</param>
      public void addId(II id)
      {
         // Check that they havent used an invalid OID.
         if (id.root == "2.16.840.1.113883.2.18.2")
         {
            throw new Exception("You cannot add an id for the NHI in this function - use the NHI");
         }
         if (id.root == "2.16.840.1.113883.2.18.31")
         {
            throw new Exception("You cannot add an id for the Folder Number in this function - use the Folder Number");
         }
         _ids.Add(id);
      }

     /// <summary>
      /// returns the other ids as an array
      /// </summary>
      public ArrayList otherIds
      {
         get
         {
            // Returns a copy; changing it does not change the patient's ids.
            return new ArrayList(_ids);
         }
      }



      /// <summary>
      /// The patients NHI NUMBER
      /// </summary>
      public string nhi
      {
         get
         {
            return _nhi.extension;
         }
         set
         {
            _nhi.extension = value;
         }
      }

      /// <summary>
      /// The Patients Folder Number
      /// </summary>
      public string folderNumber { get; set; }

      /// <summary>
      /// The patient name
      /// </summary>
      public Name name { get; set; }

      /// <summary>
      /// The patient gender
      /// </summary>
      public string gender { get; set; }

      /// <summary>
      /// The patient Birthdate
      /// </summary>
      public DateTime dob { get; set; }

      /// <summary>
      /// The patients prefered Language Code
      /// </summary>
      public string languageCode { get; set; }

      /// <summary>
      /// The Marital Status
      /// </summary>
      public Code maritalStatus { get; set; }

      /// <summary>
      /// Religion 
      /// </summary>
      public Code religion { get; set; }

      /// <summary>
      /// The patients birthplace
      /// </summary>
      public string birthplace { get; set; }

      /// <summary>
      /// Add in a phone number to the patient
      /// </summary>
      /// <param name="tel"></param>
      public void addTelecom(Tel tel)
      {
         _telecoms.Add(tel);
      }

      /// <summary>
      /// Return telecom numbers in an arraylist
      /// </summary>
      public ArrayList telecomsArray { get { return new ArrayList(_telecoms); } }

      /// <summary>
      /// Return telecom numbers in a read only collection
      /// </summary>
      public ReadOnlyCollection<Tel> telecoms { get { return new ReadOnlyCollection<Tel>(_telecoms); } }

      /// <summary>
      /// Add a patient address
      /// </summary>
      /// <param name="addr"></param>
      public void addAddress(Address addr)
      {
         _addresses.Add(addr);
      }

      /// <summary>
      /// Return addresses in an arraylist
      /// </summary>
      public ArrayList addresses { get { return new ArrayList(_addresses); } }


      /// <summary>
      /// Returns a read only list of ethnicities so that you have to use the addEthnicity method
      /// </summary>
      public ReadOnlyCollection<Code> ethnicities { get { return new ReadOnlyCollection<Code>(_ethnicities); } }

      /// <summary>
      /// This is the 'official' method of adding an ethnicity to the record target.
      /// An ethnicity requires a description so dont bother adding an ethnicity otherwise.
      /// </summary>
      /// <param name="icode"></param>
      /// <param name="description"></param>
      public void addEthnicity(string icode, string description)
      {
         if (string.IsNullOrEmpty(description))
         {
            throw new Exception("Ethnicity must have a description");
         }
         Code eti = new Code();
         eti.code = icode;
         eti.codeSystem = "2.16.840.1.113883.2.18.11.1";
         eti.codeSystemName = "Ethnicity";
         eti.displayName = description;
         eti.originalText = description;

         _ethnicities.Add(eti);
         // Every ethnicity after the first also goes into extraDemographics, because Render emits
         // only ethnicities[0] as ethnicGroupCode.
         if (_ethnicities.Count > 1)
         {
            extraDemographics.Add(eti);
         }
      }

      /// <summary>
      /// The IWI of the Patient - NZ Extn
      /// </summary>
      public string Iwi
      {
         get
         {
            return _iwi.displayName;
         }
         set
         {
            // The same Code instance is reused, so setting the value again updates the entry
            // already held in extraDemographics.
            _iwi.displayName = value;
            addCodeOnce(_iwi);
         }
      }

      /// <summary>
      /// The Hapu of the Patient - NZ Extn
      /// </summary>
      public string Hapu
      {
         get
         {
            return _hapu.displayName;
         }
         set
         {
            _hapu.displayName = value;
            addCodeOnce(_hapu);
         }
      }

      private void addCodeOnce(Code inCode)
      {
         // Entries are keyed by codeSystem, so there is at most one per system. A match only has
         // its displayName updated.
         foreach (Code c in extraDemographics)
         {
            if (c.codeSystem == inCode.codeSystem)
            {
               c.displayName = inCode.displayName;
               return;
            }
         }
         extraDemographics.Add(inCode);
      }

      #region PIM METADATA

      // Extra codes required for shaping the xml for GP2GP. Not really used in the class demographics.
      internal List<Code> extraDemographics { get; set; }

      private XElement _XmlRecordTarget;

      /// <summary>
      /// This is the RecordTarget XML ELEMENT that was originally received.
      /// </summary>
      public XElement XmlRecordTarget
      {
         get
         {

            return _XmlRecordTarget;

         }
      }

      #endregion

      /// <summary>
      /// Sets up some sensible defaults
      /// </summary>
      private void setUp()
      {
         name = new Name();
         folderNumber = string.Empty;
         gender = "?";
         // emptyDob is the sentinel that Validate checks for a missing birth date.
         dob = emptyDob;
         extraDemographics = new List<Code>();
         // The iwi and hapu codes exist from construction, so the Iwi and Hapu getters never hit
         // null after either constructor runs.
         _iwi = new Code() { codeSystem = "2.16.840.1.113883.2.18.11.3", codeSystemName = "IWI" };
         _hapu = new Code() { codeSystem = "2.16.840.1.113883.2.18.11.4", codeSystemName = "Hapu" };
         languageCode = "";
      }

      #region rendering

      /// <summary>
      /// Renders a recordTarget element based on the parameters given
      /// </summary>
      /// <returns>recordTarget element</returns>
      public XElement Render()
      {
         
         XName recordTarget = ns + "recordTarget";
         XName patientRole = ns + "patientRole";
         //CIMS extension
         //We need to unconditionally add this 
         XElement nhiPatId = new XElement(ns + "id", new XAttribute("extension", nhi), new XAttribute("root", "2.16.840.1.113883.2.18.2"));
         XElement retRecTarg = new XElement(recordTarget
               , new XElement(patientRole
               , nhiPatId
               , getFolderNumber()
               , from id in _ids select id.Render()
               , from ad in _addresses select ad.Render()
               , from tel in _telecoms select tel.Render()
               , new XElement(ns + "patient"
               , new XElement(ns + "name"
               , new XElement(ns + "given", name.fname)
               , new XElement(ns + "family", name.lname))
               , new XElement(ns + "administrativeGenderCode"
               , new XAttribute("code", gender), new XAttribute("codeSystem", "2.16.840.1.113883.5.1"))
               , new XElement(ns + "birthTime", new XAttribute("value", dob.ToString("yyyyMMdd")))
               , getMaritalStatus()
               , getReligiousAffiliation()
               , getEthnicities()
               , getBirthplace()
               , getLanguage())));

         return retRecTarg;
      }

      private XElement getFolderNumber()
      {
         XElement tmp = null;

         // An unset folder number, or one equal to the OID itself, emits no id.
         if (!string.IsNullOrEmpty(folderNumber) && folderNumber!="2.16.840.1.113883.2.18.31")
         {
            //NZ Extension
            tmp = new XElement(ns + "id", new XAttribute("extension", folderNumber),new XAttribute("root", "2.16.840.1.113883.2.18.31"));      
         }
         return tmp;
      }

      private XElement getMaritalStatus()
      {
         XElement tmp = null;
         if (maritalStatus != null)
         {
            tmp = maritalStatus.Render("maritalStatusCode");
         }

         return tmp;
      }

      private XElement getReligiousAffiliation()
      {
         XElement tmp = null;
         if (religion != null)
         {
            tmp = religion.Render("religiousAffiliationCode");
         }

         return tmp;
      }

      private XElement getLanguage()
      {
         if (string.IsNullOrEmpty(languageCode))
            return null;
         else
         {
            XElement tmp = new XElement(ns + "languageCommunication"
                               , new XElement(ns + "languageCode"
                               , new XAttribute("code", languageCode))
                               );

            return tmp;
         }
      }

      private XElement getBirthplace()
      {
         // Only null is skipped; an empty string still renders an empty birthplace.
         if (birthplace == null)
            return null;
         else
         {
            XElement tmp = new XElement(ns + "birthplace"
                               , new XElement(ns + "place"
                               , new XElement(ns + "name", birthplace))
                               );
            return tmp;
         }
      }



      private XElement getEthnicities()
      {
         if (ethnicities.Count == 0)
            return null;
         else
            return ethnicities[0].Render("ethnicGroupCode");
      }

      #endregion

      #region error handling

      public override void Validate()
      {
         // Errors are rebuilt on every call, so earlier results never accumulate.
         _errors.Clear();
         string pre = "RecordTarget:";
         if (string.IsNullOrEmpty(nhi))
            _errors.Add(pre + "NHI (Id)cannot be empty");
         if (string.IsNullOrEmpty(name.fname))
         {
            _errors.Add("There should be a patient first name");
         }
         if (string.IsNullOrEmpty(name.lname))
         {
            _errors.Add("There should be a patient last name");
         }
         // The default "?" raises two errors: this one and the M/F/UN check below.
         if (gender == "?")
         {
            _errors.Add("There should be a patient gender");
         }
         if (gender != "M" && gender != "F" && gender != "UN")
            _errors.Add("Gender must be 'M', 'F' or 'UN'");
         if (dob == emptyDob)
         {
            _errors.Add("There needs to be a Date of Birth in the format YYYYMMDD");
         }
      }
      #endregion
   }
}
