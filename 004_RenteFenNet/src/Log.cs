using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace RenteFen.Net
{
    /// <summary>
    /// Log Class provides methods for writing messages to a log file.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Current Log Level (verbosity)
        ///     Detailed
        ///     Normal (Default)
        ///     ExceptionOnly
        /// </summary>
        public static string CurrentLogLevel = "normal";

        /// <summary>
        /// Name of log file (defaults to "RenteFen.Log")
        /// </summary>
        public static string LogFile = "RenteFen.Log";

        /// <summary>
        /// Writes a message to the application log.  Messages are written to
        ///     the common Application Data folder, under the company and product names of this assembly.
        ///     
        /// The log file name is specified in the Log.LogFile field.
        /// 
        /// The user must ensure that the application has read/write access to the Application Data folder.
        /// </summary>
        /// <param name="message">Message to write to the log file.</param>
        /// <param name="level">Log level used to determine if the message is written.</param>
        public static void Write(string message, LogLevel level)
        {
            string logPath = "";

            //
            // Get Path of Log folder.
            //
            try
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                FileVersionInfo version = FileVersionInfo.GetVersionInfo(asm.Location);
                string company = "";
                string product = "VIP.net";
                string fileVersion = "2.0";
                // When version info is present, its company and product names replace these
                // defaults, even when they are empty or null.
                if (version != null) {
                    company = version.CompanyName;
                    product = version.ProductName;
                    fileVersion = version.FileVersion;
                }

                // The folder is not created here; if it is missing, the write below throws and the
                // catch sends the message to the event log instead.
                logPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + company + "\\" + product;
                if (!logPath.EndsWith("\\")) logPath += "\\";

                //
                // Be sure the log file exists.
                //
                if (!File.Exists(logPath + LogFile))
                {
                    // Creating an empty file first means the file exists even when the message is
                    // filtered out by the level check.
                    File.WriteAllText(logPath + LogFile, "");
                }

                // environment independent
                string newLine = "\r\n";

                //
                // Translate logging string into LogLevel enumeration.
                //
                LogLevel currentLogLevel = LogLevel.ExceptionOnly;
                // An unrecognised or misspelled level leaves currentLogLevel at ExceptionOnly, so
                // only ExceptionOnly messages are written. A null CurrentLogLevel throws here and
                // is reported through the event log.
                switch (CurrentLogLevel.ToLower().Trim())
                {
                        case "detailed":
                            currentLogLevel = LogLevel.Detailed;
                            break;
                        case "normal":
                            currentLogLevel = LogLevel.Normal;
                            break;
                        case "exceptiononly":
                            currentLogLevel = LogLevel.ExceptionOnly;
                            break;
                }

                //
                // Test if the level has been met and write the message to the log file.
                //
                if (level >= currentLogLevel)
                {
                    // Each entry is a local timestamp line, the message, and a dashed separator,
                    // using a fixed CRLF line ending.
                    string logString = DateTime.Now.ToString() + newLine + message + newLine + "------------------------------------------------------------" + newLine;

                    File.AppendAllText(logPath + LogFile, logString);
                }
            }
            catch (Exception ex)
            {
                // The inner catch keeps Write from ever throwing to the caller.
                try
                {
                    // Backup write to event log since Log writing failed.
                    string msg = "Error writing message to RenteFen Application Log: " + ex.Message + Environment.NewLine;

                    // Writing with a source that is not yet registered can throw without
                    // sufficient rights; that failure is swallowed below.
                    EventLog log = new EventLog();
                    log.Source = "RenteFen.net";
                    log.WriteEntry(msg + message, EventLogEntryType.Warning);
                }
                catch
                {
                    // swallow errors in the log method.
                }
            }
        }
    }
}
