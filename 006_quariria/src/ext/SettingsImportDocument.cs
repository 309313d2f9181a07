/*
 * Reads a settings XML file and writes each of its sections to the database, one stored-procedure
 * call per record. ImportSettings parses the whole file once and walks every name of
 * SettingsExportModules in enum-value order. For each name it hands the shared XDocument to
 * ImportSettingsModule, which switches to the one Import method that reads that section. Each
 * Import method finds its section by element name at any depth, converts every field with the
 * string helpers or a literal comparison, and passes the values plus the logged-in user name to an
 * "exec dbo.[SE_Import…]" command. An exception inside a module is logged and makes that module's
 * result false; a true result bumps a counter that IsImportSuccessFul compares with the number of
 * enum names, while a static field exposes the module in progress.
 */
using quariria.exportHelper;
using quariria.helpers;
using lanvevel;
using quariria.model;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;
using static quariria.helpers.StringExtensions;
namespace quariria.ext
{
    /// <summary>
    /// One instance handles one XML file: ImportSettings does the work, and IsImportSuccessFul and
    /// GetCurrentModuleName report on it, the first after the run and the second while it runs.
    /// </summary>
    public class SettingsImportDocument: ISettingsImportDocument
    {
        /// <summary>
        /// Static, so one value is shared by every instance in the process: a second import running
        /// at the same time overwrites it, and after a run it still holds the last module's name.
        /// It is null until the first ImportSettings call sets it.
        /// </summary>
        private static string _currentModuleName;
        private readonly SettingsExportModules _modulesToBeImported;
        /// <summary>
        /// Can be null when the internal constructor is given null; LogMe checks for that, so
        /// logging then does nothing and the import still runs.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Compares the number of enum names with the modules counted in the last run, so every
        /// name must succeed, including Self, ALL and HealthPlus, which succeed without doing any
        /// work. Example: with N names, one module whose procedure throws leaves the count at N−1
        /// and this returns false. Before ImportSettings has run the count is 0, so it reads false.
        /// </summary>
        public bool IsImportSuccessFul
        {
            //Warning: Do not make any changes to below property. 
            //It reads module count to evaluate whether whole setting import is successful
            get => Enum.GetNames(typeof(SettingsExportModules)).Length == _noOfModulesExported;
        }
        /// <summary>
        /// Modules that returned true in the latest ImportSettings run. It is reset only after the
        /// file parses, so a run that fails while reading or parsing leaves the count from the
        /// previous run in place.
        /// </summary>
        private int _noOfModulesExported = 0;
        /// <summary>
        /// Only the public constructor assigns a path here; the internal constructor leaves the
        /// initial value untouched, so only an instance built through the public constructor has a
        /// real file for ImportSettings to read.
        /// </summary>
        private string _fileTobeImported = "";
        /// <summary>
        /// For callers that build their own ILogger; no file path is taken, so this instance's path
        /// field keeps its initial value.
        /// </summary>
        internal SettingsImportDocument( SettingsExportModules modulesToBeExported, ILogger logger)
        {
            _modulesToBeImported = modulesToBeExported;
            _logger = logger;
        }
        /// <summary>
        /// Each Import method calls this once per row, inside its argument list, and puts the
        /// result last, so the user name is looked up again for every procedure call rather than
        /// once per run.
        /// </summary>
        internal static string GetLoggedInUserName() 
        { 
            return PatientExportHelper.GetLoggedInUserName();
        }
        /// <summary>
        /// Puts the import log in the directory that holds xmlFile, through
        /// SettingsImportFileLogger. FileInfo resolves a relative xmlFile against the current
        /// working directory, and a null path throws from the FileInfo constructor before any
        /// logger is built.
        /// </summary>
        public SettingsImportDocument(SettingsExportModules modulesToBeExported, string xmlFile)
        {
            _modulesToBeImported = modulesToBeExported;
            _logger = GetSettingsImportLogger(new FileInfo(xmlFile).DirectoryName);
            _fileTobeImported = xmlFile;
        }
        /// <summary>
        /// The single point where the file-based constructor picks its logger type; outputLocation
        /// is the directory name taken from the import file's path.
        /// </summary>
        private ILogger GetSettingsImportLogger(string outputLocation)
        {
            return new SettingsImportFileLogger(outputLocation);
        }
        /// <summary>
        /// Runs every module in turn against one parsed copy of the file. Errors inside a module
        /// are logged and do not stop later modules; only a failure to read or parse the file
        /// itself leaves this method with an exception. Callers check IsImportSuccessFul
        /// afterwards.
        /// </summary>
        public void ImportSettings()
        {
            // The whole file is read into a string and parsed before any module runs, and this
            // line sits outside the try. A missing file or malformed XML therefore throws straight
            // to the caller, with nothing sent to the database. The single XDocument is then read
            // by every module method.
            XDocument xDoc = System.Xml.Linq.XDocument.Parse(File.ReadAllText(_fileTobeImported));
            // Reset only after the parse has succeeded, so repeated calls on one instance count
            // each run from zero.
            _noOfModulesExported = 0;
            // Enum.GetNames lists names in order of their underlying values, so modules run in
            // enum-value order, not in the order of the switch cases. Changing the enum's values
            // changes which sections reach the database first.
            foreach (string moduleName in Enum.GetNames(typeof(SettingsExportModules)))
            {
                // Turns the name back into its value for the switch. The names come from the same
                // enum, so the parse always finds a match. If the enum ever gave two names the
                // same value, that module would run once for each name and be counted twice.
                SettingsExportModules module = (SettingsExportModules)Enum.Parse(typeof(SettingsExportModules), moduleName);
                try
                {
                    // Set before the start message and before any database call, so anything
                    // reading GetCurrentModuleName during the run sees the module now in progress,
                    // not the one just finished.
                    _currentModuleName = module.ToString();
                    LogMe(module.ToString() + " Module Import started.");
                    // ImportSettingsModule catches a module's exceptions itself, logs them and
                    // returns false, so a module that threw lands in the else branch rather than
                    // in the catch below.
                    if (ImportSettingsModule(module, xDoc))
                    {
                        LogMe(module.ToString() + " Module Imported Successfully.");
                        // Only a true result is counted; this count is what IsImportSuccessFul
                        // checks against the number of enum names.
                        _noOfModulesExported++;
                    }
                    else
                    {
                        // The failed module is logged and skipped. Nothing here undoes the rows it
                        // sent before the failure, and the loop goes on to the next module.
                        LogMe(module.ToString() + " Module Import Failed.");
                    }
                }
                catch (Exception e)
                {
                    // Reached when a LogMe call throws, either here or inside
                    // ImportSettingsModule's own catch, because module errors are caught further
                    // down. Example: if logging the success message throws after all procedure
                    // calls finished, the data is already in the database but the module is not
                    // counted.
                    LogMe(module.ToString() + " got exception: " + e.Message);
                }
            }
        }
        /// <summary>
        /// Every log line goes through here. The null-conditional call drops the message when no
        /// logger was given, instead of throwing.
        /// </summary>
        private void LogMe(string messageToLog)
        {
            _logger?.LogMessage(messageToLog);
        }
        /// <summary>
        /// Returns the shared static name, so it reflects the most recent module started by any
        /// instance. It returns null before any import has begun.
        /// </summary>
        public string GetCurrentModuleName()
        {
            return _currentModuleName;
        }
        /// <summary>
        /// Maps one enum value to the method that reads its section from xDoc and returns that
        /// method's result. Any exception from reading elements, converting values, decrypting or
        /// calling the database is caught here, logged with the module name and reported as false,
        /// so one bad section does not stop the others.
        /// </summary>
        private bool ImportSettingsModule(SettingsExportModules module, XDocument xDoc)
        {
            try
            {
                switch (module)
                {
                    // Self, ALL and HealthPlus send nothing and return true, so they count as
                    // successes.
                    case SettingsExportModules.Self:
                        return true; 
                    case SettingsExportModules.ALL:
                        return true;
                    case SettingsExportModules.HealthPlus:
                        return true;
                    // The XML element name each method searches for is written inside that method
                    // and not derived from the enum, so renaming an enum value does not change
                    // which element is read.
                    case SettingsExportModules.ProviderTypes:
                        return ImportProviderTypes(xDoc);
                    case SettingsExportModules.Revenues:
                        return ImportRevenues(xDoc);
                    case SettingsExportModules.Facilities:
                        return ImportFacilities(xDoc);
                    case SettingsExportModules.Units:
                        return ImportUnits(xDoc);
                    case SettingsExportModules.LocationCertifications:
                        return ImportLocationCertifications(xDoc);
                    case SettingsExportModules.Providers:
                        return ImportProviders(xDoc);
                    case SettingsExportModules.ProviderSettings:
                        return ImportProviderSettings(xDoc);
                    case SettingsExportModules.Organisations:
                        return ImportOrganisations(xDoc);
                    case SettingsExportModules.AssociatedOrganisations:
                        return ImportAssociatedOrganisations(xDoc);
                    case SettingsExportModules.DefaultFinSetupRules:
                        return ImportDefaultFinSetupRules(xDoc);
                    case SettingsExportModules.ProviderHealthFunds:
                        return ImportProviderHealthFunds(xDoc);
                    case SettingsExportModules.HealthFundContracts:
                        return ImportHealthFundContract(xDoc);
                    case SettingsExportModules.SecurityGroups:
                        return ImportSecurityGroups(xDoc);
                    case SettingsExportModules.UserPreferences:
                        return ImportUserPreferences(xDoc);
                    case SettingsExportModules.PracticePreferences:
                        return ImportPracticePreferences(xDoc);
                    case SettingsExportModules.FinancialPreferences:
                        return ImportFinancialPreferences(xDoc);
                    case SettingsExportModules.DaystayPreferences:
                        return ImportDaystayPreferences(xDoc);
                    case SettingsExportModules.WorkstationPreferences:
                        return ImportWorkstationPreferences(xDoc);
                    case SettingsExportModules.PayTypes:
                        return ImportPaytypes(xDoc);
                    case SettingsExportModules.ProviderAllowUsers:
                        return ImportProviderAllowUsers(xDoc);
                    case SettingsExportModules.CommTypes:
                        return ImportCommTypes(xDoc);
                    case SettingsExportModules.Autotexts:
                        return ImportAutotexts(xDoc);
                    case SettingsExportModules.AbsetupSettings:
                        return ImportAbsetupSettings(xDoc);
                    case SettingsExportModules.Abtypes:
                        return ImportAbtypes(xDoc);
                    case SettingsExportModules.AbtypeRules:
                        return ImportAbtypeRules(xDoc);
                    case SettingsExportModules.Abpageowners:
                        return ImportAbpageowners(xDoc);
                    case SettingsExportModules.AbpageownersAutotext:
                        return ImportABPageownerAutotext(xDoc);
                    case SettingsExportModules.AbpageownerGroups:
                        return ImportAbpageownerGroups(xDoc);
                    case SettingsExportModules.Abshifts:
                        return ImportAbshifts(xDoc);
                    case SettingsExportModules.Shifts:
                        return ImportShifts(xDoc);
                    case SettingsExportModules.VisualAcuities:
                        return ImportVisualAcuities(xDoc);
                }
                // Reached by any enum value that has no case above. It is reported as success even
                // though no section was read, so a new enum value needs its own case to import
                // anything.
                return true;
            }
            catch (Exception e)
            {
                // Only e.Message is logged, with no stack trace or inner exception. A
                // NullReferenceException caused by a missing element therefore does not name the
                // element. Returning false is what keeps the module out of the count in
                // ImportSettings.
                LogMe(module.ToString() + " got exception while importing " + module.ToString() + " : " + e.Message);
                return false;
            }
        }
        /// <summary>
        /// Sends one SE_ImportProviderType call for each child of every ProviderTypes element found
        /// at any depth. A document with no such element sends nothing and still returns true.
        /// Descendants matches the exact, case-sensitive name with no namespace.
        /// </summary>
        private bool ImportProviderTypes(XDocument xDoc)
        {
            // Nothing in the loops sets this to false; a failing row shows up instead as an
            // exception, which ImportSettingsModule catches and reports as false.
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("ProviderTypes"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // Each child is treated as a row whatever its own element name. Fields are
                    // looked up by exact name: if one is missing, Element returns null and reading
                    // .Value throws, which ends the module at that row while earlier rows stay
                    // sent. The values carry no parameter names, so their position in this list is
                    // what lines them up with the procedure, and inserting one shifts every later
                    // value.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportProviderType]", "",
                    j.Element("PROVTYPEID").Value.asIntorNull(),
                    j.Element("NAME").Value,
                    j.Element("FLAVOUR").Value,
                    j.Element("PERIODOPTION").Value.asByte(),
                    j.Element("PERIODLENGTH").Value.asInt(),
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Same row shape as ProviderTypes: reads the children of every Revenues element and sends
        /// one SE_ImportRevenue call per child.
        /// </summary>
        private bool ImportRevenues(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("Revenues"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // BACKCOLOR goes through asInt(-1) and FORECOLOR through asInt(0). The
                    // argument differs per colour field, so keep it with its field when editing.
                    // The bank, branch, GST, vendor and phone fields are passed as the raw text of
                    // each element, with no trimming or conversion.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportRevenue]", "",
                    j.Element("REVENUEID").Value.asIntorNull(),
                    j.Element("NAME").Value,
                    j.Element("BACKCOLOR").Value.asInt(-1),
                    j.Element("FORECOLOR").Value.asInt(0),
                    j.Element("ACTNUMBER").Value,
                    j.Element("BANK").Value,
                    j.Element("BRANCH").Value,
                    j.Element("GST").Value,
                    j.Element("HPIVENDOR").Value,
                    j.Element("PHONEISD").Value,
                    j.Element("PHONESTD").Value,
                    j.Element("PHONE").Value,
                    j.Element("TAGS").Value,
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Reads every child of each Facilities element as one facility and sends it to
        /// SE_ImportFacility. The argument list is long and positional, so its order must be kept
        /// exactly as written.
        /// </summary>
        private bool ImportFacilities(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("Facilities"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // Yes/no fields become 1 or 0 through an exact, case-sensitive comparison:
                    // INTENAL "Yes" gives 1, while "yes", "YES" or an empty value give 0. PREFCOMM
                    // gives 2 only for exactly "Email" and 1 for anything else, including an empty
                    // element. Names such as INTENAL and HOPSITALFACILITYCODE are matched as
                    // spelled here. Three address blocks follow (street, postal, account), each
                    // with town and country ids through asIntorNull and the rest as text.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportFacility]", "",
                    j.Element("MASTERID").Value.asIntorNull(),
                    j.Element("NAME").Value,
                    j.Element("ROLE").Value,
                    j.Element("SHORTCODE").Value,
                    j.Element("INTENAL").Value == "Yes" ? 1 : 0,
                    j.Element("CONTACTSURNAME").Value,
                    j.Element("CONTACTFIRSTNAMES").Value,
                    j.Element("FK_TITLE_TITLEID").Value.asIntorNull(),
                    j.Element("CONTACTTITLE").Value,
                    j.Element("ACTHOLD").Value.asDateTime(),
                    j.Element("NOSTATS").Value.asByte(),
                    j.Element("NOFEES").Value.asByte(),
                    j.Element("BACKCOLOUR").Value.asInt(-1),
                    j.Element("FORECOLOUR").Value.asInt(0),
                    j.Element("BLDGBOX").Value,
                    j.Element("STREETNUM").Value,
                    j.Element("STREETNAME").Value,
                    j.Element("FK_TOWN_TOWNID").Value.asIntorNull(),
                    j.Element("TOWNSUBURB").Value,
                    j.Element("TOWNCITY").Value,
                    j.Element("TOWNPOSTCODE").Value,
                    j.Element("TOWNSTATE").Value,
                    j.Element("TOWNSTD").Value,
                    j.Element("TOWNCOUNTRY-ID").Value.asIntorNull(),
                    j.Element("TOWNCOUNTRY-NAME").Value,
                    j.Element("POSTALBLDGBOX").Value,
                    j.Element("POSTALSTREETNUM").Value,
                    j.Element("POSTALSTREETNAME").Value,
                    j.Element("POSTALTOWN-ID").Value.asIntorNull(),
                    j.Element("POSTALTOWNSUBURB").Value,
                    j.Element("POSTALTOWNCITY").Value,
                    j.Element("POSTALTOWNPOSTCODE").Value,
                    j.Element("POSTALTOWNSTATE").Value,
                    j.Element("POSTALTOWNSTD").Value,
                    j.Element("POSTALTOWN-COUNTRY-ID").Value.asIntorNull(),
                    j.Element("POSTALTOWN-COUNTRY-NAME").Value,
                    j.Element("ACCOUNTBLDGBOX").Value,
                    j.Element("ACCOUNTSTREETNUM").Value,
                    j.Element("ACCOUNTSTREETNAME").Value,
                    j.Element("ACCOUNTTOWN-ID").Value.asIntorNull(),
                    j.Element("ACCOUNTTOWNSUBURB").Value,
                    j.Element("ACCOUNTTOWNCITY").Value,
                    j.Element("ACCOUNTTOWNPOSTCODE").Value,
                    j.Element("ACCOUNTTOWNSTATE").Value,
                    j.Element("ACCOUNTTOWNSTD").Value,
                    j.Element("ACCOUNTTOWN-COUNTRY-ID").Value.asIntorNull(),
                    j.Element("ACCOUNTTOWN-COUNTRY-NAME").Value,
                    j.Element("ISDPHONE").Value,
                    j.Element("STDPHONE").Value,
                    j.Element("PHONE").Value,
                    j.Element("ISDFAX").Value,
                    j.Element("STDFAX").Value,
                    j.Element("FAX").Value,
                    j.Element("MOBILEISD").Value,
                    j.Element("MOBILESTD").Value,
                    j.Element("MOBILE").Value,
                    j.Element("EMAIL").Value,
                    j.Element("WWW").Value,
                    j.Element("WARNING").Value,
                    j.Element("PREFCOMM").Value == "Email" ? 2 : 1 ,
                    j.Element("ALLOWDEBTSREDIRECTED").Value == "Yes" ? 1 : 0,
                    j.Element("HOSPITALPROVIDERNUM").Value,
                    j.Element("HOPSITALFACILITYCODE").Value,
                    j.Element("HPIONUMBER").Value,
                    j.Element("FK_ORGTYPE_ORGTYPEID").Value.asIntorNull(),
                    j.Element("HIORGTYPE-CODE").Value,
                    j.Element("HIORGTYPE-DESCRIPTION").Value,
                    j.Element("FK_ORGSERVICETYPE_ORGSERVICETYPEID").Value.asIntorNull(),
                    j.Element("HIORGSERVICETYPE-CODE").Value,
                    j.Element("HIORGSERVICETYPE-DESCRIPTION").Value,
                    j.Element("FK_ORGSERVICEUNIT_ORGSERVICEUNITID").Value.asIntorNull(),
                    j.Element("HIORGSERVICEUNIT-CODE").Value,
                    j.Element("HIORGSERVICEUNIT-DESCRIPTION").Value,
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Same layout as ImportFacilities for the shared fields; sends one SE_ImportUnit call per
        /// child of every Units element.
        /// </summary>
        private bool ImportUnits(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("Units"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // BOOKABLE takes the position that Facilities gives to INTENAL. INPATIENT,
                    // FK_FACILITY_MASTERID and FACILITY-NAME are appended after
                    // ALLOWDEBTSREDIRECTED, so the facility a unit belongs to is sent both as an
                    // id and as a name. The "Yes" and "Email" tests match exactly, as in
                    // Facilities; for example, BOOKABLE "True" gives 0.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportUnit]", "",
                    j.Element("MASTERID").Value.asIntorNull(),
                    j.Element("NAME").Value,
                    j.Element("ROLE").Value,
                    j.Element("SHORTCODE").Value,
                    j.Element("BOOKABLE").Value == "Yes" ? 1 : 0,
                    j.Element("CONTACTSURNAME").Value,
                    j.Element("CONTACTFIRSTNAMES").Value,
                    j.Element("FK_TITLE_TITLEID").Value.asIntorNull(),
                    j.Element("CONTACTTITLE").Value,
                    j.Element("ACTHOLD").Value.asDateTime(),
                    j.Element("NOSTATS").Value.asByte(),
                    j.Element("NOFEES").Value.asByte(),
                    j.Element("BACKCOLOUR").Value.asInt(-1),
                    j.Element("FORECOLOUR").Value.asInt(0),
                    j.Element("BLDGBOX").Value,
                    j.Element("STREETNUM").Value,
                    j.Element("STREETNAME").Value,
                    j.Element("FK_TOWN_TOWNID").Value.asIntorNull(),
                    j.Element("TOWNSUBURB").Value,
                    j.Element("TOWNCITY").Value,
                    j.Element("TOWNPOSTCODE").Value,
                    j.Element("TOWNSTATE").Value,
                    j.Element("TOWNSTD").Value,
                    j.Element("TOWNCOUNTRY-ID").Value.asIntorNull(),
                    j.Element("TOWNCOUNTRY-NAME").Value,
                    j.Element("POSTALBLDGBOX").Value,
                    j.Element("POSTALSTREETNUM").Value,
                    j.Element("POSTALSTREETNAME").Value,
                    j.Element("POSTALTOWN-ID").Value.asIntorNull(),
                    j.Element("POSTALTOWNSUBURB").Value,
                    j.Element("POSTALTOWNCITY").Value,
                    j.Element("POSTALTOWNPOSTCODE").Value,
                    j.Element("POSTALTOWNSTATE").Value,
                    j.Element("POSTALTOWNSTD").Value,
                    j.Element("POSTALTOWN-COUNTRY-ID").Value.asIntorNull(),
                    j.Element("POSTALTOWN-COUNTRY-NAME").Value,
                    j.Element("ACCOUNTBLDGBOX").Value,
                    j.Element("ACCOUNTSTREETNUM").Value,
                    j.Element("ACCOUNTSTREETNAME").Value,
                    j.Element("ACCOUNTTOWN-ID").Value.asIntorNull(),
                    j.Element("ACCOUNTTOWNSUBURB").Value,
                    j.Element("ACCOUNTTOWNCITY").Value,
                    j.Element("ACCOUNTTOWNPOSTCODE").Value,
                    j.Element("ACCOUNTTOWNSTATE").Value,
                    j.Element("ACCOUNTTOWNSTD").Value,
                    j.Element("ACCOUNTTOWN-COUNTRY-ID").Value.asIntorNull(),
                    j.Element("ACCOUNTTOWN-COUNTRY-NAME").Value,
                    j.Element("ISDPHONE").Value,
                    j.Element("STDPHONE").Value,
                    j.Element("PHONE").Value,
                    j.Element("ISDFAX").Value,
                    j.Element("STDFAX").Value,
                    j.Element("FAX").Value,
                    j.Element("MOBILEISD").Value,
                    j.Element("MOBILESTD").Value,
                    j.Element("MOBILE").Value,
                    j.Element("EMAIL").Value,
                    j.Element("WWW").Value,
                    j.Element("WARNING").Value,
                    j.Element("PREFCOMM").Value == "Email" ? 2 : 1 ,
                    j.Element("ALLOWDEBTSREDIRECTED").Value == "Yes" ? 1 : 0,
                    j.Element("INPATIENT").Value == "Yes" ? 1 : 0,
                    j.Element("FK_FACILITY_MASTERID").Value.asIntorNull(),
                    j.Element("FACILITY-NAME").Value,
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Sends one SE_ImportLocationCertification call per child of every LocationCertifications
        /// element.
        /// </summary>
        private bool ImportLocationCertifications(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("LocationCertifications"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // HICLOCID and LOCATIONID are passed as raw text, not through asIntorNull. A
                    // non-empty PASSWORD goes through SecureData.DecryptString first, so the
                    // procedure receives the decrypted value. An empty PASSWORD is sent unchanged,
                    // so DecryptString is never called with nothing to work on. If decryption
                    // throws, the module stops at that row and is reported as failed. The
                    // organisation is referenced by id, name and role.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportLocationCertification]", "",
                    j.Element("HICLOCID").Value,
                    j.Element("LOCATIONID").Value,
                    j.Element("LOCNAME").Value,
                    j.Element("CERTIFICATIONTYPE").Value,
                    j.Element("PASSWORD").Value != "" ? quariria.model.SecureData.DecryptString(j.Element("PASSWORD").Value) : j.Element("PASSWORD").Value,
                    j.Element("CERTEMAIL").Value,
                    j.Element("CERTNO").Value,
                    j.Element("CERTSERIALNO").Value,
                    j.Element("CONTACTNAME").Value,
                    j.Element("CONTACTPHSTD").Value,
                    j.Element("CONTACTPHNO").Value,
                    j.Element("CONTACTEMAIL").Value,
                    j.Element("ORGANISATION-ID").Value.asIntorNull(),
                    j.Element("ORGANISATION-NAME").Value,
                    j.Element("ORGANISATION-ROLE").Value,
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Sends one SE_ImportProvider call per child of every Providers element.
        /// </summary>
        private bool ImportProviders(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("Providers"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // PREFCOMM goes through asByte(1) here, unlike the exact "Email" comparison
                    // used for facilities, units and organisations, so the same element name is
                    // read in two different ways. INTHISPRACTICE uses the exact "Yes" test, while
                    // PRIMARY and LOCUM go through asByte. Each linked record (title, provider
                    // type, revenue, practice, hospital, town, message type, HI type, specialty,
                    // specialisation) is sent as its id plus descriptive text. The NUMBERS-*
                    // identifiers are all passed as unconverted text.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportProvider]", "",
                    j.Element("PROVIDERID").Value.asIntorNull(),
                    j.Element("FIRSTNAMES").Value,
                    j.Element("SURNAME").Value,
                    j.Element("FK_TITLE_TITLEID").Value.asIntorNull(),
                    j.Element("TITLE-NAME").Value,
                    j.Element("KNOWNNAME").Value,
                    j.Element("SEX").Value,
                    j.Element("BIRTHDATE").Value.asDateTime(),
                    j.Element("INTHISPRACTICE").Value == "Yes" ? 1 : 0,
                    j.Element("PRIMARY").Value.asByte(),
                    j.Element("FK_PROVTYPE_PROVTYPEID").Value.asIntorNull(),
                    j.Element("PROVIDERTYPE-NAME").Value,
                    j.Element("PROVIDERTYPE-FLAVOUR").Value,
                    j.Element("FK_REVENUE_REVENUEID").Value.asIntorNull(),
                    j.Element("REVENUE-NAME").Value,
                    j.Element("FK_PRACTICE_MASTERID").Value.asIntorNull(),
                    j.Element("PRACTICE-NAME").Value,
                    j.Element("PRACTICE-ROLE").Value,
                    j.Element("FK_HOSPITAL_MASTERID").Value.asIntorNull(),
                    j.Element("HOSPITAL-NAME").Value,
                    j.Element("HOSPITAL-ROLE").Value,
                    j.Element("CREDENTIAL").Value,
                    j.Element("ADDRESS-BUILDINGBOX").Value,
                    j.Element("ADDRESS-STREETNUMBER").Value,
                    j.Element("ADDRESS-STREETNAME").Value,
                    j.Element("FK_TOWN_TOWNID").Value.asIntorNull(),
                    j.Element("ADDRESS-TOWN-SUBURB").Value,
                    j.Element("ADDRESS-TOWN-CITY").Value,
                    j.Element("ADDRESS-TOWN-POSTCODE").Value,
                    j.Element("ADDRESS-TOWN-STATE").Value,
                    j.Element("ADDRESS-TOWN-STD").Value,
                    j.Element("ADDRESS-TOWN-COUNTRY-ID").Value.asIntorNull(),
                    j.Element("ADDRESS-TOWN-COUNTRY-NAME").Value,
                    j.Element("AHISD").Value,
                    j.Element("AHSTD").Value,
                    j.Element("AHPHONE").Value,
                    j.Element("ISDPHONE").Value,
                    j.Element("STDPHONE").Value,
                    j.Element("PHONE").Value,
                    j.Element("MOBILEISD").Value,
                    j.Element("MOBILESTD").Value,
                    j.Element("MOBILE").Value,
                    j.Element("ISDFAX").Value,
                    j.Element("STDFAX").Value,
                    j.Element("FAX").Value,
                    j.Element("OTHERISD").Value,
                    j.Element("OTHERSTD").Value,
                    j.Element("OTHERPHONE").Value,
                    j.Element("EMAIL").Value,
                    j.Element("PREFCOMM").Value.asByte(1),
                    j.Element("COMMUNICATION-RSDADDRESS").Value,
                    j.Element("FK_MSGTYPE_MSGTYPEID").Value.asIntorNull(),
                    j.Element("MSGTYPE-NAME").Value,
                    j.Element("MSGTYPE-COUNTRIES").Value,
                    j.Element("MSGTYPE-FORMAT").Value,
                    j.Element("MSGTYPEEBATCH-ID").Value.asIntorNull(),
                    j.Element("MSGTYPEEBATCH-NAME").Value,
                    j.Element("MSGTYPEEBATCH-COUNTRY").Value,
                    j.Element("MSGTYPEEBATCH-ROLE").Value,
                    j.Element("MSGTYPEEBATCH-FLAVOUR").Value,
                    j.Element("MSGTYPEEBATCH-ELECTRONIC").Value.asShort(),
                    j.Element("TAGS").Value,
                    j.Element("NUMBERS-ACCCONTRACT").Value,
                    j.Element("NUMBERS-ACCPAYEE").Value,
                    j.Element("NUMBERS-AGREEMENT").Value,
                    j.Element("NUMBERS-AVIATIONREFERENCENUMBER").Value,
                    j.Element("NUMBERS-BANKACCOUNT").Value,
                    j.Element("NUMBERS-ENTITYID").Value,
                    j.Element("NUMBERS-GMSPAYEE").Value,
                    j.Element("NUMBERS-HAND").Value,
                    j.Element("NUMBERS-HBLPAYEE").Value,
                    j.Element("NUMBERS-HPINUMBER").Value,
                    j.Element("NUMBERS-IRD").Value,
                    j.Element("NUMBERS-LAB").Value,
                    j.Element("NUMBERS-LSPN").Value,
                    j.Element("NUMBERS-MBRN").Value,
                    j.Element("NUMBERS-NZMC").Value,
                    j.Element("NUMBERS-PRESCRIBER").Value,
                    j.Element("NUMBERS-PROVIDER").Value,
                    j.Element("NUMBERS-SMSPAYEE").Value,
                    j.Element("NUMBERS-STDUNIT").Value,
                    j.Element("NUMBERS-REGISTRATION").Value,
                    j.Element("FILEPREFIX").Value,
                    j.Element("BACKCOLOR").Value.asInt(-1),
                    j.Element("FORECOLOR").Value.asInt(0),
                    j.Element("LOCUM").Value.asByte(),
                    j.Element("FK_HIPROVIDERTYPE_HIPROVIDERTYPEID").Value.asIntorNull(),
                    j.Element("HIPROVIDERTYPE-CODE").Value,
                    j.Element("HIPROVIDERTYPE-DESCRIPTION").Value,
                    j.Element("FK_HIPROVIDERSPECIALTY_HIPROVIDERSPECIALTYID").Value.asIntorNull(),
                    j.Element("HIPROVIDERSPECIALTY-CODE").Value,
                    j.Element("HIPROVIDERSPECIALTY-DESCRIPTION").Value,
                    j.Element("FK_HIPROVIDERSPECIALISATION_HIPROVIDERSPECIALISATIONID").Value.asIntorNull(),
                    j.Element("HIPROVIDERSPECIALISATION-CODE").Value,
                    j.Element("HIPROVIDERSPECIALISATION-DESCRIPTION").Value,
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Sends one SE_ImportProviderSetting call per child of every ProviderSettings element.
        /// </summary>
        private bool ImportProviderSettings(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("ProviderSettings"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // Several linked providers (charges, HIC payee, host, dose, path, rad) are
                    // each sent as the same six values: id, surname, first names, internal flag,
                    // unit id and unit name. Surname comes before first names here, the reverse of
                    // ImportProviders, and positions matter, so copy an existing group instead of
                    // retyping one. ACCSTARTNO, ACCENDNO and ACCLASTNO stay text; INTMONTHS,
                    // PREFPROC and PREFCODING go through asShort, and the other flags through
                    // asByte.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportProviderSetting]", "",
                    j.Element("PROVIDERID").Value.asIntorNull(),
                    j.Element("SURNAME").Value,
                    j.Element("FIRSTNAMES").Value,
                    j.Element("INTERNAL").Value.asByte(),
                    j.Element("PROVIDERUNIT-ID").Value.asIntorNull(),
                    j.Element("PROVIDERUNIT-NAME").Value,
                    j.Element("INVOICETEMPLATE-ID").Value.asIntorNull(),
                    j.Element("INVOICETEMPLATE-NAME").Value,
                    j.Element("INVOICETEMPLATE-TYPE").Value.asByte(),
                    j.Element("ALLOWUSECOH").Value.asByte(),
                    j.Element("CHARGESPROVIDER-ID").Value.asIntorNull(),
                    j.Element("CHARGESPROVIDER-SURNAME").Value,
                    j.Element("CHARGESPROVIDER-FIRSTNAMES").Value,
                    j.Element("CHARGESPROVIDER-INTERNAL").Value.asByte(),
                    j.Element("CHARGESPROVIDERUNIT-ID").Value.asIntorNull(),
                    j.Element("CHARGESPROVIDERUNIT-NAME").Value,
                    j.Element("HICTYPE").Value.asByte(),
                    j.Element("HICEMAIL").Value,
                    j.Element("FK_LOCATIONID_HICLOCID").Value.asIntorNull(),
                    j.Element("HICLOCATIONID").Value,
                    j.Element("HICLOCATIONTYPE").Value,
                    j.Element("HICPAYEEPROVIDER-ID").Value.asIntorNull(),
                    j.Element("HICPAYEEPROVIDER-SURNAME").Value,
                    j.Element("HICPAYEEPROVIDER-FIRSTNAMES").Value,
                    j.Element("HICPAYEEPROVIDER-INTERNAL").Value.asByte(),
                    j.Element("HICPAYEEPROVIDERUNIT-ID").Value.asIntorNull(),
                    j.Element("HICPAYEEPROVIDERUNIT-NAME").Value,
                    j.Element("HOSTPROVIDER-ID").Value.asIntorNull(),
                    j.Element("HOSTPROVIDER-SURNAME").Value,
                    j.Element("HOSTPROVIDER-FIRSTNAMES").Value,
                    j.Element("HOSTPROVIDER-INTERNAL").Value.asByte(),
                    j.Element("HOSTPROVIDERUNIT-ID").Value.asIntorNull(),
                    j.Element("HOSTPROVIDERUNIT-NAME").Value,
                    j.Element("ACCSTARTNO").Value,
                    j.Element("ACCENDNO").Value,
                    j.Element("ACCLASTNO").Value,
                    j.Element("FORMULARY").Value.asByte(),
                    j.Element("SEARCHMODE").Value.asByte(),
                    j.Element("NOAUTOINT").Value.asByte(),
                    j.Element("GENSUB").Value.asByte(),
                    j.Element("NOAUTOALG").Value.asByte(),
                    j.Element("REGULARS").Value.asByte(),
                    j.Element("INTERACT").Value.asByte(),
                    j.Element("INTMONTHS").Value.asShort(),
                    j.Element("SAVEDOSE").Value.asByte(),
                    j.Element("DOSEPROVIDER-ID").Value.asIntorNull(),
                    j.Element("DOSEPROVIDER-SURNAME").Value,
                    j.Element("DOSEPROVIDER-FIRSTNAMES").Value,
                    j.Element("DOSEPROVIDER-INTERNAL").Value.asByte(),
                    j.Element("DOSEPROVIDERUNIT-ID").Value.asIntorNull(),
                    j.Element("DOSEPROVIDERUNIT-NAME").Value,
                    j.Element("NEWREGS").Value.asByte(),
                    j.Element("PATHTEST").Value.asByte(),
                    j.Element("PATHPROVIDER-ID").Value.asIntorNull(),
                    j.Element("PATHPROVIDER-SURNAME").Value,
                    j.Element("PATHPROVIDER-FIRSTNAMES").Value,
                    j.Element("PATHPROVIDER-INTERNAL").Value.asByte(),
                    j.Element("PATHPROVIDERUNIT-ID").Value.asIntorNull(),
                    j.Element("PATHPROVIDERUNIT-NAME").Value,
                    j.Element("RADTEST").Value.asByte(),
                    j.Element("RADPROVIDER-ID").Value.asIntorNull(),
                    j.Element("RADPROVIDER-SURNAME").Value,
                    j.Element("RADPROVIDER-FIRSTNAMES").Value,
                    j.Element("RADPROVIDER-INTERNAL").Value.asByte(),
                    j.Element("RADPROVIDERUNIT-ID").Value.asIntorNull(),
                    j.Element("RADPROVIDERUNIT-NAME").Value,
                    j.Element("PREFPROC").Value.asShort(),
                    j.Element("PREFCODING").Value.asShort(),
                    j.Element("MERCHANTID").Value,
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Sends one SE_ImportProviderAllowUser call per child of every ProviderAllowUsers element.
        /// </summary>
        private bool ImportProviderAllowUsers(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("ProviderAllowUsers"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // Every value here, the ids included, is passed as raw element text with no
                    // conversion, so the procedure receives exactly the text the file holds. Each
                    // row links a provider (id, names, internal flag, unit) with an allowed user
                    // (id, names, initials).
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportProviderAllowUser]", "",
                    j.Element("PROVALLOWUSERSID").Value,
                    j.Element("TYPE").Value,
                    j.Element("PROVIDER-ID").Value,
                    j.Element("PROVIDER-FIRSTNAMES").Value,
                    j.Element("PROVIDER-SURNAME").Value,
                    j.Element("PROVIDER-INTERNAL").Value,
                    j.Element("PROVIDERUNIT-ID").Value,
                    j.Element("PROVIDERUNIT-NAME").Value,
                    j.Element("ALLOWUSER-ID").Value,
                    j.Element("ALLOWUSER-FIRSTNAME").Value,
                    j.Element("ALLOWUSER-SURNAME").Value,
                    j.Element("ALLOWUSER-INITIALS").Value,
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Sends one SE_ImportOrganisation call per child of every Organisations element. The
        /// leading fields follow the Facilities layout, with BRANDID in place of the internal flag
        /// and ACCOUNTNAME added before the account address.
        /// </summary>
        private bool ImportOrganisations(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("Organisations"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // The later fields cover batching, templates and balances. Each template (lab,
                    // BB form, form, invoice) is sent as id, name and type, and the batch provider
                    // as id, names, internal flag and unit. REDPERCENT, REDADJUST and the ACT*
                    // balances go through asDecimal, while INSROUND and INSROUNDTO are passed as
                    // text even though REDROUND and REDROUNDTO are converted.
                    // FK_LABTEMPLTE_TEMPLATEID must be spelled exactly so in the file.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportOrganisation]", "",
                    j.Element("MASTERID").Value.asIntorNull(),
                    j.Element("NAME").Value,
                    j.Element("ROLE").Value,
                    j.Element("SHORTCODE").Value,
                    j.Element("BRANDID").Value,
                    j.Element("CONTACTSURNAME").Value,
                    j.Element("CONTACTFIRSTNAMES").Value,
                    j.Element("FK_TITLE_TITLEID").Value.asIntorNull(),
                    j.Element("CONTACTTITLE").Value,
                    j.Element("ACTHOLD").Value.asDateTime(),
                    j.Element("NOSTATS").Value.asByte(),
                    j.Element("NOFEES").Value.asByte(),
                    j.Element("BACKCOLOUR").Value.asInt(-1),
                    j.Element("FORECOLOUR").Value.asInt(0),
                    j.Element("BLDGBOX").Value,
                    j.Element("STREETNUM").Value,
                    j.Element("STREETNAME").Value,
                    j.Element("FK_TOWN_TOWNID").Value.asIntorNull(),
                    j.Element("TOWNSUBURB").Value,
                    j.Element("TOWNCITY").Value,
                    j.Element("TOWNPOSTCODE").Value,
                    j.Element("TOWNSTATE").Value,
                    j.Element("TOWNSTD").Value,
                    j.Element("TOWNCOUNTRY-ID").Value.asIntorNull(),
                    j.Element("TOWNCOUNTRY-NAME").Value,
                    j.Element("POSTALBLDGBOX").Value,
                    j.Element("POSTALSTREETNUM").Value,
                    j.Element("POSTALSTREETNAME").Value,
                    j.Element("POSTALTOWN-ID").Value.asIntorNull(),
                    j.Element("POSTALTOWNSUBURB").Value,
                    j.Element("POSTALTOWNCITY").Value,
                    j.Element("POSTALTOWNPOSTCODE").Value,
                    j.Element("POSTALTOWNSTATE").Value,
                    j.Element("POSTALTOWNSTD").Value,
                    j.Element("POSTALTOWN-COUNTRY-ID").Value.asIntorNull(),
                    j.Element("POSTALTOWN-COUNTRY-NAME").Value,
                    j.Element("ACCOUNTNAME").Value,
                    j.Element("ACCOUNTBLDGBOX").Value,
                    j.Element("ACCOUNTSTREETNUM").Value,
                    j.Element("ACCOUNTSTREETNAME").Value,
                    j.Element("ACCOUNTTOWN-ID").Value.asIntorNull(),
                    j.Element("ACCOUNTTOWNSUBURB").Value,
                    j.Element("ACCOUNTTOWNCITY").Value,
                    j.Element("ACCOUNTTOWNPOSTCODE").Value,
                    j.Element("ACCOUNTTOWNSTATE").Value,
                    j.Element("ACCOUNTTOWNSTD").Value,
                    j.Element("ACCOUNTTOWN-COUNTRY-ID").Value.asIntorNull(),
                    j.Element("ACCOUNTTOWN-COUNTRY-NAME").Value,
                    j.Element("ISDPHONE").Value,
                    j.Element("STDPHONE").Value,
                    j.Element("PHONE").Value,
                    j.Element("ISDFAX").Value,
                    j.Element("STDFAX").Value,
                    j.Element("FAX").Value,
                    j.Element("MOBILEISD").Value,
                    j.Element("MOBILESTD").Value,
                    j.Element("MOBILE").Value,
                    j.Element("EMAIL").Value,
                    j.Element("WWW").Value,
                    j.Element("WARNING").Value,
                    j.Element("PREFCOMM").Value == "Email" ? 2 : 1 ,
                    j.Element("ALLOWDEBTSREDIRECTED").Value == "Yes" ? 1 : 0,
                    j.Element("FK_EBATCH_EBATCHID").Value.asIntorNull(),
                    j.Element("EBATCH-NAME").Value,
                    j.Element("EBATCH-COUNTRY").Value,
                    j.Element("EBATCH-ROLE").Value,
                    j.Element("EBATCH-FLAVOUR").Value,
                    j.Element("EBATCH-ELECTRONIC").Value.asShort(),
                    j.Element("FK_LABTEMPLTE_TEMPLATEID").Value.asIntorNull(),
                    j.Element("LABTEMPLATE-NAME").Value,
                    j.Element("LABTEMPLATE-TYPE").Value.asByte(),
                    j.Element("USEACCEMG").Value.asByte(),
                    j.Element("EBATCHOK").Value.asByte(),
                    j.Element("IPAMAILBOX").Value,
                    j.Element("BATCHSIZE").Value.asShort(),
                    j.Element("AUTONUMBER").Value.asByte(),
                    j.Element("ZEROAMT").Value.asByte(),
                    j.Element("BATPRINT").Value.asByte(),
                    j.Element("SLNUMBER").Value,
                    j.Element("CONTRACTNO").Value,
                    j.Element("SEPARATE").Value.asByte(),
                    j.Element("BATCHPROVIDER-ID").Value.asIntorNull(),
                    j.Element("BATCHPROVIDER-FIRSTNAME").Value,
                    j.Element("BATCHPROVIDER-SURNAME").Value,
                    j.Element("BATCHPROVIDER-INTERNAL").Value.asByte(),
                    j.Element("BATCHPROVIDER-UNIT-ID").Value.asIntorNull(),
                    j.Element("BATCHPROVIDER-UNIT-NAME").Value,
                    j.Element("FK_REVENUE_REVENUEID").Value.asIntorNull(),
                    j.Element("BATCHREVENUE-NAME").Value,
                    j.Element("BBFORMTEMPLATE-ID").Value.asIntorNull(),
                    j.Element("BBFORMTEMPLATE-NAME").Value,
                    j.Element("BBFORMTEMPLATE-TYPE").Value.asByte(),
                    j.Element("AUTOBBFORM").Value.asByte(),
                    j.Element("FORMTEMPLATE-ID").Value.asIntorNull(),
                    j.Element("FORMTEMPLATE-NAME").Value,
                    j.Element("FORMTEMPLATE-TYPE").Value.asByte(),
                    j.Element("AUTOFORM").Value.asByte(),
                    j.Element("REDSCALER").Value.asByte(),
                    j.Element("REDPERCENT").Value.asDecimal(),
                    j.Element("REDROUND").Value.asByte(),
                    j.Element("REDROUNDTO").Value.asInt(),
                    j.Element("REDADJUST").Value.asDecimal(),
                    j.Element("REDIRECTON").Value.asByte(),
                    j.Element("NOINVOICE").Value.asByte(),
                    j.Element("INVOICETEMPLATE-ID").Value.asIntorNull(),
                    j.Element("INVOICETEMPLATE-NAME").Value,
                    j.Element("INVOICETEMPLATE-TYPE").Value.asByte(),
                    j.Element("TREATLOCCDE").Value,
                    j.Element("APPURL").Value,
                    j.Element("LABUSEHL").Value.asByte(),
                    j.Element("LABPROG").Value,
                    j.Element("LABINDIR").Value,
                    j.Element("LABOUTDIR").Value,
                    j.Element("LABHEADER").Value,
                    j.Element("LABACKDAYS").Value.asShort(),
                    j.Element("LABPREFIX").Value,
                    j.Element("RESTYPE").Value.asByte(),
                    j.Element("ORDERMATCH").Value.asByte(),
                    j.Element("FK_DRGVER_DRGVERID").Value.asIntorNull(),
                    j.Element("DRGVER").Value.asInt(),
                    j.Element("FUNDID-ID").Value.asIntorNull(),
                    j.Element("FUNDID-CODE").Value,
                    j.Element("FUNDID-LISTID").Value,
                    j.Element("FUNDID-STATE").Value,
                    j.Element("INSROUND").Value,
                    j.Element("INSROUNDTO").Value,
                    j.Element("ACTHOLDER").Value.asByte(),
                    j.Element("ACTCURRENT").Value.asDecimal(),
                    j.Element("ACT1MONTH").Value.asDecimal(),
                    j.Element("ACT2MONTH").Value.asDecimal(),
                    j.Element("ACT3MONTH").Value.asDecimal(),
                    j.Element("ACTTOTAL").Value.asDecimal(),
                    j.Element("INTERNAL").Value.asByte(),
                    j.Element("INHOSP").Value.asByte(),
                    j.Element("BOOKABLE").Value.asByte(),
                    j.Element("INSCBCONTRACTTYPE").Value.asByte(),
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Sends one SE_ImportAssociatedOrganisation call per child of every
        /// AssociatedOrganisations element.
        /// </summary>
        private bool ImportAssociatedOrganisations(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("AssociatedOrganisations"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // Each row sends an organisation (id, name, role) and the owner it is
                    // associated with (id, name, role). FK_FAMILY_FAMILYID is passed as raw text,
                    // while the two master ids go through asIntorNull.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportAssociatedOrganisation]", "",
                    j.Element("MASTERID").Value.asIntorNull(),
                    j.Element("NAME").Value,
                    j.Element("ROLE").Value,
                    j.Element("FK_FAMILY_FAMILYID").Value,
                    j.Element("ASSOCIATEDOWNER-ID").Value.asIntorNull(),
                    j.Element("ASSOCIATEDOWNER-NAME").Value,
                    j.Element("ASSOCIATEDOWNER-ROLE").Value,
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Sends one SE_ImportDefaultFinSetupRule call per child of every DefaultFinSetupRules
        /// element.
        /// </summary>
        private bool ImportDefaultFinSetupRules(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("DefaultFinSetupRules"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // Two parallel groups are sent, fee and sub, each as scaler, percent,
                    // round-to, round and adjust, with ROUNDTO before ROUND in both. Percent and
                    // adjust values go through asDecimal, and ASSISTMULTI through asDecimal(1).
                    // The subsidiser and the fee scaler are referenced by master id, name and
                    // role, and the business rule by id, name and class.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportDefaultFinSetupRule]", "",
                    j.Element("MASTERID").Value.asIntorNull(),
                    j.Element("NAME").Value,
                    j.Element("ROLE").Value,
                    j.Element("FK_SUBSIDISER_MASTERID").Value.asIntorNull(),
                    j.Element("FEESUBSIDISER-NAME").Value,
                    j.Element("FEESUBSIDISER-ROLE").Value,
                    j.Element("FEESCALER").Value.asByte(),
                    j.Element("FEEPERCENT").Value.asDecimal(),
                    j.Element("FEEROUNDTO").Value.asInt(),
                    j.Element("FEEROUND").Value.asByte(),
                    j.Element("FEEADJUST").Value.asDecimal(),
                    j.Element("ASSISTMULTI").Value.asDecimal(1),
                    j.Element("USEORGFEES").Value.asByte(),
                    j.Element("INTERNAL").Value.asByte(),
                    j.Element("FK_FEESCALER_MASTERID").Value.asIntorNull(),
                    j.Element("SUBFEESCALER-NAME").Value,
                    j.Element("SUBFEESCALER-ROLE").Value,
                    j.Element("SUBSCALER").Value.asByte(),
                    j.Element("SUBPERCENT").Value.asDecimal(),
                    j.Element("SUBROUNDTO").Value.asInt(),
                    j.Element("SUBROUND").Value.asByte(),
                    j.Element("SUBADJUST").Value.asDecimal(),
                    j.Element("ITEMRULEID").Value.asIntorNull(),
                    j.Element("FK_BUSRULE_BUSRULEID").Value.asIntorNull(),
                    j.Element("BUSRULE-NAME").Value,
                    j.Element("BUSRULE-CLASS").Value,
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Sends one SE_ImportProviderHealthFund call per child of every ProviderHealthFunds
        /// element.
        /// </summary>
        private bool ImportProviderHealthFunds(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("ProviderHealthFunds"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // Each row links a provider and a principal provider, each as id, first name,
                    // surname, internal flag, unit id and unit name, with a health fund given by
                    // id, name and brand id. PAYEEID is text; WORKTYPE and the internal flags go
                    // through asByte.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportProviderHealthFund]", "",
                    j.Element("PROVFUNDID").Value.asIntorNull(),
                    j.Element("PROVIDER-ID").Value.asIntorNull(),
                    j.Element("PROVIDER-FIRSTNAME").Value,
                    j.Element("PROVIDER-SURNAME").Value,
                    j.Element("PROVIDER-INTERNAL").Value.asByte(),
                    j.Element("PROVIDER-UNIT-ID").Value.asIntorNull(),
                    j.Element("PROVIDER-UNIT-NAME").Value,
                    j.Element("HEALTHFUND-ID").Value.asIntorNull(),
                    j.Element("HEALTHFUND-NAME").Value,
                    j.Element("HEALTHFUND-BRANDID").Value,
                    j.Element("PAYEEID").Value,
                    j.Element("WORKTYPE").Value.asByte(),
                    j.Element("PRINCIPALPROVIDER-ID").Value.asIntorNull(),
                    j.Element("PRINCIPALPROVIDER-FIRSTNAME").Value,
                    j.Element("PRINCIPALPROVIDER-SURNAME").Value,
                    j.Element("PRINCIPALPROVIDER-INTERNAL").Value.asByte(),
                    j.Element("PRINCIPALPROVIDER-UNIT-ID").Value.asIntorNull(),
                    j.Element("PRINCIPALPROVIDER-UNIT-NAME").Value,
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Reads the HealthFundContracts section and sends one SE_ImportHealthFundContract call per
        /// child. The method name is singular, but the element it searches for is the plural name
        /// written below.
        /// </summary>
        private bool ImportHealthFundContract(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("HealthFundContracts"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // Two date ranges are sent, the item's own ITEM-STARTDATE/ITEM-ENDDATE and the
                    // contract's STARTDATE/ENDDATE, all through asDateTime. ITEM-FEE, FEE and FEE1
                    // go through asDecimal. The item is identified by id, code and type (through
                    // asInt), the health fund by id and name, and PROSTHESES is passed as text.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportHealthFundContract]", "",
                    j.Element("ITEMORGID").Value.asIntorNull(),
                    j.Element("HEALTHFUND-ID").Value.asIntorNull(),
                    j.Element("HEALTHFUND-NAME").Value,
                    j.Element("ITEM-ID").Value.asIntorNull(),
                    j.Element("ITEM-CODE").Value,
                    j.Element("ITEM-TYPE").Value.asInt(),
                    j.Element("ITEM-FEE").Value.asDecimal(),
                    j.Element("ITEM-STARTDATE").Value.asDateTime(),
                    j.Element("ITEM-ENDDATE").Value.asDateTime(),
                    j.Element("FEE").Value.asDecimal(),
                    j.Element("FEE1").Value.asDecimal(),
                    j.Element("STARTDATE").Value.asDateTime(),
                    j.Element("ENDDATE").Value.asDateTime(),
                    j.Element("PROSTHESES").Value,
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Sends one SE_ImportSecurityGroup call per child of every SecurityGroups element.
        /// </summary>
        private bool ImportSecurityGroups(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("SecurityGroups"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // All four values, the id included, go to the procedure as raw text; no
                    // conversion helper is applied.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportSecurityGroup]", "",
                    j.Element("SECGROUPID").Value,
                    j.Element("NAME").Value,
                    j.Element("NOTES").Value,
                    j.Element("RESFIN").Value,
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Sends one SE_ImportUserPreference call per child of every UserPreferences element.
        /// </summary>
        private bool ImportUserPreferences(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("UserPreferences"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // PASSWORD and SETUP-MEDSPEECHPASSWORD are passed as read, without the
                    // DecryptString step that LocationCertifications and CommTypes apply. The
                    // security group comes from elements spelled SECUIRTYGROUP-ID and
                    // SECUIRTYGROUP-NAME, which the file must match exactly. Each SNAPSHOT-* item
                    // is an asByte flag followed by CB and CF values through asInt. The same names
                    // appear again in ImportPracticePreferences, which does not read
                    // SNAPSHOT-SNAPFIELDS.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportUserPreference]", "",
                    j.Element("UOPTIONID").Value.asIntorNull(),
                    j.Element("SURNAME").Value,
                    j.Element("FIRSTNAMES").Value,
                    j.Element("EMAIL").Value,
                    j.Element("INITIALS").Value,
                    j.Element("PASSWORD").Value,
                    j.Element("SECUIRTYGROUP-ID").Value.asIntorNull(),
                    j.Element("SECUIRTYGROUP-NAME").Value,
                    j.Element("HPIINUMBER").Value,
                    j.Element("PROVIDER-ID").Value.asIntorNull(),
                    j.Element("PROVIDER-FIRSTNAME").Value,
                    j.Element("PROVIDER-SURNAME").Value,
                    j.Element("PROVIDER-INTERNAL").Value.asByte(),
                    j.Element("PROVIDER-UNIT-ID").Value.asIntorNull(),
                    j.Element("PROVIDER-UNIT-NAME").Value,
                    j.Element("SNAPSHOT-SNAPCBNAME").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFNAME").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPNHI").Value.asByte(),
                    j.Element("SNAPSHOT-SNAPCBNHI").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFNHI").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPFILE").Value.asByte(),
                    j.Element("SNAPSHOT-SNAPCBFILE").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFFILE").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPDOB").Value.asByte(),
                    j.Element("SNAPSHOT-SNAPCBDOB").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFDOB").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPAGE").Value.asByte(),
                    j.Element("SNAPSHOT-SNAPCBAGE").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFAGE").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPWARN").Value.asByte(),
                    j.Element("SNAPSHOT-SNAPCBWARN").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFWARN").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPACT").Value.asByte(),
                    j.Element("SNAPSHOT-SNAPREDACT").Value.asByte(),
                    j.Element("SNAPSHOT-SNAPCBPBAL").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFPBAL").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCBCBAL").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFCBAL").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCBBAL1").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFBAL1").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCBBAL2").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFBAL2").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCBBAL3").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFBAL3").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPMATCHPROVIDER").Value.asByte(),
                    j.Element("SNAPSHOT-SNAPFIELDS").Value.asByte(),
                    j.Element("TASKS-USEPRACTASK").Value.asByte(),
                    j.Element("TASKS-TASKPRIVATE").Value.asByte(),
                    j.Element("TASKS-LOADTASKS").Value.asByte(),
                    j.Element("TASKS-TASKNOTIFY").Value.asByte(),
                    j.Element("TASKS-IMGDISPLAY").Value.asByte(),
                    j.Element("MEDICAL-MEDFIELDS").Value.asByte(),
                    j.Element("MEDICAL-MEDOPT").Value,
                    j.Element("MEDICAL-DIAINFO").Value.asByte(),
                    j.Element("MEDICAL-FILMSTRIP").Value.asByte(),
                    j.Element("MEDICAL-MEDPROBS").Value.asByte(),
                    j.Element("MEDICAL-PROBSEARCH").Value.asByte(),
                    j.Element("MEDICAL-PROCSEARCH").Value.asByte(),
                    j.Element("MEDICAL-PROSSEARCH").Value.asByte(),
                    j.Element("MEDICAL-DKNOTEHIST").Value.asByte(),
                    j.Element("FINANCIAL-F6F8OPT").Value,
                    j.Element("SETUP-MEDSPEECHUSERNAME").Value,
                    j.Element("SETUP-MEDSPEECHPASSWORD").Value,
                    j.Element("LOGIN-SPLASHSCREEN").Value.asByte(),
                    j.Element("LOGIN-USEPRACLOGACTIONS").Value.asByte(),
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Unlike the row-based methods, each PracticePreferences element is itself the record: its
        /// direct children are the fields, and one SE_ImportPracticePreferences call is made per
        /// such element. A file with one such element produces exactly one call, and a nested
        /// element of the same name would produce another.
        /// </summary>
        private bool ImportPracticePreferences(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var j in xDoc.Descendants("PracticePreferences"))
            {
                // MEDICAL-VISITDURATION goes through asInt(3), and MEDICAL-EPRESCRIPTIONLIVE and
                // COMMUNICATIONS-HISERVICESTART go through asDateTime. The patient defaults name
                // the fee scaler and the subsidiser by id and name, and the MEMOTXT group
                // references two autotexts by id and code. A single missing child element throws
                // and fails the whole module.
                lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportPracticePreferences]", "",
j.Element("AOPTIONID").Value.asIntorNull(),
                    j.Element("MAINFACILITY-ID").Value.asIntorNull(),
                    j.Element("MAINFACILITY-NAME").Value,
                    j.Element("LSPN").Value.asInt(),
                    j.Element("EMAIL").Value,
                    j.Element("WEBSITE").Value,
                    j.Element("BACKDRIVE").Value,
                    j.Element("USEOUTLOOK").Value.asByte(),
                    j.Element("SPLASHSCREEN").Value.asByte(),
                    j.Element("NEWVERLOC").Value,
                    j.Element("PMSPRODUCT").Value,
                    j.Element("SNAPSHOT-SNAPCBNAME").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFNAME").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPNHI").Value.asByte(),
                    j.Element("SNAPSHOT-SNAPCBNHI").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFNHI").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPFILE").Value.asByte(),
                    j.Element("SNAPSHOT-SNAPCBFILE").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFFILE").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPDOB").Value.asByte(),
                    j.Element("SNAPSHOT-SNAPCBDOB").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFDOB").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPAGE").Value.asByte(),
                    j.Element("SNAPSHOT-SNAPCBAGE").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFAGE").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPWARN").Value.asByte(),
                    j.Element("SNAPSHOT-SNAPCBWARN").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFWARN").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPACT").Value.asByte(),
                    j.Element("SNAPSHOT-SNAPREDACT").Value.asByte(),
                    j.Element("SNAPSHOT-SNAPCBPBAL").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFPBAL").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCBCBAL").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFCBAL").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCBBAL1").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFBAL1").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCBBAL2").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFBAL2").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCBBAL3").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPCFBAL3").Value.asInt(),
                    j.Element("SNAPSHOT-SNAPMATCHPROVIDER").Value.asByte(),
                    j.Element("PROVIDER-ID").Value.asIntorNull(),
                    j.Element("PROVIDER-FIRSTNAME").Value,
                    j.Element("PROVIDER-SURNAME").Value,
                    j.Element("PROVIDER-INTERNAL").Value.asByte(),
                    j.Element("PROVIDER-UNIT-ID").Value.asIntorNull(),
                    j.Element("PROVIDER-UNIT-NAME").Value,
                    j.Element("PROVIDER-SHOWINACTIVEPROVINF3").Value.asByte(),
                    j.Element("ABSETUP-SHOWFILENO").Value.asByte(),
                    j.Element("ABSETUP-SHOWNHI").Value.asByte(),
                    j.Element("PATIENT-MASTERNAME").Value,
                    j.Element("PATIENT-FEESCALER-ID").Value.asIntorNull(),
                    j.Element("PATIENT-FEESCALER-NAME").Value,
                    j.Element("PATIENT-SUBSIDISER-ID").Value.asIntorNull(),
                    j.Element("PATIENT-SUBSIDISER-NAME").Value,
                    j.Element("PATIENT-COPYREDIRECTOR").Value.asByte(),
                    j.Element("PATIENT-USEFILENO").Value.asByte(),
                    j.Element("PATIENT-AUTOMATIC").Value.asByte(),
                    j.Element("PATIENT-URAUTO").Value.asByte(),
                    j.Element("PATIENT-PROVPREFIX").Value.asByte(),
                    j.Element("PATIENT-FILENOSEQ").Value.asByte(),
                    j.Element("PATIENT-ACCSTARTNO").Value,
                    j.Element("PATIENT-ACCLASTNO").Value,
                    j.Element("PATIENT-ACCENDNO").Value,
                    j.Element("MEDICAL-MEDLOCK").Value.asByte(),
                    j.Element("MEDICAL-DIAINFO").Value.asByte(),
                    j.Element("MEDICAL-MEDOPT").Value,
                    j.Element("MEDICAL-FILMSTRIP").Value.asByte(),
                    j.Element("MEDICAL-MEDPROBS").Value.asByte(),
                    j.Element("MEDICAL-VISITDURATION").Value.asInt(3),
                    j.Element("MEDICAL-PROBSEARCH").Value.asByte(),
                    j.Element("MEDICAL-PROCSEARCH").Value.asByte(),
                    j.Element("MEDICAL-PROSSEARCH").Value.asByte(),
                    j.Element("MEDICAL-DKNOTEHIST").Value.asByte(),
                    j.Element("MEDICAL-EPRESCRIPTIONLIVE").Value.asDateTime(),
                    j.Element("MYCOMMS-BULKIMPORTFOLDER").Value,
                    j.Element("MYCOMMS-IMAGELOCATION").Value.asInt(),
                    j.Element("MYCOMMS-ARCHIVEFOLDER").Value,
                    j.Element("MYCOMMS-IMAGEARCHIVE").Value.asByte(),
                    j.Element("MYCOMMS-IMGDISPLAY").Value.asByte(),
                    j.Element("MYCOMMS-DOCUMENTEXPORTFOLDER").Value,
                    j.Element("MYCOMMS-DOCUMENTEXPORTFORMAT").Value,
                    j.Element("MYCOMMS-FAXFOLDER").Value,
                    j.Element("COMMUNICATIONS-HISERVICESTART").Value.asDateTime(),
                    j.Element("COMMUNICATIONS-HISERVICE-ID").Value.asIntorNull(),
                    j.Element("COMMUNICATIONS-HISERVICE-NAME").Value,
                    j.Element("COMMUNICATIONS-HISERVICE-TYPE").Value,
                    j.Element("TASKS-LOADTASKS").Value.asByte(),
                    j.Element("TASKS-TASKNOTIFY").Value.asByte(),
                    j.Element("MEMOTXT-ID").Value.asIntorNull(),
                    j.Element("MEMOTXT-MMLID").Value,
                    j.Element("MEMOTXT-MMLEMAIL").Value,
                    j.Element("MEMOTXT-MMLACT").Value,
                    j.Element("MEMOTXT-DELAYAT-AUTOTEXTID").Value.asIntorNull(),
                    j.Element("MEMOTXT-DELAYAT-AUTOTEXTCODE").Value,
                    j.Element("MEMOTXT-REMAT-AUTOTEXTID").Value.asIntorNull(),
                    j.Element("MEMOTXT-REMAT-AUTOTEXTCODE").Value,
GetLoggedInUserName());
                
            }
            return status;
        }
        /// <summary>
        /// Same single-record shape as ImportPracticePreferences: one SE_ImportFinancialPreferences
        /// call per FinancialPreferences element, with its direct children as the fields.
        /// </summary>
        private bool ImportFinancialPreferences(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var j in xDoc.Descendants("FinancialPreferences"))
            {
                // Three GST pairs (GST/GSTPERCENT, GSTM/GSTPERCENTM, GSTP/GSTPERCENTP) each send a
                // text code followed by an asDecimal percentage. STATISFEE and STATODFEE each name
                // a fee item by id, code, type through asInt(1), start date and end date.
                // STAT1ODUE to STAT3ODUE go through asShort and the amounts through asDecimal. The
                // remaining strings, including the key and pass fields near the end, are passed as
                // read.
                lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportFinancialPreferences]", "",
j.Element("AOPTIONID").Value.asIntorNull(),
                    j.Element("DISCOUNTROUND").Value.asByte(),
                    j.Element("DISCOUNTROUNDTO").Value.asByte(),
                    j.Element("GST").Value,
                    j.Element("GSTPERCENT").Value.asDecimal(),
                    j.Element("GSTM").Value,
                    j.Element("GSTPERCENTM").Value.asDecimal(),
                    j.Element("GSTP").Value,
                    j.Element("GSTPERCENTP").Value.asDecimal(),
                    j.Element("F6F8OPT").Value,
                    j.Element("HICOLLIVE").Value.asDateTime(),
                    j.Element("HICLOCATION-ID").Value.asIntorNull(),
                    j.Element("HICLOCATION-NAME").Value,
                    j.Element("HICLOCATION-TYPE").Value,
                    j.Element("BILLAGENT").Value,
                    j.Element("EQPTNO").Value,
                    j.Element("SCPNO").Value,
                    j.Element("EFTPOSTERMINAL-ID").Value.asIntorNull(),
                    j.Element("EFTPOSTERMINAL-NAME").Value,
                    j.Element("INVNOMAIN").Value.asByte(),
                    j.Element("SHOWCONS").Value.asByte(),
                    j.Element("MULTIPROV").Value.asByte(),
                    j.Element("HIDECODE").Value.asByte(),
                    j.Element("STATPAYDAT").Value.asByte(),
                    j.Element("STATSEPREV").Value.asByte(),
                    j.Element("STATINDIV").Value.asByte(),
                    j.Element("STATADDFEE").Value.asByte(),
                    j.Element("STATPROV-ID").Value.asIntorNull(),
                    j.Element("STATPROV-FIRSTNAME").Value,
                    j.Element("STATPROV-SURNAME").Value,
                    j.Element("STATPROV-INTERNAL").Value.asByte(),
                    j.Element("STATPROV-UNIT-ID").Value.asIntorNull(),
                    j.Element("STATPROV-UNIT-NAME").Value,
                    j.Element("STATREV-ID").Value.asIntorNull(),
                    j.Element("STATREV-NAME").Value,
                    j.Element("COLLECT").Value,
                    j.Element("STATMSGC").Value,
                    j.Element("STATMSG1").Value,
                    j.Element("STATMSG2").Value,
                    j.Element("STATMSG3").Value,
                    j.Element("STAT1ODUE").Value.asShort(),
                    j.Element("STAT2ODUE").Value.asShort(),
                    j.Element("STAT3ODUE").Value.asShort(),
                    j.Element("STATODTYPE").Value.asByte(),
                    j.Element("STATACTDAY").Value.asInt(),
                    j.Element("STATODDEBT").Value.asByte(),
                    j.Element("STATPRTDAY").Value.asInt(),
                    j.Element("STATOWEAMT").Value.asDecimal(),
                    j.Element("STATCRDAMT").Value.asDecimal(),
                    j.Element("STATISFEE-ID").Value.asIntorNull(),
                    j.Element("STATISFEE-CODE").Value,
                    j.Element("STATISFEE-TYPE").Value.asInt(1),
                    j.Element("STATISFEE-STARTDATE").Value.asDateTime(),
                    j.Element("STATISFEE-ENDDATE").Value.asDateTime(),
                    j.Element("STATODFEE-ID").Value.asIntorNull(),
                    j.Element("STATODFEE-CODE").Value,
                    j.Element("STATODFEE-TYPE").Value.asInt(1),
                    j.Element("STATODFEE-STARTDATE").Value.asDateTime(),
                    j.Element("STATODFEE-ENDDATE").Value.asDateTime(),
                    j.Element("XEROAPPROVED").Value,
                    j.Element("XEROEXCLQUOTES").Value,
                    j.Element("XEROKEY").Value,
                    j.Element("XEROPASS").Value,
                    j.Element("GASEXPORTFOLDER").Value,
GetLoggedInUserName());
                
            }
            return status;
        }
        /// <summary>
        /// Single-record shape: one SE_ImportDaystayPreferences call per DaystayPreferences
        /// element, whose direct children are the fields.
        /// </summary>
        private bool ImportDaystayPreferences(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var j in xDoc.Descendants("DaystayPreferences"))
            {
                // Most values come in triplets: an FK_*_DSLSTITMID id through asIntorNull, then
                // the matching code (suffix C) and name (suffix N) as text, always in that order.
                // The report keys instead pair FK_REPKEYn with REPCODEn. DRGVER goes through
                // asInt(520), while Organisations reads its DRGVER with asInt(). BAND1 to BAND4
                // and TYPEC each send an item id, a fee through asDecimal, and a start and end
                // date.
                lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportDaystayPreferences]", "",
j.Element("IOPTIONID").Value.asIntorNull(),
                    j.Element("STATE").Value,
                    j.Element("STATESET").Value.asByte(),
                    j.Element("DRGPARAM").Value,
                    j.Element("FK_REPOPT_DSLSTITMID").Value.asIntorNull(),
                    j.Element("REPOPTC").Value,
                    j.Element("FK_REPTYPECTRL_DSLSTITMID").Value.asIntorNull(),
                    j.Element("REPTYPECTRLC").Value,
                    j.Element("FK_REPTYPEREQ_DSLSTITMID").Value.asIntorNull(),
                    j.Element("REPTYPEREQC").Value,
                    j.Element("FK_REPKEY1_DSLSTITMID").Value.asIntorNull(),
                    j.Element("REPCODE1").Value,
                    j.Element("FK_REPKEY2_DSLSTITMID").Value.asIntorNull(),
                    j.Element("REPCODE2").Value,
                    j.Element("FK_REPKEY3_DSLSTITMID").Value.asIntorNull(),
                    j.Element("REPCODE3").Value,
                    j.Element("FK_REPKEY4_DSLSTITMID").Value.asIntorNull(),
                    j.Element("REPCODE4").Value,
                    j.Element("FK_REPKEY5_DSLSTITMID").Value.asIntorNull(),
                    j.Element("REPCODE5").Value,
                    j.Element("FK_REPKEY6_DSLSTITMID").Value.asIntorNull(),
                    j.Element("REPCODE6").Value,
                    j.Element("DSREVENUE").Value.asByte(),
                    j.Element("DSID").Value.asIntorNull(),
                    j.Element("FK_ACCTCLAS_DSLSTITMID").Value.asIntorNull(),
                    j.Element("ACCTCLASC").Value,
                    j.Element("ACCTCLASN").Value,
                    j.Element("FK_ACCOMTY_DSLSTITMID").Value.asIntorNull(),
                    j.Element("ACCOMTYC").Value,
                    j.Element("ACCOMTYN").Value,
                    j.Element("FK_ADMITURG_DSLSTITMID").Value.asIntorNull(),
                    j.Element("ADMITURGC").Value,
                    j.Element("ADMITURGN").Value,
                    j.Element("FK_ADMITTYPE_DSLSTITMID").Value.asIntorNull(),
                    j.Element("ADMITTYPEC").Value,
                    j.Element("ADMITTYPEN").Value,
                    j.Element("FK_BCOUNTRY_DSLSTITMID").Value.asIntorNull(),
                    j.Element("BCOUNTRYC").Value,
                    j.Element("BCOUNTRYN").Value,
                    j.Element("FK_ADMPROVSPECIALTY_DSLSTITMID").Value.asIntorNull(),
                    j.Element("ADMPROVSPECIALTYC").Value,
                    j.Element("ADMPROVSPECIALTYN").Value,
                    j.Element("FK_ADMCODE_DSLSTITMID").Value.asIntorNull(),
                    j.Element("ADMCODEC").Value,
                    j.Element("ADMCODEN").Value,
                    j.Element("FK_ACCOMMCODE_DSLSTITMID").Value.asIntorNull(),
                    j.Element("ACCOMMCODEC").Value,
                    j.Element("ACCOMMCODEN").Value,
                    j.Element("FK_CONTRACT_DSLSTITMID").Value.asIntorNull(),
                    j.Element("CONTRACTC").Value,
                    j.Element("CONTRACTN").Value,
                    j.Element("FK_CARETYPE_DSLSTITMID").Value.asIntorNull(),
                    j.Element("CARETYPEC").Value,
                    j.Element("CARETYPEN").Value,
                    j.Element("FK_CRITADMIN_DSLSTITMID").Value.asIntorNull(),
                    j.Element("CRITADMINC").Value,
                    j.Element("CRITADMINN").Value,
                    j.Element("CODERNAME").Value,
                    j.Element("DRGVER").Value.asInt(520),
                    j.Element("FK_DIAGONSET_DSLSTITMID").Value.asIntorNull(),
                    j.Element("DIAGONSETC").Value,
                    j.Element("DIAGONSETN").Value,
                    j.Element("FK_DISCHARGECODE_DSLSTITMID").Value.asIntorNull(),
                    j.Element("DISCHARGECODEC").Value,
                    j.Element("DISCHARGECODEN").Value,
                    j.Element("FK_PROVIDER_PROVIDERID").Value.asIntorNull(),
                    j.Element("PROVIDER-SURNAME").Value,
                    j.Element("PROVIDER-FIRSTNAMES").Value,
                    j.Element("PROVIDERUNIT-ID").Value.asIntorNull(),
                    j.Element("PROVIDERUNIT-NAME").Value,
                    j.Element("ANAESTHET").Value,
                    j.Element("BANDING").Value,
                    j.Element("FK_DSHOSP_MASTERID").Value.asIntorNull(),
                    j.Element("DSHOSPUNIT-NAME").Value,
                    j.Element("FK_INTERHOSPCONTRACT_DSLSTITMID").Value.asIntorNull(),
                    j.Element("INTERHOSPCONTRACTC").Value,
                    j.Element("INTERHOSPCONTRACTN").Value,
                    j.Element("FK_MENTALLEGAL_DSLSTITMID").Value.asIntorNull(),
                    j.Element("MENTALLEGALC").Value,
                    j.Element("MENTALLEGALN").Value,
                    j.Element("FK_PATCLASS_DSLSTITMID").Value.asIntorNull(),
                    j.Element("PATCLASSC").Value,
                    j.Element("PATCLASSN").Value,
                    j.Element("FK_PAYSTATUS_DSLSTITMID").Value.asIntorNull(),
                    j.Element("PAYSTATUSC").Value,
                    j.Element("PAYSTATUSN").Value,
                    j.Element("FK_PAYMENTCODE_DSLSTITMID").Value.asIntorNull(),
                    j.Element("PAYMENTCODEC").Value,
                    j.Element("PAYMENTCODEN").Value,
                    j.Element("PAYMENTTYPEOTHER").Value,
                    j.Element("FK_QUALSTAT_DSLSTITMID").Value.asIntorNull(),
                    j.Element("QUALSTATC").Value,
                    j.Element("QUALSTATN").Value,
                    j.Element("FK_REFERRAL_DSLSTITMID").Value.asIntorNull(),
                    j.Element("REFERRALC").Value,
                    j.Element("REFERRALN").Value,
                    j.Element("FK_REFSOURCE_DSLSTITMID").Value.asIntorNull(),
                    j.Element("REFSOURCEC").Value,
                    j.Element("REFSOURCEN").Value,
                    j.Element("FK_REFSOURCEPROF_DSLSTITMID").Value.asIntorNull(),
                    j.Element("REFSOURCEPROFC").Value,
                    j.Element("REFSOURCEPROFN").Value,
                    j.Element("FK_REFSOURCETRAN_DSLSTITMID").Value.asIntorNull(),
                    j.Element("REFSOURCETRANC").Value,
                    j.Element("REFSOURCETRANN").Value,
                    j.Element("FK_REFHOSP_FACILITYID").Value.asIntorNull(),
                    j.Element("REFHOSPC").Value,
                    j.Element("REFHOSPN").Value,
                    j.Element("FK_SAMEDAY_DSLSTITMID").Value.asIntorNull(),
                    j.Element("SAMEDAYC").Value,
                    j.Element("SAMEDAYN").Value,
                    j.Element("FK_SAMEDAYCODE_DSLSTITMID").Value.asIntorNull(),
                    j.Element("SAMEDAYCODEC").Value,
                    j.Element("SAMEDAYCODEN").Value,
                    j.Element("FK_SEPMODE_DSLSTITMID").Value.asIntorNull(),
                    j.Element("SEPMODEC").Value,
                    j.Element("SEPMODEN").Value,
                    j.Element("FK_SEPPROVSPECIALTY_DSLSTITMID").Value.asIntorNull(),
                    j.Element("SEPPROVSPECIALTYC").Value,
                    j.Element("SEPPROVSPECIALTYN").Value,
                    j.Element("FK_TRANSFERIN_DSLSTITMID").Value.asIntorNull(),
                    j.Element("TRANSFERINC").Value,
                    j.Element("TRANSFERINN").Value,
                    j.Element("FK_TRANSFEROUT_DSLSTITMID").Value.asIntorNull(),
                    j.Element("TRANSFEROUTC").Value,
                    j.Element("TRANSFEROUTN").Value,
                    j.Element("FK_UNPLANNED_DSLSTITMID").Value.asIntorNull(),
                    j.Element("UNPLANNEDC").Value,
                    j.Element("UNPLANNEDN").Value,
                    j.Element("WARDLOC").Value,
                    j.Element("FK_XFERHOSP_FACILITYID").Value.asIntorNull(),
                    j.Element("XFERHOSPC").Value,
                    j.Element("XFERHOSPN").Value,
                    j.Element("BAND1ITEMID").Value.asIntorNull(),
                    j.Element("BAND1FEE").Value.asDecimal(),
                    j.Element("BAND1STARTDATE").Value.asDateTime(),
                    j.Element("BAND1ENDDATE").Value.asDateTime(),
                    j.Element("BAND2ITEMID").Value.asIntorNull(),
                    j.Element("BAND2FEE").Value.asDecimal(),
                    j.Element("BAND2STARTDATE").Value.asDateTime(),
                    j.Element("BAND2ENDDATE").Value.asDateTime(),
                    j.Element("BAND3ITEMID").Value.asIntorNull(),
                    j.Element("BAND3FEE").Value.asDecimal(),
                    j.Element("BAND3STARTDATE").Value.asDateTime(),
                    j.Element("BAND3ENDDATE").Value.asDateTime(),
                    j.Element("BAND4ITEMID").Value.asIntorNull(),
                    j.Element("BAND4FEE").Value.asDecimal(),
                    j.Element("BAND4STARTDATE").Value.asDateTime(),
                    j.Element("BAND4ENDDATE").Value.asDateTime(),
                    j.Element("TYPECITEMID").Value.asIntorNull(),
                    j.Element("TYPECFEE").Value.asDecimal(),
                    j.Element("TYPECSTARTDATE").Value.asDateTime(),
                    j.Element("TYPECENDDATE").Value.asDateTime(),
GetLoggedInUserName());
                
            }
            return status;
        }
        /// <summary>
        /// Sends one SE_ImportWorkstationPreference call per child of every WorkstationPreferences
        /// element.
        /// </summary>
        private bool ImportWorkstationPreferences(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("WorkstationPreferences"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // ABFONTSIZE goes through asShort(8), and ABDEFAULT and ISKIOSK go through
                    // asByte. The calling, terminal and path fields are passed as raw text.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportWorkstationPreference]", "",
                    j.Element("WOPTIONID").Value.asIntorNull(),
                    j.Element("NAME").Value,
                    j.Element("PHYSICAL").Value,
                    j.Element("ABFONTSIZE").Value.asShort(8),
                    j.Element("ABDEFAULT").Value.asByte(),
                    j.Element("VIPPATH").Value,
                    j.Element("CALLISD").Value,
                    j.Element("CALLSTD").Value,
                    j.Element("CALLPREFIX").Value,
                    j.Element("CALLSUFFIX").Value,
                    j.Element("CALLLOCAL").Value,
                    j.Element("CALLINTERNET").Value,
                    j.Element("CALLINTSUFFIX").Value,
                    j.Element("DIALDEVICE").Value,
                    j.Element("TERMINAL").Value,
                    j.Element("TERMINALID").Value,
                    j.Element("ISKIOSK").Value.asByte(),
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Reads the children of PayTypes elements. XName matching is case-sensitive, so the file
        /// must spell the element PayTypes as written here, whatever casing the method name uses.
        /// </summary>
        private bool ImportPaytypes(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("PayTypes"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // ORDER goes through asShort and the other flags through asByte, while
                    // FLAVOURS, DEFPAYOR and DEFREF are sent as text.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportPayType]", "",
                    j.Element("PAYTYPEID").Value.asIntorNull(),
                    j.Element("NAME").Value,
                    j.Element("SPLIT").Value.asByte(),
                    j.Element("BANKABLE").Value.asByte(),
                    j.Element("FLAVOURS").Value,
                    j.Element("ORDER").Value.asShort(),
                    j.Element("PRESET").Value.asByte(),
                    j.Element("CASHOUT").Value.asByte(),
                    j.Element("REFUNDABLE").Value.asByte(),
                    j.Element("BANKREFUND").Value.asByte(),
                    j.Element("DEPTYPE").Value.asByte(),
                    j.Element("DEFPAYOR").Value,
                    j.Element("DEFREF").Value,
                    j.Element("CREDITCARD").Value.asByte(),
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Sends one SE_ImportCommType call per child of every CommTypes element.
        /// </summary>
        private bool ImportCommTypes(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("CommTypes"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // PASSWD is handled like the certification password: non-empty values go
                    // through SecureData.DecryptString, empty ones are sent unchanged, and a
                    // decryption error fails the module at that row. COMMSID stays raw text. The
                    // e-batch and message type are sent in the same field order that Organisations
                    // and Providers use for them, followed by the comm type's id and text fields.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportCommType]", "",
                    j.Element("COMMSID").Value,
                    j.Element("EBATCHNAME").Value,
                    j.Element("USERID").Value,
                    j.Element("PASSWD").Value !="" ? quariria.model.SecureData.DecryptString(j.Element("PASSWD").Value) : j.Element("PASSWD").Value,
                    j.Element("EXELOC").Value,
                    j.Element("LOGNAME").Value,
                    j.Element("URLADDRESS").Value,
                    j.Element("COUNTRY").Value,
                    j.Element("FK_EBATCH_EBATCHID").Value.asIntorNull(),
                    j.Element("EBATCH-NAME").Value,
                    j.Element("EBATCH-COUNTRY").Value,
                    j.Element("EBATCH-ROLE").Value,
                    j.Element("EBATCH-FLAVOUR").Value,
                    j.Element("EBATCH-ELECTRONIC").Value.asShort(),
                    j.Element("FK_MSGTYPE_MSGTYPEID").Value.asIntorNull(),
                    j.Element("MSGTYPE-NAME").Value,
                    j.Element("MSGTYPE-COUNTRIES").Value,
                    j.Element("MSGTYPE-FORMAT").Value,
                    j.Element("COMMTYPE-ID").Value.asIntorNull(),
                    j.Element("COMMTYPE-INDIR").Value,
                    j.Element("COMMTYPE-OUTDIR").Value,
                    j.Element("COMMTYPE-URLADDRESS").Value,
                    j.Element("COMMTYPE-SUPPORTSEREFERRAL").Value,
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Sends one SE_ImportAutotext call per child of every Autotexts element.
        /// </summary>
        private bool ImportAutotexts(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("Autotexts"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // RTF and TEXT are both sent as raw element text, with USERTF through asByte.
                    // Element.Value joins all the text inside an element, so any markup nested in
                    // RTF or TEXT would reach the procedure as plain text without its tags. The
                    // operator is referenced by id, name and data type.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportAutotext]", "",
                    j.Element("AUTOTEXTID").Value.asIntorNull(),
                    j.Element("CODE").Value,
                    j.Element("DESCRIBE").Value,
                    j.Element("USERTF").Value.asByte(),
                    j.Element("RTF").Value,
                    j.Element("TEXT").Value,
                    j.Element("ATTYPE").Value,
                    j.Element("ATTYPEDET").Value,
                    j.Element("FIELDTYPE").Value.asByte(),
                    j.Element("FUNCTIONKEY").Value,
                    j.Element("OPERATOR").Value,
                    j.Element("OPERATOR-ID").Value.asIntorNull(),
                    j.Element("OPERATOR-NAME").Value,
                    j.Element("OPERATOR-DATATYPE").Value,
                    j.Element("OPERAND").Value,
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Single-record shape: one SE_ImportAbsetupSettings call per AbsetupSettings element, with
        /// its direct children as the fields.
        /// </summary>
        private bool ImportAbsetupSettings(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var j in xDoc.Descendants("AbsetupSettings"))
            {
                // AUTOCANCELSMS and LEAVECANCELLEDBOOKINGS are sent as bool: each is lower-cased
                // and compared with "true", so "True" and "TRUE" give true while "1" or "yes" give
                // false. The stage groups STG1 to STG6 differ in length: STG1 and STG6 have no
                // STGn flag or STGnNAME, and STG6 ends after STG6CELL. Count positions from the
                // list itself, not by pattern.
                lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportAbsetupSettings]", "",
j.Element("ABSETUPID").Value.asIntorNull(),
                    j.Element("ABREFRESH").Value.asInt(),
                    j.Element("STARTON").Value.asByte(),
                    j.Element("PROBAR").Value.asByte(),
                    j.Element("HR24").Value.asByte(),
                    j.Element("PAGEONLY").Value.asByte(),
                    j.Element("COLUMNORD").Value,
                    j.Element("COLUMNEXP").Value.asByte(),
                    j.Element("CONSSLIPA").Value.asByte(),
                    j.Element("DELETEMODE").Value.asByte(),
                    j.Element("ENDCHARGE").Value.asByte(),
                    j.Element("AUTOEND").Value.asByte(),
                    j.Element("AUTOCANCELSMS").Value.ToLower() == "true" ? true:false,
                    j.Element("LEAVECANCELLEDBOOKINGS").Value.ToLower() == "true" ? true:false,
                    j.Element("HIDEAVAIL").Value.asByte(),
                    j.Element("BOOKCOLOR").Value.asInt(-1),
                    j.Element("OPEN").Value.asInt(),
                    j.Element("CLOSE").Value.asInt(),
                    j.Element("SLOTSIZE").Value.asInt(),
                    j.Element("OPSTAGE").Value.asByte(),
                    j.Element("ABSETUP-AUTOTEXT-ID").Value.asIntorNull(),
                    j.Element("ABSETUP-AUTOTEXT-CODE").Value,
                    j.Element("FK_STG1AT_AUTOTEXTID").Value.asIntorNull(),
                    j.Element("STG1AUTO-CODE").Value,
                    j.Element("STG1BACK").Value.asInt(),
                    j.Element("STG1FORE").Value.asInt(),
                    j.Element("STG1TXT").Value,
                    j.Element("STG1BMP").Value.asByte(),
                    j.Element("STG1PROMPT").Value.asByte(),
                    j.Element("STG1CELL").Value.asByte(),
                    j.Element("STG1WR").Value.asByte(),
                    j.Element("STG1END").Value.asByte(),
                    j.Element("FK_STG2AT_AUTOTEXTID").Value.asIntorNull(),
                    j.Element("STG2AUTO-CODE").Value,
                    j.Element("STG2").Value.asByte(),
                    j.Element("STG2NAME").Value,
                    j.Element("STG2BACK").Value.asInt(),
                    j.Element("STG2FORE").Value.asInt(),
                    j.Element("STG2TXT").Value,
                    j.Element("STG2BMP").Value.asByte(),
                    j.Element("STG2PROMPT").Value.asByte(),
                    j.Element("STG2CELL").Value.asByte(),
                    j.Element("STG2WR").Value.asByte(),
                    j.Element("STG2END").Value.asByte(),
                    j.Element("FK_STG3AT_AUTOTEXTID").Value.asIntorNull(),
                    j.Element("STG3AUTO-CODE").Value,
                    j.Element("STG3").Value.asByte(),
                    j.Element("STG3NAME").Value,
                    j.Element("STG3BACK").Value.asInt(),
                    j.Element("STG3FORE").Value.asInt(),
                    j.Element("STG3TXT").Value,
                    j.Element("STG3BMP").Value.asByte(),
                    j.Element("STG3PROMPT").Value.asByte(),
                    j.Element("STG3CELL").Value.asByte(),
                    j.Element("STG3WR").Value.asByte(),
                    j.Element("STG3END").Value.asByte(),
                    j.Element("FK_STG4AT_AUTOTEXTID").Value.asIntorNull(),
                    j.Element("STG4AUTO-CODE").Value,
                    j.Element("STG4").Value.asByte(),
                    j.Element("STG4NAME").Value,
                    j.Element("STG4BACK").Value.asInt(),
                    j.Element("STG4FORE").Value.asInt(),
                    j.Element("STG4TXT").Value,
                    j.Element("STG4BMP").Value.asByte(),
                    j.Element("STG4PROMPT").Value.asByte(),
                    j.Element("STG4CELL").Value.asByte(),
                    j.Element("STG4WR").Value.asByte(),
                    j.Element("STG4END").Value.asByte(),
                    j.Element("FK_STG5AT_AUTOTEXTID").Value.asIntorNull(),
                    j.Element("STG5AUTO-CODE").Value,
                    j.Element("STG5").Value.asByte(),
                    j.Element("STG5NAME").Value,
                    j.Element("STG5BACK").Value.asInt(),
                    j.Element("STG5FORE").Value.asInt(),
                    j.Element("STG5TXT").Value,
                    j.Element("STG5BMP").Value.asByte(),
                    j.Element("STG5PROMPT").Value.asByte(),
                    j.Element("STG5CELL").Value.asByte(),
                    j.Element("STG5WR").Value.asByte(),
                    j.Element("STG5END").Value.asByte(),
                    j.Element("FK_STG6AT_AUTOTEXTID").Value.asIntorNull(),
                    j.Element("STG6AUTO-CODE").Value,
                    j.Element("STG6BACK").Value.asInt(),
                    j.Element("STG6FORE").Value.asInt(),
                    j.Element("STG6TXT").Value,
                    j.Element("STG6BMP").Value.asByte(),
                    j.Element("STG6PROMPT").Value.asByte(),
                    j.Element("STG6CELL").Value.asByte(),
GetLoggedInUserName());
                
            }
            return status;
        }
        /// <summary>
        /// Sends one SE_ImportAbtype call per child of every Abtypes element.
        /// </summary>
        private bool ImportAbtypes(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("Abtypes"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // COLOR goes through asInt(-1), and FORECOLOR through asInt() with no
                    // argument. CATEGORY is converted to a byte and DURATION to a short. The
                    // provider is sent by id, first names, surname, internal flag and unit.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportAbtype]", "",
                    j.Element("ABTYPEID").Value.asIntorNull(),
                    j.Element("NAME").Value,
                    j.Element("ABBREV").Value,
                    j.Element("COLOR").Value.asInt(-1),
                    j.Element("FORECOLOR").Value.asInt(),
                    j.Element("CATEGORY").Value.asByte(),
                    j.Element("FK_PROVIDER_PROVIDERID").Value.asIntorNull(),
                    j.Element("PROVIDER-FIRSTNAMES").Value,
                    j.Element("PROVIDER-SURNAME").Value,
                    j.Element("PROVIDER-INTERNAL").Value.asByte(),
                    j.Element("PROVIDER-UNIT-ID").Value.asIntorNull(),
                    j.Element("PROVIDER-UNIT-NAME").Value,
                    j.Element("CLASSIFICATION").Value,
                    j.Element("DURATION").Value.asShort(),
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Sends one SE_ImportAbtypeRule call per child of every AbtypeRules element.
        /// </summary>
        private bool ImportAbtypeRules(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("AbtypeRules"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // USED and INLAST go through asInt, while MESSAGE, MACRODEFINITION and
                    // RULETYPE are raw text. The abtype the rule belongs to is sent by id, name
                    // and abbreviation.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportAbtypeRule]", "",
                    j.Element("ABTYPERULEID").Value.asIntorNull(),
                    j.Element("CODES").Value,
                    j.Element("USED").Value.asInt(),
                    j.Element("INLAST").Value.asInt(),
                    j.Element("MESSAGE").Value,
                    j.Element("PAGEOWNER").Value.asByte(),
                    j.Element("SHOWCOUNT").Value.asByte(),
                    j.Element("MACRODEFINITION").Value,
                    j.Element("RULETYPE").Value,
                    j.Element("ABTYPE-ID").Value.asIntorNull(),
                    j.Element("ABTYPE-NAME").Value,
                    j.Element("ABTYPE-ABBREV").Value,
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Sends one SE_ImportAbpageowner call per child of every Abpageowners element.
        /// </summary>
        private bool ImportAbpageowners(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("Abpageowners"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // LOCATIONSHOW uses the lower-case "true" test and is sent as bool.
                    // PROVIDER-INTERNAL is passed as raw text here, whereas Abshifts converts its
                    // owner's internal flag with asByte. The owner carries both a provider and a
                    // user option, each by id and names. SLOTSIZE goes through asShort here, while
                    // Abshifts and Shifts use asDecimal for theirs.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportAbpageowner]", "",
                    j.Element("RESOURCEID").Value.asIntorNull(),
                    j.Element("TYPE").Value,
                    j.Element("NAME").Value,
                    j.Element("PROVIDER-ID").Value.asIntorNull(),
                    j.Element("PROVIDER-FIRSTNAMES").Value,
                    j.Element("PROVIDER-SURNAME").Value,
                    j.Element("PROVIDER-INTERNAL").Value,
                    j.Element("PROVIDER-UNIT-ID").Value.asIntorNull(),
                    j.Element("PROVIDER-UNIT-NAME").Value,
                    j.Element("UOPTION-ID").Value.asIntorNull(),
                    j.Element("UOPTION-INITIALS").Value,
                    j.Element("UOPTION-SURNAME").Value,
                    j.Element("UOPTION-FIRSTNAMES").Value,
                    j.Element("PAGEOWNER").Value.asByte(),
                    j.Element("BACKCOLOR").Value.asInt(-1),
                    j.Element("FORECOLOR").Value.asInt(0),
                    j.Element("SQUEEZE").Value.asByte(),
                    j.Element("HOTKEY").Value,
                    j.Element("SLOTSIZE").Value.asShort(),
                    j.Element("LOCATIONSHOW").Value.ToLower() == "true" ? true : false,
                    j.Element("EXTRA1").Value.asByte(),
                    j.Element("EXTRA1MODE").Value.asByte(),
                    j.Element("EXTRA1REFRESH").Value.asByte(),
                    j.Element("EXTRATEXT1").Value,
                    j.Element("EXTRA2").Value.asByte(),
                    j.Element("EXTRA2MODE").Value.asByte(),
                    j.Element("EXTRA2REFRESH").Value.asByte(),
                    j.Element("EXTRATEXT2").Value,
                    j.Element("USUALSTART").Value.asInt(),
                    j.Element("USUALEND").Value.asInt(),
                    j.Element("NOTESREFRESH").Value.asByte(),
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Reads the children of AbpageownersAutotext elements and sends one
        /// SE_ImportABPageownerAutotext call for each.
        /// </summary>
        private bool ImportABPageownerAutotext(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("AbpageownersAutotext"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // The autotext comes from AUTOTEXT_ID and AUTOTEXT_CODE, with underscores
                    // where the other references use hyphens, and the file must match. The page
                    // owner is sent with its provider and user option details, its provider
                    // internal flag as raw text.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportABPageownerAutotext]", "",
                    j.Element("RESOURCEAUTOTEXTID").Value.asIntorNull(),
                    j.Element("ABPAGEOWNER-ID").Value.asIntorNull(),
                    j.Element("ABPAGEOWNER-TYPE").Value,
                    j.Element("ABPAGEOWNER-NAME").Value,
                    j.Element("ABPAGEOWNERPROVIDER-ID").Value.asIntorNull(),
                    j.Element("ABPAGEOWNERPROVIDER-FIRSTNAMES").Value,
                    j.Element("ABPAGEOWNERPROVIDER-SURNAME").Value,
                    j.Element("ABPAGEOWNERPROVIDER-INTERNAL").Value,
                    j.Element("ABPAGEOWNERPROVIDER-UNIT-ID").Value.asIntorNull(),
                    j.Element("ABPAGEOWNERPROVIDER-UNIT-NAME").Value,
                    j.Element("ABPAGEOWNERUOPTION-ID").Value.asIntorNull(),
                    j.Element("ABPAGEOWNERUOPTION-INITIALS").Value,
                    j.Element("ABPAGEOWNERUOPTION-SURNAME").Value,
                    j.Element("ABPAGEOWNERUOPTION-FIRSTNAMES").Value,
                    j.Element("AUTOTEXT_ID").Value.asIntorNull(),
                    j.Element("AUTOTEXT_CODE").Value,
                    j.Element("ORDER").Value.asInt(),
                    j.Element("NOTETYPE").Value.asByte(),
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Sends one SE_ImportAbpageownerGroup call per child of every AbpageownerGroups element.
        /// </summary>
        private bool ImportAbpageownerGroups(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("AbpageownerGroups"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // Each row sends the group's id, name and hotkey together with one page owner
                    // reference, including that owner's provider and user option details.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportAbpageownerGroup]", "",
                    j.Element("RESGROUPID").Value.asIntorNull(),
                    j.Element("NAME").Value,
                    j.Element("HOTKEY").Value,
                    j.Element("ABPAGEOWNER-ID").Value.asIntorNull(),
                    j.Element("ABPAGEOWNER-TYPE").Value,
                    j.Element("ABPAGEOWNER-NAME").Value,
                    j.Element("ABPAGEOWNERPROVIDER-ID").Value.asIntorNull(),
                    j.Element("ABPAGEOWNERPROVIDER-FIRSTNAMES").Value,
                    j.Element("ABPAGEOWNERPROVIDER-SURNAME").Value,
                    j.Element("ABPAGEOWNERPROVIDER-INTERNAL").Value,
                    j.Element("ABPAGEOWNERPROVIDER-UNIT-ID").Value.asIntorNull(),
                    j.Element("ABPAGEOWNERPROVIDER-UNIT-NAME").Value,
                    j.Element("ABPAGEOWNERUOPTION-ID").Value.asIntorNull(),
                    j.Element("ABPAGEOWNERUOPTION-INITIALS").Value,
                    j.Element("ABPAGEOWNERUOPTION-SURNAME").Value,
                    j.Element("ABPAGEOWNERUOPTION-FIRSTNAMES").Value,
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Sends one SE_ImportAbshift call per child of every Abshifts element.
        /// </summary>
        private bool ImportAbshifts(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("Abshifts"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // COMMENCE, ENTERED and EFFECTIVE go through asDateTime, and SLOTSIZE goes
                    // through asDecimal. The page owner's provider internal flag is converted with
                    // asByte here, unlike in Abpageowners.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportAbshift]", "",
                    j.Element("ABSHIFTID").Value.asIntorNull(),
                    j.Element("WEEKS").Value.asInt(),
                    j.Element("COMMENCE").Value.asDateTime(),
                    j.Element("STARTINDEX").Value.asInt(),
                    j.Element("SLOTSIZE").Value.asDecimal(),
                    j.Element("OPEN").Value.asInt(),
                    j.Element("CLOSE").Value.asInt(),
                    j.Element("ENTERED").Value.asDateTime(),
                    j.Element("EFFECTIVE").Value.asDateTime(),
                    j.Element("ABPAGEOWNER-ID").Value.asIntorNull(),
                    j.Element("ABPAGEOWNER-TYPE").Value,
                    j.Element("ABPAGEOWNER-NAME").Value,
                    j.Element("ABPAGEOWNERPROVIDER-ID").Value.asIntorNull(),
                    j.Element("ABPAGEOWNERPROVIDER-FIRSTNAMES").Value,
                    j.Element("ABPAGEOWNERPROVIDER-SURNAME").Value,
                    j.Element("ABPAGEOWNERPROVIDER-INTERNAL").Value.asByte(),
                    j.Element("ABPAGEOWNERPROVIDER-UNIT-ID").Value.asIntorNull(),
                    j.Element("ABPAGEOWNERPROVIDER-UNIT-NAME").Value,
                    j.Element("ABPAGEOWNERUOPTION-ID").Value.asIntorNull(),
                    j.Element("ABPAGEOWNERUOPTION-INITIALS").Value,
                    j.Element("ABPAGEOWNERUOPTION-SURNAME").Value,
                    j.Element("ABPAGEOWNERUOPTION-FIRSTNAMES").Value,
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Sends one SE_ImportShift call per child of every Shifts element.
        /// </summary>
        private bool ImportShifts(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("Shifts"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // WEEK, DAY, STARTTIME and ENDTIME go through asInt, and SLOTSIZE goes through
                    // asDecimal. A shift carries its abshift (id, weeks, slot size, effective
                    // date) and that abshift's page owner. Abtype, surgeon, anaesthetist and
                    // master references follow, each by id plus descriptive text.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportShift]", "",
                    j.Element("SHIFTID").Value.asIntorNull(),
                    j.Element("WEEK").Value.asInt(),
                    j.Element("DAY").Value.asInt(),
                    j.Element("STARTTIME").Value.asInt(),
                    j.Element("ENDTIME").Value.asInt(),
                    j.Element("SLOTSIZE").Value.asDecimal(),
                    j.Element("CAPTION").Value,
                    j.Element("COLOR").Value.asInt(-1),
                    j.Element("TYPE").Value,
                    j.Element("EFFECTIVE").Value.asDateTime(),
                    j.Element("ABSHIFT-ID").Value.asIntorNull(),
                    j.Element("ABSHIFT-WEEKS").Value.asInt(),
                    j.Element("ABSHIFT-SLOTSIZE").Value.asDecimal(),
                    j.Element("ABSHIFT-EFFECTIVE").Value.asDateTime(),
                    j.Element("ABSHIFTABPAGEOWNER-ID").Value.asIntorNull(),
                    j.Element("ABSHIFTABPAGEOWNER-TYPE").Value,
                    j.Element("ABSHIFTABPAGEOWNER-NAME").Value,
                    j.Element("ABSHIFTABPAGEOWNERPROVIDER-ID").Value.asIntorNull(),
                    j.Element("ABSHIFTABPAGEOWNERPROVIDER-FIRSTNAMES").Value,
                    j.Element("ABSHIFTABPAGEOWNERPROVIDER-SURNAME").Value,
                    j.Element("ABSHIFTABPAGEOWNERPROVIDER-INTERNAL").Value.asByte(),
                    j.Element("ABSHIFTABPAGEOWNERPROVIDER-UNIT-ID").Value.asIntorNull(),
                    j.Element("ABSHIFTABPAGEOWNERPROVIDER-UNIT-NAME").Value,
                    j.Element("ABSHIFTABPAGEOWNERUOPTION-ID").Value.asIntorNull(),
                    j.Element("ABSHIFTABPAGEOWNERUOPTION-INITIALS").Value,
                    j.Element("ABSHIFTABPAGEOWNERUOPTION-SURNAME").Value,
                    j.Element("ABSHIFTABPAGEOWNERUOPTION-FIRSTNAMES").Value,
                    j.Element("ABTYPE-ID").Value.asIntorNull(),
                    j.Element("ABTYPE-NAME").Value,
                    j.Element("ABTYPE-ABBREV").Value,
                    j.Element("SURGEON-ID").Value.asIntorNull(),
                    j.Element("SURGEON-FIRSTNAMES").Value,
                    j.Element("SURGEON-SURNAME").Value,
                    j.Element("SURGEON-INTERNAL").Value.asByte(),
                    j.Element("SURGEON-UNIT-ID").Value.asIntorNull(),
                    j.Element("SURGEON-UNIT-NAME").Value,
                    j.Element("ANAESTHETIST-ID").Value.asIntorNull(),
                    j.Element("ANAESTHETIST-FIRSTNAMES").Value,
                    j.Element("ANAESTHETIST-SURNAME").Value,
                    j.Element("ANAESTHETIST-INTERNAL").Value.asByte(),
                    j.Element("ANAESTHETIST-UNIT-ID").Value.asIntorNull(),
                    j.Element("ANAESTHETIST-UNIT-NAME").Value,
                    j.Element("MASTER-ID").Value.asIntorNull(),
                    j.Element("MASTER-NAME").Value,
                    j.Element("MASTER-ROLE").Value,
GetLoggedInUserName());
                }
            }
            return status;
        }
        /// <summary>
        /// Sends one SE_ImportVisualAcuity call per child of every VisualAcuities element; no id
        /// element is read for these rows.
        /// </summary>
        private bool ImportVisualAcuities(XDocument xDoc)
        {
            bool status = true;
            //get nodes in root item
            foreach (var item in xDoc.Descendants("VisualAcuities"))
            {
                //get nodes in root item
                foreach (var j in item.Elements())
                {
                    // The scale values (VAS, MAR, LOGMAR, S1 to S20, DEC, VASESA) are all passed
                    // as text, and each has a matching SHOW flag through asByte(1). Values and
                    // flags form two separate runs in the same order, so adding a scale means
                    // adding it to both.
                    lanvevel.DatabaseExtensions.with("exec dbo.[SE_ImportVisualAcuity]", "",
                    j.Element("VAS").Value,
                    j.Element("MAR").Value,
                    j.Element("LOGMAR").Value,
                    j.Element("S1").Value,
                    j.Element("S4").Value,
                    j.Element("S5").Value,
                    j.Element("S6").Value,
                    j.Element("S63").Value,
                    j.Element("S20").Value,
                    j.Element("DEC").Value,
                    j.Element("VASESA").Value,
                    j.Element("SHOWVAS").Value.asByte(1),
                    j.Element("SHOWMAR").Value.asByte(1),
                    j.Element("SHOWLOGMAR").Value.asByte(1),
                    j.Element("SHOWS1").Value.asByte(1),
                    j.Element("SHOWS4").Value.asByte(1),
                    j.Element("SHOWS5").Value.asByte(1),
                    j.Element("SHOWS6").Value.asByte(1),
                    j.Element("SHOWS63").Value.asByte(1),
                    j.Element("SHOWS20").Value.asByte(1),
                    j.Element("SHOWDEC").Value.asByte(1),
                    j.Element("SHOWVASESA").Value.asByte(1),
GetLoggedInUserName());
                }
            }
            return status;
        }
    }
}
