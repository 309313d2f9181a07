/*
 * Holds per-workstation settings and reads the client machine name of the current Remote Desktop
 * session. Workstation is a DataItem whose setters keep values in private fields. Most setters
 * raise DoDataChanged only when the value actually changes, while Physical, FontSize, ZoomMode,
 * VIPPath, CallInternet, Terminal and TerminalId assign without raising it. SaveWorkstationOptions
 * writes the fields, together with the base class's name and id, to the matching u_woption row.
 * WTS calls the Windows Terminal Services API through P/Invoke and frees the native buffer it gets
 * back.
 */
using dravodor.ws;
using System;
using System.Runtime.InteropServices;
using System.Web;

using dravodor.ws;
using System.Security.Policy;
using System.Data.SqlClient;
using System.Security.Cryptography;
using lanvevel;
using quariria;
using quariria.model;

namespace quariria.setup {
    /// <summary>
    /// Defaults are empty strings, except VIPPath, which starts null. FontSize starts at 100,
    /// ZoomMode at 1, IsKiosk at false and KioskMasterId at null.
    /// </summary>
    public class Workstation : DataItem {
        
        /// <summary>
        /// SaveWorkstationOptions reads these backing fields directly rather than going through the
        /// properties.
        /// </summary>
        private string _physical = "";
        private string _vippath;
        private short _fontSize = 100;
        private short _zoomMode = 1;
        private string _isd = "";
        private string _std = "";
        private string _prefix = "";
        private string _suffix = "";
        private string _callLocal = "";
        private string _callInternet = "";
        private string _callIntSuffix = "";
        private string _dialDevice = "";
        private string _terminal = "";
        private string _terminalId = "";
        private bool _isKiosk = false;
        private int? _kioskMasterId = null;
        public string Physical {
            get {
                return _physical;
            }
            set {
                _physical = value;
            }
        }
        public short FontSize {
            get {
                return _fontSize;
            }
            set {
                _fontSize = value;
            }
        }
        public short ZoomMode {
            get {
                return _zoomMode;
            }
            set {
                _zoomMode = value;
            }
        }
        public string VIPPath {
            get {
                return _vippath;
            }
            set {
                if (value != this._vippath) {
                    this._vippath = value;
                }
            }
        }
        public string Isd {
            get {
                return _isd;
            }
            set {
                if (value != this._isd) {
                    this._isd = value;
                    DoDataChanged();
                }
            }
        }
        public string Std {
            get {
                return _std;
            }
            set {
                if (value != this._std) {
                    this._std = value;
                    DoDataChanged();
                }
            }
        }
        public string Prefix {
            get {
                return _prefix;
            }
            set {
                if (value != this._prefix) {
                    this._prefix = value;
                    DoDataChanged();
                }
            }
        }
        public string Suffix {
            get {
                return _suffix;
            }
            set {
                if (value != this._suffix) {
                    this._suffix = value;
                    DoDataChanged();
                }
            }
        }
        public string CallLocal {
            get {
                return _callLocal;
            }
            set {
                if (value != this._callLocal) {
                    this._callLocal = value;
                    DoDataChanged();
                }
            }
        }
        public string CallInternet {
            get {
                return _callInternet;
            }
            set {
                this._callInternet = value;
            }
        }
        public string CallIntSuffix {
            get {
                return _callIntSuffix;
            }
            set {
                if (value != this._callIntSuffix) {
                    this._callIntSuffix = value;
                    DoDataChanged();
                }
            }
        }
        public string DialDevice {
            get {
                return _dialDevice;
            }
            set {
                if (value != this._dialDevice) {
                    this._dialDevice = value;
                    DoDataChanged();
                }
            }
        }
        public string Terminal {
            get {
                return _terminal;
            }
            set {
                this._terminal = value;
            }
        }
        public string TerminalId {
            get {
                return _terminalId;
            }
            set {
                this._terminalId = value;
            }
        }

        public bool IsKiosk {
            get {
                return _isKiosk;
            }
            set {
                if (value != this._isKiosk) {
                    this._isKiosk = value;
                    DoDataChanged();
                }
            }
        }
        /// <summary>
        /// A nullable comparison is used here, so setting null over null, or the same id again,
        /// raises nothing, while changing between null and a number raises DoDataChanged.
        /// </summary>
        public int? KioskMasterId {
            get {
                return _kioskMasterId;
            }
            set {
                if (value != this._kioskMasterId) {
                    this._kioskMasterId = value;
                    DoDataChanged();
                }
            }
        }

        /// <summary>
        /// Values are bound by position against updParams. Adding a column therefore means adding
        /// it at the same place in the SQL, the declaration string and the argument list. ZoomMode
        /// is stored in abdefault, and the bool IsKiosk goes into a tinyint. The update matches
        /// woptionid to _id and inserts nothing if no row has that id.
        /// </summary>
        public void SaveWorkstationOptions() {
            const string updsql = "update u_woption set [name] = @name, [physical] = @physical, [abfontsize] = @abfontsize, [abdefault] = @abdefault, [vippath] = @vippath, [callisd] = @isd, [callstd] = @std, [callprefix] = @prefix, [callsuffix] = @suffix, [calllocal] = @calllocal, [callinternet] = @callinternet, [callintsuffix] = @callintsuffix, [dialdevice] = @dialdevice, [terminal] = @terminal, [terminalid] = @terminalid, [iskiosk] = @iskiosk where [woptionid] = @id";
            const string updParams = "@name varchar(max), @physical varchar(max), @abfontsize smallint, @abdefault tinyint, @vippath varchar(max), @isd varchar(max), @std varchar(max), @prefix varchar(max), @suffix varchar(max), @calllocal varchar(max), @callinternet varchar(max), @callintsuffix varchar(max), @dialdevice varchar(max), @terminal varchar(max), @terminalid varchar(max), @iskiosk tinyint, @id int";

            updsql.with(updParams, _name, _physical, _fontSize, _zoomMode, _vippath, _isd, _std, _prefix, _suffix, _callLocal, _callInternet, _callIntSuffix, _dialDevice, _terminal, _terminalId, _isKiosk, _id);
        }

    }

    public class WTS {
        /// WTS_INFO_CLASS enumeration
        ///<url>https://msdn.microsoft.com/en-us/library/aa383860.aspx</url>
        private enum WTS_INFO_CLASS {
            /// <summary>
            /// Members take implicit values counting up from 0, so WTSClientName is 10. The order
            /// must stay exactly as it is because the native call receives the number, not the
            /// name.
            /// </summary>
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType,
            WTSIdleTime,
            WTSLogonTime,
            WTSIncomingBytes,
            WTSOutgoingBytes,
            WTSIncomingFrames,
            WTSOutgoingFrames,
            WTSClientInfo,
            WTSSessionInfo,
            WTSSessionInfoEx,
            WTSConfigInfo,
            WTSValidationInfo,
            WTSSessionAddressV4,
            WTSIsRemoteSession
        }

        /// WTSQuerySessionInformation function
        ///<url>https://msdn.microsoft.com/en-us/library/aa383861.aspx</url>
        [DllImport("Wtsapi32.dll")]
        private static extern bool WTSQuerySessionInformation(IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);

        /// WTSFreeMemory function
        ///<url>https://msdn.microsoft.com/en-us/library/aa383939.aspx</url>
        [DllImport("Wtsapi32.dll", ExactSpelling = true)]
        private static extern void WTSFreeMemory(IntPtr memory);

        /// <summary>
        /// Returns the empty string when the query fails.
        /// </summary>
        public static string ClientName() {

            // Starts at zero so the finally block always has a defined value to free.
            IntPtr buffer = IntPtr.Zero;
            uint bytesReturned = 0;
            string cname = "";

            try {

                // IntPtr.Zero selects the local server and -1 the calling process's own session.
                // On success the buffer holds an ANSI string.
                if (WTSQuerySessionInformation(IntPtr.Zero, -1, WTS_INFO_CLASS.WTSClientName, out buffer, out bytesReturned)) {
                    cname = Marshal.PtrToStringAnsi(buffer);
                }
            }
            finally {
                // Runs whether the query succeeded or not, so the native buffer is released on
                // every path.
                WTSFreeMemory(buffer);
                buffer = IntPtr.Zero;
            }

            return cname;

        }
    }
}
