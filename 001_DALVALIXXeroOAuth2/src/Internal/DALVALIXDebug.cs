/*
 * Writes trace lines stamped with the local time and tagged DALVALIX and a category, and reports
 * the calling member's thread details.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;

namespace DALVALIX.Xero.OAuth2.Internal;

internal static class DALVALIXDebug
{
    /// <summary>
    /// Calls are compiled in only when DALVALIX_TRACE is defined, and their output also needs TRACE
    /// for WriteLine.
    /// </summary>
    [Conditional("DALVALIX_TRACE")]
    public static void Debug([CallerMemberName] string taskName = "")
    {
        var thread = Thread.CurrentThread;
        var debugMessage =
            $"{taskName} thread information\n   Background: {thread.IsBackground}\n   Thread Pool: {thread.IsThreadPoolThread}\n   Thread ID: {thread.ManagedThreadId}";
        WriteLine("Debug", debugMessage);
    }

    [Conditional("TRACE")]
    public static void WriteLine(string category, string message)
    {
        var timestamp = DateTime.Now.ToString("HH:mm:ss.ffff", CultureInfo.InvariantCulture);
        Trace.WriteLine($"DALVALIX[{timestamp}]-{category}: {message}");
    }
}
