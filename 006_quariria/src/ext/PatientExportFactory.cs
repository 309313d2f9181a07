using System.Collections.Generic;

namespace quariria.ext
{
    /// <summary>
    /// Provides the required functionality for exporting patient data to HTML.
    /// </summary>
    public static class PatientExportFactory
    {
        /// <summary>
        /// Gets the patient export object.
        /// </summary>
        /// <param name="listOfPatientIds">The patient ids.</param>
        /// <param name="modulesToBeExported">The modules to be exported.</param>
        /// <param name="outputLocation">The output location.</param>
        /// <param name="progressBar">The progress bar.</param>
        public static IPatientExportDocument GetPatientExportObject(List<int> listOfPatientIds, ExportModules modulesToBeExported, string outputLocation, viewinterfaces.IProgressBar progressBar)
        {
            // The logger and the document share the same output location, so log output lands
            // beside the exported HTML.
            var patientExportDoc = new PatientExportDocument(listOfPatientIds, modulesToBeExported, GetPatientLogger(outputLocation), progressBar);
            // OutputLocation is set after construction, so the constructor cannot rely on it being
            // populated yet.
            patientExportDoc.OutputLocation = outputLocation;
            return patientExportDoc;
        }

        /// <summary>
        /// Gets the patient export logger.
        /// </summary>
        /// <param name="outputLocation">The output location.</param>
        public static helpers.ILogger GetPatientLogger(string outputLocation)
        {
            return new helpers.ExportFileLogger(outputLocation);
        }
    }
}
