using System;
using System.IO;
using RenteFen.Net;

namespace Example
{
    // Part 004: write a message to the application log.
    internal static partial class Program
    {
        private static void AddLog()
        {
            Add("log", "<detailed|normal|exceptiononly> <level-of-message> <message>", a =>
            {
                Log.CurrentLogLevel = a[0];
                var level = (LogLevel)Enum.Parse(typeof(LogLevel), a[1], true);
                // Log.Write does not create its folder; the example does, as an installer would.
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RenteFen", "RenteFen.Net");
                Directory.CreateDirectory(folder);
                Console.WriteLine("created folder " + folder);
                Log.Write(a[2], level);
                Console.WriteLine("wrote to " + Path.Combine(folder, Log.LogFile));
                return 0;
            });
        }
    }
}
