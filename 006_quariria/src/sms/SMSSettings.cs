/*
 * Holds the SMS configuration in static fields loaded from dbo.u_memotxt and saved back through a
 * stored procedure. The preset active row supplies the provider, sender, activation code,
 * MessageMedia options and default reminder settings, and every other active row becomes a named
 * reminder setting. Getters load lazily on first use, and Enabled decides from the loaded values
 * whether the chosen provider is usable. Save writes the default row and then reloads everything.
 * The activation code is stored encrypted and only kept after it passes the checksum test against
 * the sender id.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

using quariria.model;

namespace quariria.sms
{
    public static class SMSSettings
    {
        /// <summary>
        /// Set only at the end of Load. The plain getters check it, while DefaultReminderSettings
        /// and ReminderSettings check for null instead.
        /// </summary>
        private static bool loaded = false;
        /// <summary>
        /// Id of the preset row, or 0 before loading or when the column is null; the Id getter does
        /// not trigger a load.
        /// </summary>
        private static int _id = 0;
        public static int Id { get { return _id; } }

        #region SMS Provider

        private static string _smsProvider = "";
        public static string SMSProvider
        {
            get
            {
                if (!loaded)
                {
                    Load();
                }
                return _smsProvider;
            }
            // Setters do not set loaded, so a value assigned before the first read is replaced
            // when the first getter calls Load.
            set { _smsProvider = value; }
        }

        #endregion SMS Provider

        #region MessangeMedia

        private static string _messageMediaUserName = "";
        public static string MessageMediaUserName
        {
            get
            {
                if (!loaded)
                {
                    Load();
                }
                return _messageMediaUserName;
            }
            set { _messageMediaUserName = value; }
        }

        private static bool _messageMediaCheckReplies = false;
        public static bool MessageMediaCheckReplies
        {
            get
            {
                if (!loaded)
                {
                    Load();
                }
                return _messageMediaCheckReplies;
            }
            set { _messageMediaCheckReplies = value; }
        }

        private static bool _messageMediaCreditWarning = false;
        public static bool MessageMediaCreditWarning
        {
            get
            {
                if (!loaded)
                {
                    Load();
                }
                return _messageMediaCreditWarning;
            }
            set { _messageMediaCreditWarning = value; }
        }

        private static int _messageMediaCreditWarningCredits = 0;
        public static int MessageMediaCreditWarningCredits
        {
            get
            {
                if (!loaded)
                {
                    Load();
                }
                return _messageMediaCreditWarningCredits;
            }
            set { _messageMediaCreditWarningCredits = value; }
        }

        private static bool _messageMediaAppointmentBookCreditWarning = false;
        public static bool MessageMediaAppointmentBookCreditWarning
        {
            get
            {
                if (!loaded)
                {
                    Load();
                }
                return _messageMediaAppointmentBookCreditWarning;
            }
            set { _messageMediaAppointmentBookCreditWarning = value; }
        }

        #endregion MessangeMedia

        private static bool _extendCharacterLimit = false;
        public static bool ExtendCharacterLimit
        {
            get
            {
                if (!loaded)
                {
                    Load();
                }
                return _extendCharacterLimit;
            }
            set { _extendCharacterLimit = value; }
        }

        private static string _senderId = "";
        public static string SenderId
        {
            get
            {
                if (!loaded)
                {
                    Load();
                }
                return _senderId;
            }
            set { _senderId = value; }
        }

        private static string _activationCode = "";
        public static string ActivationCode
        {
            get
            {
                if (!loaded)
                {
                    Load();
                }
                return _activationCode;
            }
            set { _activationCode = value; }
        }

        private static string _email = "";
        public static string Email
        {
            get
            {
                if (!loaded)
                {
                    Load();
                }
                return _email;
            }
            set { _email = value; }
        }


        #region default reminders

        /// <summary>
        /// Replaced by an empty SMSReminderSetting at the start of each Load, and by one built from
        /// the preset row when that row exists.
        /// </summary>
        private static SMSReminderSetting _defaultReminderSettings = null;
        public static SMSReminderSetting DefaultReminderSettings
        {
            get
            {
                if (_defaultReminderSettings == null)
                {
                    Load();
                }
                return _defaultReminderSettings;
            }
        }

        #endregion default reminders

        #region reminders

        /// <summary>
        /// Keyed by each row's name, so entries stay in name order and each name may appear only
        /// once.
        /// </summary>
        private static SortedList<string, SMSReminderSetting> _reminderSettings = null;
        public static SortedList<string, SMSReminderSetting> ReminderSettings
        {
            get
            {
                if (_reminderSettings == null)
                {
                    Load();
                }
                return _reminderSettings;
            }
        }

        #endregion reminders

        public static bool Enabled
        {
            get
            {
                if (!loaded) { Load(); }
                // Provider names are compared exactly, including case. MEMOTXT needs both a sender
                // id and an activation code that survived validation in Load, and MESSAGEMEDIA
                // needs only a user name. Any other provider, including an empty one, is disabled.
                if (_smsProvider == "MEMOTXT")
                {
                    return (_senderId.Length > 0 && _activationCode.Length > 0);
                }
                else if (_smsProvider == "MESSAGEMEDIA")
                {
                    return (_messageMediaUserName.Length > 0);
                }
                return false;
            }
        }


        public static void Reload()
        {
            Load();
        }

        private static void Load()
        {
            // Only the sender id and activation code are reset before reading, so when no preset
            // row exists the other provider fields keep the values they had.
            _senderId = "";
            _activationCode = "";
            // New containers are created first so the null checks in the reminder getters stop
            // firing once Load has run, even when there are no rows.
            _reminderSettings = new SortedList<string, SMSReminderSetting>();
            _defaultReminderSettings = new SMSReminderSetting();

            using (SqlConnection cnn = new SqlConnection(lanvevel.DatabaseConnector.ConnectionString()))
            {
                cnn.Open();
                string sqlString =
                    @"
                    select
                        *
                    from
                        dbo.u_memotxt 
                    where 
                        [preset] = 1 and [status] = 0
                ";
                using (SqlCommand command = new SqlCommand(sqlString, cnn))
                {
                    command.CommandTimeout = 300;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // Only the first preset row is read.
                        if (reader.Read())
                        {
                            _id = reader["memotxtid"] == DBNull.Value ? 0 : (int)reader["memotxtid"];
                            _senderId = reader["mmlid"] == DBNull.Value ? "" : (string)reader["mmlid"];
                            _email = reader["mmlemail"] == DBNull.Value ? "" : (string)reader["mmlemail"];
                            string actCode = reader["mmlact"] == DBNull.Value ? "" : (string)reader["mmlact"];
                            if (actCode.Length > 0)
                            {
                                // The stored value is decrypted, then discarded if its checksum
                                // does not match the sender id, which leaves Enabled false for
                                // MEMOTXT.
                                _activationCode = SecureData.DecryptString(actCode);
                                if (!ValidateActivationCode(_senderId, _activationCode))
                                {
                                    _activationCode = "";
                                }
                            }

                            _smsProvider = reader["smsprovider"] == DBNull.Value ? "" : (string)reader["smsprovider"];
                            _messageMediaUserName = reader["mmusername"] == DBNull.Value ? "" : (string)reader["mmusername"];
                            // Flag columns are read as bytes, and only the value 1 counts as true;
                            // null is false.
                            _messageMediaCheckReplies = reader["mmcheckreplies"] != DBNull.Value && (byte)reader["mmcheckreplies"] == 1 ? true : false;
                            _messageMediaCreditWarning = reader["mmcreditwarning"] != DBNull.Value && (byte)reader["mmcreditwarning"] == 1 ? true : false;
                            _messageMediaCreditWarningCredits = reader["mmcreditwarningcredits"] == DBNull.Value ? 0 : (int)reader["mmcreditwarningcredits"];
                            _messageMediaAppointmentBookCreditWarning = reader["mmappointmentbookcreditwarning"] != DBNull.Value && (byte)reader["mmappointmentbookcreditwarning"] == 1 ? true : false;
                            _extendCharacterLimit = reader["extendcharacterlimit"] != DBNull.Value && (byte)reader["extendcharacterlimit"] == 1 ? true : false;

                            // Builds the default settings from the same row the provider fields
                            // came from.
                            _defaultReminderSettings = new SMSReminderSetting(reader);
                        }
                    }
                }
            }
            using (SqlConnection cnn = new SqlConnection(lanvevel.DatabaseConnector.ConnectionString()))
            {
                cnn.Open();
                string sqlString =
                    @"
                    select
                        *
                    from
                        dbo.u_memotxt 
                    where 
                        [preset] != 1 and [status] = 0
                ";

                using (SqlCommand command = new SqlCommand(sqlString, cnn))
                {
                    command.CommandTimeout = 300;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // Each non-preset active row becomes a named reminder setting; a null name
                        // is stored under the empty string.
                        while (reader.Read())
                        {
                            string name = reader["name"] == DBNull.Value ? "" : (string)reader["name"];
                            // SortedList.Add throws ArgumentException when a name repeats, so two
                            // active rows with the same name stop Load before loaded is set.
                            _reminderSettings.Add(name, new SMSReminderSetting(reader));
                        }
                    }
                }
            }

            // Set last, so a failure above leaves the getters retrying Load on the next read.
            loaded = true;
        }

        /// <summary>
        /// Saves the default reminder settings first and writes the provider fields only when that
        /// succeeds.
        /// </summary>
        public static void Save()
        {
            // Reading DefaultReminderSettings triggers Load if nothing has loaded yet.
            if (DefaultReminderSettings.Save())
            {
                // Takes the id the default settings hold after their save and passes it to the
                // stored procedure.
                _id = DefaultReminderSettings.Id;
                string actCode = "";
                // An empty code is saved as an empty string rather than encrypted.
                if (_activationCode.Length > 0)
                {
                    actCode = SecureData.EncryptString(_activationCode);
                }
                using (SqlConnection cnn = new SqlConnection(lanvevel.DatabaseConnector.ConnectionString()))
                {
                    cnn.Open();
                    using (SqlCommand command = new SqlCommand("memotxtupdatedefault", cnn))
                    {
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.CommandTimeout = 300;
                        command.Parameters.AddWithValue("id", _id);
                        command.Parameters.AddWithValue("senderid", _senderId);
                        command.Parameters.AddWithValue("actcode", actCode);
                        command.Parameters.AddWithValue("email", _email);
                        command.Parameters.AddWithValue("smsprovider", _smsProvider);
                        command.Parameters.AddWithValue("mmusername", _messageMediaUserName);
                        command.Parameters.AddWithValue("mmcheckreplies", _messageMediaCheckReplies);
                        command.Parameters.AddWithValue("mmcreditwarning", _messageMediaCreditWarning);
                        command.Parameters.AddWithValue("mmcreditwarningcredits", _messageMediaCreditWarningCredits);
                        command.Parameters.AddWithValue("mmappointmentbookcreditwarning", _messageMediaAppointmentBookCreditWarning);
                        command.Parameters.AddWithValue("extendcharacterlimit", _extendCharacterLimit);
                        command.Parameters.AddWithValue("user", lanvevel.DatabaseConnector.UserName);
                        command.ExecuteScalar();
                    }
                }
                // Reloads so the static fields reflect what the database now holds, which also
                // re-validates the activation code.
                Load();
            }
        }

        /// <summary>
        /// The code must be all digits and longer than three characters, and everything before its
        /// last three digits must equal GetCheckSum(sender). E.g. with a checksum of 12345,
        /// "12345678" passes, while "1234" gives a key of 1 and fails.
        /// </summary>
        public static bool ValidateActivationCode(string sender, string code)
        {
            int checkSum = GetCheckSum(sender);
            if (code.Length > 3 && code.All(char.IsDigit))
            {
                int key = Convert.ToInt32(code.Substring(0, code.Length - 3));
                return (checkSum == key);
            }
            else
            {
                return false;
            }
        }

        public static int GetCheckSum(string actName)
        {
            string forInvariance = "3285655970319257365413";
            int number = 0;
            int i = 0;
            int result;
            // The name is upper-cased and padded with spaces to 11 characters, so letter case does
            // not change the result.
            string acName = actName.ToUpper().PadRight(11, ' ');
            foreach (char val in acName)
            {
                // Each character's code is multiplied by the two-digit number at position i*2 of
                // the fixed digit string and added to the total.
                number += Convert.ToInt32(forInvariance.Substring(i * 2, 2)) * val;
                i++;
            }
            // The total is scaled by 913 / 2.5 in decimal arithmetic and truncated toward zero by
            // the int cast, e.g. a total of 10 gives 3652.
            result = (int)((decimal)number * 913 / 2.5m);
            return result;
        }

    }

    public class SMSTemplates
    {

    }

}
