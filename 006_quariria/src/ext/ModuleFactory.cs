/*
 * Builds the export module objects. A few getters each construct one module type, passing a
 * confidentiality flag and sometimes a logger, while GetModuleObject maps an ExportModules value
 * to its module. Most values map to a GenericModule whose data store comes from
 * PatientExportDataStoreFactory, and a few map to dedicated classes. Any value not listed falls
 * back to RootBase. Every call constructs a new module object.
 */
using quariria.helpers;

// This is a Factory Pattern
namespace quariria.ext
{
    /// <summary>
    /// Static with no fields, so it holds no state between calls.
    /// </summary>
    internal static class ModuleFactory
    {
        /// <summary>
        /// Actions receives only the confidentiality flag and no logger, unlike the image and
        /// correspondence getters below.
        /// </summary>
        internal static ModuleBaseExport GetActionsObject(bool excludeConfidential)
        {
            return new Actions(excludeConfidential);
        }
        /// <summary>
        /// The flag is passed by name but in its own position, so the logger still binds as the
        /// second positional argument.
        /// </summary>
        internal static ModuleBaseExport GetClinicalImagesObject(bool excludeConfidential, ILogger logger)
        {
            return new ClinicalImages(excludeConfidential: excludeConfidential, logger);
        }
        internal static ModuleBaseExport GetCorrespondenceInObject(bool excludeConfidential, ILogger logger)
        {
            return new CorrespondenceIn(excludeConfidential: excludeConfidential, logger);
        }
        internal static ModuleBaseExport GetCorrespondenceOutObject(bool excludeConfidential, ILogger logger)
        {
            return new CorrespondenceOut(excludeConfidential: excludeConfidential, logger);
        }
        /// <summary>
        /// Investigations is built without a flag or a logger, so neither setting reaches it
        /// through this getter.
        /// </summary>
        internal static ModuleBaseExport GetInvestigationsObject()
        {
            return new Investigations();
        }
        /// <summary>
        /// Each case builds the data store first and then hands it to the module, so requesting the
        /// same module twice yields two separate module objects.
        /// </summary>
        internal static ModuleBaseExport GetModuleObject(ExportModules requestedModule)
        {
            switch (requestedModule)
            {
                case ExportModules.Practice:
                    // Practice and ELLERAVersion pass an empty second name to the data store
                    // factory, unlike the GenericModule cases.
                    return new Practice(new PatientExportDataStoreFactory("Practice", "").GetDataStoreObject());
                case ExportModules.ELLERAVersion:
                    return new ELLERAVersion(new PatientExportDataStoreFactory("ELLERAVersion", "").GetDataStoreObject());
                case ExportModules.ELLERAProduct:
                    // ELLERAProduct and ExportDate are built without a data store.
                    return new ELLERAProduct();
                case ExportModules.ExportDate:
                    return new ExportDate();
                case ExportModules.Email:
                    // In the GenericModule cases, the factory gets the module name and a second
                    // name that may differ: CurrentRx pairs with "Medication" and Demographics
                    // with "Patient". The module name is passed again as GenericModule's second
                    // argument, so a new case repeats it in both places.
                    return new GenericModule(new PatientExportDataStoreFactory("Email", "Email").GetDataStoreObject(), "Email");
                case ExportModules.Demographics:
                    return new GenericModule(new PatientExportDataStoreFactory("Demographics", "Patient").GetDataStoreObject(), "Demographics");
                case ExportModules.ClinicalDetails:
                    return new GenericModule(new PatientExportDataStoreFactory("ClinicalDetails", "ClinicalDetails").GetDataStoreObject(), "ClinicalDetails");
                case ExportModules.CurrentRx:
                    return new GenericModule(new PatientExportDataStoreFactory("CurrentRx", "Medication").GetDataStoreObject(), "CurrentRx");
                case ExportModules.FamilyHistory:
                    return new GenericModule(new PatientExportDataStoreFactory("FamilyHistory", "FamilyHistoryRecord").GetDataStoreObject(), "FamilyHistory");
                case ExportModules.FamilyHistoryDetails:
                    return new GenericModule(new PatientExportDataStoreFactory("FamilyHistoryDetails", "FamilyHistoryDetail").GetDataStoreObject(), "FamilyHistoryDetails");
                case ExportModules.OccupationHistory:
                    return new GenericModule(new PatientExportDataStoreFactory("OccupationHistory", "Occupation").GetDataStoreObject(), "OccupationHistory");
                case ExportModules.AlcoholHistory:
                    return new GenericModule(new PatientExportDataStoreFactory("AlcoholHistory", "AlcoholRecord").GetDataStoreObject(), "AlcoholHistory");
                case ExportModules.TobaccoHistory:
                    return new GenericModule(new PatientExportDataStoreFactory("TobaccoHistory", "TobaccoRecord").GetDataStoreObject(), "TobaccoHistory");
                case ExportModules.Reactions:
                    return new GenericModule(new PatientExportDataStoreFactory("Reactions", "Reaction").GetDataStoreObject(), "Reactions");
                case ExportModules.PastHistory:
                    return new GenericModule(new PatientExportDataStoreFactory("PastHistory", "Condition").GetDataStoreObject(), "PastHistory");
                case ExportModules.Requests:
                    return new GenericModule(new PatientExportDataStoreFactory("Requests", "Request").GetDataStoreObject(), "Requests");
                case ExportModules.Reminders:
                    return new GenericModule(new PatientExportDataStoreFactory("Reminders", "Reminder").GetDataStoreObject(), "Reminders");
                case ExportModules.RemindersSent:
                    return new GenericModule(new PatientExportDataStoreFactory("RemindersSent", "SentReminder").GetDataStoreObject(), "RemindersSent");
                case ExportModules.Prescriptions:
                    return new GenericModule(new PatientExportDataStoreFactory("Prescriptions", "Prescription").GetDataStoreObject(), "Prescriptions");
                case ExportModules.ScriptItems:
                    return new GenericModule(new PatientExportDataStoreFactory("ScriptItems", "ScriptItem").GetDataStoreObject(), "ScriptItems");
                case ExportModules.Observations:
                    return new GenericModule(new PatientExportDataStoreFactory("Observations", "Observation").GetDataStoreObject(), "Observations");
                case ExportModules.InvestigationValues:
                    return new GenericModule(new PatientExportDataStoreFactory("InvestigationValues", "Result").GetDataStoreObject(), "InvestigationValues");
                case ExportModules.ADFOccupation:
                    return new GenericModule(new PatientExportDataStoreFactory("ADFOccupation", "ADFRecord").GetDataStoreObject(), "ADFOccupation");
                case ExportModules.PapSmears:
                    return new GenericModule(new PatientExportDataStoreFactory("PapSmears", "Smear").GetDataStoreObject(), "PapSmears");
                case ExportModules.ObstetricHistory:
                    return new GenericModule(new PatientExportDataStoreFactory("ObstetricHistory", "Pregnancy").GetDataStoreObject(), "ObstetricHistory");
                case ExportModules.Births:
                    return new GenericModule(new PatientExportDataStoreFactory("Births", "Birth").GetDataStoreObject(), "Births");
                case ExportModules.AntenatalVisits:
                    return new GenericModule(new PatientExportDataStoreFactory("AntenatalVisits", "AntenatalVisit").GetDataStoreObject(), "AntenatalVisits");
                case ExportModules.Immunisations:
                    return new GenericModule(new PatientExportDataStoreFactory("Immunisations", "Immunisation").GetDataStoreObject(), "Immunisations");
                // Any value without a case here gets a RootBase instead of an error.
                default:
                    return new RootBase();
            }
        }
        /// <summary>
        /// Visits takes an include flag, so the exclude flag is negated: excludeConfidential true
        /// becomes includeConfidential false.
        /// </summary>
        internal static ModuleBaseExport GetVisitObject(bool excludeConfidential)
        {
            return new Visits(includeConfidential: !excludeConfidential);
        }
    }
}
