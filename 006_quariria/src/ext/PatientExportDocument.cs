/*
 * Exports each patient in a list, one at a time, to an XML file and optionally an HTML file.
 * Generate attaches a static handler to the PatientExportCondition event and sets the static
 * current patient id and name for each patient. It then calls GetPatient, whose module queries
 * fill {CurrentMasterID} from that id. GetPatient builds the record from the modules chosen by the
 * flags and saves files named after the patient, and the caller's callback receives the file
 * names. The current patient fields are static, so every instance shares them while an export
 * runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using quariria.helpers;
using quariria.viewinterfaces;

namespace quariria.ext
{
    class PatientExportDocument : IPatientExportDocument
    {
        private readonly List<int> _listOfPatients;
        /// <summary>
        /// Static so the static event handler can read it. Generate sets it for each patient and
        /// resets it to 0 at the end.
        /// </summary>
        static int _currentPatient;
        static string _currentPatientName;
        string _outputLocation = string.Empty;
        /// <summary>
        /// Counts the patients whose GetPatient returned; IsExportSuccessFul compares it with the
        /// list size.
        /// </summary>
        int _noOfPatientsExported = 0;
        readonly ExportModules _modulesToBeExported;
        readonly ILogger _logger;
        IProgressBar _progressBar = null;

        internal PatientExportDocument(List<int> listOfPatientIds, ExportModules modulesToBeExported
            , ILogger logger, IProgressBar progressBar)
        {
            // An empty list is rejected with the same exception as a null one.
            if (listOfPatientIds == null || listOfPatientIds.Count == 0)
            {
                throw new ArgumentNullException("listOfPatientIds", "Invalid parameters!");
            }

            _listOfPatients = listOfPatientIds;
            _modulesToBeExported = modulesToBeExported;
            _logger = logger;
            _progressBar = progressBar;
        }

        public string OutputLocation
        {
            get => _outputLocation;
            set => _outputLocation = value;
        }

        public bool IsExportSuccessFul
        {
            // True only when every patient in the list reached the end of GetPatient in the last
            // Generate run. It is false before Generate runs, since the list is never empty.
            get => _listOfPatients?.Count == _noOfPatientsExported;
        }

        public void Generate(bool excludeConfidential, bool saveXml, bool saveHtml, Action<ExportResults> patientFile)
        {
            // The handler must be attached before any module SQL runs, or every placeholder falls
            // back to 0. It is detached after the loop.
            PatientExportCondition.GetConstraintValueEvent += PatientExportCondition_GetConstraintValueEvent;

            _noOfPatientsExported = 0;

            LogMe("Patient export " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss tt"));
            LogMe(_listOfPatients.Count + " patient(s) to export.");

            foreach (int p in _listOfPatients)
            {
                try
                {
                    // Set before GetPatient so the event handler and the file name both see this
                    // patient.
                    _currentPatient = p;
                    _currentPatientName = PatientExportHelper.GetPatientName(_currentPatient);

                    var patient = GetPatient(saveXml, saveHtml, excludeConfidential);
                    // Runs after the count was raised, so a patient whose callback throws still
                    // counts as exported.
                    patientFile(patient);
                }
                catch (Exception e)
                {
                    // A failure is logged and the loop moves on to the next patient; the finally
                    // block stops the progress bar either way.
                    LogMe("Unable to export data for patient: " + _currentPatientName + " ID:" + p + "! Check error below");
                    LogMe(e.Message);
                    DbLoggerFactory.GetLogger().LogMessage("Patient export: Error occurred exporting data (patient id:" +
                        _currentPatient + ")\r\n" + e.Message + "\r\n" + e.StackTrace);
                }
                finally
                {
                    StopProgressMessages();
                }
            }

            PatientExportCondition.GetConstraintValueEvent -= PatientExportCondition_GetConstraintValueEvent;

            LogMe("Export completed on " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss tt"));
            LogMe(_noOfPatientsExported + " patient(s) exported.");
            LogMe("************************************************************************");

            _currentPatient = 0;
            _currentPatientName = "";
        }

        public string SaveAsHtml(XContainer xDoc, string outputLocation) =>
            PatientXMLTransformer.ToHtml(xDoc, outputLocation);

        ExportResults GetPatient(bool saveXml, bool saveHtml, bool excludeConfidential)
        {
            var outputDoc = new XDocument(
                new XDeclaration("1.0", "ISO-8859-1", "yes"));

            ShowProgressMessages("Demographics");

            var root = new XElement("BPSEHRV2");

            // These seven parts are written for every patient, whatever flags were chosen, ahead
            // of the optional modules.
            root.Add(ModuleFactory.GetModuleObject(ExportModules.ELLERAVersion).Render());
            root.Add(ModuleFactory.GetModuleObject(ExportModules.ELLERAProduct).Render());
            root.Add(ModuleFactory.GetModuleObject(ExportModules.ExportDate).Render());
            root.Add(ModuleFactory.GetModuleObject(ExportModules.Practice).Render());
            root.Add(ModuleFactory.GetModuleObject(ExportModules.Demographics).Render());
            root.Add(ModuleFactory.GetModuleObject(ExportModules.Email).Render());
            root.Add(ModuleFactory.GetModuleObject(ExportModules.ClinicalDetails).Render());

            // Enum.GetValues returns the members sorted by value, so the order of modules in the
            // file follows the enum values.
            foreach (ExportModules m in Enum.GetValues(typeof(ExportModules)))
            {
                // A member is skipped unless EntireRecord is set or all of its bits are set in the
                // chosen flags.
                if (!_modulesToBeExported.HasFlag(ExportModules.EntireRecord) && !_modulesToBeExported.HasFlag(m)) continue;

                ShowProgressMessages(m.ToString());
                // Some members add extra related parts. Members with no case still show a progress
                // message but add nothing.
                switch (m)
                {
                    case ExportModules.Reminders:
                        root.Add(ModuleFactory.GetModuleObject(ExportModules.Reminders).Render());
                        root.Add(ModuleFactory.GetModuleObject(ExportModules.RemindersSent).Render());
                        break;
                    case ExportModules.FamilyHistory:
                        root.Add(ModuleFactory.GetModuleObject(ExportModules.FamilyHistory).Render());
                        root.Add(ModuleFactory.GetModuleObject(ExportModules.FamilyHistoryDetails).Render());
                        break;
                    case ExportModules.SocialHistory:
                        root.Add(ModuleFactory.GetModuleObject(ExportModules.OccupationHistory).Render());
                        root.Add(ModuleFactory.GetModuleObject(ExportModules.TobaccoHistory).Render());
                        root.Add(ModuleFactory.GetModuleObject(ExportModules.AlcoholHistory).Render());
                        root.Add(ModuleFactory.GetModuleObject(ExportModules.ADFOccupation).Render());
                        break;
                    case ExportModules.Prescriptions:
                        root.Add(ModuleFactory.GetModuleObject(ExportModules.Prescriptions).Render());
                        root.Add(ModuleFactory.GetModuleObject(ExportModules.ScriptItems).Render());
                        break;
                    case ExportModules.Visits:
                        // These factory methods take the excludeConfidential flag; the image and
                        // correspondence ones also take the logger.
                        root.Add(ModuleFactory.GetVisitObject(excludeConfidential).Render());
                        break;
                    case ExportModules.ClinicalImages:
                        root.Add(ModuleFactory.GetClinicalImagesObject(excludeConfidential, _logger).Render());
                        break;
                    case ExportModules.Actions:
                        root.Add(ModuleFactory.GetActionsObject(excludeConfidential).Render());
                        break;
                    case ExportModules.CorrespondenceIn:
                        root.Add(ModuleFactory.GetCorrespondenceInObject(excludeConfidential, _logger).Render());
                        break;
                    case ExportModules.CorrespondenceOut:
                        root.Add(ModuleFactory.GetCorrespondenceOutObject(excludeConfidential, _logger).Render());
                        break;
                    case ExportModules.Investigations:
                        root.Add(ModuleFactory.GetInvestigationsObject().Render());
                        root.Add(ModuleFactory.GetModuleObject(ExportModules.InvestigationValues).Render());
                        break;
                    case ExportModules.ObstetricHistory:
                        root.Add(ModuleFactory.GetModuleObject(ExportModules.ObstetricHistory).Render());
                        root.Add(ModuleFactory.GetModuleObject(ExportModules.AntenatalVisits).Render());
                        root.Add(ModuleFactory.GetModuleObject(ExportModules.Births).Render());
                        break;
                    // These members render only their own part.
                    case ExportModules.CurrentRx:
                    case ExportModules.Reactions:
                    case ExportModules.PastHistory:
                    case ExportModules.Immunisations:
                    case ExportModules.Requests:
                    case ExportModules.Observations:
                    case ExportModules.PapSmears:
                        root.Add(ModuleFactory.GetModuleObject(m).Render());
                        break;
                    default:
                        break;
                }
            }

            outputDoc.AddFirst(root);

            string fileName;

            // The file is named "Name (Id)"; characters that are invalid in file names become '_'.
            fileName = GetCurrentPatientName() + " (" + GetCurrentPatientId() + ")";
            // For example, the name 'Smith/John' with id 42 gives 'Smith_John (42)'.
            foreach (var c in Path.GetInvalidFileNameChars()) fileName = fileName.Replace(c, '_');
            // An empty output location leaves a bare file name, which is relative to the working
            // directory.
            fileName = Path.Combine(_outputLocation, fileName);

            ShowProgressMessages("file to disc..");
            // The XML name is set even when saveXml is false, so callers receive it whether or not
            // the file was written.
            var er = new ExportResults
            {
                XmlFileName = fileName + ".xml"
            };
            
            if (saveXml) outputDoc.Save(er.XmlFileName);

            if (saveHtml)
            {
                // The HTML file name comes from the transformer, which is given only the output
                // folder.
                er.HtmlFileName = SaveAsHtml(outputDoc, _outputLocation);
            }
            
            // Raised only after both saves succeed. An exception skips this line, and the patient
            // counts as failed.
            _noOfPatientsExported++;
            return er;
        }

        static string PatientExportCondition_GetConstraintValueEvent(string constraintName)
        {
            if (string.IsNullOrEmpty(constraintName))
                return "";

            // Compared in upper case, so '{currentmasterid}' matches too. Any other token becomes
            // '0', and null or empty gives ''.
            switch (constraintName.ToUpper())
            {
                case "{CURRENTMASTERID}":
                    return _currentPatient.ToString();
                default:
                    return "0";
            }
        }

        public int GetCurrentPatientId() => _currentPatient;

        public string GetCurrentPatientName() => _currentPatientName;

        void LogMe(string messageToLog)
        {
            _logger?.LogMessage(messageToLog);
        }

        void ShowProgressMessages(string message)
        {
            // Shows the position as the exported count plus one, so after two exports out of ten
            // it reads '(3/10)'. Earlier failures don't advance it.
            _progressBar?.Show("Exporting, " + GetCurrentPatientName() + " (" + (_noOfPatientsExported + 1) + "/"
            + _listOfPatients.Count + ")" + ", " + message);
        }

        void StopProgressMessages()
        {
            _progressBar?.Stop();
        }
    }
}
