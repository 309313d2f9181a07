using System;
using quariria.sms;

namespace Example
{
    // Part 006 sms: what a reply to an appointment reminder makes of the booking's status.
    internal static partial class Program
    {
        private static void AddQuaririaSms()
        {
            Add("sms-reply", "\"<text>\" [auto-cancel]", a =>
            {
                // As SMSMessageIncoming.Save classifies a reply to a sent reminder; the practice's
                // auto-cancel setting (u_absetup) is given on the command line.
                SMSNotifyStatus status = SMSMessageIncoming.ClassifyReply(a[0], SMSNotifyStatus.Sent, () => a.Length > 1 && a[1] == "auto-cancel");
                Console.WriteLine(status);
                return 0;
            });
        }
    }
}
