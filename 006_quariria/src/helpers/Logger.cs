/*
 * Provides two ILogger implementations: one inserts each message as a row in dbo.s_log, the other
 * appends it to a log file in a chosen folder.
 */
using System.IO;
using System.Runtime.CompilerServices;
using dbx = lanvevel;

namespace quariria.helpers
{
    internal class DbLogger : ILogger
    {
        public void LogMessage(string messageToLog)
        {
            // The row gets the database server's current time, the current user's full name, the
            // message and a null last column.
            dbx.DatabaseExtensions.with("insert into dbo.s_log values (GetDate(), @user, @msg, null)",
                "@user varchar(max),@msg varchar(max)",
                quariria.viewinterfaces.Statics.Property.Get("{CURRENTUSERFULLNAME}"),
                messageToLog);
        }
    }

    public static class DbLoggerFactory
    {
        public static ILogger GetLogger() => new DbLogger();
    }

    internal class ExportFileLogger : ILogger
    {
        readonly string _outputLocation = string.Empty;

        public ExportFileLogger(string logOutputPath) 
        {
            _outputLocation = logOutputPath;
        }

        public void LogMessage(string messageToLog)
        {
            // A logger built with no folder writes nothing, and neither does an empty message;
            // each written line ends with CRLF.
            if (string.IsNullOrEmpty(_outputLocation) || string.IsNullOrEmpty(messageToLog)) return;

            File.AppendAllText(Path.Combine(_outputLocation, @"ELLERAPatientExport.log"), messageToLog + "\r\n");
        }

    }
}
