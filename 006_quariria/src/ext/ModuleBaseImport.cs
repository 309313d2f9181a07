/*
 * Base for import modules: the constructor reads the logged-in user, a preset user and preset
 * provider ids for the internal and external facility types once. It exposes them through virtual
 * properties that a derived class can override. Derived classes implement Import and use the
 * static XML checks and GetProvider to map each exported row onto the local practice. Messages go
 * to a database logger, always created here, and to an optional file logger.
 */
using quariria.setup;
using quariria.helpers;
using quariria.viewinterfaces;

using System;
using System.Xml.Linq;

namespace quariria.ext
{
    public abstract class ModuleBaseImport
    {
        /// <summary>
        /// Nullable, unlike the preset ids. Read once in the constructor, so every record imported
        /// by one instance uses the same values.
        /// </summary>
        private readonly int? _loggedInUserId;
        private readonly string _loggedInUserName;
        private readonly int _presetuserId;
        private readonly int _internalPresetProviderId;
        private readonly int _externalPresetProviderId;

        readonly ILogger _dbLogger;
        readonly ILogger _exportFileLogger;
        public abstract int Import(ExportModules modulesToImport, string xmlfile);


        internal ModuleBaseImport(ILogger exportFileLogger)
        {
            _dbLogger = DbLoggerFactory.GetLogger();
            _exportFileLogger = exportFileLogger;

            _loggedInUserId = PatientExportHelper.GetLoggedInUserId();
            _loggedInUserName = PatientExportHelper.GetLoggedInUserName();
            _presetuserId = PatientExportHelper.GetPresetUserId();
            _internalPresetProviderId = PatientExportHelper.GetPresetProviderId((int)ProviderType.ProviderFacility);
            _externalPresetProviderId = PatientExportHelper.GetPresetProviderId((int)ProviderType.ExternalFacility);
        }

        internal virtual int? LoggedInUserId
        {
            get
            {
                return _loggedInUserId;
            }
        }
        
        internal virtual string LoggedInUserName
        {
            get
            {
                return _loggedInUserName;
            }
        }

        internal virtual int PresetUserId
        {
            get
            {
                return _presetuserId;
            }
        }

        internal virtual int InternalPresetProviderId
        {
            get
            {
                return _internalPresetProviderId;
            }
        }

        internal virtual int ExternalPresetProviderId
        {
            get
            {
                return _externalPresetProviderId;
            }
        }

        /// <summary>
        /// Only the first ELLERAProduct element in document order is checked, and the match
        /// ignores case and surrounding whitespace. A document with none counts as not from VIP.
        /// </summary>
        internal static Boolean IsExportFromVIP(XContainer xDoc)
        {
            foreach (var ele in xDoc.Descendants("ELLERAProduct"))
            {
                return string.Compare(ele.ValueOrEmptyString().Trim(), "vip.net", StringComparison.OrdinalIgnoreCase) == 0;
            }
            return false;
        }

        internal virtual void LogToDb(string message)
        {
            // Each database entry gets the prefix and a trailing newline, while file entries below
            // are passed on unchanged.
            _dbLogger.LogMessage("Patientexport: " + message + Environment.NewLine);
        }

        internal virtual void LogToFile(string message)
        {
            // The file logger may be null, and then file logging is skipped without error.
            if (_exportFileLogger != null)
                _exportFileLogger.LogMessage(message);
        }

        /// <summary>
        /// True only when RECORDSTATUS, trimmed, parses as a byte equal to RecordStatus.Active.
        /// Text such as "abc", "-1" or "300" fails to parse and gives false.
        /// </summary>
        internal static Boolean IsRecordActive(XContainer rowElement)
        {
            byte isActive = 0;
            var cell = rowElement.Element("RECORDSTATUS");
            if (byte.TryParse(cell.ValueOrEmptyString().Trim(), out isActive))
            {
                if (isActive == (byte)RecordStatus.Active)
                    return true;
            }
            return false;
        }

        internal virtual Boolean SamePracticeExportingAndImporting(XContainer xDoc)
        {
            foreach (var ele in xDoc.Descendants("PracticeID"))
            {
                // Only the first PracticeID is compared. It is matched, ignoring case, against the
                // property keyed by its local name in braces, "{PracticeID}".
                return string.Compare(ele.ValueOrEmptyString().Trim(), Statics.Property.Get("{" + ele.Name.LocalName + "}"), StringComparison.OrdinalIgnoreCase) == 0;
            }
            return false;
        }

        /// <summary>
        /// Keeps providerId only when the export came from the same practice, the id is at least 1
        /// and Providers.All finds it; otherwise it returns presetProvider. For example,
        /// samePractice true with providerId 0 returns presetProvider.
        /// </summary>
        internal virtual int GetProvider(int presetProvider, Boolean samePractice, int providerId, int isInternal, string providerName = "")
        {
            if (!(samePractice == true &&
                    providerId >= 1 &&
                    Providers.All.FindById(providerId) != null))
            {
                providerId = presetProvider;
            }

            return providerId;
        }
    }
}
