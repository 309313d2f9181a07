/*
 * Routes model calls to the host program's user interface through one static holder per view
 * interface. The host assigns each Instance, and every wrapper then forwards to it with the same
 * arguments. Each wrapper calls through the null-conditional operator, so until an Instance is set
 * the call is skipped and the wrapper's fallback comes back instead: null for objects, strings and
 * nullable ids, false for yes/no and rights questions, 0 for plain ids, and an empty dictionary
 * for medical records. Instances are plain static properties, so one assignment serves every
 * caller in the process.
 */
using System.Collections.Generic;
using System.Data;
using quariria.model;
using quariria.udf;

namespace quariria.viewinterfaces
{
    /// <summary>
    /// Where the model reaches the host program's user interface: the host puts its
    /// implementation of each view interface in Instance. With none set (no user interface),
    /// a call does nothing and answers the default: no dialog, no selection, no rights.
    /// </summary>
    public static class Statics
    {
        public static class Property
        {
            public static IProperty Instance { get; set; }
            public static string Get(string name) => Instance?.Get(name);
        }

        public static class ProgressBar
        {
            public static IProgressBar Instance { get; set; }
            public static void Show(string message) => Instance?.Show(message);
            public static void Stop() => Instance?.Stop();
        }

        public static class Dialog
        {
            public static IDialog Instance { get; set; }
            public static void OK(string message, string title) => Instance?.OK(message, title);
            /// <summary>
            /// With no dialog set the question counts as answered no, so a caller's yes-branch
            /// never runs without a host dialog.
            /// </summary>
            public static bool YesNo(string message, string title) => Instance?.YesNo(message, title) ?? false;
        }

        public static class AddOnFlySelector
        {
            public static IAddOnFlySelector Instance { get; set; }
            public static IAddOnFly Get(string type) => Instance?.Get(type);
        }

        public static class SelectDataItem
        {
            public static ISelectDataItem Instance { get; set; }
            /// <summary>
            /// Without a selector the result is null, so callers must check for it before using the
            /// item; the optional arguments are passed through unchanged.
            /// </summary>
            public static DataItem Show(DataList list, string heading, int columnMode, DataItem oldSelectedItem = null, string text = "", string defaultRadioButton = "")
                => Instance?.Show(list, heading, columnMode, oldSelectedItem, text, defaultRadioButton);
        }

        public static class SelectDataItems
        {
            public static ISelectDataItems Instance { get; set; }
            /// <summary>
            /// False without a selector; the chosen items are then read through SelectedDataItems
            /// or SelectedIDList, which likewise give null when no Instance is set.
            /// </summary>
            public static bool Show(string heading, string key, DataList dataList, string selectedIDList, string selectedNameList = null)
                => Instance?.Show(heading, key, dataList, selectedIDList, selectedNameList) ?? false;
            public static DataList SelectedDataItems() => Instance?.SelectedDataItems();
            public static string SelectedIDList() => Instance?.SelectedIDList();
        }

        public static class UDFProperty
        {
            public static IUDFProperty Instance { get; set; }
            /// <summary>
            /// Callers see 0 for every plain id below when no host is set, while the two nullable
            /// ids, LoggedInProviderId and LicenseeId, come back null instead.
            /// </summary>
            public static int CurrentMasterId() => Instance?.CurrentMasterId() ?? 0;
            public static int CurrentMedicalId() => Instance?.CurrentMedicalId() ?? 0;
            public static int CurrentGlassesId() => Instance?.CurrentGlassesId() ?? 0;
            public static int CurrentProblemId() => Instance?.CurrentProblemId() ?? 0;
            public static int SetupProviderId() => Instance?.SetupProviderId() ?? 0;
            public static int? LoggedInProviderId() => Instance?.LoggedInProviderId();
            public static int UserId() => Instance?.UserId() ?? 0;
            public static int SecurityGroupId() => Instance?.SecurityGroupId() ?? 0;
            public static bool SecurityGroupRestrictFin() => Instance?.SecurityGroupRestrictFin() ?? false;
            /// <summary>
            /// Any rights check fails without a host, so code guarded by it does not run.
            /// </summary>
            public static bool CheckRights(string key, int attrib) => Instance?.CheckRights(key, attrib) ?? false;
            public static int? LicenseeId() => Instance?.LicenseeId();
            /// <summary>
            /// The fallback is a fresh empty dictionary on each call rather than null, so callers
            /// can look up keys without a null check.
            /// </summary>
            public static Dictionary<string, DataRecord> CurrentPatientMedicalDataRecords(int medicalId)
                => Instance?.CurrentPatientMedicalDataRecords(medicalId) ?? new Dictionary<string, DataRecord>();
        }

        public static class Converter
        {
            public static IConverter Instance { get; set; }
            public static string RTFToText(string rtf) => Instance?.RTFToText(rtf);
        }

        public static class TXConverter
        {
            public static IProperty2 Instance { get; set; }
            /// <summary>
            /// Both export methods give null bytes without a converter, and SaveAsImage gives a
            /// null id.
            /// </summary>
            public static byte[] GetAsPdf(int letterId) => Instance?.GetAsPdf(letterId);
            public static byte[] GetAsRtf(int letterId) => Instance?.GetAsRtf(letterId);
            public static int? SaveAsImage(string fileName, int? patientId) => Instance?.SaveAsImage(fileName, patientId);
        }

        public static class SMSMessageParser
        {
            public static ISMSMessageParser Instance { get; set; }
            public static string ParseMessage(string unparsed, DataRow reportRow, int? masterId, int? bookingId)
                => Instance?.ParseMessage(unparsed, reportRow, masterId, bookingId);
        }
    }
}
