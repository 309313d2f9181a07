using System.IO;
using quariria.helpers;

namespace quariria.ext
{
    /// <summary>
    /// The settings import's log, beside the imported file; silent without a folder.
    /// </summary>
    internal class SettingsImportFileLogger : ILogger
    {
        private readonly string _outputLocation = string.Empty;

        public SettingsImportFileLogger(string logOutputPath)
        {
            _outputLocation = logOutputPath;
        }

        public void LogMessage(string messageToLog)
        {
            if (string.IsNullOrEmpty(_outputLocation) || string.IsNullOrEmpty(messageToLog))
                return;
            File.AppendAllText(Path.Combine(_outputLocation, "ELLERASettingsImport.log"), messageToLog + "\r\n");
        }
    }
}
