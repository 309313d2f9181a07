/*
 * Creates settings export documents whose XML and log output share one folder. The logger it
 * supplies appends each message as a line to ELLERASettingsExport.log in that folder.
 */
using quariria.service;
using ELLERA.Common.Response;
using lanvevel;
using quariria.helpers;
using System.IO;

namespace quariria.ext
{
    public static class SettingsExportFactory
    {
        public static ISettingsExportDocument GetSettingsExportObject(SettingsExportModules modulesToBeExported,string outputLocation)
        {
            // The same outputLocation feeds both the logger and the document, so the log file sits
            // beside SettingsExport.xml.
            var exportDocument = new SettingsExportDocument(modulesToBeExported, GetSettingsLogger(outputLocation)) {OutputLocation = outputLocation };
            return exportDocument;
        }

        public static ILogger GetSettingsLogger(string outputLocation) => new SettingsExportFileLogger(outputLocation);

    }

    internal class SettingsExportFileLogger : ILogger
    {
        private readonly string _outputLocation = string.Empty;
        public SettingsExportFileLogger(string logOutputPath)
        {
            _outputLocation = logOutputPath;
        }
        public void LogMessage(string messageToLog)
        {
            // With no output path nothing is written, so a logger built with an empty location
            // discards every message; empty messages are dropped too.
            if (string.IsNullOrEmpty(_outputLocation) || string.IsNullOrEmpty(messageToLog))
                return;
            // AppendAllText creates the file when absent and opens and closes it for every
            // message; each entry ends with CRLF.
            File.AppendAllText(Path.Combine(_outputLocation, "ELLERASettingsExport.log"), messageToLog + "\r\n");
        }
    }
}
