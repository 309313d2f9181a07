/*
 * Represents one confidential access log entry: when it happened, which user, which patient record
 * and file number, and the reason given. ToCell turns these into grid text, and the patient name
 * is held in the inherited Name.
 */
using lanvevel;
using System;
using System.Data.SqlClient;

namespace quariria.med
{
    public class ConfidentialAccessLogItem : quariria.model.DataItem
    {
        private DateTime _logDate;
        private setup.User _user;
        private int _masterId;
        private string _fileNumber;
        private ConfidentialAccessReason _confidentialAccessReason;

        public DateTime LogDate
        {
            get { return _logDate; }
            set { _logDate = value; }
        }
        public setup.User User
        {
            get { return _user; }
            set { _user = value; }
        }
        public int MasterId
        {
            get { return _masterId; }
            set { _masterId = value; }
        }
        public string FileNumber
        {
            get { return _fileNumber; }
            set { _fileNumber = value; }
        }
        public ConfidentialAccessReason ConfidentialAccessReason
        {
            get { return _confidentialAccessReason; }
            set { _confidentialAccessReason = value; }
        }

        /// <summary>
        /// Columns 0 to 5 match the log's column names. A missing user, provider or reason shows as
        /// empty text, and any other index gives an empty string.
        /// </summary>
        public override string ToCell(int columnMode, int columnIndex)
        {
            switch (columnIndex)
            {
                // Shown as day/month/year with a 24-hour clock, to the minute.
                case 0: return _logDate.ToString("dd/MM/yyyy HH:mm");
                case 1: return _user?.Name ?? "";
                case 2: return _user?.Provider?.Name ?? "";
                case 3: return Name;
                case 4: return _fileNumber;
                case 5: return _confidentialAccessReason?.Name ?? "";
            }
            return "";
        }
    }
}
