/*
 * Reads one patient export XML file and rebuilds that patient in the database. ImportMandatory
 * creates the patient row through PE_CreatePatient, and Import passes the returned master id to
 * one private method per clinical section. Each section method walks its XML elements and calls a
 * stored procedure per record through DatabaseExtensions.with. The obstetric/gynaecological,
 * diabetes, K10, MMSE and INR sections always run; the others depend on the ExportModules flags. A
 * samePractice flag, worked out once per file, decides everywhere whether ids, creators and
 * timestamps from the file are kept or replaced by the importing user, presets and the current
 * time.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using quariria.ext;
using quariria.helpers;
using quariria.setup;
using static quariria.viewinterfaces.Statics;
using lanvevel;

namespace quariria.ext
{
    /// <summary>
    /// Keeps only the path of the file being imported. Everything else, such as the document, the
    /// new master id and the user and provider values, is passed as parameters from Import down to
    /// the section methods.
    /// </summary>
    internal class PatientImport : ModuleBaseImport
    {
        /// <summary>
        /// Set at the start of Import and read only by the log messages in ImportMandatory, so it
        /// always names the file of the latest Import call.
        /// </summary>
        private string _fileToImport;

        /// <summary>
        /// Hands the logger straight to ModuleBaseImport; this class sets up nothing else when
        /// constructed.
        /// </summary>
        internal PatientImport(ILogger exportLog)
            : base(exportLog)
        {
        }

        /// <summary>
        /// Returns the new patient's master id, or -1 when ImportMandatory could not create a
        /// patient, in which case no section is imported. The file is loaded into memory once, and
        /// the same XDocument is shared by every section method.
        /// </summary>
        public override int Import(ExportModules modulesToImport, string xmlfile)
        {
            // Stored before loading so the log messages in ImportMandatory can name the file.
            _fileToImport = xmlfile;

            // XDocument.Load throws on a missing file or malformed XML, and nothing in this method
            // catches it, so such a file fails before any database write.
            var xDoc = XDocument.Load(_fileToImport);

            // The patient row is created first because every later insert needs its master id.
            int masterId = ImportMandatory(xDoc, LoggedInUserName);

            // ImportMandatory returns 0 when the header check fails or no patient id came back;
            // that becomes -1 here.
            if (masterId < 1)
                return -1;

            // Worked out once from the document and passed down. When it is false, most section
            // methods replace the file's creator names, user and provider ids and created/updated
            // times with the importing user, the presets, DateTime.Now and DateTime.MinValue.
            var samePractice = SamePracticeExportingAndImporting(xDoc);

            // These six calls run whatever flags were passed; no ExportModules flag gates them.
            ImportObsGynDetail(masterId, xDoc, samePractice);
            ImportDiabetesValues(masterId, xDoc, LoggedInUserId, PresetUserId, samePractice);
            // K10, MMSE and both INR sections also write a correspondence letter for each record,
            // which is why they need the preset internal and external provider ids.
            ImportK10(masterId, xDoc, LoggedInUserId, PresetUserId, InternalPresetProviderId, ExternalPresetProviderId, samePractice);
            ImportMMSE(masterId, xDoc, LoggedInUserId, PresetUserId, InternalPresetProviderId, ExternalPresetProviderId, samePractice);
            ImportINRDetail(masterId, xDoc, LoggedInUserId, PresetUserId, InternalPresetProviderId, ExternalPresetProviderId, samePractice);
            ImportINRValue(masterId, xDoc, LoggedInUserId, PresetUserId, InternalPresetProviderId, ExternalPresetProviderId, samePractice);

            // Each gated section runs when EntireRecord or its own flag is set, so EntireRecord
            // acts as every flag at once.
            if (modulesToImport.HasFlag(ExportModules.EntireRecord) ||
                modulesToImport.HasFlag(ExportModules.FamilyHistory))
            {
                ImportFamilyHistory(masterId, xDoc);
            }
            if (modulesToImport.HasFlag(ExportModules.EntireRecord) ||
                modulesToImport.HasFlag(ExportModules.SocialHistory))
            {
                ImportSocialHistory(masterId, xDoc, LoggedInUserName);
            }
            if (modulesToImport.HasFlag(ExportModules.EntireRecord) ||
                modulesToImport.HasFlag(ExportModules.Reactions))
            {
                ImportReactions(masterId, xDoc, LoggedInUserName);
            }
            if (modulesToImport.HasFlag(ExportModules.EntireRecord) ||
                modulesToImport.HasFlag(ExportModules.Observations))
            {
                // Observations, pap smears and reminders all insert through PE_AddReminders, so
                // they fill the test tables that UpdateLastCycles recalculates below.
                ImportObservations(masterId, xDoc, LoggedInUserName, samePractice);
            }
            if (modulesToImport.HasFlag(ExportModules.EntireRecord) ||
                modulesToImport.HasFlag(ExportModules.PapSmears))
            {
                ImportPapSmears(masterId, xDoc, LoggedInUserName, samePractice);
            }
            if (modulesToImport.HasFlag(ExportModules.EntireRecord) ||
                modulesToImport.HasFlag(ExportModules.Reminders))
            {
                ImportReminders(masterId, xDoc, LoggedInUserName, samePractice);
            }

            // Runs after all three test-producing sections so the cycle calculation sees every
            // result row they added. It is skipped when none of those sections was requested.
            if (modulesToImport.HasFlag(ExportModules.EntireRecord) ||
                modulesToImport.HasFlag(ExportModules.Reminders) ||
                modulesToImport.HasFlag(ExportModules.Observations) ||
                modulesToImport.HasFlag(ExportModules.PapSmears))
            {
                UpdateLastCycles(masterId);
            }

            if (modulesToImport.HasFlag(ExportModules.EntireRecord) ||
                modulesToImport.HasFlag(ExportModules.Visits))
            {
                // Each visit becomes a medical note through AddMedicalNote, and its text also
                // includes the visit's matching Reason elements.
                ImportVisits(masterId, xDoc, LoggedInUserId, LoggedInUserName, InternalPresetProviderId, samePractice);
            }
            if (modulesToImport.HasFlag(ExportModules.EntireRecord) ||
                modulesToImport.HasFlag(ExportModules.CurrentRx))
            {
                ImportRegularMedications(masterId, xDoc, LoggedInUserId, LoggedInUserName, ExternalPresetProviderId, samePractice);
            }
            if (modulesToImport.HasFlag(ExportModules.EntireRecord) ||
                modulesToImport.HasFlag(ExportModules.Prescriptions))
            {
                ImportPrescriptions(masterId, xDoc, LoggedInUserId, LoggedInUserName, InternalPresetProviderId, samePractice);
            }
            if (modulesToImport.HasFlag(ExportModules.EntireRecord) ||
                modulesToImport.HasFlag(ExportModules.PastHistory))
            {
                ImportPastHistory(masterId, xDoc, LoggedInUserName);
            }
            if (modulesToImport.HasFlag(ExportModules.EntireRecord) ||
                modulesToImport.HasFlag(ExportModules.Requests))
            {
                ImportRequests(masterId, xDoc, LoggedInUserId, LoggedInUserName, InternalPresetProviderId, samePractice);
            }
            if (modulesToImport.HasFlag(ExportModules.EntireRecord) ||
                modulesToImport.HasFlag(ExportModules.Actions))
            {
                // Actions receive PresetUserId, a user id rather than a provider id, to use for a
                // creator or owner that cannot be kept.
                ImportActions(masterId, xDoc, PresetUserId, samePractice, LoggedInUserName);
            }
            if (modulesToImport.HasFlag(ExportModules.EntireRecord) ||
                modulesToImport.HasFlag(ExportModules.ObstetricHistory))
            {
                ImportObstetricHistory(masterId, xDoc, samePractice, LoggedInUserName);
            }
            if (modulesToImport.HasFlag(ExportModules.EntireRecord) ||
                modulesToImport.HasFlag(ExportModules.Investigations))
            {
                ImportInvestigations(masterId, xDoc, InternalPresetProviderId, samePractice, LoggedInUserName);
            }
            if (modulesToImport.HasFlag(ExportModules.EntireRecord) ||
                modulesToImport.HasFlag(ExportModules.ClinicalImages))
            {
                ImportClinicalImages(masterId, xDoc, LoggedInUserId, LoggedInUserName, InternalPresetProviderId, samePractice);
            }
            if (modulesToImport.HasFlag(ExportModules.EntireRecord) ||
                modulesToImport.HasFlag(ExportModules.CorrespondenceIn))
            {
                ImportIncomingCorrespondence(masterId, xDoc, InternalPresetProviderId, ExternalPresetProviderId, samePractice, LoggedInUserName);
            }
            if (modulesToImport.HasFlag(ExportModules.EntireRecord) ||
                modulesToImport.HasFlag(ExportModules.CorrespondenceOut))
            {
                ImportOutgoingCorrespondence(masterId, xDoc, InternalPresetProviderId, ExternalPresetProviderId, samePractice, LoggedInUserName);
                // The CorrespondenceOut flag also imports EPC reports, which are stored as
                // outgoing letters.
                ImportEPCReports(masterId, xDoc, InternalPresetProviderId, samePractice);
            }
            if (modulesToImport.HasFlag(ExportModules.EntireRecord) ||
                modulesToImport.HasFlag(ExportModules.Immunisations))
            {
                ImportImmunisations(masterId, xDoc, InternalPresetProviderId, samePractice, LoggedInUserName);
            }

            // Sections that find no matching elements write nothing, so a positive return only
            // shows that the patient row was created.
            return masterId;
        }

        private int ImportMandatory(XContainer xDoc, string loggedInUsername)
        {
            int patientId;

            // The file must contain at least one ELLERAVersion and one Practice element anywhere.
            // Without them nothing is created, and the 0 returned here makes Import stop with -1.
            if (xDoc.Descendants("ELLERAVersion").Count() == 0 || xDoc.Descendants("Practice").Count() == 0)
            {
                LogToDb("Header section not found in the file! " + _fileToImport);
                LogToFile("Invalid XML file!" + _fileToImport);
                return 0;
            }

            // Stays 0 when the file has no Patient element, which makes the check after the loop
            // log the problem and return 0.
            patientId = 0;
            // Descendants finds Patient elements at any depth. Each one makes its own
            // PE_CreatePatient call, and patientId keeps only the id from the last call.
            var elems = xDoc.Descendants("Patient");
            foreach (XElement ins in elems)
            {
                DateTime dateOfBirth;
                // A missing or unreadable DOB leaves dateOfBirth at DateTime.MinValue, because
                // TryParse sets its out value to that on failure. The same holds for every date
                // parsed in this file.
                DateTime.TryParse(ins.Element("DOB").ValueOrEmptyString(), out dateOfBirth);

                DateTime dateOfDeath;
                DateTime.TryParse(ins.Element("DATEOFDEATH").ValueOrEmptyString(), out dateOfDeath);

                DateTime medicareExpiry = new DateTime();
                DateTime pensionExpiry;
                DateTime.TryParse(ins.Element("PENSIONEXPIRY").ValueOrEmptyString(), out pensionExpiry);

                DateTime ihiValidated;
                DateTime.TryParse(ins.Element("IHIVALIDATED").ValueOrEmptyString(), out ihiValidated);

                string medicareExpiryF = ins.Element("MEDICAREEXPIRY").ValueOrEmptyString().Trim();
                // A value with fewer than three slash-separated parts is read as month/year and
                // gets day 01, so MM/YYYY becomes 01/MM/YYYY before parsing. A three-part value is
                // parsed as it is. Which part counts as day or month follows the current culture's
                // date order.
                DateTime.TryParse(medicareExpiryF.Split('/').Length > 2 ? medicareExpiryF : "01/" + medicareExpiryF, out medicareExpiry);

                // -1 marks that the first word of ADDRESS1 has not been examined yet.
                int houseNumber = -1;
                string address1 = string.Empty;
                // Splits ADDRESS1 on single spaces. A leading integer becomes the house number,
                // and every other word is added to address1 with a trailing space that is trimmed
                // when passed on. For example "12 High St" gives houseNumber 12 and "High St",
                // while "Unit 5 High St" gives 0 and keeps all four words.
                foreach (string chunk in ins.Element("ADDRESS1").ValueOrEmptyString().Split(' '))
                {
                    if (houseNumber == -1)
                    {
                        // A first word that parses as an integer is used as the house number and
                        // left out of the street text. A non-numeric first word sets 0 so later
                        // words skip this test.
                        if (!(int.TryParse(chunk, out houseNumber)))
                        {
                            houseNumber = 0;
                            address1 += chunk + " ";
                        }
                    }
                    else
                    {
                        address1 += chunk + " ";
                    }
                }

                // Stays null when ADDRESS2, CITY and POSTCODE are all blank, so no town lookup is
                // made.
                int? addressTownId = null;

                // The three values are joined only to test whether any of them has non-whitespace
                // content.
                if (!string.IsNullOrWhiteSpace(ins.Element("ADDRESS2").ValueOrEmptyString() + ins.Element("CITY").ValueOrEmptyString() + ins.Element("POSTCODE").ValueOrEmptyString()))
                {
                    // CheckTown gets ADDRESS2, CITY and POSTCODE, each trimmed, and its result
                    // becomes the residential town id.
                    addressTownId = AddressChecking.CheckTown(ins.Element("ADDRESS2").ValueOrEmptyString().Trim(), ins.Element("CITY").ValueOrEmptyString().Trim(), ins.Element("POSTCODE").ValueOrEmptyString().Trim());
                }

                // also checking postal address
                string[] postalAddressV = ins.Element("POSTALADDRESS").ValueOrEmptyString().Trim().Split(',');
                string postalCity = ins.Element("POSTALCITY").ValueOrEmptyString().Trim();
                string postalPostcode = ins.Element("POSTALPOSTCODE").ValueOrEmptyString().Trim();

                // POSTALADDRESS is read as up to three comma-separated parts: a first line, a
                // number-and-street part and a state. Text with no comma becomes the street as a
                // whole.
                string postalAddress = string.Empty;
                string postalStreet = string.Empty;
                // -1 again marks that the first word of the street part has not been examined.
                int postalHomeNumber = -1;
                string postalState = string.Empty;

                // Example: "PO Box 9, 14 Smith Rd, QLD" gives postalAddress "PO Box 9",
                // postalHomeNumber 14, postalStreet "Smith Rd " and postalState "QLD". Any parts
                // after the third are ignored.
                if (postalAddressV.Length > 1)
                {
                    postalAddress = postalAddressV[0]?.Trim() ?? "";
                    // Applies the same house-number rule as ADDRESS1 to the trimmed second part.
                    foreach (string pc in postalAddressV[1]?.Trim().Split(' '))
                    {
                        if (postalHomeNumber == -1)
                        {
                            if (!(int.TryParse(pc, out postalHomeNumber)))
                            {
                                postalHomeNumber = 0;
                                postalStreet += pc + " ";
                            }
                        }
                        else
                        {
                            postalStreet += pc + " ";
                        }
                    }

                    postalState = postalAddressV.Length > 2 ? (postalAddressV[2]?.Trim() ?? "") : "";
                }
                else
                {
                    // With no comma nothing is split out. postalHomeNumber stays -1 and is sent as
                    // an empty string, and postalState stays empty.
                    postalStreet = postalAddressV[0]?.Trim() ?? "";
                }

                int? postalTownId = null;

                // The postal lookup needs a postal city or postcode; a state on its own does not
                // trigger it.
                if (!string.IsNullOrWhiteSpace(postalCity + postalPostcode))
                {
                    // Unlike the residential lookup, the first argument here is the state taken
                    // from the third comma part.
                    postalTownId = AddressChecking.CheckTown(postalState, postalCity, postalPostcode);
                }

                // Defaults used when no nested ClinicalDetails element is found: "0" for title and
                // retired, an empty social history and 0 for pCEHR.
                string title = "0";
                string socHx = string.Empty;
                string retired = "0";
                byte pCEHR = 0;

                // Searches the whole document rather than the current Patient element. Only
                // ClinicalDetails elements that sit inside another ClinicalDetails element are
                // read, and when there are several, the last one visited supplies the values.
                foreach (XElement ClinicalDetails in xDoc.Descendants("ClinicalDetails"))
                {
                    foreach (XElement i in ClinicalDetails.Descendants("ClinicalDetails"))
                    {
                        // The variable named title holds the MARITALSTATUS text and is passed to
                        // PE_CreatePatient right after TITLECODE.
                        title = i.Element("MARITALSTATUS").ValueOrEmptyString().Trim();
                        socHx = PatientExportHelper.NonNilValue(i.Element("SOCIALHX").ValueOrEmptyString()).Trim();
                        retired = i.Element("RETIRED").ValueOrEmptyString().Trim();

                        // byte.TryParse gives 0 for anything that is not a whole number from 0 to
                        // 255, so "1" gives 1 and "256" gives 0.
                        byte.TryParse(i.Element("PCEHR").ValueOrEmptyString().Trim(), out pCEHR);
                    }
                }

                // PE_CreatePatient takes positional parameters, so the argument order below must
                // match the procedure. The callback reads the NewMasterId column into patientId.
                // Each date is sent as its sql() text with single quotes removed, or as null when
                // that text is NULL. A house number of 0 or less is sent as an empty string.
                DatabaseExtensions.with("exec [dbo].[PE_CreatePatient]", "", r => { patientId = DatabaseExtensions.to<int>("NewMasterId", r); },

                    ins.Element("SURNAME").ValueOrEmptyString().Trim(),
                    ins.Element("FIRSTNAME").ValueOrEmptyString().Trim(),
                    ins.Element("MIDDLENAME").ValueOrEmptyString().Trim(),
                    ins.Element("PREFERREDNAME").ValueOrEmptyString().Trim(),
                    PatientExportHelper.NonNilValue(ins.Element("SEXCODE").ValueOrEmptyString()).Trim(),
                    dateOfBirth.sql().Replace("'", "") == "NULL" ? null : dateOfBirth.sql().Replace("'", ""),
                    dateOfDeath.sql().Replace("'", "") == "NULL" ? null : dateOfDeath.sql().Replace("'", ""),
                    loggedInUsername,
                    houseNumber > 0 ? houseNumber.ToString() : "",
                    address1.Trim(),
                    addressTownId,
                    postalAddress,
                    postalHomeNumber > 0 ? postalHomeNumber.ToString() : "",
                    postalStreet,
                    postalTownId, // postalTown becomes TownId
                    Ethnicities.All.GetLvl4CodeFromLvl2(PatientExportHelper.NonNilValue(ins.Element("ETHNICCODE").ValueOrEmptyString()).Trim()), // Ethnicity
                    ins.Element("HOMEPHONE").ValueOrEmptyString().Trim(),
                    "", // Mortgage -- deprecated
                    "", // Occupation -- deprecated
                    ins.Element("WORKPHONE").ValueOrEmptyString().Trim(),
                    "", // Employer -- deprecated
                    "", // Contact -- deprecated
                    ins.Element("MOBILEPHONE").ValueOrEmptyString().Trim(),
                    "", // PagerNumber -- deprecated
                    "", // EmailAddress -- handled below
                    PatientExportHelper.NonNilValue(ins.Element("MEDICARENO").ValueOrEmptyString()).Trim(),
                    PatientExportHelper.NonNilValue(ins.Element("MEDICARELINENO").ValueOrEmptyString()).Trim(),
                    medicareExpiry.sql().Replace("'", "") == "NULL" ? null : medicareExpiry.sql().Replace("'", ""),
                    PatientExportHelper.NonNilValue(ins.Element("PENSIONCODE").ValueOrEmptyString()).Trim(),
                    PatientExportHelper.NonNilValue(ins.Element("PENSIONNO").ValueOrEmptyString()).Trim(),
                    pensionExpiry.sql().Replace("'", "") == "NULL" ? null : pensionExpiry.sql().Replace("'", ""),
                    PatientExportHelper.NonNilValue(ins.Element("DVACODE").ValueOrEmptyString()).Trim(),
                    PatientExportHelper.NonNilValue(ins.Element("DVANO").ValueOrEmptyString()).Trim(),
                    ins.Element("RELIGION").ValueOrEmptyString().Trim(),
                    PatientExportHelper.NonNilValue(ins.Element("EMAIL").ValueOrEmptyString()).Trim(),
                    PatientExportHelper.NonNilValue(ins.Element("HEALTHFUNDNO").ValueOrEmptyString()).Trim(),
                    PatientExportHelper.NonNilValue(ins.Element("OTHERNOTES").ValueOrEmptyString()).Trim(),
                    PatientExportHelper.NonNilValue(ins.Element("IHI").ValueOrEmptyString()).Trim(),
                    PatientExportHelper.NonNilValue(ins.Element("IHISTATUS").ValueOrEmptyString()).Trim(),
                    PatientExportHelper.NonNilValue(ins.Element("IHIRECORDSTATUS").ValueOrEmptyString()).Trim(),
                    ihiValidated.sql().Replace("'", "") == "NULL" ? null : ihiValidated.sql().Replace("'", ""),
                    ins.Element("TITLECODE").ValueOrEmptyString().Trim(),
                    title,
                    socHx,
                    retired,
                    pCEHR
                    );
            }

            // Reached both when no Patient element exists and when the procedure gave back no
            // positive id.
            if (patientId < 1)
            {
                LogToDb("Demographics & other mandatory information not found in the file! " + _fileToImport);
                LogToFile("Insufficient data in the XML file!" + _fileToImport);
            }

            return patientId;
        }

        private static void ImportObsGynDetail(int masterId, XContainer xDoc, bool samePractice)
        {
            // Descendants searches the whole document, so ObsGynDetail elements are found at any
            // depth. Only those that pass IsRecordActive are inserted, one PE_addObsGynDetail call
            // each.
            var elems = xDoc.Descendants("ObsGynDetail").Where(i => IsRecordActive(i));
            foreach (XElement ins in elems)
            {
                DateTime lastPapDate = DateTime.MinValue;
                DateTime actualLmp = DateTime.MinValue;
                DateTime noMinalLmp = DateTime.MinValue;
                DateTime edcByDate = DateTime.MinValue;
                DateTime edcByScan = DateTime.MinValue;
                DateTime created = DateTime.MinValue;
                DateTime updated = DateTime.MinValue;
                DateTime.TryParse(ins.Element("LASTPAPDATE").ValueOrEmptyString(), out lastPapDate);
                DateTime.TryParse(ins.Element("ACTUALLMP").ValueOrEmptyString(), out actualLmp);
                DateTime.TryParse(ins.Element("NOMINALLMP").ValueOrEmptyString(), out noMinalLmp);
                DateTime.TryParse(ins.Element("EDCBYDATE").ValueOrEmptyString(), out edcByDate);
                DateTime.TryParse(ins.Element("EDCBYSCAN").ValueOrEmptyString(), out edcByScan);
                // Every field is parsed leniently: unreadable dates become DateTime.MinValue and
                // unreadable numbers 0, so bad values are stored as those defaults rather than
                // rejected.
                DateTime.TryParse(ins.Element("CREATED").ValueOrEmptyString(), out created);
                DateTime.TryParse(ins.Element("UPDATED").ValueOrEmptyString(), out updated);
                int lastPapResult = 0;
                int noPap = 0;
                int breastFeeding = 0;
                int graviDityKnown = 0;
                int graviDity = 0;
                int parity = 0;
                int miscarriages = 0;
                int terminations = 0;
                int cycleLength = 0;
                int pregnancyId = 0;
                int.TryParse(ins.Element("LASTPAPRESULT").ValueOrEmptyString().Trim(), out lastPapResult);
                int.TryParse(ins.Element("NOPAP").ValueOrEmptyString().Trim(), out noPap);
                int.TryParse(ins.Element("BREASTFEEDING").ValueOrEmptyString().Trim(), out breastFeeding);
                int.TryParse(ins.Element("GRAVIDITYKNOWN").ValueOrEmptyString().Trim(), out graviDityKnown);
                int.TryParse(ins.Element("GRAVIDITY").ValueOrEmptyString().Trim(), out graviDity);
                int.TryParse(ins.Element("PARITY").ValueOrEmptyString().Trim(), out parity);
                int.TryParse(ins.Element("MISCARRIAGES").ValueOrEmptyString().Trim(), out miscarriages);
                int.TryParse(ins.Element("TERMINATIONS").ValueOrEmptyString().Trim(), out terminations);
                int.TryParse(ins.Element("CYCLELENGTH").ValueOrEmptyString().Trim(), out cycleLength);
                int.TryParse(ins.Element("PREGNANCYID").ValueOrEmptyString().Trim(), out pregnancyId);
                // CREATED and UPDATED from the file are used only for the same practice. Otherwise
                // created becomes DateTime.Now and updated DateTime.MinValue, the pattern every
                // section in this file follows.
                DatabaseExtensions.with("exec dbo.PE_addObsGynDetail", "", masterId, 0, lastPapDate, lastPapResult,
                    noPap, breastFeeding, graviDityKnown, graviDity, parity, miscarriages, terminations, actualLmp,
                    noMinalLmp, cycleLength, edcByDate, edcByScan, pregnancyId, (samePractice ? created : DateTime.Now),
                    0, (samePractice ? updated : DateTime.MinValue), 0);
            }
        }

        private static void ImportDiabetesValues(int masterId, XContainer xDoc, int? LoggedUserId, int presetUserId, bool samePractice)
        {
            var elems = xDoc.Descendants("DiabetesValue").Where(i => IsRecordActive(i));
            foreach (XElement ins in elems)
            {
                DateTime dataDate = DateTime.MinValue;
                DateTime dateValue = DateTime.MinValue;
                DateTime created = DateTime.MinValue;
                DateTime updated = DateTime.MinValue;
                DateTime.TryParse(ins.Element("DATADATE").ValueOrEmptyString(), out dataDate);
                DateTime.TryParse(ins.Element("DATEVALUE").ValueOrEmptyString(), out dateValue);
                DateTime.TryParse(ins.Element("CREATED").ValueOrEmptyString(), out created);
                DateTime.TryParse(ins.Element("UPDATED").ValueOrEmptyString(), out updated);
                int dataTime = 0;
                int.TryParse(ins.Element("DATATIME").ValueOrEmptyString().Trim(), out dataTime);
                // DATANAME and DATAVALUE are sent as trimmed text, with presetUserId in the third
                // position and the logged-in user id after the created time. A non-numeric
                // DATATIME is sent as 0.
                DatabaseExtensions.with("exec dbo.PE_AddDiabetesValues", "", masterId, 0, presetUserId,
                    ins.Element("DATANAME").ValueOrEmptyString().Trim(), dataDate, dataTime, ins.Element("DATAVALUE").ValueOrEmptyString().Trim(),
                    dateValue, (samePractice ? created : DateTime.Now), LoggedUserId, (samePractice ? updated : DateTime.MinValue), 0);
            }
        }

        private static void ImportK10(int masterId, XContainer xDoc, int? LoggedUserId, int presetUserId, int presetInternalProvider, int presetExternalProvider, bool samePractice)
        {
            // xDoc is an XContainer, so the root is reached through Document. The null-conditional
            // chain returns null when there is no owning document, no root, or no K10 element
            // directly under the root, and the method then writes nothing.
            XElement k10 = xDoc.Document?.Root?.Element("K10");
            if (k10 == null) return;

            // Unlike most sections, only Assessment elements under that root-level K10 element are
            // read. IsRecordActive is passed as a method group, which filters the same way as the
            // lambdas used elsewhere.
            foreach (XElement ins in k10.Descendants("Assessment").Where(IsRecordActive))
            {
                DateTime k10Date = DateTime.MinValue;
                DateTime created = DateTime.MinValue;
                DateTime updated = DateTime.MinValue;
                DateTime.TryParse(ins.Element("K10DATE").ValueOrEmptyString(), out k10Date);
                DateTime.TryParse(ins.Element("CREATED").ValueOrEmptyString(), out created);
                DateTime.TryParse(ins.Element("UPDATED").ValueOrEmptyString(), out updated);
                int q1Answer = 0;
                int q2Answer = 0;
                int q3Answer = 0;
                int q4Answer = 0;
                int q5Answer = 0;
                int q6Answer = 0;
                int q7Answer = 0;
                int q8Answer = 0;
                int q9Answer = 0;
                int q10Answer = 0;
                int score = 0;
                // A missing or non-integer answer becomes 0, which K10AssessmentText turns into an
                // empty string in the letter.
                int.TryParse(ins.Element("Q1").ValueOrEmptyString().Trim(), out q1Answer);
                int.TryParse(ins.Element("Q2").ValueOrEmptyString().Trim(), out q2Answer);
                int.TryParse(ins.Element("Q3").ValueOrEmptyString().Trim(), out q3Answer);
                int.TryParse(ins.Element("Q4").ValueOrEmptyString().Trim(), out q4Answer);
                int.TryParse(ins.Element("Q5").ValueOrEmptyString().Trim(), out q5Answer);
                int.TryParse(ins.Element("Q6").ValueOrEmptyString().Trim(), out q6Answer);
                int.TryParse(ins.Element("Q7").ValueOrEmptyString().Trim(), out q7Answer);
                int.TryParse(ins.Element("Q8").ValueOrEmptyString().Trim(), out q8Answer);
                int.TryParse(ins.Element("Q9").ValueOrEmptyString().Trim(), out q9Answer);
                int.TryParse(ins.Element("Q10").ValueOrEmptyString().Trim(), out q10Answer);
                int.TryParse(ins.Element("SCORE").ValueOrEmptyString().Trim(), out score);

                // masterId comes before the fixed 0 here, the reverse of the PE_AddMMSE and INR
                // calls; each call's order must match its own procedure.
                DatabaseExtensions.with("exec dbo.PE_AddK10", "", masterId, 0, presetUserId, k10Date, q1Answer, q2Answer, q3Answer, q4Answer, q5Answer, q6Answer,
                    q7Answer, q8Answer, q9Answer, q10Answer, score, (samePractice ? created : DateTime.Now), LoggedUserId, (samePractice ? updated : DateTime.MinValue), 0);

                // The #...# markers are placeholders that the Replace calls below fill in; the
                // question text itself is fixed.
                string leterBody = @"{\rtf1\ansi\ansicpg1252\deff0\nouicompat\deflang3081{\fonttbl{\f0\fnil\fcharset0 Calibri;}}
{\*\generator Riched20 6.3.9600}\viewkind4\uc1 
\pard\sa200\sl276\slmult1\qc\ul\b\f0\fs24\lang9 K10 Assessment\par
\par

\pard\sa200\sl276\slmult1\ulnone\i Date of assessment:\b0  #date_to_replace#\par
\b In the past 4 weeks:\b0\i0\par
1\i . About how often did you feel tired out for no good reason?\i0  #q1#\par
2. \i About how often did you feel nervous?\i0  #q2#\par
3. \i About how often did you feel so nervous that nothing will calm you down?\i0  #q3#\par
4. \i About how often did you feel hopeless?\i0  #q4#\par
5. \i About how often did you feel restless or fidgety?\i0  #q5#\par
6. \i About how often did you feel so restless you could not sit still?\i0  #q6#\par
7. \i About how often did you feel depressed?\i0  #q7#\par
8. \i About how often did you feel that everything is an effort?\i0  #q8#\par
9. \i About how often did you feel so sad that nothing could cheer you up?\i0  #q9#\par
10. \i About how often did you feel worthless?\i0  #q10#\par
\par
\b Score:\b0  #score#\fs22\par
}";

                // A K10DATE that failed to parse is DateTime.MinValue and prints as 01-01-0001.
                leterBody = leterBody.Replace("#date_to_replace#", k10Date.ToString("dd-MM-yyyy"));
                // Each marker includes both # signs, so replacing #q1# does not touch #q10#, and
                // the order of these replacements makes no difference.
                leterBody = leterBody.Replace("#q1#", K10AssessmentText(q1Answer));
                leterBody = leterBody.Replace("#q2#", K10AssessmentText(q2Answer));
                leterBody = leterBody.Replace("#q3#", K10AssessmentText(q3Answer));
                leterBody = leterBody.Replace("#q4#", K10AssessmentText(q4Answer));
                leterBody = leterBody.Replace("#q5#", K10AssessmentText(q5Answer));
                leterBody = leterBody.Replace("#q6#", K10AssessmentText(q6Answer));
                leterBody = leterBody.Replace("#q7#", K10AssessmentText(q7Answer));
                leterBody = leterBody.Replace("#q8#", K10AssessmentText(q8Answer));
                leterBody = leterBody.Replace("#q9#", K10AssessmentText(q9Answer));
                leterBody = leterBody.Replace("#q10#", K10AssessmentText(q10Answer));
                // The score is printed as it was read, without being recalculated from the
                // answers.
                leterBody = leterBody.Replace("#score#", score.ToString());

                // The letter row must exist before SaveRtf, because the RTF is saved against the
                // returned letterId. The arguments are: no image, the assessment date, a
                // DateTime.MinValue action date (stored as null), the preset providers as refer-to
                // and refer-from, not confidential, actioned, status Received, an empty creator,
                // incoming, type Correspondence and word processor code 2.
                var letterId = AddCorrespondence(masterId, (int?)null, k10Date, (samePractice ? created : DateTime.Now), DateTime.MinValue, presetInternalProvider,
                    presetExternalProvider, 0, (byte)1, "K10 Assessment", "Received", "", true, "Correspondence", 2);
                
                // Trim removes the leading and trailing whitespace of the verbatim template before
                // the text is saved.
                documents.Letters.SaveRtf(letterId, leterBody.Trim());
            }

        }

        /// <summary>
        /// Maps a K10 answer code to its wording, from 1 (None of the time) to 5 (All of the time).
        /// For example, 3 gives Some of the time. Any other value, including 0, gives an empty
        /// string.
        /// </summary>
        private static string K10AssessmentText(int answer)
        {
            switch (answer)
            {
                case 1:
                    return "None of the time";
                case 2:
                    return "A little of the time";
                case 3:
                    return "Some of the time";
                case 4:
                    return "Most of the time";
                case 5:
                    return "All of the time";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Imports every active Examination element, wherever it is nested, as an MMSE record, then
        /// writes an RTF summary letter the same way ImportK10 does. Unlike K10, the letter prints
        /// each answer as a number of points rather than as wording.
        /// </summary>
        private static void ImportMMSE(int masterId, XContainer xDoc, int? LoggedUserId, int presetUserId, int presetInternalProvider, int presetExternalProvider, bool samePractice)
        {
            var elems = xDoc.Descendants("Examination").Where(i => IsRecordActive(i));
            foreach (XElement ins in elems)
            {
                DateTime examDate = DateTime.MinValue;
                DateTime created = DateTime.MinValue;
                DateTime updated = DateTime.MinValue;
                DateTime.TryParse(ins.Element("MMSEDATE").ValueOrEmptyString(), out examDate);
                DateTime.TryParse(ins.Element("CREATED").ValueOrEmptyString(), out created);
                DateTime.TryParse(ins.Element("UPDATED").ValueOrEmptyString(), out updated);

                int q1Answer = 0;
                int q2Answer = 0;
                int q3Answer = 0;
                int q4Answer = 0;
                int q5Answer = 0;
                int q6Answer = 0;
                int q7Answer = 0;
                int q8Answer = 0;
                int q9Answer = 0;
                int q10Answer = 0;
                int q11Answer = 0;
                int score = 0;
                int.TryParse(ins.Element("Q1").ValueOrEmptyString().Trim(), out q1Answer);
                int.TryParse(ins.Element("Q2").ValueOrEmptyString().Trim(), out q2Answer);
                int.TryParse(ins.Element("Q3").ValueOrEmptyString().Trim(), out q3Answer);
                int.TryParse(ins.Element("Q4").ValueOrEmptyString().Trim(), out q4Answer);
                int.TryParse(ins.Element("Q5").ValueOrEmptyString().Trim(), out q5Answer);
                int.TryParse(ins.Element("Q6").ValueOrEmptyString().Trim(), out q6Answer);
                int.TryParse(ins.Element("Q7").ValueOrEmptyString().Trim(), out q7Answer);
                int.TryParse(ins.Element("Q8").ValueOrEmptyString().Trim(), out q8Answer);
                int.TryParse(ins.Element("Q9").ValueOrEmptyString().Trim(), out q9Answer);
                int.TryParse(ins.Element("Q10").ValueOrEmptyString().Trim(), out q10Answer);
                int.TryParse(ins.Element("Q11").ValueOrEmptyString().Trim(), out q11Answer);
                int.TryParse(ins.Element("SCORE").ValueOrEmptyString().Trim(), out score);

                // Starts with 0 and then masterId; the eleven answers and the score follow the
                // exam date.
                DatabaseExtensions.with("exec dbo.PE_AddMMSE", "", 0, masterId, presetUserId, examDate, q1Answer, q2Answer, q3Answer, q4Answer, q5Answer, q6Answer,
                    q7Answer, q8Answer, q9Answer, q10Answer, q11Answer, score, (samePractice ? created : DateTime.Now), LoggedUserId, (samePractice ? updated : DateTime.MinValue), 0);
                
                // Doubled quotes inside this verbatim string become single quotation marks in the
                // RTF text.
                string leterBody = @"{\rtf1\ansi\ansicpg1252\deff0\nouicompat\deflang3081{\fonttbl{\f0\fnil\fcharset0 Calibri;}}
{\*\generator Riched20 6.3.9600}\viewkind4\uc1 
\pard\sa200\sl276\slmult1\qc\ul\b\f0\fs24\lang9 Mini Mental State Examination\par
\par

\pard\sa200\sl276\slmult1\ulnone\i Date of examination:\b0  #date_to_replace#\par
\b Task:\b0\i0\par
1. \i Ask the patient: What is the year, season, date, day of the week, and month? O\i0 ne point for each correct answer. Points: #q1#\par
2. \i Ask the patient: ""Where are we?"" Prompt for country, state, town, building (e.g. hospital/home), and floor or room. O\i0 ne point for each correct answer. Points: #q2#\par
3. \i Name three common objects slowly and clearly, e.g. ""apple"", ""table"", ""penny"". Ask the patient to repeat them. \i O\i0 ne point for each correct item correctly repeated. Points: #q3#\par
4. \i Ask the patient to count backwards from 100 by 7. Stop after five answers. (Alternatively ask them to spell ""world"" backwards.) One point for each correct answer(or letter).\i0  Points: #q4#\par
5. \i Ask the patient to recall the objects learned earlier(""apple"", ""table"", ""penny""). One point for each item correctly remembered.\i0  Points: #q5#\par
6. \i Point your watch and ask the patient ""what is this?"" Repeat with a pencil. \i About how often did you feel so restless you could not sit still ?\i0  One point for each correct answer. Points: #q6#\par
7. \i Ask the patient to repeat this phrase after you: ""No ifs, ands, or buts."" One point if successful on first try.\i0  Points: #q7#\par
8. \i Give the patient a piece of paper and say: ""Take this paper in your right hand, fold it half, and put it on the floor."" One point for each correct action. Points: #q8#\par
9. \i Show the patient a piece of paper with ""CLOSE YOUR EYES"" printed on it. One point if the patient's eyes close. Points: #q9#\par
10. \i Ask the patient to write a sentence. One point if sentence has a subject, a verb, and makes sense. Points: #q10#\par
11. \i Ask the patient to copy a pair of intersecting pentagons onto a piece of paper. One point if the figure has ten corners and two intersecting lines. Points: #q11#\par
\b Score:\b0  #score#\fs22}";
                
                leterBody = leterBody.Replace("#date_to_replace#", examDate.ToString("dd-MM-yyyy"));
                // Points are printed as integers, so a missing or non-numeric answer shows as 0.
                leterBody = leterBody.Replace("#q1#", q1Answer.ToString());
                leterBody = leterBody.Replace("#q2#", q2Answer.ToString());
                leterBody = leterBody.Replace("#q3#", q3Answer.ToString());
                leterBody = leterBody.Replace("#q4#", q4Answer.ToString());
                leterBody = leterBody.Replace("#q5#", q5Answer.ToString());
                leterBody = leterBody.Replace("#q6#", q6Answer.ToString());
                leterBody = leterBody.Replace("#q7#", q7Answer.ToString());
                leterBody = leterBody.Replace("#q8#", q8Answer.ToString());
                leterBody = leterBody.Replace("#q9#", q9Answer.ToString());
                leterBody = leterBody.Replace("#q10#", q10Answer.ToString());
                leterBody = leterBody.Replace("#q11#", q11Answer.ToString());
                leterBody = leterBody.Replace("#score#", score.ToString());

                // Same letter pattern as K10: insert the correspondence row first, then save the
                // RTF against its id.
                var letterId = AddCorrespondence(masterId, (int?)null, examDate, (samePractice ? created : DateTime.Now), DateTime.MinValue, presetInternalProvider, presetExternalProvider, 0, (byte)1,
                    "MMSE Examination", "Received", "", true, "Correspondence", 2);
                documents.Letters.SaveRtf(letterId, leterBody.Trim());
            }
        }

        /// <summary>
        /// Imports active INRRecord elements as INR detail rows and writes a received letter for
        /// each, showing the reason, target range and comment. The range bounds are kept as trimmed
        /// text and are not parsed as numbers.
        /// </summary>
        private static void ImportINRDetail(int masterId, XContainer xDoc, int? LoggedUserId, int presetUserId, int presetInternalProvider, int presetExternalProvider, bool samePractice)
        {
            var elems = xDoc.Descendants("INRRecord").Where(i => IsRecordActive(i));
            foreach (XElement ins in elems)
            {
                DateTime created = DateTime.MinValue;
                DateTime updated = DateTime.MinValue;
                DateTime.TryParse(ins.Element("CREATED").ValueOrEmptyString(), out created);
                DateTime.TryParse(ins.Element("UPDATED").ValueOrEmptyString(), out updated);
                string reason = ins.Element("INRREASON").ValueOrEmptyString().Trim();
                string top = ins.Element("RANGETOP").ValueOrEmptyString().Trim();
                string bottom = ins.Element("RANGEBOTTOM").ValueOrEmptyString().Trim();
                string comment = ins.Element("COMMENT").ValueOrEmptyString().Trim();

                // RANGEBOTTOM is passed before RANGETOP, the same order the letter shows them in.
                DatabaseExtensions.with("exec dbo.PE_AddINRDetail", "", 0, masterId, presetUserId, reason, bottom,
                    top, comment, (samePractice ? created : DateTime.Now), LoggedUserId, (samePractice ? updated : DateTime.MinValue), 0);
                
                string leterBody = @"{\rtf1\ansi\ansicpg1252\deff0\nouicompat\deflang3081{\fonttbl{\f0\fnil\fcharset0 Calibri;}}
{\*\generator Riched20 6.3.9600}\viewkind4\uc1 
\pard\sa200\sl276\slmult1\qc\ul\b\f0\fs22\lang9 Patient's INR (International normalized ratio)\par

\pard\sa200\sl276\slmult1\ulnone\b0\par
\b Reason for anti-coagulation:\b0  #reason#\par
\b Target INR:\b0  #bottom# to #top# \par
\b Comment:\b0  #comment#\par}";

                // Values go into the RTF as read, so a RANGEBOTTOM of 2 and a RANGETOP of 3 show
                // as "2 to 3".
                leterBody = leterBody.Replace("#reason#", reason);
                leterBody = leterBody.Replace("#top#", top);
                leterBody = leterBody.Replace("#bottom#", bottom);
                leterBody = leterBody.Replace("#comment#", comment);

                // The letter is dated with the record's CREATED value, because an INR detail has
                // no clinical date of its own. A CREATED that failed to parse gives
                // DateTime.MinValue as that date.
                var letterId = AddCorrespondence(masterId, (int?)null, created, (samePractice ? created : DateTime.Now), DateTime.MinValue, presetInternalProvider,
                    presetExternalProvider, 0, (byte)1, "INR Manager", "Received", "", true, "Correspondence", 2);

                documents.Letters.SaveRtf(letterId, leterBody.Trim());
            }
        }

        /// <summary>
        /// Imports each active INRValue element as an INR reading and writes a matching received
        /// letter. The letter text and its correspondence date both use RECORDDATE, or INRDATE when
        /// RECORDDATE did not parse.
        /// </summary>
        private static void ImportINRValue(int masterId, XContainer xDoc, int? LoggedUserId, int presetUserId, int presetInternalProvider, int presetExternalProvider, bool samePractice)
        {
            var elems = xDoc.Descendants("INRValue").Where(i => IsRecordActive(i));
            foreach (XElement ins in elems)
            {
                DateTime created = DateTime.MinValue;
                DateTime updated = DateTime.MinValue;
                DateTime recordDate = DateTime.MinValue;
                DateTime inrDate = DateTime.MinValue;
                DateTime nextReview = DateTime.MinValue;
                DateTime.TryParse(ins.Element("CREATED").ValueOrEmptyString(), out created);
                DateTime.TryParse(ins.Element("UPDATED").ValueOrEmptyString(), out updated);
                DateTime.TryParse(ins.Element("RECORDDATE").ValueOrEmptyString(), out recordDate);
                DateTime.TryParse(ins.Element("INRDATE").ValueOrEmptyString(), out inrDate);
                DateTime.TryParse(ins.Element("NEXTREVIEW").ValueOrEmptyString(), out nextReview);
                string inr = ins.Element("INRVALUE").ValueOrEmptyString().Trim();
                // The dose and comment go through PatientExportHelper.NonNilValue before trimming,
                // while INRVALUE is only trimmed.
                string warfarinDose = PatientExportHelper.NonNilValue(ins.Element("INRDOSE").ValueOrEmptyString()).Trim();
                string comment = PatientExportHelper.NonNilValue(ins.Element("COMMENT").ValueOrEmptyString()).Trim();

                DatabaseExtensions.with("exec dbo.PE_AddINRValue", "", 0, masterId, presetUserId, recordDate,
                    inrDate, inr, warfarinDose, nextReview, comment, (samePractice ? created : DateTime.Now), LoggedUserId, (samePractice ? updated : DateTime.MinValue), 0);
                
                string leterBody = @"{\rtf1\ansi\ansicpg1252\deff0\nouicompat\deflang3081{\fonttbl{\f0\fnil\fcharset0 Calibri;}}
{\*\generator Riched20 6.3.9600}\viewkind4\uc1 
\pard\sa200\sl276\slmult1\qc\ul\b\f0\fs22\lang9 Patient's INR (International normalized ratio) Value\par

\pard\sa200\sl276\slmult1\ulnone\b0\par
\b Date:\b0  #date#\par
\b INR:\b0  #inr#\par
\b Warfarin dose to take:\b0  #warfarin# \par
\b Next INR:\b0  #nextinr# \par
\b Comment:\b0  #comment#\par}";

                // Uses the same RECORDDATE-or-INRDATE choice as the AddCorrespondence call below,
                // so the letter's printed date and its stored date agree.
                leterBody = leterBody.Replace("#date#", (recordDate == DateTime.MinValue ? inrDate : recordDate).ToString("dd-MM-yyyy"));
                leterBody = leterBody.Replace("#inr#", inr);
                leterBody = leterBody.Replace("#warfarin#", warfarinDose);
                // An unparsed NEXTREVIEW leaves this line blank instead of printing 01-01-0001.
                leterBody = leterBody.Replace("#nextinr#", nextReview == DateTime.MinValue ? "" : nextReview.ToString("dd-MM-yyyy"));
                leterBody = leterBody.Replace("#comment#", comment);

                var letterId = AddCorrespondence(masterId, (int?)null, recordDate == DateTime.MinValue ? inrDate : recordDate, (samePractice ? created: DateTime.Now), DateTime.MinValue, presetInternalProvider,
                    presetExternalProvider, 0, (byte)1, "INR Value", "Received", "", true, "Correspondence", 2);

                documents.Letters.SaveRtf(letterId, leterBody.Trim());
            }
        }

        /// <summary>
        /// Writes family history in two passes. First, every FamilyHistoryRecord element adds the
        /// parents' alive flags, ages and causes of death. Then each FamilyHistoryDetail element
        /// that passes IsRecordActive adds one relative's condition. The first pass does not apply
        /// IsRecordActive.
        /// </summary>
        private static void ImportFamilyHistory(int masterId, XContainer xDoc)
        {
            foreach (XElement ins in xDoc.Descendants("FamilyHistoryRecord"))
            {
                byte adopted = 0;
                byte patalive = 0;
                byte matalive = 0;
                // The flags are parsed as bytes, so anything non-numeric or outside 0 to 255
                // becomes 0.
                byte.TryParse(ins.Element("ADOPTED").ValueOrEmptyString().Trim(), out adopted);
                byte.TryParse(ins.Element("PATALIVE").ValueOrEmptyString().Trim(), out patalive);
                byte.TryParse(ins.Element("MATALIVE").ValueOrEmptyString().Trim(), out matalive);

                // Ages at death are passed as trimmed text, not as numbers.
                DatabaseExtensions.with("exec dbo.PE_AddFamilyHistory", "", masterId, adopted, patalive,
                    ins.Element("PATAGEATDEATH").ValueOrEmptyString().Trim(),
                    ins.Element("PATCAUSEOFDEATH").ValueOrEmptyString().Trim(),
                    matalive,
                    ins.Element("MATAGEATDEATH").ValueOrEmptyString().Trim(),
                    ins.Element("MATCAUSEOFDEATH").ValueOrEmptyString().Trim(),
                    ins.Element("FHCOMMENT").ValueOrEmptyString().Trim());
            }

            foreach (XElement ins in xDoc.Descendants("FamilyHistoryDetail"))
            {
                if (!IsRecordActive(ins)) continue;

                int relationCode = 0;
                // A missing or non-numeric RELATIONCODE is stored as 0, and the RELATIONSHIP text
                // is still sent.
                int.TryParse(ins.Element("RELATIONCODE").ValueOrEmptyString().Trim(), out relationCode);

                DatabaseExtensions.with("exec dbo.PE_AddFamilyHistoryDetail", "", masterId, relationCode,
                    ins.Element("CONDITION").ValueOrEmptyString().Trim(),
                    ins.Element("RELATIONSHIP").ValueOrEmptyString().Trim());
            }
        }

        /// <summary>
        /// Imports tobacco, occupation, ADF and alcohol history, in that order. Tobacco and alcohol
        /// records are filtered by IsRecordActive; Occupation and ADFRecord elements are not. Only
        /// one occupation is written.
        /// </summary>
        private static void ImportSocialHistory(int masterId, XContainer xDoc, string loggedInUsername)
        {
            foreach (XElement ins in xDoc.Descendants("TobaccoRecord"))
            {
                if (!IsRecordActive(ins)) continue;

                int smokingCode = 0;
                int smokingType = 0;
                int smokesPerDay = 0;
                int yearStarted = 0;
                int pastSmokingCode = 0;
                int pastSmokesPerDay = 0;
                int pastStarted = 0;
                int pastStopped = 0;

                // Each code, count or year falls back to 0 when missing or non-numeric; for
                // example, a YEARSTARTED of "unknown" becomes 0.
                int.TryParse(ins.Element("SMOKINGCODE").ValueOrEmptyString().Trim(), out smokingCode);
                int.TryParse(ins.Element("SMOKINGTYPE").ValueOrEmptyString().Trim(), out smokingType);
                int.TryParse(ins.Element("SMOKESPERDAY").ValueOrEmptyString().Trim(), out smokesPerDay);
                int.TryParse(ins.Element("YEARSTARTED").ValueOrEmptyString().Trim(), out yearStarted);
                int.TryParse(ins.Element("PASTSMOKINGCODE").ValueOrEmptyString().Trim(), out pastSmokingCode);
                int.TryParse(ins.Element("PASTSMOKESPERDAY").ValueOrEmptyString().Trim(), out pastSmokesPerDay);
                int.TryParse(ins.Element("PASTSTARTED").ValueOrEmptyString().Trim(), out pastStarted);
                int.TryParse(ins.Element("PASTSTOPPED").ValueOrEmptyString().Trim(), out pastStopped);

                DatabaseExtensions.with("exec dbo.PE_AddTobaccoHistory", "", masterId, smokingCode, smokingType,
                    smokesPerDay, yearStarted, pastSmokingCode, pastSmokesPerDay, pastStarted, pastStopped,
                    ins.Element("COMMENT").ValueOrEmptyString().Trim());
            }
            // Sorts occupations by YEARSTARTED, newest first. A missing or non-numeric year counts
            // as 0 and sorts last. OrderByDescending keeps document order among equal years, so
            // among occupations with no year the first one in the file comes first.
            foreach (XElement ins in xDoc.Descendants("Occupation").OrderByDescending(o =>
            {
                int occupationYear;
                int.TryParse(o.Element("YEARSTARTED").ValueOrEmptyString().Trim(), out occupationYear);
                return occupationYear;
            }))
            {
                DatabaseExtensions.with("exec dbo.PE_AddOccupationHistory", "", masterId,
                    ins.Element("EMPLOYER").ValueOrEmptyString().Trim(),
                    ins.Element("OCCUPATION").ValueOrEmptyString().Trim(),
                    loggedInUsername);

                // Leaving after the first pass imports only the occupation with the highest year;
                // of three occupations, the other two are never written.
                break;
            }

            foreach (XElement ins in xDoc.Descendants("ADFRecord"))
            {
                byte adfCode = 0;
                // ADFCODE is parsed as a byte, so values outside 0 to 255 become 0.
                byte.TryParse(ins.Element("ADFCODE").ValueOrEmptyString().Trim(), out adfCode);

                DatabaseExtensions.with("exec dbo.PE_AddADFOccupation", "", masterId, adfCode);
            }

            foreach (XElement ins in xDoc.Descendants("AlcoholRecord"))
            {
                if (!IsRecordActive(ins)) continue;

                int daysPerWeek = 0;
                int drinksPerDay = 0;
                int alcoholCode = 0;
                int pastAlcoholLevel = 0;
                int yearStarted = 0;
                int yearStopped = 0;

                int.TryParse(ins.Element("DAYSPERWEEK").ValueOrEmptyString().Trim(), out daysPerWeek);
                int.TryParse(ins.Element("DRINKSPERDAY").ValueOrEmptyString().Trim(), out drinksPerDay);
                int.TryParse(ins.Element("ALCOHOLCODE").ValueOrEmptyString().Trim(), out alcoholCode);
                int.TryParse(ins.Element("PASTALCOHOLLEVEL").ValueOrEmptyString().Trim(), out pastAlcoholLevel);
                int.TryParse(ins.Element("YEARSTARTED").ValueOrEmptyString().Trim(), out yearStarted);
                int.TryParse(ins.Element("YEARSTOPPED").ValueOrEmptyString().Trim(), out yearStopped);

                // ALCOHOLTEXT is sent alongside the numeric ALCOHOLCODE, and the comment is
                // trimmed.
                DatabaseExtensions.with("exec [dbo].[PE_AddAlcoholHistory]", "", masterId, daysPerWeek, drinksPerDay, alcoholCode,
                    ins.Element("ALCOHOLTEXT").ValueOrEmptyString().Trim(), pastAlcoholLevel, yearStarted, yearStopped,
                    ins.Element("COMMENT").ValueOrEmptyString().Trim());
            }
        }

        /// <summary>
        /// Adds one PE_AddReactions row per active Reaction element. The importing user's name is
        /// recorded whatever practice the file came from. A missing or non-numeric SEVERITY becomes
        /// 0; the allergy key, item name, item type and reaction text are sent as trimmed strings.
        /// </summary>
        private static void ImportReactions(int masterId, XContainer xDoc, string loggedInUsername)
        {
            foreach (XElement ins in xDoc.Descendants("Reaction"))
            {
                if (!IsRecordActive(ins)) continue;

                int severity = 0;

                int.TryParse(ins.Element("SEVERITY").ValueOrEmptyString().Trim(), out severity);

                DatabaseExtensions.with("exec dbo.PE_AddReactions", "", masterId, ins.Element("ALLERGYKEY").ValueOrEmptyString().Trim(),
                    ins.Element("ITEMNAME").ValueOrEmptyString().Trim(),
                    ins.Element("ITEMTYPE").ValueOrEmptyString().Trim(),
                    ins.Element("REACTION").ValueOrEmptyString().Trim(),
                    severity,
                    loggedInUsername);
            }
        }

        /// <summary>
        /// Imports active Reminder elements through PE_AddReminders, then adds every SentReminder
        /// whose REMINDERID text matches the reminder's. The testpatid returned by the first call
        /// links those sent entries to the new reminder.
        /// </summary>
        private static void ImportReminders(int masterId, XContainer xDoc, string userName, bool samePractice)
        {
            foreach (XElement ins in xDoc.Descendants("Reminder"))
            {
                if (!IsRecordActive(ins)) continue;

                // Reset for each reminder. It stays 0 when the procedure returns no testpatid
                // column, and the sent entries then carry 0.
                var testPatId = 0;

                DateTime reminderDue = DateTime.MinValue;

                DateTime.TryParse(ins.Element("REMINDERDUE").ValueOrEmptyString(), out reminderDue);

                int userId = 0;

                // USERID is read only for the same practice. Otherwise userId stays 0 and null is
                // sent.
                if (samePractice)
                {
                    int.TryParse(ins.Element("USERID").ValueOrEmptyString(), out userId);
                }

                byte obsType = 0;
                byte.TryParse(ins.Element("OBSTYPE").ValueOrEmptyString(), out obsType);

                // The callback stores testpatid only when the result has that column. Because ??
                // binds more tightly than ?:, the creator argument means samePractice ? (CREATOR
                // ?? userName) : userName, so a missing CREATOR element falls back to the
                // importing user.
                DatabaseExtensions.with("exec [dbo].[PE_AddReminders]", "", rdr =>
                {
                    if (rdr.HasColumn("testpatid")) testPatId = DatabaseExtensions.to<int>("testpatid", rdr);
                },
                true,
                        masterId,
                        ins.Element("REASONTEXT").ValueOrEmptyString().Trim(),
                     string.Empty,
                     reminderDue,
                     samePractice ? ins.Element("CREATOR")?.Value ?? userName : userName,
                        userId > 0 ? new int?(userId) : null,
                    obsType);

                // For each reminder this scans every SentReminder in the document and compares
                // trimmed REMINDERID text, so the work grows with reminders times sent reminders.
                // A sent reminder whose id matches several reminders is added under each of them.
                // SentReminder elements are not filtered by IsRecordActive.
                foreach (var sentReminder in xDoc.Descendants("SentReminder"))
                {
                    if (ins.Element("REMINDERID").ValueOrEmptyString().Trim() != sentReminder.Element("REMINDERID").ValueOrEmptyString().Trim()) continue;

                    DateTime actionDate = DateTime.MinValue;

                    DateTime sentDate = DateTime.MinValue;

                    int userIdSentBy = 0;

                    if (samePractice)
                    {
                        int.TryParse(sentReminder.Element("USERID").ValueOrEmptyString(), out userIdSentBy);
                    }

                    DateTime.TryParse(sentReminder.Element("ACTIONDATE").ValueOrEmptyString(), out actionDate);

                    DateTime.TryParse(sentReminder.Element("SENTDATE").ValueOrEmptyString(), out sentDate);

                    // The sent entry's creator uses CREATOR from the file even for another
                    // practice, falling back to the importing user only when the element is
                    // missing.
                    DatabaseExtensions.with("exec dbo.[PE_AddRemindersSent]", "",

                        actionDate,
                        sentReminder.Element("SENTCODE").ValueOrEmptyString(),
                        sentDate,
                        PatientExportHelper.NonNilValue(sentReminder.Element("ACTIONTEXT").ValueOrEmptyString()),
                        testPatId,
                        masterId,
                        (userIdSentBy > 0 ? new int?(userIdSentBy) : null),
                        sentReminder.Element("CREATOR")?.Value ?? userName,
                        sentReminder.Element("DATAVALUE").ValueOrEmptyString().Trim(),
                        sentReminder.Element("DESCRIPTION").ValueOrEmptyString().Trim());
                }
            }
        }

        /// <summary>
        /// Turns each active Smear element into a test with one result through ImportTests. A
        /// present DATAVALUE element supplies the result text; when it is missing, the numeric
        /// PAPCODE is translated into wording. The test name defaults to PapSmear.
        /// </summary>
        private static void ImportPapSmears(int masterId, XContainer xDoc, string userName, bool samePractice)
        {
            var elems = xDoc.Descendants("Smear").Where(i => IsRecordActive(i));
            foreach (XElement ins in elems)
            {
                DateTime done = DateTime.MinValue;

                // PAPDATEANDTIME takes priority over PAPDATE whenever the element exists. The ?.
                // test is on the element itself, so an empty PAPDATEANDTIME still wins and parses
                // to DateTime.MinValue.
                DateTime.TryParse(ins.Element("PAPDATEANDTIME")?.Value ?? ins.Element("PAPDATE").ValueOrEmptyString(), out done);

                byte papCode = 0;

                byte.TryParse(ins.Element("PAPCODE").ValueOrEmptyString(), out papCode);

                string resultValue = ins.Element("DATAVALUE").ValueOrEmptyString().Trim();

                // Tests whether the DATAVALUE element exists. An empty DATAVALUE element has Value
                // "" rather than null, so it keeps an empty result and skips the code mapping.
                if (null == ins.Element("DATAVALUE")?.Value)
                {
                    // Example: PAPCODE 4 with no DATAVALUE gives "C.I.N. 1". Codes 6, 0, anything
                    // above 23, or an unreadable code give an empty result.
                    switch (papCode)
                    {
                        case 1: resultValue = "Negative"; break;
                        case 2: resultValue = "Unsatisfactory"; break;
                        case 3: resultValue = "Inflammatory"; break;
                        case 4: resultValue = "C.I.N. 1"; break;
                        case 5: resultValue = "C.I.N. 2"; break;
                        case 7: resultValue = "Invasive cancer"; break;
                        case 8: resultValue = "Atrophic"; break;
                        case 9: resultValue = "Atypia"; break;
                        case 10: resultValue = "Low grade abnormality"; break;
                        case 11: resultValue = "High grade abnormality"; break;
                        case 12: resultValue = "Inconclusive"; break;
                        case 13: resultValue = "Possible low-grade squamous intra-epithelial lesion"; break;
                        case 14: resultValue = "Low-grade squamous intraepithelial lesion"; break;
                        case 15: resultValue = "Possible high-grade squamous intraepithelial lesion"; break;
                        case 16: resultValue = "High-grade squamous intraepithelial lesion"; break;
                        case 17: resultValue = "Squamous cell carcinoma of the cervix"; break;
                        case 18: resultValue = "Atypical endocervical cells of undetermined significance"; break;
                        case 19: resultValue = "Atypical glandular cells of undetermined significance"; break;
                        case 20: resultValue = "Possible high-grade glandular lesion"; break;
                        case 21: resultValue = "Endocervical adenocarcinoma in situ"; break;
                        case 22: resultValue = "Adenocarcinoma of the cervix"; break;
                        case 23: resultValue = "Unknown"; break;
                        default: resultValue = ""; break;
                    }
                }

                // DESCRIPTION, when present, is passed untrimmed; otherwise the trimmed COMMENT is
                // used as the result text. A present DATANAME likewise replaces the default test
                // name PapSmear.
                ImportTests(masterId, samePractice, userName, done, resultValue, ins.Element("DESCRIPTION")?.Value ??
                    ins.Element("COMMENT").ValueOrEmptyString().Trim(), ins.Element("DATANAME")?.Value ??
                    "PapSmear", ins);

            }
        }

        /// <summary>
        /// Imports active Observation elements, dated by OBSDATE, and then active Parameter
        /// elements, dated by DATADATE, each as one test with one result through ImportTests. Both
        /// take DATANAME as the test name, DATAVALUE as the value and DESCRIPTION as the result
        /// text.
        /// </summary>
        private static void ImportObservations(int masterId, XContainer xDoc, string userName, bool samePractice)
        {
            var elems = xDoc.Descendants("Observation").Where(i => IsRecordActive(i));
            foreach (XElement ins in elems)
            {
                DateTime done = DateTime.MinValue;

                DateTime.TryParse(ins.Element("OBSDATE").ValueOrEmptyString(), out done);

                ImportTests(masterId, samePractice, userName, done, ins.Element("DATAVALUE").ValueOrEmptyString().Trim(),
                     ins.Element("DESCRIPTION").ValueOrEmptyString().Trim(), ins.Element("DATANAME").ValueOrEmptyString().Trim(), ins);
            }
            var parameters = xDoc.Descendants("Parameter").Where(i => IsRecordActive(i));
            foreach (XElement ins in parameters)
            {
                DateTime done = DateTime.MinValue;

                DateTime.TryParse(ins.Element("DATADATE").ValueOrEmptyString(), out done);

                ImportTests(masterId, samePractice, userName, done, ins.Element("DATAVALUE").ValueOrEmptyString().Trim(),
                    ins.Element("DESCRIPTION").ValueOrEmptyString().Trim(), ins.Element("DATANAME").ValueOrEmptyString().Trim(), ins);
            }
        }

        /// <summary>
        /// Creates a test row through PE_AddReminders. When the result has a testpatid column, the
        /// callback adds one result through PE_AddRemindersSent. The test gets no due date. The
        /// result gets the done date as its action date, no sent code or sent date, and resultValue
        /// and tresult in the positions ImportReminders uses for DATAVALUE and DESCRIPTION. node
        /// supplies USERID, OBSTYPE and CREATOR.
        /// </summary>
        private static void ImportTests(int masterId, bool samePractice, string userName, DateTime done, string resultValue, string tresult, string testname, XElement node)
        {
            int userId = 0;

            if (samePractice)
            {
                // USERID from the file is used only for the same practice; otherwise the test is
                // stored with a null user id.
                int.TryParse(node.Element("USERID").ValueOrEmptyString(), out userId);
            }

            byte obsType = 0;
            // A non-numeric OBSTYPE, or one outside 0 to 255, becomes 0.
            byte.TryParse(node.Element("OBSTYPE").ValueOrEmptyString(), out obsType);

            DatabaseExtensions.with("exec [dbo].[PE_AddReminders]", "",
            rdr =>
            {
                int testPatId = 0;
                // Without a testpatid column no result row is written, so the test is stored
                // without its value.
                if (rdr.HasColumn("testpatid"))
                {
                    testPatId = DatabaseExtensions.to<int>("testpatid", rdr);

                    int userIdSentBy = 0;

                    if (samePractice)
                    {
                        // Parses the same USERID as above, so the result's sender matches the
                        // test's user.
                        int.TryParse(node.Element("USERID").ValueOrEmptyString(), out userIdSentBy);
                    }

                    DatabaseExtensions.with("exec dbo.[PE_AddRemindersSent]", "",

                            done,
                        string.Empty,
                        null,
                        string.Empty,
                        testPatId,
                        masterId,
                        userIdSentBy > 0 ? new int?(userIdSentBy) : null,
                        samePractice ? node.Element("CREATOR")?.Value ?? userName : userName,
                        resultValue,
                        tresult
                        );
                }
            },
             true,
                        masterId,
                        testname,
                         string.Empty,
                         null,
                         samePractice ? node.Element("CREATOR")?.Value ?? userName : userName,
                        userId > 0 ? new int?(userId) : null,
                    obsType);
        }

        /*
              Note cycle of care information is held in u_res_pat
              Note diabetes has its own type of test cycle
              Using DBCC FLUSHPROCINDB I worked out this query was critical for the timeout performance

              Note effectively I am overlaying a recycle count onto a test based on due date and import order changes this.
              That is an ordering of the data captured and thus recorded by the system.
              The correct order in the value audit trail would be imported from the files supplied
              instead as there is no similar audit trail for cycles they are aligned to the date the test is undertaken.

              The result is that the cycle could be very misleading depending on the app and when the data import was performed
              e.g. a Terminology Examination populated from a letter will likely have a low cycle count
        */
        private static void UpdateLastCycles(int masterId)
        {
            // For each test, the first update takes the patient's latest result date and latest
            // due date. It stores the result date as done and the day difference as cycle, or 0
            // when the difference is null; a last result 90 days before the latest due date gives
            // cycle 90. Tests with no result are not joined and keep their values. The second
            // update copies each test row's cycle into new_cycle on that row's newest result, so
            // it must run after the first. Both run in one transaction.
            DatabaseExtensions.with(
                @"
            BEGIN TRANSACTION

            ; WITH testpats
            AS
            (
            SELECT[utp].[fk_master_masterid]
                ,[utp].[fk_test_testid]
                , max([urp].[resdate]) AS[lastResult]
	            ,max([utp].[due]) AS[due]
	            ,DATEDIFF(dd, max([urp].[resdate]), max([utp].[due])) AS[cycle]
            FROM[dbo].[u_test_pat] utp
            INNER JOIN[dbo].[u_res_pat] urp ON[urp].[fk_test_pat_test_patid] = [utp].[test_patid]
                    WHERE[utp].[fk_master_masterid] = @masterId
            GROUP BY[utp].[fk_master_masterid]
	            ,[utp].[fk_test_testid]
            )
            UPDATE[dbo].[u_test_pat]
                    SET[dbo].[u_test_pat].[done] = [t].[lastResult]
            ,[dbo].[u_test_pat].[cycle] = isnull([t].[cycle],0)
            FROM[dbo].[u_test_pat]
                    utp
            INNER JOIN[testpats] t ON[t].[fk_master_masterid] = [utp].[fk_master_masterid]
                    AND[t].[fk_test_testid] = [utp].[fk_test_testid];

            ;WITH respats
            AS
            (
            SELECT[urp].[res_patid]
            , ROW_NUMBER() over(PARTITION BY [urp].[fk_test_pat_test_patid] ORDER BY [urp].[resdate] DESC) AS[row]
            ,[utp].[cycle]
                    FROM[dbo].[u_res_pat]
                    urp
                   INNER JOIN[dbo].[u_test_pat]
                    utp ON[utp].[test_patid] = [urp].[fk_test_pat_test_patid]
                    WHERE[utp].[fk_master_masterid] = @masterId
            )
            UPDATE[dbo].[u_res_pat]
                    SET[dbo].[u_res_pat].[new_cycle] = [r].[cycle]
                    FROM[dbo].[u_res_pat]
                    urp
                   INNER JOIN[respats] r ON[r].[res_patid] = [urp].[res_patid]
                    WHERE[r].[row] = 1;

            COMMIT;
        ",
            "@masterId int",
            masterId);
        }

        /// <summary>
        /// Imports each active Medication element as a current prescription through
        /// PE_AddCurrentRx. Numeric fields default to 0 when missing or non-numeric, the formulary
        /// defaults to 3, and the restriction code is split into two booleans. The last argument is
        /// 0 for the same practice and 1 otherwise.
        /// </summary>
        private void ImportRegularMedications(int masterId, XContainer xDoc, int? userId, string userName, int presetExternalProvider, bool samePractice)
        {
            foreach (XElement ins in xDoc.Descendants("Medication"))
            {
                if (!IsRecordActive(ins)) continue;

                int prescriberid = 0;
                int formulary = 0;
                int frequency = 0;
                int route = 0;
                int prn = 0;
                int dosesPerDay = 0;
                int repeats = 0;
                int repeatInterval = 0;
                int reg24 = 0;
                int restrictionCode = 0;
                int authoritynumber = 0;
                byte allowSubstitution = 0;
                byte authority = 0;

                DateTime firstDate = DateTime.MinValue;
                DateTime lastDate = DateTime.MinValue;

                // An unparsed first or last date becomes DateTime.MinValue and is sent as its
                // sql() text, or as null when that text is NULL.
                DateTime.TryParse(ins.Element("FIRSTDATE").ValueOrEmptyString(), out firstDate);
                DateTime.TryParse(ins.Element("LASTDATE").ValueOrEmptyString(), out lastDate);

                int.TryParse(ins.Element("PRESCRIBERID").ValueOrEmptyString(), out prescriberid);

                // The prescriber comes from GetProvider, called with the external preset, an id of
                // 0, a type argument of 0 and an empty name.
                prescriberid = GetProvider(presetExternalProvider, samePractice, 0, 0, "");

                // An empty or non-numeric FORMULARY becomes 3. For example, "1" stays 1, while
                // "abc" fails TryParse and is then set to 3.
                if (string.IsNullOrEmpty(ins.Element("FORMULARY").ValueOrEmptyString()) || !int.TryParse(ins.Element("FORMULARY").ValueOrEmptyString(), out formulary))
                {
                    // Non prescription
                    formulary = 3;
                }
                int.TryParse(ins.Element("FREQUENCY").ValueOrEmptyString(), out frequency);

                int.TryParse(ins.Element("ROUTE").ValueOrEmptyString(), out route);

                int.TryParse(ins.Element("PRN").ValueOrEmptyString(), out prn);

                int.TryParse(ins.Element("DOSESPERDAY").ValueOrEmptyString(), out dosesPerDay);
                int.TryParse(ins.Element("REPEATS").ValueOrEmptyString(), out repeats);
                int.TryParse(ins.Element("REPEATINTERVAL").ValueOrEmptyString(), out repeatInterval);
                int.TryParse(ins.Element("REGULATION24").ValueOrEmptyString(), out reg24);
                int.TryParse(ins.Element("RESTRICTIONCODE").ValueOrEmptyString(), out restrictionCode);
                int.TryParse(ins.Element("AUTHORITYNUMBER").ValueOrEmptyString(), out authoritynumber);
                byte.TryParse(ins.Element("ALLOWSUBSTITUTION").ValueOrEmptyString(), out allowSubstitution);
                byte.TryParse(ins.Element("AUTHORITY").ValueOrEmptyString(), out authority);

                // restrictionCode 1 sets the first of the two booleans and 2 sets the second; any
                // other value, 0 included, sets neither. IsExportFromVIP reads the whole document
                // again for every medication.
                DatabaseExtensions.with("exec dbo.PE_AddCurrentRx", "",
                    masterId,
                    prescriberid,
                    ins.Element("DRUGNAME").ValueOrEmptyString().Trim(),
                    ins.Element("PRODUCTUNIT").ValueOrEmptyString().Trim(),
                    ins.Element("STRENGTH").ValueOrEmptyString().Trim(),
                    formulary,
                    userName,
                    firstDate.sql().Replace("'", "") == "NULL" ? null : firstDate.sql().Replace("'", ""),
                    ins.Element("VIPDOSE").ValueOrEmptyString().Trim(),
                    ModuleBaseImport.IsExportFromVIP(xDoc),
                    ins.Element("DOSE").ValueOrEmptyString().Trim(),
                    frequency,
                    ins.Element("ROUTENAME").ValueOrEmptyString().Trim(),
                    route,
                    prn,
                    ins.Element("INSTRUCTIONS").ValueOrEmptyString().Trim(),
                    ins.Element("QUANTITY").ValueOrEmptyString().Trim(),
                    dosesPerDay,
                    repeats,
                    repeatInterval,
                    reg24,
                    userId,
                    (restrictionCode == 1) ? true : false,
                    (restrictionCode == 2) ? true : false,
                    allowSubstitution,
                    lastDate.sql().Replace("'", "") == "NULL" ? null : lastDate.sql().Replace("'", ""),
                    authority,
                    authoritynumber,
                    PatientExportHelper.NonNilValue(ins.Element("APPROVALNUMBER").ValueOrEmptyString()).Trim(),
                    ins.Element("FK_PACKKEY").ValueOrEmptyString().Trim(),
                    samePractice ? 0 : 1);
            }
        }

        /// <summary>
        /// Imports each active Prescription with the active ScriptItem elements that share its
        /// SCRIPTID, one PE_AddPrescription call per item. The prescriber and provider are resolved
        /// once per prescription. APPROVALNUMBER and SCID come from the Prescription element; drug
        /// fields come from each item.
        /// </summary>
        private void ImportPrescriptions(int masterId, XContainer xDoc, int? userId, string userName, int presetInternalProvider,
            bool samePractice)
        {
            foreach (XElement script in xDoc.Descendants("Prescription").Where(s => IsRecordActive(s)))
            {

                DateTime scriptdate = DateTime.MinValue;
                DateTime.TryParse(script.Element("SCRIPTDATE").ValueOrEmptyString(), out scriptdate);
                int restriction = 0;
                int authoritynumber = 0;
                int fk_prescriberid = 0;
                int fk_providerid = 0;
                // Reset to 0 for each prescription, so its first item is inserted without a script
                // id.
                int scriptId = 0;

                int.TryParse(script.Element("RESTRICTIONCODE").ValueOrEmptyString(), out restriction);
                int.TryParse(script.Element("AUTHORITYNUMBER").ValueOrEmptyString(), out authoritynumber);
                int.TryParse(script.Element("PRESCRIBERID").ValueOrEmptyString(), out fk_prescriberid);
                int.TryParse(script.Element("PROVIDERID").ValueOrEmptyString(), out fk_providerid);
                byte allowsubstitution = 0;
                byte authority = 0;
                byte printstatus = 0;
                byte ctg = 0;

                byte.TryParse(script.Element("ALLOWSUBSTITUTION").ValueOrEmptyString(), out allowsubstitution);
                byte.TryParse(script.Element("AUTHORITY").ValueOrEmptyString(), out authority);
                byte.TryParse(script.Element("PRINTSTATUS").ValueOrEmptyString(), out printstatus);
                byte.TryParse(script.Element("CTG").ValueOrEmptyString(), out ctg);

                // The prescriber is resolved first because its result becomes the first argument
                // of the provider lookup on the next line, the position other calls use for a
                // preset. Swapping the two lines would change what the provider lookup receives.
                fk_prescriberid = GetProvider(presetInternalProvider, samePractice, fk_prescriberid, 1, script.Element("PRESCRIBERNAME").ValueOrEmptyString().Trim());

                fk_providerid = GetProvider(fk_prescriberid, samePractice, fk_providerid, 1, script.Element("DRNAME").ValueOrEmptyString().Trim());

                // Items are matched to the prescription by trimmed SCRIPTID text across the whole
                // document. A prescription with no matching active item writes nothing.
                foreach (XElement ins in xDoc.Descendants("ScriptItem").Where(i => i.Element("SCRIPTID").ValueOrEmptyString().Trim() == script.Element("SCRIPTID").ValueOrEmptyString().Trim() && IsRecordActive(i)))
                {
                    int formulary = 0;
                    int frequency = 0;
                    int dosesPerDay = 0;
                    int route = 0;
                    int repeats = 0;
                    int repeatInterval = 0;
                    int reg24 = 0;
                    int food = 0;
                    int otherdetail = 0;

                    // Same formulary rule as current medications: an empty or non-numeric value
                    // becomes 3.
                    if (string.IsNullOrEmpty(ins.Element("FORMULARY").ValueOrEmptyString()) || !int.TryParse(ins.Element("FORMULARY").ValueOrEmptyString(), out formulary))
                    {
                        // Non prescription
                        formulary = 3;
                    }

                    int.TryParse(ins.Element("FREQUENCY").ValueOrEmptyString(), out frequency);
                    int.TryParse(ins.Element("DOSESPERDAY").ValueOrEmptyString(), out dosesPerDay);
                    int.TryParse(ins.Element("ROUTE").ValueOrEmptyString(), out route);
                    int.TryParse(ins.Element("REPEATS").ValueOrEmptyString(), out repeats);
                    int.TryParse(ins.Element("REPEATINTERVAL").ValueOrEmptyString(), out repeatInterval);
                    int.TryParse(ins.Element("REGULATION24").ValueOrEmptyString(), out reg24);
                    int.TryParse(ins.Element("FOOD").ValueOrEmptyString(), out food);
                    int.TryParse(ins.Element("OTHERDETAIL").ValueOrEmptyString(), out otherdetail);


                    // Example: items A and B of one prescription. A is sent with scriptId 0, and
                    // the callback stores the returned scriptid, say 57, so B is sent with 57. The
                    // callback changes scriptId only when that column is present; otherwise the
                    // earlier value is kept for the next item.
                    DatabaseExtensions.with("exec dbo.PE_AddPrescription", "", r =>
                    {
                        if (r.HasColumn("scriptid")) scriptId = DatabaseExtensions.to<int>("scriptid", r);
                    },
                        true,
                        masterId,
                        fk_prescriberid,
                        fk_providerid,
                        ins.Element("PRODUCTNAME").ValueOrEmptyString().Trim(),
                        ins.Element("COMPANYFORM").ValueOrEmptyString().Trim(),
                        ins.Element("STRENGTH").ValueOrEmptyString().Trim(),
                        formulary,
                        scriptdate.sql().Replace("'", "") == "NULL" ? null : scriptdate.sql().Replace("'", ""),
                        ins.Element("VIPDOSE").ValueOrEmptyString().Trim(),
                        PatientExportHelper.NonNilValue(ins.Element("DOSE").ValueOrEmptyString()).Trim(),
                        ins.Element("QUANTITY").ValueOrEmptyString().Trim(),
                        repeats,
                        repeatInterval,
                        authority,
                        authoritynumber,
                        script.Element("APPROVALNUMBER").ValueOrEmptyString().Trim(),
                        samePractice ? 0 : 1,
                        ins.Element("INSTRUCTIONS").ValueOrEmptyString().Trim(),
                        (restriction == 1) ? true : false,
                        (restriction == 2) ? true : false,
                        allowsubstitution,
                        ins.Element("FK_PACKKEY").ValueOrEmptyString().Trim(),
                        userName,
                        userId,
                        printstatus,
                        PatientExportHelper.NonNilValue(script.Element("SCID").ValueOrEmptyString()).Trim(),
                        ctg,
                        frequency,
                        IsExportFromVIP(xDoc),
                        dosesPerDay,
                        ins.Element("ROUTENAME").ValueOrEmptyString().Trim(),
                        route,
                        reg24,
                        food,
                        otherdetail,

                        // should be the last
                        scriptId
                        );

                }
            }
        }

        /// <summary>
        /// Adds each active Condition element as an episode through EpisodeInsert. The start date
        /// is built from YEAR, MONTH and DAY. Location codes 1 and 2 are swapped, status 1 becomes
        /// 1 and anything else 0, and severity codes 1 to 3 become Minor, Moderate or Severe.
        /// </summary>
        private static void ImportPastHistory(int masterId, XContainer xDoc, string loggedInUsername)
        {
            foreach (XElement ins in xDoc.Descendants("Condition").Where(i => IsRecordActive(i)))
            {
                int year = 0;
                int month = 0;
                int day = 0;
                int status = 0;
                int location = 0;
                int severity = 0;
                int.TryParse(ins.Element("DAY").ValueOrEmptyString(), out day);
                int.TryParse(ins.Element("MONTH").ValueOrEmptyString(), out month);
                int.TryParse(ins.Element("YEAR").ValueOrEmptyString(), out year);
                int.TryParse(ins.Element("STATUSCODE").ValueOrEmptyString(), out status);
                int.TryParse(ins.Element("LOCATIONCODE").ValueOrEmptyString(), out location);
                int.TryParse(ins.Element("SEVERITYCODE").ValueOrEmptyString(), out severity);

                DateTime created = DateTime.MinValue;
                DateTime.TryParse(ins.Element("CREATED").ValueOrEmptyString(), out created);

                // With no usable YEAR, CREATED is used instead, or DateTime.MinValue if that
                // failed too. Otherwise a missing or zero month or day becomes 1, so a YEAR on its
                // own gives the first of January of that year. A month above 12, a day past the
                // month's end, or a year outside 1 to 9999 makes the DateTime constructor throw
                // ArgumentOutOfRangeException.
                DateTime startDateP = (year == 0) ? created : new DateTime(year, Math.Max(month, 1), Math.Max(day, 1));

                // Location 2 is sent as 1 and 1 as 2; other codes pass through unchanged. Severity
                // 2 is sent as "Moderate", while 0 or 4 are sent as an empty string.
                DatabaseExtensions.with(@"exec dbo.EpisodeInsert", ""
                    , (object)null,
                    null,
                    ins.Element("PROBCODE").ValueOrEmptyString(),
                    ins.Element("ITEMTEXT").ValueOrEmptyString(),
                    1,
                    (status == 1) ? 1 : 0,
                    startDateP.sql().Replace("'", "") == "NULL" ? null : startDateP.sql().Replace("'", ""),
                    PatientExportHelper.NonNilValue(ins.Element("DETAILS").ValueOrEmptyString()),
                    null,
                    0,
                    (location == 2) ? 1 : (location == 1) ? 2 : location,
                    0,
                    null,
                    0,
                    null,
                    severity == 1 ? "Minor" : severity == 2 ? "Moderate" : severity == 3 ? "Severe" : "",
                    masterId,
                    null,
                    0,
                    "",
                    "",
                    "",
                    0,
                    0,
                    loggedInUsername);
            }
        }

        /// <summary>
        /// Imports each active Request as a lab order through LaborderInsert and, in its callback,
        /// links the order to the patient's medical note through CreateMedicalAction. requestType 1
        /// means pathology and anything else radiology, which sets both the lab lookup and the L/X
        /// order code. Clinical details are CLINICALDETAILS plus a line break, followed by one line
        /// per set flag; for example, PREGNANT 1 and CERVIX 2 add "Pregnant: Yes" and "State of
        /// cervix: Suspicious".
        /// </summary>
        private void ImportRequests(int masterId, XContainer xDoc, int? userId, string userName, int presetInternalProvider,
            bool samePractice)
        {
            var elems = xDoc.Descendants("Request").Where(i => IsRecordActive(i));
            foreach (var ins in elems)
            {
                int providerId = 0;
                int facilityId = 0;
                int requestType = 0;
                int laboNumber = 0;
                int status = 0;
                int urgent = 0;
                int.TryParse(ins.Element("URGENT").ValueOrEmptyString(), out urgent);
                int.TryParse(ins.Element("REQUESTSTATUS").ValueOrEmptyString(), out status);
                int.TryParse(ins.Element("REQUESTTYPE").ValueOrEmptyString(), out requestType);
                // The lab order number is kept only for the same practice; otherwise 0 is sent.
                if (samePractice)
                    int.TryParse(ins.Element("LabOrderNumber").ValueOrEmptyString(), out laboNumber);

                string providerName = ins.Element("PROVIDERNAME").ValueOrEmptyString();

                int.TryParse(ins.Element("FK_FACILITY_MASTERID").ValueOrEmptyString(), out facilityId);

                // requestType 1 maps to Pathology, and every other value, 0 included, maps to
                // Radiology.
                int laboType = (requestType == 1) ? (int)PatientExportHelper.LabType.Pathology : (int)PatientExportHelper.LabType.Radiology;

                // The file's facility id is kept only for the same practice, when it is at least 1
                // and CheckLabExists finds it for this lab type. Otherwise the lab is looked up by
                // PROVIDERNAME. Because the operators short-circuit, CheckLabExists runs only when
                // the first two conditions hold.
                if (!(samePractice && facilityId >= 1) || !PatientExportHelper.CheckLabExists(facilityId, (PatientExportHelper.LabType)laboType))
                {
                    facilityId = PatientExportHelper.GetLaboratoryId(providerName,
                    (PatientExportHelper.LabType)laboType);
                }

                int.TryParse(ins.Element("FK_PROVIDER_PROVIDERID").ValueOrEmptyString(), out providerId);

                // The provider is resolved with the internal preset, the file's provider id and
                // REQUESTINGPRACTITIONER as the name.
                providerId = GetProvider(presetInternalProvider, samePractice, providerId, 1, ins.Element("REQUESTINGPRACTITIONER").ValueOrEmptyString().Trim());

                DateTime requestDate = DateTime.MinValue;
                DateTime.TryParse(ins.Element("REQUESTDATE").ValueOrEmptyString(), out requestDate);

                // The callback gets the insert's result row. It reads the medical note id for the
                // request date, patient and provider from GetMedicalNote's first column, then
                // passes the new lab order id from the insert's first column to
                // CreateMedicalAction. int.Parse throws if that column is not an integer.
                DatabaseExtensions.with("exec [dbo].[LaborderInsert]"
                , "",
                rdr =>
                {
                    int medicalId = 0;
                    DatabaseExtensions.with("exec dbo.GetMedicalNote", "", rdrM =>
                    {
                        // If GetMedicalNote returns no row or a non-integer value, medicalId stays
                        // 0 and that 0 is passed on.
                        int.TryParse(rdrM.GetValue(0).ToString(), out medicalId);

                    }, requestDate, masterId, providerId);

                    DatabaseExtensions.with("exec dbo.CreateMedicalAction", "",
                        masterId,
                    medicalId,
                    providerId,
                    userId,
                    "u_medicallaborder",
                    int.Parse(rdr.GetValue(0).ToString()),
                    userName,
                    requestDate,
                        requestDate);
                },

                // null for labinstitution
                null,
                // to Date
                requestDate.sql().Replace("'", "") == "NULL" ? null : requestDate.sql().Replace("'", ""),

                laboNumber,
                providerId,
                "",
                requestType == 1 ? "L" : "X",
                1,
                status > 0 ? 1 : 0,
                urgent,

                // urgency by
                ins.Element("URGENTBY").ValueOrEmptyString(),
                // urgency phone
                ins.Element("URGENTPHONE").ValueOrEmptyString(),
                // urgency fax
                ins.Element("URGENTFAX").ValueOrEmptyString(),
                //clinical details
                ins.Element("CLINICALDETAILS").ValueOrEmptyString() + "\r\n" +
                (ins.Element("PREGNANT").ValueOrEmptyString().Trim() == "1"
                    ? "Pregnant: Yes\r\n"
                    : string.Empty) +
                (ins.Element("CERVIX").ValueOrEmptyString().Trim() == "1" ? "State of cervix: Benign\r\n" : string.Empty) +
                (ins.Element("CERVIX").ValueOrEmptyString().Trim() == "2"
                    ? "State of cervix: Suspicious\r\n"
                    : string.Empty) +
                (ins.Element("EROSION").ValueOrEmptyString().Trim() == "1" ? "Erosion is present\r\n" : string.Empty) +
                (ins.Element("POSTNATAL").ValueOrEmptyString().Trim() == "1" ? "Post Natal: Yes\r\n" : string.Empty) +
                (ins.Element("POSTMENOPAUSAL").ValueOrEmptyString().Trim() == "1"
                    ? "Post-Menopausal : Yes\r\n"
                    : string.Empty) +
                (ins.Element("OCP").ValueOrEmptyString().Trim() == "1" ? "OCP: Yes\r\n" : string.Empty) +
                (ins.Element("HRT").ValueOrEmptyString().Trim() == "1" ? "HRT: Yes\r\n" : string.Empty) +
                (ins.Element("HYSTERECTOMY").ValueOrEmptyString().Trim() == "1"
                    ? "Hysterectomy: Yes\r\n"
                    : string.Empty) +
                (ins.Element("RADIORX").ValueOrEmptyString().Trim() == "1" ? "Radiotherapy: Yes\r\n" : string.Empty) +
                (ins.Element("IUD").ValueOrEmptyString().Trim() == "1" ? "IUCD: Yes\r\n" : string.Empty) +
                (ins.Element("BLEEDING").ValueOrEmptyString().Trim() == "1"
                    ? "Abnormal bleeding: Yes\r\n"
                    : string.Empty),
                // additional radiology reason
                "",
                // freetext request instruction
                ins.Element("FREETEXTITEM").ValueOrEmptyString(),
                masterId,
                null,
                null,
                null,
                facilityId,
                "",
                0,
                "",
                null,
                null,
                userName,
                0);
            }
        }

        /// <summary>
        /// Imports each active Image element as film-strip images attached to a medical note. It
        /// reuses the note GetMedicalNote finds for the date, patient and provider, or creates one
        /// through AddMedicalNote. Each non-empty DocumentPage content is then saved as an image
        /// linked to that note.
        /// </summary>
        private void ImportClinicalImages(int masterId, XContainer xDoc, int? userId, string userName, int presetInternalProvider, bool samePractice)
        {
            foreach (XElement ins in xDoc.Descendants("Image").Where(i => IsRecordActive(i)))
            {
                DateTime corrDate = DateTime.MinValue;
                DateTime created = DateTime.MinValue;
                // CORRESPONDENCEDATEANDTIME takes priority whenever the element exists, even when
                // it is empty.
                DateTime.TryParse(ins.Element("CORRESPONDENCEDATEANDTIME")?.Value ?? ins.Element("CORRESPONDENCEDATE").ValueOrEmptyString(), out corrDate);
                DateTime.TryParse(ins.Element("CREATED").ValueOrEmptyString(), out created);
                int providerId = 0;
                int confidential = 0;
                int.TryParse(ins.Element("USERID").ValueOrEmptyString(), out providerId);
                providerId = GetProvider(presetInternalProvider, samePractice, providerId, 1, ins.Element("DRNAME").ValueOrEmptyString().Trim());
                // The file's CREATED value is kept only for the same practice, with a resolved
                // provider id of at least 1 that Providers.All.FindById knows. Otherwise created
                // is cleared, and corrDate takes its place in the note lookup and the note
                // creation.
                if (!(samePractice && providerId >= 1) || Providers.All.FindById(providerId) == null)
                {
                    created = DateTime.MinValue;
                }
                int.TryParse(ins.Element("CONFIDENTIALFLAG").ValueOrEmptyString(), out confidential);
                int medicalId = 0;

                // Looks up an existing note using created, or corrDate when created is
                // DateTime.MinValue.
                DatabaseExtensions.with("exec dbo.GetMedicalNote", "", rdrM =>
                    {
                        int.TryParse(rdrM.GetValue(0).ToString(), out medicalId);

                    }, created == DateTime.MinValue ? corrDate : created, masterId, providerId);

                if (medicalId < 1)
                {
                    // AddMedicalNote also uses corrDate when created is DateTime.MinValue. DETAIL
                    // goes into the complaint position and COMMENT into the note text position.
                    medicalId = AddMedicalNote(masterId, created, corrDate, samePractice ? ins.Element("CREATOR")?.Value ?? userName : userName, providerId, ins.Element("DETAIL").ValueOrEmptyString().Trim(),
                        string.Empty, ins.Element("COMMENT").ValueOrEmptyString().Trim(), string.Empty, string.Empty, confidential, userId);
                }

                foreach (XElement page in ins.Descendants("DocumentPage"))
                {
                    string payload = page.Element("Content").ValueOrEmptyString();
                    if (!string.IsNullOrEmpty(payload))
                    {
                        // SaveContentAsImage passes the new image id to the callback. Only a
                        // positive id is attached to the note, so a null or non-positive id adds
                        // no film-strip row.
                        PatientExportHelper.SaveContentAsImage(payload, masterId, imageId =>
                        {
                            if (imageId.HasValue && imageId.Value > 0)
                            {
                                // samePractice ? created : DateTime.Now can still pass
                                // DateTime.MinValue when created was cleared above.
                                DatabaseExtensions.with("exec [dbo].[FilmStipImagesInsert]", "",
                                        rdr =>
                                        {

                                        }, imageId, medicalId, masterId, userName, samePractice ? created : DateTime.Now);
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Turns each active Visit element into a medical note. The note text starts with the
        /// doctor's name, followed by the examination text and any visit reasons from
        /// ReasonForVisit. Complaint, history, assessment and management text come from their own
        /// elements.
        /// </summary>
        private void ImportVisits(int masterId, XContainer xDoc, int? userId, string userName, int presetInternalProvider, bool samePractice)
        {
            foreach (XElement ins in xDoc.Descendants("Visit").Where(i => IsRecordActive(i)))
            {
                int visitId = 0;
                int drId = 0;
                int confidential = 0;
                int.TryParse(ins.Element("CONFIDENTIAL").ValueOrEmptyString(), out confidential);
                int.TryParse(ins.Element("VISITID").ValueOrEmptyString(), out visitId);
                int.TryParse(ins.Element("FK_PROVIDER_PROVIDERID").ValueOrEmptyString(), out drId);
                // DRNAME is passed untrimmed here, unlike most other GetProvider calls in this
                // file.
                drId = GetProvider(presetInternalProvider, samePractice, drId, 1, ins.Element("DRNAME").ValueOrEmptyString());

                DateTime visitDate = DateTime.MinValue;
                // VISITDATEANDTIME wins over VISITDATE whenever that element exists.
                DateTime.TryParse(ins.Element("VISITDATEANDTIME")?.Value ?? ins.Element("VISITDATE").ValueOrEmptyString(), out visitDate);

                DateTime recordedDate = DateTime.MinValue;
                DateTime.TryParse(ins.Element("RECORDEDDATE").ValueOrEmptyString(), out recordedDate);

                string exam = PatientExportHelper.NonNilValue(ins.Element("EXAM").ValueOrEmptyString());

                // Templates are n/a, no vip3 converted data will have Templates
                if (ins.Element("VIPTEXTMGMT") == null)
                {
                    // When VIPTEXTMGMT is absent, the EXAM value is replaced by a plain-text
                    // conversion of the RTF VISITNOTES.
                    exam = Converter.RTFToText(ins.Element("VISITNOTES").ValueOrEmptyString());
                }

                // For the same practice, the note's created time is RECORDEDDATE. Otherwise
                // DateTime.MinValue is passed, which makes AddMedicalNote use the visit date
                // instead. The creator follows the usual rule: CREATOR or the importing user for
                // the same practice, and always the importing user otherwise.
                AddMedicalNote(masterId, (samePractice ? recordedDate : DateTime.MinValue), visitDate, samePractice ? ins.Element("CREATOR")?.Value ?? userName : userName,
                    drId,
                    ins.Element("VIPCOMPLAINT").ValueOrEmptyString(),
                              PatientExportHelper.NonNilValue(ins.Element("HISTORY").ValueOrEmptyString()),
                              "Dr. Name: " + ins.Element("DRNAME").ValueOrEmptyString() +
                                "\r\n" + exam + ReasonForVisit(visitId, xDoc),
                    ins.Element("VIPASSESSMENT").ValueOrEmptyString(),
                    ins.Element("VIPTEXTMGMT").ValueOrEmptyString(),
                              confidential,
                    userId);
            }
        }

        /// <summary>
        /// Creates a medical note and returns its NewMedicalId, or 0 when MedicalInsert returns no
        /// row. It first gets an encounter from GetEncounter for the patient, the date and the
        /// user, then inserts the note under that encounter. The date used is created, or noteDate
        /// when created is DateTime.MinValue; the same rule sets the insert's last argument.
        /// </summary>
        private static int AddMedicalNote(int masterId, DateTime created, DateTime noteDate, string userName, int providerId,
            string complaint, string history, string textnote, string assessment, string textmgmt, int confidential, int? uoptionId)
        {
            int encounterId = 0;
            int medicalId = 0;
            DatabaseExtensions.with("exec dbo.GetEncounter", "", rdrE =>
            {
                // A missing or non-integer encounter id leaves encounterId at 0.
                int.TryParse(rdrE.GetValue(0).ToString(), out encounterId);

            }, masterId, created == DateTime.MinValue ? noteDate : created, userName, null);

            // Must run after GetEncounter, because encounterId is one of its arguments.
            DatabaseExtensions.with("exec dbo.MedicalInsert", "", rdrM =>
            {
                medicalId = DatabaseExtensions.to<int>("NewMedicalId", rdrM);

            },
            (int?)null,
                noteDate,
                providerId,
                1,
                (byte)0,
                complaint,
                (int?)null,
                history,
                textnote,
                assessment,
                (int?)null,
                textmgmt,
                confidential,
                encounterId,
                uoptionId,
                (int?)null,
                masterId,
                userName,
                (int?)null,
                (int?)null,
                created == DateTime.MinValue ? noteDate : created);
            return medicalId;
        }

        /// <summary>
        /// Builds the extra visit text from every active Reason element whose VISITID equals
        /// visitId. Each match adds a Reason line and, where set, lines for severity, acuteness,
        /// fracture, displacement and the condition text. Example: SEVERITYCODE 2 and ACUTECODE 1
        /// add "Severity of the condition: Moderate" and "Acuteness of the condition: Acute". The
        /// result gets a heading, or is empty when nothing matched.
        /// </summary>
        private static string ReasonForVisit(int visitId, XContainer xDoc)
        {
            // A visit without a positive id cannot match any reason, so the Reason elements are
            // not scanned.
            if (visitId < 1)
            {
                return "";
            }

            var reasBuilder = new StringBuilder();
            var reasons = xDoc.Descendants("Reason").Where(i => IsRecordActive(i));
            foreach (XElement ins in reasons)
            {
                int vid = 0;
                int sev = 0;
                int acute = 0;
                int frac = 0;
                int disp = 0;
                int.TryParse(ins.Element("VISITID").ValueOrEmptyString(), out vid);
                int.TryParse(ins.Element("SEVERITYCODE").ValueOrEmptyString(), out sev);
                int.TryParse(ins.Element("ACUTECODE").ValueOrEmptyString(), out acute);
                int.TryParse(ins.Element("FRACTURE").ValueOrEmptyString(), out frac);
                int.TryParse(ins.Element("DISPLACED").ValueOrEmptyString(), out disp);
                if (vid != visitId) continue; // if FK_VISIT_VISITID doesn't match
                reasBuilder.AppendLine("Reason: " + ins.Element("REASON").ValueOrEmptyString().Trim());
                if (sev > 0)
                {
                    // Codes above 3 still print the heading, with an empty value.
                    reasBuilder.AppendLine("Severity of the condition: " + (sev == 1 ? "Minor" : sev == 2 ? "Moderate" : sev == 3 ? "Severe" : ""));
                }
                if (acute > 0)
                {
                    // Only 1 reads Acute; every other positive code reads Chronic.
                    reasBuilder.AppendLine("Acuteness of the condition: " + (acute == 1 ? "Acute" : "Chronic"));
                }
                if (frac == 1)
                {
                    reasBuilder.AppendLine("Fracture: Yes");
                }
                if (disp > 0)
                {
                    // 1 prints Yes; any other positive code prints Undisplaced.
                    reasBuilder.AppendLine("Fracture is displaced: " + (disp == 1 ? "Yes" : "Undisplaced"));
                }
                var cond = PatientExportHelper.NonNilValue(ins.Element("CONDITION").ValueOrEmptyString()).Trim();
                if (cond.Length > 0)
                {
                    reasBuilder.AppendLine(cond);
                }
            }
            // The heading uses \r\n, while AppendLine ends each reason line with
            // Environment.NewLine.
            return reasBuilder.Length > 0 ? "\r\nReason for visit (add. info):\r\n" + reasBuilder.ToString() : string.Empty;
        }

        /// <summary>
        /// Imports each active Action as a task through TasksInsert. From the insert's callback it
        /// adds the task-user row through TaskUsersInsert, using the new NewTaskId. Creator and
        /// owner ids from the file are kept only for the same practice and only when Users.All
        /// knows them; otherwise userIdToUse is used.
        /// </summary>
        private static void ImportActions(int masterId, XContainer xDoc, int userIdToUse, bool samePractice, string userName)
        {
            foreach (var action in xDoc.Descendants("Action").Where(i => IsRecordActive(i)))
            {
                int creatorId = 0;
                int ownerId = 0;
                int priority = 0;
                int done = 0;
                int confidentialFlag = 0;
                int.TryParse(action.Element("FK_CREATOR_UOPTIONID").ValueOrEmptyString(), out creatorId);
                int.TryParse(action.Element("FK_OWNER_UOPTIONID").ValueOrEmptyString(), out ownerId);
                int.TryParse(action.Element("PRIORITY").ValueOrEmptyString(), out priority);
                int.TryParse(action.Element("ACTIONSTATUS").ValueOrEmptyString(), out done);
                int.TryParse(action.Element("CONFIDENTIALFLAG").ValueOrEmptyString(), out confidentialFlag);


                // Example: for another practice, a FK_CREATOR_UOPTIONID of 12 is dropped and
                // creatorId becomes userIdToUse. For the same practice it is kept only if
                // Users.All.FindById(12) finds a user. The owner follows the same rule.
                if (!(samePractice && creatorId >= 1) || Users.All.FindById(creatorId) == null)
                {
                    creatorId = userIdToUse;
                }

                if (!(samePractice && ownerId >= 1) || Users.All.FindById(ownerId) == null)
                {
                    ownerId = userIdToUse;
                }

                DateTime created = DateTime.Now;
                // CREATED is used instead of ADDED whenever that element exists.
                DateTime.TryParse(action.Element("CREATED")?.Value ?? action.Element("ADDED").ValueOrEmptyString(), out created);

                DateTime dueDate = DateTime.MinValue;
                DateTime.TryParse(action.Element("DUEDATE").ValueOrEmptyString(), out dueDate);

                DateTime datedone = DateTime.MinValue;
                // PERFORMED becomes the done date; when it does not parse, null is sent to both
                // procedures.
                DateTime.TryParse(action.Element("PERFORMED").ValueOrEmptyString(), out datedone);

                // Priority 1 is stored as 3, 2 as 2, and any other value as 1. ACTIONSTATUS goes
                // through unchanged as done.
                DatabaseExtensions.with("exec [dbo].[TasksInsert]", "",
                    rdr =>
                    {

                        // Runs inside TasksInsert's callback because it needs the NewTaskId of the
                        // row just inserted.
                        DatabaseExtensions.with("exec [dbo].[TaskUsersInsert]", "",
                                creatorId, DatabaseExtensions.to<int>("NewTaskId", rdr), samePractice ? action.Element("CREATOR").ValueOrEmptyString().Trim() : userName,
                                action.Element("CREATOR").ValueOrEmptyString().Trim(), 0, done, action.Element("DONEBY").ValueOrEmptyString().Trim(),
                                action.Element("COMMENT").ValueOrEmptyString().Trim(), datedone == DateTime.MinValue ? null : datedone.sql().Replace("'", ""), 0);
                    }
                    ,
                    null,
                    "T",
                    creatorId,
                    created,
                    dueDate == DateTime.MinValue ? null : dueDate.sql().Replace("'", ""),
                    priority == 1 ? 3 : priority == 2 ? 2 : 1,
                    masterId,
                    action.Element("ACTIONTEXT").ValueOrEmptyString().Trim(),
                    done,
                    datedone == DateTime.MinValue ? null : datedone.sql().Replace("'", ""),
                    action.Element("DONEBY").ValueOrEmptyString().Trim(),
                    action.Element("COMMENT").ValueOrEmptyString().Trim(),
                    string.Empty,
                    null,
                    0,
                    null,
                    null,
                    0,
                    0,
                    string.Empty,
                    0,
                    samePractice ? action.Element("CREATOR").ValueOrEmptyString().Trim() : userName,
                    null,
                    confidentialFlag == 1,
                    ownerId
                    );
            }
        }

        /// <summary>
        /// Imports each active Pregnancy through PE_AddObstetricHistory. From the insert's callback
        /// it imports the pregnancy's antenatal visits and births against the new maternid.
        /// Unparsed dates are sent as null, and coded fields as bytes that default to 0.
        /// </summary>
        private static void ImportObstetricHistory(int masterId, XContainer xDoc, bool samePractice, string userName)
        {
            foreach (XElement ins in xDoc.Descendants("Pregnancy").Where(i => IsRecordActive(i)))
            {
                DateTime endDate = DateTime.MinValue;
                DateTime edcByDate = DateTime.MinValue;
                DateTime edcByScan = DateTime.MinValue;
                DateTime actualLmp = DateTime.MinValue;
                DateTime estLab = DateTime.MinValue;
                DateTime fullDil = DateTime.MinValue;
                DateTime placDel = DateTime.MinValue;
                DateTime created = DateTime.Now;

                // DELIVERY is used as the end date in preference to ENDDATE whenever that element
                // exists.
                DateTime.TryParse(ins.Element("DELIVERY")?.Value ?? ins.Element("ENDDATE").ValueOrEmptyString(), out endDate);
                DateTime.TryParse(ins.Element("EDCBYDATE").ValueOrEmptyString(), out edcByDate);
                DateTime.TryParse(ins.Element("EDCBYSCAN").ValueOrEmptyString(), out edcByScan);
                DateTime.TryParse(ins.Element("ACTUALLMP").ValueOrEmptyString(), out actualLmp);
                DateTime.TryParse(ins.Element("ESTLAB").ValueOrEmptyString(), out estLab);
                DateTime.TryParse(ins.Element("FULLDIL").ValueOrEmptyString(), out fullDil);
                DateTime.TryParse(ins.Element("PLACDEL").ValueOrEmptyString(), out placDel);
                DateTime.TryParse(ins.Element("CREATED").ValueOrEmptyString(), out created);

                byte gestationLength = 0;
                byte hypertension = 0;
                byte renalDisease = 0;
                byte outcome = 0;
                byte deliveryMode = 0;
                byte augmentation = 0;
                byte analgesia = 0;
                byte perineum = 0;
                byte placenta = 0;
                byte pnPerineum = 0;
                byte pnUterus = 0;
                byte pnContraception = 0;

                byte.TryParse(ins.Element("GESTATIONLENGTH").ValueOrEmptyString(), out gestationLength);
                byte.TryParse(ins.Element("HYPERTENSION").ValueOrEmptyString(), out hypertension);
                byte.TryParse(ins.Element("RENALDISEASE").ValueOrEmptyString(), out renalDisease);
                byte.TryParse(ins.Element("OUTCOMECODE").ValueOrEmptyString(), out outcome);
                byte.TryParse(ins.Element("DELIVERYCODE").ValueOrEmptyString(), out deliveryMode);
                byte.TryParse(ins.Element("AUGMENTATIONCODE").ValueOrEmptyString(), out augmentation);
                byte.TryParse(ins.Element("ANALGESIACODE").ValueOrEmptyString(), out analgesia);
                byte.TryParse(ins.Element("PERINEUMCODE").ValueOrEmptyString(), out perineum);
                byte.TryParse(ins.Element("PLACENTACODE").ValueOrEmptyString(), out placenta);
                byte.TryParse(ins.Element("PNPERINEUM").ValueOrEmptyString(), out pnPerineum);
                byte.TryParse(ins.Element("PNUTERUS").ValueOrEmptyString(), out pnUterus);
                byte.TryParse(ins.Element("PNCONTRACEPTION").ValueOrEmptyString(), out pnContraception);

                int pregnancyId = 0;
                // The file's PREGNANCYID is used to find this pregnancy's visits and births; the
                // new rows are attached to the maternid returned by the insert.
                int.TryParse(ins.Element("PREGNANCYID").ValueOrEmptyString(), out pregnancyId);

                int maternId = 0;

                // The child imports run inside the callback because they need maternid from the
                // insert's result.
                DatabaseExtensions.with("exec [dbo].PE_AddObstetricHistory", "", rdr =>
                {
                    maternId = DatabaseExtensions.to<int>("maternid", rdr);
                    ImportAnteNatalVisits(pregnancyId, maternId, xDoc, samePractice, userName);
                    ImportBirths(pregnancyId, maternId, xDoc);
                },
                masterId,
                endDate == DateTime.MinValue ? null : endDate.sql().Replace("'", ""),
                edcByDate == DateTime.MinValue ? null : edcByDate.sql().Replace("'", ""),
                edcByScan == DateTime.MinValue ? null : edcByScan.sql().Replace("'", ""),
                actualLmp == DateTime.MinValue ? null : actualLmp.sql().Replace("'", ""),
                gestationLength,
                hypertension,
                renalDisease,
                outcome,
                estLab == DateTime.MinValue ? null : estLab.sql().Replace("'", ""),
                fullDil == DateTime.MinValue ? null : fullDil.sql().Replace("'", ""),
                placDel == DateTime.MinValue ? null : placDel.sql().Replace("'", ""),
                deliveryMode,
                augmentation,
                analgesia,
                perineum,
                ins.Element("PERINEUM").ValueOrEmptyString().Trim(),
                placenta,
                ins.Element("PLACKEPT").ValueOrEmptyString().Trim(),
                pnPerineum,
                pnUterus,
                pnContraception,
                ins.Element("DELIVERYNOTES").ValueOrEmptyString().Trim(),
                ins.Element("PNVISITNOTES").ValueOrEmptyString().Trim(),
                samePractice ? ins.Element("CREATOR").ValueOrEmptyString().Trim() : userName,
                samePractice ? created : DateTime.Now
                    );
            }
        }

        /// <summary>
        /// Adds every active AntenatalVisit whose PREGNANCYID text equals incomingId written as an
        /// integer, storing each against newMaternId. The match is on text, so a PREGNANCYID of
        /// "007" does not match 7. When the pregnancy's own id did not parse, incomingId is 0 and
        /// visits with PREGNANCYID "0" are taken.
        /// </summary>
        private static void ImportAnteNatalVisits(int incomingId, int newMaternId, XContainer xDoc, bool samePractice, string userName)
        {
            foreach (XElement ins in xDoc.Descendants("AntenatalVisit").Where(i => IsRecordActive(i) && i.Element("PREGNANCYID").ValueOrEmptyString() == incomingId.ToString()))
            {
                decimal weight = 0;
                decimal fundusHeight = 0;
                // Weight and fundal height are parsed as decimals under the current culture and
                // are 0 when parsing fails.
                decimal.TryParse(ins.Element("WEIGHT").ValueOrEmptyString(), out weight);
                decimal.TryParse(ins.Element("FUNDUSHEIGHT").ValueOrEmptyString(), out fundusHeight);
                byte protein = 0;
                byte glucose = 0;
                byte ankleOedema = 0;
                byte presentation = 0;
                byte engaged = 0;
                byte foetalHeart = 0;
                byte movements = 0;

                byte.TryParse(ins.Element("PROTEIN").ValueOrEmptyString(), out protein);
                byte.TryParse(ins.Element("GLUCOSE").ValueOrEmptyString(), out glucose);
                byte.TryParse(ins.Element("ANKLEOEDEMA").ValueOrEmptyString(), out ankleOedema);
                byte.TryParse(ins.Element("PRESENTATION").ValueOrEmptyString(), out presentation);
                byte.TryParse(ins.Element("ENGAGED").ValueOrEmptyString(), out engaged);
                byte.TryParse(ins.Element("FOETALHEART").ValueOrEmptyString(), out foetalHeart);
                byte.TryParse(ins.Element("MOVEMENTS").ValueOrEmptyString(), out movements);

                DateTime visitDate = DateTime.MinValue;
                DateTime created = DateTime.Now;
                DateTime updated = DateTime.MinValue;
                DateTime.TryParse(ins.Element("VISITDATE").ValueOrEmptyString(), out visitDate);
                DateTime.TryParse(ins.Element("CREATED").ValueOrEmptyString(), out created);

                DateTime.TryParse(ins.Element("UPDATED").ValueOrEmptyString(), out updated);

                // Blood pressure is sent as one string, SYSTOLIC/DIASTOLIC; for example, 120 and
                // 80 give "120/80".
                DatabaseExtensions.with("exec [dbo].PE_AddAnteNatalVisits", "",
                rdr =>
                {

                }, newMaternId,
                visitDate == DateTime.MinValue ? null : visitDate.sql().Replace("'", ""),
                protein,
                glucose,
                ankleOedema,
                weight,
                ins.Element("SYSTOLIC").ValueOrEmptyString().Trim() + "/" + ins.Element("DIASTOLIC").ValueOrEmptyString().Trim(),
                ins.Element("SIZEBYDATES").ValueOrEmptyString().Trim(),
                ins.Element("CLINICALSIZE").ValueOrEmptyString().Trim(),
                presentation,
                engaged,
                foetalHeart,
                fundusHeight,
                PatientExportHelper.NonNilValue(ins.Element("COMMENT").ValueOrEmptyString()).Trim(),
                movements,
                samePractice ? created : DateTime.Now,
                samePractice ? updated : DateTime.MinValue,
                ins.Element("MODIFIERNAME").ValueOrEmptyString().Trim(),
                samePractice ? ins.Element("CREATOR").ValueOrEmptyString().Trim() : userName
                    );
            }
        }

        /// <summary>
        /// Adds every active Birth of the given incoming pregnancy against newMaternId. The birth
        /// order sent is the counter border, not the parsed BIRTHORDER; BIRTHORDER sets the order
        /// in which births are inserted.
        /// </summary>
        private static void ImportBirths(int incomingId, int newMaternId, XContainer xDoc)
        {
            byte border = 0;

            // BIRTHORDER is sorted as text, so "10" comes before "2"; single-digit orders sort as
            // numbers would.
            foreach (XElement ins in xDoc.Descendants("Birth").Where(i => IsRecordActive(i) && i.Element("PREGNANCYID").ValueOrEmptyString() == incomingId.ToString()).OrderBy(i => i.Element("BIRTHORDER").ValueOrEmptyString()))
            {
                byte birthOrder = 0;
                byte apgar1 = 0;
                byte apgar5 = 0;
                byte born = 0;
                byte sex = 0;

                byte.TryParse(ins.Element("BIRTHORDER").ValueOrEmptyString(), out birthOrder);
                byte.TryParse(ins.Element("APGAR1").ValueOrEmptyString(), out apgar1);
                byte.TryParse(ins.Element("APGAR5").ValueOrEmptyString(), out apgar5);
                byte.TryParse(ins.Element("LIVE").ValueOrEmptyString(), out born);
                byte.TryParse(ins.Element("SEX").ValueOrEmptyString(), out sex);

                decimal weight = 0;
                // WEIGHT is later divided by 1000 before being sent; for example, 3450 becomes
                // 3.45.
                decimal.TryParse(ins.Element("WEIGHT").ValueOrEmptyString(), out weight);

                DatabaseExtensions.with("exec [dbo].PE_AddBirths", "",
                rdr =>
                {
                    // border is increased in the callback, after its current value has already
                    // been sent. The first birth goes out with 0, and the next with 1 only if the
                    // first insert returned a row for the callback.
                    border++;

                }, newMaternId,
                border,
                (weight / 1000),
                apgar1,
                apgar5,
                born,
                sex,
                ins.Element("FIRSTNAME").ValueOrEmptyString().Trim()
                    );
            }
        }

        /// <summary>
        /// Imports each active Investigation whose RECORDSTATUS is 1 or 9 through
        /// PE_AddInvestigation. When the insert returns NewLrobrId, the callback stores REPORTBODY
        /// as a Full Report image result, then each active Result sharing the investigation's
        /// REPORTID as a separate result. For another practice, request and provider ids are zeroed
        /// and created times become the current time.
        /// </summary>
        private void ImportInvestigations(int masterId, XContainer xDoc, int presetInternalProvider, bool samePractice, string userName)
        {
            foreach (XElement ins in xDoc.Descendants("Investigation").Where(i => IsRecordActive(i)))
            {
                var importIt = false;

                byte recordStatus = 0;
                byte.TryParse(ins.Element("RECORDSTATUS").ValueOrEmptyString().Trim(), out recordStatus);

                // Any other status skips the record, including a missing or unreadable one that
                // parses as 0.
                if (recordStatus == 1 || recordStatus == 9)
                    importIt = true;

                if (!importIt) continue;

                int userId = 0;
                int requestId = 0;
                int providerId = 0;
                int.TryParse(ins.Element("USERID").ValueOrEmptyString(), out userId);
                // USERID is replaced by GetProvider's result, using the internal preset and
                // DRNAME.
                userId = GetProvider(presetInternalProvider, samePractice, userId, 1, ins.Element("DRNAME").ValueOrEmptyString().Trim());
                int.TryParse(ins.Element("REQUESTID").ValueOrEmptyString(), out requestId);
                int.TryParse(ins.Element("PROVIDERID").ValueOrEmptyString(), out providerId);

                if (!samePractice)
                {
                    requestId = 0;
                    providerId = 0;
                }

                byte normalFlag = 0;
                byte actioned = 0;
                byte action = 0;
                byte.TryParse(ins.Element("NORMALFLAG").ValueOrEmptyString(), out normalFlag);
                byte.TryParse(ins.Element("ACTIONED").ValueOrEmptyString(), out actioned);
                byte.TryParse(ins.Element("ACTION").ValueOrEmptyString(), out action);


                DateTime importDate = DateTime.MinValue;
                DateTime requestDate = DateTime.MinValue;
                DateTime collectionDate = DateTime.MinValue;
                DateTime reportDate = DateTime.MinValue;
                DateTime actionDate = DateTime.MinValue;
                DateTime created = DateTime.MinValue;
                DateTime updated = DateTime.MinValue;
                // CREATEDDATEANDTIME wins over IMPORTDATE when that element exists; below,
                // ACTIONDATE likewise wins over CHECKDATE.
                DateTime.TryParse(ins.Element("CREATEDDATEANDTIME")?.Value ?? ins.Element("IMPORTDATE").ValueOrEmptyString(), out importDate);
                DateTime.TryParse(ins.Element("REQUESTDATE").ValueOrEmptyString(), out requestDate);
                DateTime.TryParse(ins.Element("COLLECTIONDATE").ValueOrEmptyString(), out collectionDate);
                DateTime.TryParse(ins.Element("REPORTDATE").ValueOrEmptyString(), out reportDate);
                DateTime.TryParse(ins.Element("ACTIONDATE")?.Value ?? ins.Element("CHECKDATE").ValueOrEmptyString(), out actionDate);
                DateTime.TryParse(ins.Element("CREATED").ValueOrEmptyString(), out created);
                DateTime.TryParse(ins.Element("UPDATED").ValueOrEmptyString(), out updated);

                // Names are built by joining TITLE, FIRSTNAME and SURNAME (and the CHECKBY
                // versions) with single spaces, so missing parts leave extra spaces. Dates equal
                // to DateTime.MinValue are sent as null.
                DatabaseExtensions.with("exec [dbo].PE_AddInvestigation", "", r =>
                {
                    if (r.HasColumn("NewLrobrId"))
                    {
                        var lrobrId = DatabaseExtensions.to<int>("NewLrobrId", r);
                        // Add body as a full result in the result view power-tools
                        var contentDoc = ins.Element("REPORTBODY").ValueOrEmptyString().Trim();
                        if (!string.IsNullOrEmpty(contentDoc))
                        {
                            // The report body is saved as an image first, and its result row is
                            // written only when a positive image id comes back.
                            PatientExportHelper.SaveContentAsImage(contentDoc, masterId, imageId =>
                            {
                                if (imageId.HasValue && imageId.Value > 0)
                                {
                                    // The full-report result uses data type RP, no value, units,
                                    // range or flag, and a DateTime.MinValue updated time that
                                    // ImportInvestigationResult sends as null.
                                    ImportInvestigationResult(masterId, lrobrId, samePractice ? created : DateTime.Now, DateTime.MinValue, reportDate, "RP",
                                        string.Empty, string.Empty, string.Empty, string.Empty,
                                        samePractice ? ins.Element("CREATOR").ValueOrEmptyString().Trim() : userName, string.Empty, "Full Report", imageId);
                                }
                            });
                        }

                        // Results are matched across the whole document by trimmed REPORTID text,
                        // not by nesting under the investigation.
                        foreach (XElement result in xDoc.Descendants("Result").Where(i => IsRecordActive(i) && i.Element("REPORTID").ValueOrEmptyString().Trim() == ins.Element("REPORTID").ValueOrEmptyString().Trim()))
                        {
                            DateTime obxCreated = DateTime.MinValue;
                            DateTime obxUpdated = DateTime.MinValue;
                            DateTime obxReportDate = DateTime.MinValue;
                            DateTime.TryParse(result.Element("CREATED").ValueOrEmptyString(), out obxCreated);
                            DateTime.TryParse(result.Element("UPDATED").ValueOrEmptyString(), out obxUpdated);
                            DateTime.TryParse(result.Element("REPORTDATE").ValueOrEmptyString(), out obxReportDate);

                            var abnormalFlag = result.Element("ABNORMALFLAG").ValueOrEmptyString().Trim();
                            // An ABNORMAL element is parsed with byte.Parse, which throws on
                            // non-numeric text or values above 255. Without that element, any
                            // non-empty ABNORMALFLAG gives 1 and an empty one 0.
                            var abNormal = result.Element("ABNORMAL") != null ? byte.Parse(result.Element("ABNORMAL").ValueOrEmptyString()) : (byte)(string.IsNullOrEmpty(abnormalFlag) ? 0 : 1);

                            // A LOINC code, when present, is sent as "Loinc: " followed by the
                            // code; otherwise an empty string is sent.
                            var extraInfo = string.IsNullOrEmpty(result.Element("LOINCCODE").ValueOrEmptyString().Trim()) ? string.Empty : "Loinc: " + result.Element("LOINCCODE").ValueOrEmptyString().Trim();

                            ImportInvestigationResult(masterId, lrobrId, samePractice ? obxCreated : DateTime.Now, samePractice ? obxUpdated : DateTime.MinValue,
                                                    obxReportDate,
                                                    result.Element("DATATYPE").ValueOrEmptyString().Trim(),
                                                    result.Element("RESULTVALUE").ValueOrEmptyString().Trim(),
                                                    result.Element("UNITS").ValueOrEmptyString().Trim(),
                                                    result.Element("RANGE").ValueOrEmptyString().Trim(),
                                                    abnormalFlag,
                                                    samePractice ? (result.Element("CREATOR").ValueOrEmptyString().Trim()) : userName,
                                                    extraInfo,
                                                    result.Element("RESULTNAME").ValueOrEmptyString().Trim(),
                                                    null,
                                                    abNormal
                                                    );
                        }
                    }
                },
                true,
                masterId,
                providerId,
                ins.Element("PROVIDERNAME").ValueOrEmptyString().Trim(),
                requestId,
                userId,
                ins.Element("TITLE").ValueOrEmptyString().Trim() + " " + ins.Element("FIRSTNAME").ValueOrEmptyString().Trim() + " " + ins.Element("SURNAME").ValueOrEmptyString().Trim(),
                actioned,
                actionDate == DateTime.MinValue ? null : actionDate.sql().Replace("'", ""),
                ins.Element("CHECKBYTITLE").ValueOrEmptyString().Trim() + " " + ins.Element("CHECKBYFIRSTNAME").ValueOrEmptyString().Trim() + " " + ins.Element("CHECKBYSURNAME").ValueOrEmptyString().Trim(),
                reportDate == DateTime.MinValue ? null : reportDate.sql().Replace("'", ""),
                collectionDate == DateTime.MinValue ? null : collectionDate.sql().Replace("'", ""),
                (samePractice ? created : DateTime.Now),
                ins.Element("COMMENT").ValueOrEmptyString().Trim(),
                ins.Element("PROVIDERREFERENCE").ValueOrEmptyString().Trim(),
                ins.Element("LROBRSTATUS").ValueOrEmptyString().Trim(),
                samePractice ? ins.Element("CREATOR").ValueOrEmptyString().Trim() : userName,
                importDate == DateTime.MinValue ? null : importDate.sql().Replace("'", ""),
                requestDate == DateTime.MinValue ? null : requestDate.sql().Replace("'", ""),
                normalFlag,
                action,
                updated == DateTime.MinValue ? null : updated.sql().Replace("'", "")
                );
            }
        }

        /// <summary>
        /// Writes one investigation result through PE_AddInvestigationResult, sending
        /// DateTime.MinValue dates as null. reportBodyAsImageId links the row to a saved report
        /// image. abNormal is null when the caller leaves it out, as the full-report call does.
        /// </summary>
        private static void ImportInvestigationResult(int masterId, int lrobrId, DateTime obxCreated, DateTime obxUpdated, DateTime obxReportDate, string datatype, string resultValue, string units, string range, string abormalFlag, string user, string extraInfo, string testName, int? reportBodyAsImageId, byte? abNormal = null)
        {
            DatabaseExtensions.with("Exec [dbo].PE_AddInvestigationResult", "",
            rdr2 =>
            {
            },
            datatype,
            resultValue,
            units,
            range,
            abormalFlag,
            lrobrId,
            masterId,
            user,
            obxCreated == DateTime.MinValue ? null : obxCreated.sql().Replace("'", ""),
            obxUpdated == DateTime.MinValue ? null : obxUpdated.sql().Replace("'", ""),
            extraInfo,
            testName,
            obxReportDate == DateTime.MinValue ? null : obxReportDate.sql().Replace("'", ""),
                    // only apply image id if result is a fullreport
                    reportBodyAsImageId,
            abNormal
                );
        }

        private void ImportIncomingCorrespondence(int masterId, XContainer xDoc, int presetInternalProvider, int presetExternalProvider, bool samePractice, string userName)
        {
            // single correspondence record might have multiple document pages
            // each element i here corresponds to a single letter/image => one record in correspondence table
            // each DocumentPage element corresponds to a .tbl file under the matching correspondence
            // in a worst case scenario, the only information we have are createddate, title(subject) and the instance_date(createddate) which might be insufficient for the users

            foreach (XElement doc in xDoc.Descendants("Document").Where(i => IsRecordActive(i)))
            {
                DateTime corrDate = DateTime.MinValue;
                DateTime created = DateTime.MinValue;
                DateTime actionDate = DateTime.MinValue;
                DateTime.TryParse(doc.Element("CORRESPONDENCEDATEANDTIME")?.Value ?? doc.Element("CORRESPONDENCEDATE").ValueOrEmptyString(), out corrDate);
                DateTime.TryParse(doc.Element("CREATED").ValueOrEmptyString(), out created);
                DateTime.TryParse(doc.Element("ACTIONDATE").ValueOrEmptyString(), out actionDate);

                int referTo = 0;
                int referFrom = 0;
                int confidential = 0;
                int actioned = 0;

                int.TryParse(doc.Element("CONTACTID").ValueOrEmptyString(), out referTo);
                // Refer-to uses the internal preset with type argument 1 and CONTACTNAME;
                // refer-from on the next GetProvider call uses the external preset with 0 and
                // DRNAME.
                referTo = GetProvider(presetInternalProvider, samePractice, referTo, 1, doc.Element("CONTACTNAME").ValueOrEmptyString());

                int.TryParse(doc.Element("PROVIDERID").ValueOrEmptyString(), out referFrom);
                referFrom = GetProvider(presetExternalProvider, samePractice, referFrom, 0, doc.Element("DRNAME").ValueOrEmptyString());


                int.TryParse(doc.Element("CONFIDENTIALFLAG").ValueOrEmptyString(), out confidential);
                int.TryParse(doc.Element("ACTIONED").ValueOrEmptyString(), out actioned);

                // ToUpper makes the test case-insensitive, so a CATEGORY of "Specialist referral"
                // gives Referral.
                string corrType = doc.Element("CATEGORY").ValueOrEmptyString().ToUpper().Trim().Contains("REFERRAL") ? "Referral" : "Correspondence";
                foreach (XElement dp in doc.Descendants("DocumentPage"))
                {
                    string payload = dp.Element("Content").ValueOrEmptyString().Trim();
                    if (string.IsNullOrEmpty(payload)) continue;

                    // Unified document image, document TBLs are n/a to PES only V1 was supported
                    var txt = Encoding.UTF8.GetString(Convert.FromBase64String(payload));

                    // Each page's Content is base64-decoded as UTF-8 only to decide its kind.
                    // Convert.FromBase64String throws FormatException on content that is not valid
                    // base64, and this method does not catch it. Text starting with {\RTF1, in any
                    // case, becomes an RTF letter.
                    if (txt.StartsWith("{\\RTF1", StringComparison.OrdinalIgnoreCase))
                    {
                        // The RTF branch stores the decoded text with word processor code 2 and
                        // always passes CREATOR from the file. The image branch below passes the
                        // raw base64 payload, uses code 0, and uses CREATOR only for the same
                        // practice.
                        var letterId = AddCorrespondence(masterId, null, corrDate, (samePractice ? created : DateTime.Now), actionDate, (int)referTo, (int)referFrom,
                            (int)confidential, (int)actioned, doc.Element("SUBJECT").ValueOrEmptyString().Trim(), doc.Element("CORRESPONDENCESTATUS")?.Value.Trim() ?? "Received", doc.Element("CREATOR").ValueOrEmptyString().Trim(), true, corrType, 2);
                        documents.Letters.SaveRtf(letterId, txt);
                    }
                    else
                    {
                        // The correspondence row is added inside the callback so it can carry the
                        // saved image's id. Unlike the film-strip code, it is added whatever id
                        // comes back. Each page becomes its own correspondence row.
                        PatientExportHelper.SaveContentAsImage(payload, masterId, imageId =>
                        {
                            AddCorrespondence(masterId, imageId, corrDate, (samePractice ? created : DateTime.Now), actionDate, (int)referTo, (int)referFrom,
                            (int)confidential, (int)actioned, doc.Element("SUBJECT").ValueOrEmptyString().Trim(), doc.Element("CORRESPONDENCESTATUS")?.Value.Trim() ?? "Received", samePractice ? doc.Element("CREATOR").ValueOrEmptyString().Trim() : userName, true, corrType, 0);
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Inserts one correspondence letter row and returns its NewLetterId, or 0 when no row
        /// comes back. Fixed null, empty or 0 values fill the procedure's other positions.
        /// Non-positive refer ids become null, DateTime.MinValue action and created times become
        /// null, and any positive actioned value is sent as 1.
        /// </summary>
        private static int AddCorrespondence(int masterId, int? imageId, DateTime corrDate, DateTime created, DateTime actionDate, int referTo, int referFrom, int confidential, int actioned, string subject, string letterStatus, string creator, bool isIncoming, string correspondenceType, byte wordproc)
        {
            int letterId = 0;
            DatabaseExtensions.with("exec [dbo].[CorrespondenceLetterInsert]", "",
                  r => { letterId = DatabaseExtensions.to<int>("NewLetterId", r); },
                  0,
                  corrDate,
                  subject?.Trim(),
                  correspondenceType,
                  isIncoming ? 1 : 0,
                  null,
                  string.Empty,
                  letterStatus,
                  string.Empty,
                  wordproc,
                  confidential,
                  imageId,
                  null,
                  actionDate == DateTime.MinValue ? null : actionDate.sql().Replace("'", ""),
                  actioned > 0 ? 1 : 0,
                  string.Empty,
                  null,
                  null,
                  null,
                  null,
                  null,
                  masterId,
                  referFrom <= 0 ? (int?)null : referFrom,
                  referTo <= 0 ? (int?)null : referTo,
                  null,
                  null,
                  string.Empty,
                  null,
                  null,
                  null,
                  null,
                  null,
                  null,
                  null,
                  0,
                  creator,
                  created == DateTime.MinValue ? null : created.sql().Replace("'", "")
            );
            return letterId;
        }

        /// <summary>
        /// Imports each active Correspondence element with non-empty CONTENT as an outgoing letter.
        /// Unlike incoming documents, CONTENT is tested for RTF as stored, with no base64 decoding.
        /// RTF is saved as letter text with code 2; anything else goes to SaveContentAsImage and is
        /// stored with code 1.
        /// </summary>
        private void ImportOutgoingCorrespondence(int masterId, XDocument xDoc, int presetInternalProvider, int presetExternalProvider, bool samePractice, string userName)
        {

            foreach (XElement corr in xDoc.Descendants("Correspondence").Where(i => IsRecordActive(i)))
            {
                DateTime corrDate = DateTime.MinValue;
                DateTime created = DateTime.MinValue;
                DateTime actionDate = DateTime.MinValue;
                DateTime.TryParse(corr.Element("CORRESPONDENCEDATEANDTIME")?.Value ??corr.Element("CORRESPONDENCEDATE").ValueOrEmptyString(), out corrDate);
                DateTime.TryParse(corr.Element("CREATED").ValueOrEmptyString(), out created);

                DateTime.TryParse(corr.Element("ACTIONDATE").ValueOrEmptyString(), out actionDate);

                int referTo = 0;
                int referFrom = 0;
                int confidential = 0;
                int actioned = 0;
                int statuscode = 0;

                int.TryParse(corr.Element("CONTACTID").ValueOrEmptyString(), out referTo);
                // Refer-to is the external contact and refer-from the internal sender, the reverse
                // of the incoming mapping.
                referTo = GetProvider(presetExternalProvider, samePractice, referTo, 0, corr.Element("CONTACTNAME").ValueOrEmptyString().Trim());

                int.TryParse(corr.Element("PROVIDERID").ValueOrEmptyString(), out referFrom);
                referFrom = GetProvider(presetInternalProvider, samePractice, referFrom, 1, corr.Element("SENDERNAME").ValueOrEmptyString().Trim());

                int.TryParse(corr.Element("CONFIDENTIALFLAG").ValueOrEmptyString(), out confidential);
                int.TryParse(corr.Element("ACTIONED").ValueOrEmptyString(), out actioned);
                int.TryParse(corr.Element("STATUSCODE").ValueOrEmptyString(), out statuscode);

                // CORRESPONDENCESTATUS wins whenever that element exists. Otherwise STATUSCODE 1
                // gives Printed/Sent, and anything else gives Draft.
                string letterStatus = corr.Element("CORRESPONDENCESTATUS")?.Value.Trim()
                    ?? (statuscode == 1 ? "Printed/Sent" : "Draft");

                string corrType = corr.Element("CATEGORY").ValueOrEmptyString().ToUpper().Trim().Contains("REFERRAL") ? "Referral" : "Correspondence";

                var payload = corr.Element("CONTENT").ValueOrEmptyString().Trim();

                // Records without content are skipped entirely, so no empty letter row is created.
                if (string.IsNullOrEmpty(payload)) continue;

                if (payload.StartsWith("{\\RTF1", StringComparison.OrdinalIgnoreCase))
                {
                    var letterId = AddCorrespondence(masterId, null, corrDate, (samePractice ? created : DateTime.Now), actionDate, (int)referTo, (int)referFrom,
                        (int)confidential, (int)actioned, corr.Element("SUBJECT").ValueOrEmptyString().Trim(), letterStatus, samePractice ? corr.Element("CREATOR").ValueOrEmptyString().Trim() : userName, false, corrType, 2);
                    documents.Letters.SaveRtf(letterId, payload);
                }
                else
                {
                    PatientExportHelper.SaveContentAsImage(payload, masterId, imageId =>
                    {
                        AddCorrespondence(masterId, imageId, corrDate, (samePractice ? created : DateTime.Now), actionDate, (int)referTo, (int)referFrom,
                            (int)confidential, (int)actioned, corr.Element("SUBJECT").ValueOrEmptyString().Trim(), letterStatus, samePractice ? corr.Element("CREATOR").ValueOrEmptyString().Trim() : userName, false, corrType, 1);
                    });
                }
            }
        }

        /// <summary>
        /// Imports each active EPCReport with content as a sent, actioned outgoing letter whose
        /// subject comes from REPORTTYPE. Refer-from is always the internal preset, and refer-to
        /// and the action date are never set, so both are stored as null. The creator is SURNAME
        /// and FIRSTNAME joined by a space.
        /// </summary>
        private void ImportEPCReports(int masterId, XDocument xDoc, int presetInternalProvider, bool samePractice)
        {
            foreach (XElement epc in xDoc.Descendants("EPCReport").Where(i => IsRecordActive(i)))
            {
                DateTime reportDate = DateTime.MinValue;
                DateTime actionDate = DateTime.MinValue;
                DateTime.TryParse(epc.Element("REPORTDATE").ValueOrEmptyString(), out reportDate);

                int referTo = 0;
                int referFrom = presetInternalProvider;

                int reporttype = 0;
                int.TryParse(epc.Element("REPORTTYPE").ValueOrEmptyString(), out reporttype);
                string subject = "EPCReport";
                // Types 1 to 5 get named subjects; for example, 3 gives Diabetes Cycle of Care.
                // Any other value keeps EPCReport.
                switch (reporttype)
                {
                    case 1: subject = "Health Assessment"; break;
                    case 2: subject = "Care Plan"; break;
                    case 3: subject = "Diabetes Cycle of Care"; break;
                    case 4: subject = "Medication Review"; break;
                    case 5: subject = "Dementia Assessment"; break;
                }

                string letterStatus = "Printed/Sent";

                var payload = epc.Element("CONTENT").ValueOrEmptyString().Trim();

                if (string.IsNullOrEmpty(payload)) continue;

                if (payload.StartsWith("{\\RTF1", StringComparison.OrdinalIgnoreCase))
                {
                    // For the same practice, the report date also serves as the created time.
                    var letterId = AddCorrespondence(masterId, null, reportDate, (samePractice ? reportDate : DateTime.Now), actionDate, (int)referTo, (int)referFrom,
                        0, 1, subject, letterStatus, epc.Element("SURNAME").ValueOrEmptyString().Trim() + " " + epc.Element("FIRSTNAME").ValueOrEmptyString().Trim(), false, "Correspondence", 2);
                    documents.Letters.SaveRtf(letterId, payload);
                }
                else
                {
                    PatientExportHelper.SaveContentAsImage(payload, masterId, imageId =>
                    {
                        AddCorrespondence(masterId, imageId, reportDate, (samePractice ? reportDate : DateTime.Now), actionDate, (int)referTo, (int)referFrom,
                            0, 1, subject, letterStatus, epc.Element("SURNAME").ValueOrEmptyString().Trim() + " " + epc.Element("FIRSTNAME").ValueOrEmptyString().Trim(), false, "Correspondence", 1);
                    });
                }
            }
        }

        /// <summary>
        /// Imports each active Immunisation through PE_AddImmunisation. The provider and vaccinator
        /// are resolved through GetProvider with the internal preset. The vaccine id is kept only
        /// for the same practice, and the status, due and planned-due codes are taken from the file
        /// only when an IMMSTATUS element exists.
        /// </summary>
        private void ImportImmunisations(int masterId, XDocument xDoc, int presetInternalProvider,
            bool samePractice, string userName)
        {
            foreach (XElement ins in xDoc.Descendants("Immunisation").Where(i => IsRecordActive(i)))
            {
                int notGiven = 0;
                int vaccineId = 0;
                int sequence = 0;
                int siteCode = 0;
                int route = 0;
                int providerId = 0;
                int vaccinatorId = 0;
                // -1 marks a code that was not supplied. The call below turns it into null, or,
                // for the status, into a value based on NOTGIVENHERE.
                int immStatusCode = -1;
                int immDueCode = -1;
                int immPlannedDueCode = -1;
                int.TryParse(ins.Element("NOTGIVENHERE").ValueOrEmptyString(), out notGiven);
                int.TryParse(ins.Element("VACCINEID").ValueOrEmptyString(), out vaccineId);
                int.TryParse(ins.Element("SEQUENCE").ValueOrEmptyString(), out sequence);
                int.TryParse(ins.Element("SITECODE").ValueOrEmptyString(), out siteCode);
                int.TryParse(ins.Element("ROUTE").ValueOrEmptyString(), out route);
                int.TryParse(ins.Element("PROVIDERID").ValueOrEmptyString(), out providerId);
                int.TryParse(ins.Element("VACCINATORID").ValueOrEmptyString(), out vaccinatorId);

                // When IMMSTATUS exists but is not numeric, TryParse sets 0, so status 0 is sent
                // rather than the NOTGIVENHERE fallback. The same applies to DUE and PLANDUE,
                // which then send 0 instead of null.
                if (ins.Element("IMMSTATUS")?.Value != null)
                {
                    int.TryParse(ins.Element("IMMSTATUS").ValueOrEmptyString(), out immStatusCode);
                    int.TryParse(ins.Element("DUE").ValueOrEmptyString(), out immDueCode);
                    int.TryParse(ins.Element("PLANDUE").ValueOrEmptyString(), out immPlannedDueCode);
                }

                DateTime givenDate = DateTime.MinValue;
                DateTime created = DateTime.MinValue;
                DateTime dateDue = DateTime.MinValue;
                DateTime.TryParse(ins.Element("GIVENDATE").ValueOrEmptyString(), out givenDate);
                DateTime.TryParse(ins.Element("CREATED").ValueOrEmptyString(), out created);
                DateTime.TryParse(ins.Element("DATEDUE").ValueOrEmptyString(), out dateDue);

                providerId = GetProvider(presetInternalProvider, samePractice, providerId, 1, ins.Element("DRNAME").ValueOrEmptyString().Trim());
                vaccinatorId = GetProvider(presetInternalProvider, samePractice, vaccinatorId, 1, ins.Element("VACCINATORNAME").ValueOrEmptyString().Trim());

                // For another practice vaccineId is sent as 0, while VACCINENAME is still sent.
                if (!samePractice)
                {
                    vaccineId = 0;
                }

                // An explicit IMMSTATUS code wins for the status; otherwise NOTGIVENHERE 1 gives 3
                // and anything else 0. Provider or vaccinator ids of 0 or less, and an unparsed
                // due date, are sent as null.
                DatabaseExtensions.with("exec [dbo].PE_AddImmunisation", "", rdr =>
                {
                }, masterId,
                vaccineId,
                ins.Element("VACCINENAME").ValueOrEmptyString().Trim(),
                givenDate,
                siteCode,
                ins.Element("SITETEXT").ValueOrEmptyString().Trim(),
                route,
                PatientExportHelper.NonNilValue(ins.Element("BATCHNUMBER").ValueOrEmptyString()).Trim(),
                PatientExportHelper.NonNilValue(ins.Element("COMMENT").ValueOrEmptyString()).Trim(),
                (providerId > 0 ? new int?(providerId) : null),
                (vaccinatorId > 0 ? new int?(vaccinatorId) : null),
                immStatusCode > -1 ? immStatusCode : notGiven == 1 ? 3 : 0,
                immDueCode > -1 ? new int?(immDueCode) : null,
                dateDue == DateTime.MinValue ? null : dateDue.sql().Replace("'", ""),
                immPlannedDueCode > -1 ? new int?(immPlannedDueCode) : null,
                samePractice ? ins.Element("CREATOR").ValueOrEmptyString().Trim() : userName,
                samePractice ? created : DateTime.Now
                );
            }
        }
    }
}
