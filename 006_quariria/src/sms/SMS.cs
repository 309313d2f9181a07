/*
 * Stores outgoing SMS messages, the replies to them and the reminder settings that drive them,
 * opening a fresh connection for each stored procedure or SQL statement. An outgoing SMSMessage is
 * built in memory. Save then finds or creates its thread and inserts the message, and UpdateSent
 * and UpdateDelivered record each later stage against the stored id. Both do nothing until Save or
 * the reader constructor has supplied that id. A reply becomes an SMSMessageIncoming, which is
 * matched to its outgoing message by gateway id, stored in the same thread, and classified so the
 * linked booking's notify status can move to declined, accepted or unknown reply.
 * SMSReminderSetting loads, inserts, updates and deletes one reminder configuration row, keeping
 * its id lists wrapped in commas in memory and stripped of them in the database.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using hm.Classes;
using hldll;
using lanvevel;
using static lanvevel.DatabaseConnector;
using static quariria.viewinterfaces.Statics;
using ws;
using System.Web.Services.Description;
using System.Security.Policy;
using System.CodeDom;
using System.ComponentModel.Design;
using SimpleMVVMExample;

namespace quariria.sms
{
    /// <summary>
    /// An outgoing text message, together with the booking, master and user context needed to parse
    /// its template and to record it. The id fields stay null until the database assigns them.
    /// </summary>
    public class SMSMessage
    {
        /// <summary>
        /// Null until Save inserts the row or the reader constructor loads it. UpdateSent and
        /// UpdateDelivered skip all work while it is null.
        /// </summary>
        private int? _smsMessageId = null;
        public int? SMSMessageId
        {
            get
            {
                return this._smsMessageId;
            }
        }

        /// <summary>
        /// Settable so a caller can attach the message to an existing thread. When it is left null,
        /// Save looks up the booking's thread or creates a new one.
        /// </summary>
        private int? _smsThreadId = null;
        public int? SMSThreadId
        {
            get
            {
                return this._smsThreadId;
            }
            set
            {
                this._smsThreadId = value;
            }
        }

        private string _message = "";
        public string Message
        {
            get
            {
                return this._message;
            }
            set
            {
                this._message = value;
            }
        }

        private string _parsedMessage = null;
        public string ParsedMessage
        {
            get
            {
                // Parsing happens lazily on first read, using the message, report row, master and
                // booking id as they are at that moment. The result is kept, so later changes to
                // Message or ReportRow are not reflected unless ParsedMessage is set again.
                // Setting it bypasses the parser, and Save stores this value, not Message.
                if (this._parsedMessage == null)
                {
                    this._parsedMessage = SMSMessageParser.ParseMessage(this._message, this._reportRow, this._masterId, this._bookingId);
                }
                return this._parsedMessage;
            }
            set
            {
                this._parsedMessage = value;
            }
        }

        /// <summary>
        /// MinValue marks a send time that was never set, which is the case for the second and
        /// reader constructors.
        /// </summary>
        private DateTime _sendTime = DateTime.MinValue;
        public DateTime SendTime
        {
            get
            {
                return this._sendTime;
            }
            set
            {
                this._sendTime = value;
            }
        }

        private MobileNumber _mobileNumber = null;
        public MobileNumber MobileNumber
        {
            get
            {
                return this._mobileNumber;
            }
            set
            {
                this._mobileNumber = value;
            }
        }

        /// <summary>
        /// Set only through the first or the reader constructor. When present, Save reuses the
        /// booking's thread and UpdateDelivered updates that booking's notify status.
        /// </summary>
        private int? _bookingId = null;
        public int? BookingId
        {
            get
            {
                return this._bookingId;
            }
        }

        private int? _masterId = null;
        public int? MasterId
        {
            get
            {
                return this._masterId;
            }
            set
            {
                this._masterId = value;
            }
        }

        private string _name = "";
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        private DateTime? _bookingStartTime = null;
        public DateTime? BookingStartTime
        {
            get
            {
                return this._bookingStartTime;
            }
        }

        /// <summary>
        /// Left at None by the second and reader constructors; only the first constructor sets it.
        /// </summary>
        private SMSNotifyStatus _smsNotifyStatus = SMSNotifyStatus.None;
        public SMSNotifyStatus SMSNotifyStatus
        {
            get
            {
                return this._smsNotifyStatus;
            }
        }

        private int? _workstationId = null;
        public int? WorkstationId
        {
            get { return _workstationId; }
            set { _workstationId = value; }
        }

        private int? _userId = null;
        public int? UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }

        private string _userName = "";
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        /// Passed to the parser together with the ids when ParsedMessage is first read, so it must
        /// be set before that read to have any effect.
        /// </summary>
        private DataRow _reportRow = null;
        public DataRow ReportRow
        {
            get { return _reportRow; }
            set { _reportRow = value; }
        }

        private bool send = true;
        public bool Send
        {
            get { return send; }
            set { this.send = value; }
        }

        /// <summary>
        /// Full constructor for a message tied to a booking. The non-nullable bookingStartTime goes
        /// into the nullable field, so BookingStartTime always has a value when the message is
        /// built this way.
        /// </summary>
        public SMSMessage(string message, DateTime sendTime, MobileNumber mobileNumber, int? bookingId, int? masterId, string bookingName, DateTime bookingStartTime, SMSNotifyStatus smsNotifyStatus, int? workstationId, int? userId, string userName)
        {
            this._message = message;
            this._sendTime = sendTime;
            this._mobileNumber = mobileNumber;
            this._bookingId = bookingId;
            this._masterId = masterId;
            this._name = bookingName;
            this._bookingStartTime = bookingStartTime;
            this._smsNotifyStatus = smsNotifyStatus;
            this._workstationId = workstationId;
            this._userId = userId;
            this._userName = userName;
        }

        /// <summary>
        /// Builds a message for a number outside any booking. BookingId stays null, so Save opens a
        /// new thread, and the text starts empty until Message or ParsedMessage is set. The display
        /// name is copied from the number.
        /// </summary>
        public SMSMessage(MobileNumber number, int masterId, int? workstationId, int? userId, string userName)
        {
            this._masterId = masterId;
            this._mobileNumber = number;
            this._name = number.Name;
            this._workstationId = workstationId;
            this._userId = userId;
            this._userName = userName;
        }

        /// <summary>
        /// Rebuilds a stored message from a row holding the six columns read below; name, send
        /// time, user and notify status keep their defaults. The int? casts unbox, so these columns
        /// must hold int values or DBNull.
        /// </summary>
        public SMSMessage(IDataReader sqlDataReader)
        {
            this._smsMessageId = sqlDataReader["smsmessageid"] == DBNull.Value ? null : (int?)sqlDataReader["smsmessageid"];
            this._smsThreadId = sqlDataReader["fk_smsthread_smsthreadid"] == DBNull.Value ? null : (int?)sqlDataReader["fk_smsthread_smsthreadid"];

            // A NULL number column becomes a MobileNumber built from an empty string rather than a
            // null reference, so the field is never null after loading.
            this._mobileNumber = new MobileNumber(sqlDataReader["mobilenumber"] == DBNull.Value ? "" : (string)sqlDataReader["mobilenumber"]);

            this._message = sqlDataReader["message"] == DBNull.Value ? "" : (string)sqlDataReader["message"];

            this._masterId = sqlDataReader["fk_master_masterid"] == DBNull.Value ? null : (int?)sqlDataReader["fk_master_masterid"];
            this._bookingId = sqlDataReader["fk_booking_bookingid"] == DBNull.Value ? null : (int?)sqlDataReader["fk_booking_bookingid"];
        }

        /// <summary>
        /// Writes the thread first and then the message, because the message row needs the thread
        /// id. Calling it again after a successful save inserts nothing more, since both ids are
        /// then set.
        /// </summary>
        public void Save()
        {
            //first save the thread
            if(this._bookingId.HasValue && !this._smsThreadId.HasValue)
            {
                // A booking shares one thread: the booking's existing thread is reused, and a new
                // one is inserted below only if this lookup yields no id.
                this._smsThreadId = SMS.FindThreadByBookingId(this._bookingId.Value);
            }
            // Reached both for messages without a booking and when the booking lookup found no
            // thread.
            if (!this._smsThreadId.HasValue)
            {
                using (SqlConnection connection = new SqlConnection(ConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand("smsthreadinsert", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandTimeout = 300;

                        // The thread start is the local clock at save time, not SendTime.
                        command.Parameters.AddWithValue("pthreadstart", DateTime.Now);
                        command.Parameters.AddWithValue("pmasterid", (this._masterId == null) ? DBNull.Value : (object)this._masterId);
                        command.Parameters.AddWithValue("pbookingid", (this._bookingId == null) ? DBNull.Value : (object)this._bookingId);
                        command.Parameters.AddWithValue("puserid", (this._userId == null) ? DBNull.Value : (object)this._userId);
                        command.Parameters.AddWithValue("puser", DatabaseConnector.UserName);

                        // The procedure's scalar result is taken as the new thread id.
                        this._smsThreadId = Convert.ToInt32(command.ExecuteScalar());
                    }
                }
            }

            //save the message
            if(this._smsThreadId.HasValue)
            {
                // Inserts only once. A message that already holds an id, such as one loaded from a
                // row, is not written again.
                if (!this._smsMessageId.HasValue)
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString()))
                    {
                        connection.Open();
                        using (SqlCommand command = new SqlCommand("smsmessageinsert", connection))
                        {
                            command.CommandType = CommandType.StoredProcedure;
                            command.CommandTimeout = 300;

                            command.Parameters.AddWithValue("pthreadid", this._smsThreadId);
                            command.Parameters.AddWithValue("pdirection", SMSMessageDirection.Outgoing);
                            command.Parameters.AddWithValue("preceived", DBNull.Value);
                            command.Parameters.AddWithValue("pmobilenumber", this._mobileNumber.ToString());
                            // Reading ParsedMessage here runs the parse if it has not run yet, so
                            // the stored text is the parsed template, not the raw Message.
                            command.Parameters.AddWithValue("pmessage", this.ParsedMessage);
                            // Every new outgoing row starts as Initial. UpdateSent later moves it
                            // to Queued, and UpdateDelivered moves it to the status the caller
                            // passes.
                            command.Parameters.AddWithValue("pmessagestatus", SMSMessageStatus.Initial);
                            command.Parameters.AddWithValue("pwoption", (this._workstationId == null) ? DBNull.Value : (object)this._workstationId);
                            command.Parameters.AddWithValue("puoption", (this.UserId == null) ? DBNull.Value : (object)this.UserId);
                            // The message row records this object's UserName, whereas the thread
                            // row above records DatabaseConnector.UserName.
                            command.Parameters.AddWithValue("puser", this.UserName);
                            command.Parameters.AddWithValue("pballoon", 0);

                            this._smsMessageId = Convert.ToInt32(command.ExecuteScalar());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks a saved message as handed to the server: stamps the local time, sets the status to
        /// Queued and clears the error text. Does nothing until the message has an id.
        /// </summary>
        public void UpdateSent()
        {
            if (this._smsMessageId.HasValue)
            {
                using (SqlConnection connection = new SqlConnection(ConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand("smsmessageupdatesent", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandTimeout = 300;

                        command.Parameters.AddWithValue("pid", this._smsMessageId);
                        command.Parameters.AddWithValue("pdatesenttoserver", DateTime.Now);
                        command.Parameters.AddWithValue("pmessagestatus", SMSMessageStatus.Queued);
                        command.Parameters.AddWithValue("perrormessage", "");
                        // Stores the number in the form ToServerString produces, alongside the
                        // ToString form saved at insert time.
                        command.Parameters.AddWithValue("@pservermobilenumber", this._mobileNumber.ToServerString());                        
                        command.Parameters.AddWithValue("puser", DatabaseConnector.UserName);

                        command.ExecuteScalar();
                    }
                }
            }
        }

        /// <summary>
        /// Records the delivery outcome for a saved message and, for booking messages, carries it
        /// over to the booking's notify status. Does nothing without a message id.
        /// </summary>
        public void UpdateDelivered(SMSMessageStatus status, string errorMessage, int gatewayId, DateTime delivered)
        {
            if (this._smsMessageId.HasValue)
            {
                using (SqlConnection connection = new SqlConnection(ConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand("smsmessageupdatedelivered", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandTimeout = 300;

                        command.Parameters.AddWithValue("pid", this._smsMessageId);
                        // The caller-supplied delivery time is stored, not the local clock. A
                        // gatewayId of zero or less is stored as NULL.
                        command.Parameters.AddWithValue("pdatemessagesent", delivered);
                        command.Parameters.AddWithValue("pmessagestatus", status);
                        command.Parameters.AddWithValue("perrormessage", errorMessage);
                        command.Parameters.AddWithValue("puser", DatabaseConnector.UserName);
                        command.Parameters.AddWithValue("pgatewayid", gatewayId > 0 ? gatewayId : (object)DBNull.Value);

                        command.ExecuteScalar();
                    }
                }

                //if appt then update appt notification status from notsent to sent/failed
                if (this._bookingId.HasValue)
                {
                    using (SqlConnection connection = new SqlConnection(ConnectionString()))
                    {
                        connection.Open();
                        // Because of the guard on the old status, only bookings whose stored
                        // status is numerically below Accepted change. A status at or above
                        // Accepted, for example one set by a reply, is therefore not overwritten
                        // by a later delivery report.
                        using (SqlCommand command = new SqlCommand(@"
                            update dbo.u_booking set [smsnotifystatus] = @status where [bookingid] = @bookingid
                            AND [smsnotifystatus] < @oldStatus
                        ", connection))
                        {
                            command.CommandTimeout = 300;

                            command.Parameters.AddWithValue("bookingid", this._bookingId);
                            // Only Failed maps to Error; any other status value maps to Sent.
                            command.Parameters.AddWithValue("status", (status == SMSMessageStatus.Failed) ? SMSNotifyStatus.Error : SMSNotifyStatus.Sent);
                            command.Parameters.AddWithValue("oldStatus", SMSNotifyStatus.Accepted);

                            command.ExecuteScalar();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A reply received from the gateway, linked to the outgoing message it answers. It is stored
    /// only when that outgoing message can be found.
    /// </summary>
    public class SMSMessageIncoming
    {
        /// <summary>
        /// Set from the insert's scalar result in Save; stays 0 when Save finds no outgoing
        /// message.
        /// </summary>
        private int _smsMessageId = 0;

        private DateTime? _received = null;
        public DateTime? Received
        {
            get
            {
                return this._received;
            }
        }

        private String _message = "";
        public string Message
        {
            get
            {
                return this._message;
            }
        }

        private SMSMessage _outgoingMessage = null;
        public SMSMessage OutgoingMessage
        {
            get
            {
                return this._outgoingMessage;
            }
        }

        /// <summary>
        /// The gateway id is resolved to the original outgoing message here, at construction, so a
        /// failed lookup leaves OutgoingMessage null and makes Save do nothing. The UTC receive
        /// time is converted to the machine's local time before storage.
        /// </summary>
        public SMSMessageIncoming(int gatewayId, string message, DateTime utcReceived)
        {
            this._outgoingMessage = SMS.FindByGatewayId(gatewayId);
            this._message = message;
            this._received = utcReceived.ToLocalTime();
        }

        /// <summary>
        /// Inserts the reply into the outgoing message's thread and, for booking messages, updates
        /// the booking's notify status according to the reply's wording.
        /// </summary>
        public void Save()
        {
            if(this._outgoingMessage != null)
            {
                using (SqlConnection connection = new SqlConnection(lanvevel.DatabaseConnector.ConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand("smsmessageinsert", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandTimeout = 300;

                        // Thread id and number come from the outgoing message, so the reply shares
                        // its thread and records the number the text was sent to.
                        command.Parameters.AddWithValue("pthreadid", this._outgoingMessage.SMSThreadId);
                        command.Parameters.AddWithValue("pdirection", SMSMessageDirection.Incoming);
                        command.Parameters.AddWithValue("preceived", this._received);
                        command.Parameters.AddWithValue("pmobilenumber", this._outgoingMessage.MobileNumber.ToString());
                        command.Parameters.AddWithValue("pmessage", this._message);
                        command.Parameters.AddWithValue("pmessagestatus", SMSMessageStatus.Received);
                        command.Parameters.AddWithValue("pwoption", DBNull.Value);
                        command.Parameters.AddWithValue("puoption", DBNull.Value);
                        // Gateway replies are recorded under a fixed user name rather than the
                        // logged-in user.
                        command.Parameters.AddWithValue("puser", "gateway.example");
                        command.Parameters.AddWithValue("pballoon", 0);

                        this._smsMessageId = Convert.ToInt32(command.ExecuteScalar());
                    }
                }

                //mark appt notification displayed
                if (this._outgoingMessage.BookingId.HasValue)
                {
                    // AutoCancelSms is passed as a delegate rather than called here, so the setup
                    // table is read only when the reply is a decline.
                    SMSNotifyStatus newStatus = ClassifyReply(this._message, this._outgoingMessage.SMSNotifyStatus, AutoCancelSms);

                    // None means the reply must leave the booking unchanged, so no update is
                    // issued.
                    if (newStatus != SMSNotifyStatus.None)
                    {
                        using (SqlConnection connection = new SqlConnection(lanvevel.DatabaseConnector.ConnectionString()))
                        {
                            connection.Open();
                            // Unlike the delivery update, this statement has no guard on the
                            // current status, so a classified reply always overwrites it.
                            using (SqlCommand command = new SqlCommand(@"
                                update dbo.u_booking set [smsnotifystatus] = @status where [bookingid] = @bookingid
                            ", connection))
                            {
                                command.CommandTimeout = 300;

                                command.Parameters.AddWithValue("bookingid", this._outgoingMessage.BookingId);
                                command.Parameters.AddWithValue("status", newStatus);

                                command.ExecuteScalar();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// What a reply does to its booking's SMS status: declined (with the pending appointments
        /// cancelled when autoCancel, asked only then, says so), accepted, or an unknown reply;
        /// None (no change) for an unclear reply to a booking already accepted or declined.
        /// </summary>
        public static SMSNotifyStatus ClassifyReply(string reply, SMSNotifyStatus outgoingStatus, Func<bool> autoCancel)
        {
            SMSNotifyStatus newStatus = SMSNotifyStatus.None;
            // Lowercasing and trimming make the keyword tests case-insensitive and ignore
            // surrounding whitespace.
            string message = reply.ToLower().Trim();
            // A space is appended so a bare keyword still meets the whitespace the pattern
            // requires after it. Example: "No" becomes "no " and is a decline, and "'no'" also
            // matches because quotes are skipped. "nothing" is not a decline, since "no" or "n"
            // must be followed by whitespace. Declines are tested first, so "no thanks" counts as
            // a decline even though it contains "thanks".
            if (System.Text.RegularExpressions.Regex.IsMatch(message + " ", @"^\'*\""*(no|nah|nope|n|cancel|declined|sorry)\'*\""*\r*\n*\s"))
            {
                //decide if we cancel or just mark declined
                newStatus = autoCancel() ? SMSNotifyStatus.DeclinedAndPendingCancelled : SMSNotifyStatus.Declined;
            }
            else if (System.Text.RegularExpressions.Regex.IsMatch(message + " ", @"^\W*(yep|yes|yeah|yeh|ok|y\W|thanks|yup|yo\W|confirmed)"))
            {
                // Accept words need no trailing space, only a start after optional non-word
                // characters, so "yes please" and "okay" both match. A bare "y" or "yo" needs a
                // non-word character after it, which the appended space supplies.
                newStatus = SMSNotifyStatus.Accepted;
            }
            else if (outgoingStatus != SMSNotifyStatus.Declined && outgoingStatus != SMSNotifyStatus.Accepted)
            {
                // Any other reply becomes UnknownReply, except when the outgoing message was
                // already Declined or Accepted. In that case None keeps the earlier answer in
                // place.
                newStatus = SMSNotifyStatus.UnknownReply;
            }
            return newStatus;
        }

        /// <summary>
        /// Whether the appointment book's setup cancels a booking declined by SMS.
        /// </summary>
        private static bool AutoCancelSms()
        {
            // Stays false when no setup row has status 0 or when the flag is NULL.
            bool cancel = false;

            using (SqlConnection connection = new SqlConnection(lanvevel.DatabaseConnector.ConnectionString()))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand(@"
                    select [autocancelsms] from dbo.u_absetup where [status] = 0
                ", connection))
                {
                    command.CommandTimeout = 300;

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // Only the first matching row is read, and the flag counts as set only
                        // when it equals exactly 1.
                        if (reader.Read())
                        {
                            cancel = (reader["autocancelsms"] == DBNull.Value ? 0 : Convert.ToInt32(reader["autocancelsms"])) == 1;
                        }
                    }
                }
            }
            return cancel;
        }
    }

    /// <summary>
    /// One reminder configuration row. An Id of 0 means it is not yet stored, which makes Save
    /// insert rather than update.
    /// </summary>
    public class SMSReminderSetting
    {
        private int _id = 0;
        public int Id
        {
            get
            {
                return this._id;
            }
        }

        /// <summary>
        /// Read only from the database. A nonzero value blocks deletion through CanDelete.
        /// </summary>
        private byte _preset = 0;

        private string _name = "";
        public string Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        private int _reminderAutotextId = 0;
        public int ReminderAutotextId
        {
            get
            {
                return this._reminderAutotextId;
            }
            set
            {
                this._reminderAutotextId = value;
            }
        }

        private int _reminderMinutes = 0;
        public int ReminderMinutes
        {
            get
            {
                return this._reminderMinutes;
            }
            set
            {
                this._reminderMinutes = value;
            }
        }

        private byte _reminderSendMode = 0;
        public byte ReminderSendMode
        {
            get
            {
                return this._reminderSendMode;
            }
            set
            {
                this._reminderSendMode = value;
            }
        }

        /// <summary>
        /// Comma-separated id list; after loading from a row it is wrapped in commas at both ends.
        /// </summary>
        private string _resourceIds = "";
        public string ResourceIds
        {
            get
            {
                return this._resourceIds;
            }
            set
            {
                this._resourceIds = value;
            }
        }

        private string _facilityIds = "";
        public string FacilityIds
        {
            get
            {
                return this._facilityIds;
            }
            set
            {
                this._facilityIds = value;
            }
        }

        private string _typeIds = "";
        public string TypeIds
        {
            get
            {
                return this._typeIds;
            }
            set
            {
                this._typeIds = value;
            }
        }

        private int _delayAutotextId = 0;
        public int DelayAutotextId
        {
            get
            {
                return this._delayAutotextId;
            }
            set
            {
                this._delayAutotextId = value;
            }
        }
        
        private string _messageTemplate = "";
        public string MessageTemplate
        {
            get
            {
                return this._messageTemplate;
            }
            set
            {
                this._messageTemplate = value;
            }
        }

        /// <summary>
        /// Case-insensitive name check. The setting named automatic is the only one that can report
        /// as scheduled, and it cannot be deleted.
        /// </summary>
        public bool IsAutomatic
        {
            get
            {
                return this._name.ToLower() == "automatic";
            }
        }

        public bool CanDelete
        {
            get
            {
                // Deletable only when stored (Id above 0), not a preset and not the automatic
                // setting.
                return this._id > 0 && this._preset == 0 && !IsAutomatic;
            }
        }

        /// <summary>
        /// Kept as a byte for the database; any value above zero counts as scheduled.
        /// </summary>
        private byte _scheduled = 0;
        public bool IsScheduled
        {
            get
            {
                // Reads false for every non-automatic setting, even when the stored flag is set.
                return this.IsAutomatic && this._scheduled > 0;
            }
            set
            {
                // Turning scheduling off also clears the scheduled time, so Save then writes NULL
                // for it. Turning it on keeps any existing time.
                if (!value)
                {
                    this._scheduledTime = null;
                }
                this._scheduled = value ? (byte)1 : (byte)0;
            }
        }

        private int? _scheduledTime = null;
        public int? ScheduledTime
        {
            get
            {
                return this._scheduledTime;
            }
            set
            {
                this._scheduledTime = value;
            }
        }

        private DateTime? _lastScheduled = null;
        public DateTime? LastScheduled
        {
            get
            {
                return this._lastScheduled;
            }
        }

        private bool _sendOneMsg = false;
        public bool SendOneMsg
        {
            get
            {
                return this._sendOneMsg;
            }
            set { this._sendOneMsg = value; }
        }

        /// <summary>
        /// Creates an unsaved setting with Id 0. Its id lists stay empty strings rather than
        /// comma-wrapped, and Save treats both forms the same way.
        /// </summary>
        public SMSReminderSetting() { }

        /// <summary>
        /// Loads a row. The casts unbox, so each column must hold exactly the type cast to (int,
        /// byte, string or DateTime) or DBNull, or the cast throws.
        /// </summary>
        public SMSReminderSetting(IDataReader sqlDataReader)
        {
            this._id = sqlDataReader["memotxtid"] == DBNull.Value ? 0 : (int)sqlDataReader["memotxtid"];
            this._preset = sqlDataReader["preset"] == DBNull.Value ? (byte)0 : (byte)sqlDataReader["preset"];
            this._reminderAutotextId = sqlDataReader["fk_remat_autotextid"] == DBNull.Value ? 0 : (int)sqlDataReader["fk_remat_autotextid"];
            this._delayAutotextId = sqlDataReader["fk_delayat_autotextid"] == DBNull.Value ? 0 : (int)sqlDataReader["fk_delayat_autotextid"];
            this._reminderMinutes = sqlDataReader["remmins"] == DBNull.Value ? 0 : (int)sqlDataReader["remmins"];
            this._reminderSendMode = sqlDataReader["remsend"] == DBNull.Value ? (byte)0 : (byte)sqlDataReader["remsend"];
            this._resourceIds = sqlDataReader["resourceIds"] == DBNull.Value ? "" : (string)sqlDataReader["resourceIds"];
            this._facilityIds = sqlDataReader["facilityids"] == DBNull.Value ? "" : (string)sqlDataReader["facilityids"];
            this._typeIds = sqlDataReader["excltypes"] == DBNull.Value ? "" : (string)sqlDataReader["excltypes"];
            this._name = sqlDataReader["name"] == DBNull.Value ? "" : (string)sqlDataReader["name"];
            this._messageTemplate = sqlDataReader["messagetemplate"] == DBNull.Value ? "" : (string)sqlDataReader["messagetemplate"];
            this._scheduled = sqlDataReader["scheduled"] == DBNull.Value ? (byte)0 : (byte)sqlDataReader["scheduled"];
            this._scheduledTime = sqlDataReader["scheduledtime"] == DBNull.Value ? null : (int?)sqlDataReader["scheduledtime"];
            this._lastScheduled = sqlDataReader["lastscheduled"] == DBNull.Value ? null : (DateTime?)sqlDataReader["lastscheduled"];
            this._sendOneMsg = sqlDataReader["sendOneMsg"] != DBNull.Value && (byte)sqlDataReader["sendOneMsg"] == 1;

            // Each list is wrapped so every id sits between commas; for example, "3,7" becomes
            // ",3,7,". An empty or NULL column becomes a single ",".
            if (!this._resourceIds.StartsWith(","))
            {
                this._resourceIds = "," + this._resourceIds;
            }
            if (!this._resourceIds.EndsWith(","))
            {
                this._resourceIds += ",";
            }

            if (!this._facilityIds.StartsWith(","))
            {
                this._facilityIds = "," + this._facilityIds;
            }
            if (!this._facilityIds.EndsWith(","))
            {
                this._facilityIds += ",";
            }

            if (!this._typeIds.StartsWith(","))
            {
                this._typeIds = "," + this._typeIds;
            }
            if (!this._typeIds.EndsWith(","))
            {
                this._typeIds += ",";
            }
        }

        public override string ToString()
        {
            return this._name;
        }

        /// <summary>
        /// Calls the update procedure when the setting has an id and the insert procedure
        /// otherwise. Returns whether an id is held afterwards.
        /// </summary>
        public bool Save()
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString()))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand((this._id > 0) ? "memotxtupdate" : "memotxtinsert", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandTimeout = 300;

                    if (this._id > 0)
                    {
                        command.Parameters.AddWithValue("pid", this._id);
                    }
                    command.Parameters.AddWithValue("premsend", this._reminderSendMode);
                    command.Parameters.AddWithValue("premmins", this._reminderMinutes);
                    command.Parameters.AddWithValue("premat", this._reminderAutotextId > 0 ? this._reminderAutotextId : (object)DBNull.Value);
                    command.Parameters.AddWithValue("pdelayat", this._delayAutotextId > 0 ? this._delayAutotextId : (object)DBNull.Value);
                    command.Parameters.AddWithValue("puser", DatabaseConnector.UserName);
                    command.Parameters.AddWithValue("pname", this._name);
                    // Lists are sent with their wrapping commas trimmed. An empty list, including
                    // the lone "," produced by loading, is sent as NULL. Example: ",3,7," is
                    // stored as "3,7".
                    command.Parameters.AddWithValue("pexcludetypes", this._typeIds.Trim(',') == "" ? DBNull.Value : (object)this._typeIds.Trim(','));
                    command.Parameters.AddWithValue("presourceids", this._resourceIds.Trim(',') == "" ? DBNull.Value : (object)this._resourceIds.Trim(','));
                    command.Parameters.AddWithValue("pfacilityids", this._facilityIds.Trim(',') == "" ? DBNull.Value : (object)this._facilityIds.Trim(','));
                    command.Parameters.AddWithValue("pmessage", MessageTemplate);
                    command.Parameters.AddWithValue("pscheduled", this._scheduled);
                    command.Parameters.AddWithValue("pscheduledtime", this._scheduledTime == null ? DBNull.Value : (object)this._scheduledTime);
                    command.Parameters.AddWithValue("psendonemsg", this._sendOneMsg);

                    if (this._id > 0)
                    {
                        command.ExecuteScalar();
                    }
                    else
                    {
                        // On insert the procedure's scalar result becomes the new Id, so later
                        // Save calls update the same row.
                        this._id = Convert.ToInt32(command.ExecuteScalar());
                    }
                }
            }
            return this._id > 0;
        }

        /// <summary>
        /// Returns false without touching the database when CanDelete rejects the setting.
        /// Otherwise it deletes by id and returns true, leaving the in-memory Id as it was.
        /// </summary>
        public bool Delete()
        {
            if (this.CanDelete)
            {
                using (SqlConnection connection = new SqlConnection(ConnectionString()))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand("memotxtdelete", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandTimeout = 300;

                        command.Parameters.Clear();
                        command.Parameters.Add("@pid", SqlDbType.Int).Value = this._id;
                        command.ExecuteScalar();
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
