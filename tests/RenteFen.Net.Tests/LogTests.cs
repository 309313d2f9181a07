/*
 * Tests the static Log against a fresh file for each test, under the common application-data
 * folder. Log.Write appends a message only when its level passes Log.CurrentLogLevel. Each entry
 * is a date line, the message and a rule of dashes. When the file cannot be written, the message
 * goes to the event log instead. The constructor points Log at the test's file, and Dispose puts
 * back the default file name and level.
 */
using System;
using System.IO;
using System.Linq;
using RenteFen.Net;
using Xunit;

namespace RenteFen.Net.Tests
{
    // Log is static: these tests change its fields, so they run one at a time.
    [Collection("Log")]
    public class LogTests : IDisposable
    {
        private static readonly string Folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RenteFen", "RenteFen.Net");
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own 32-hex-digit name
        /// and cannot read another test's entries.
        /// </summary>
        private readonly string _file = "test-" + Guid.NewGuid().ToString("N") + ".log";

        public LogTests()
        {
            // The folder may not exist on a fresh machine, and Log is only given a file name in
            // it.
            Directory.CreateDirectory(Folder);
            Log.LogFile = _file;
        }

        public void Dispose()
        {
            // The file is deleted and both static fields are reset, so the next test in the "Log"
            // collection starts from the defaults.
            File.Delete(Path.Combine(Folder, _file));
            Log.LogFile = "RenteFen.Log";
            Log.CurrentLogLevel = "normal";
        }

        [Fact]
        public void MessageAtOrAboveTheLevelIsAppended()
        {
            Log.CurrentLogLevel = "normal";
            Log.Write("first", LogLevel.Normal);
            // ExceptionOnly also passes when the level is "normal", so both messages are written.
            Log.Write("second", LogLevel.ExceptionOnly);

            var text = File.ReadAllText(Path.Combine(Folder, _file));
            // Each entry takes three CRLF-separated lines: date, message and dashes. The first
            // entry fills indexes 0 to 2, the second date is at 3, and so "second" is at 4.
            var lines = text.Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.True(DateTime.TryParse(lines[0], out _));
            Assert.Equal("first", lines[1]);
            Assert.Equal(new string('-', 60), lines[2]);
            Assert.Equal("second", lines[4]);
        }

        [Fact]
        public void MessageBelowTheLevelLeavesOnlyTheEmptyFile()
        {
            Log.CurrentLogLevel = "exceptiononly";
            Log.Write("detail", LogLevel.Detailed);

            // The file exists but is empty: the Detailed message is below the "exceptiononly"
            // level and writes nothing.
            Assert.Equal("", File.ReadAllText(Path.Combine(Folder, _file)));
        }

        [Fact]
        public void MissingFolderSendsTheMessageToTheEventLog()
        {
            // Mono keeps event-log entries as files under this folder.
            var eventDir = Path.Combine(Path.GetTempPath(), "eventlog-" + Guid.NewGuid().ToString("N"));
            // The variable is set before the failing write, so the fallback entry lands in this
            // test's own folder.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + eventDir);
            var message = "fallback " + Guid.NewGuid().ToString("N");

            // A file name in a folder that does not exist: the write fails.
            Log.LogFile = "missing-" + Guid.NewGuid().ToString("N") + "\\" + _file;
            Log.Write(message, LogLevel.ExceptionOnly);

            // The search looks through every file under the folder, at any depth, for the one
            // unique message.
            Assert.Contains(Directory.GetFiles(eventDir, "*", SearchOption.AllDirectories),
                f => File.ReadAllText(f).Contains(message));
        }
    }
}
