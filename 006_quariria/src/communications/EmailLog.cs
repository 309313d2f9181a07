/*
 * Records sent e-mails in dbo.u_EmailLog and lists them for a grid, with filters for date range,
 * sender, master, subject and recipient. EmailLog is a shared list: its Load builds a WHERE clause
 * from the filter properties, joins in the sender and master names, and fills EmailLogItem objects
 * newest first. Filter then narrows an already loaded list in memory. For a new message,
 * EmailLogItem.Save inserts the log row and captures its identity, and SaveMailMessage stores the
 * full message as EML bytes under that id. GetEmailFile later copies those bytes into a temporary
 * .eml file. MailMessageExtensions.ToEml produces the bytes, using the framework's internal mail
 * writer when it exists and MimeKit otherwise.
 */
using Hl7.Fhir.Utility;
using lanvevel;
using quariria.model;
using static quariria.viewinterfaces.Statics;
using System;
using System.Net.Mail;
using System.IO;
using System.Reflection;

namespace quariria.communications
{
	/// <summary>
	/// Set the filter properties, then call Load or Refresh to apply them; the list is rebuilt from
	/// the table on each load.
	/// </summary>
	public class EmailLog : DataList
	{
		private static EmailLog _all;
		public static new EmailLog All
		{
			get
			{
				// Created on first access and reloaded when Expired. It keeps whatever filter
				// values were last set on it, so changing them on All affects every caller of All.
				if ( _all == null ) { _all = new EmailLog(null); _all.Load(); }
				else if ( _all.Expired == true ) { _all.Load(); }
				return _all;
			}
		}

		/// <summary>
		/// Filter values read only by Load, so setting one does not reload the list. A null or
		/// blank value drops that condition, except the two dates, which Load fills with defaults.
		/// </summary>
		private int? _emaillogMasterId = null; //fk_Master page owner id
		public int? EmaillogMasterId { get { return  _emaillogMasterId; } set { if ( value != _emaillogMasterId ) _emaillogMasterId = value; } }
		private DateTime? _createdFrom = null;
		public DateTime? CreatedFrom { get { return _createdFrom; } set { if ( value != _createdFrom ) _createdFrom = value; } }
		private DateTime? _createdTo = null;
		public DateTime? CreatedTo { get { return _createdTo; } set { if ( value != _createdTo ) _createdTo = value; } }
		/// <summary>
		/// Matched against fk_loggedin_uoptionid, the user id that Save writes from LoggedInUserID.
		/// </summary>
		private int? _sentBy = null;
		public int? SentBy { get { return _sentBy; } set { if ( value != _sentBy ) _sentBy = value; } }
		/// <summary>
		/// SearchText matches anywhere inside the subject; AddressedTo matches anywhere inside TO,
		/// CC or BCC.
		/// </summary>
		private string _searchText = "";
		public string SearchText { get { return _searchText; } set { if ( value != _searchText ) _searchText = value; } }
		private string _addressedTo = "";
		public string AddressedTo { get { return _addressedTo; } set { if ( value != _addressedTo ) _addressedTo = value; } }


		public EmailLog(DataItem owner) : base(owner)
		{
		}


		public override void Refresh()
		{
			base.Refresh();
			Load();
		}

		public void Load()
		{
			LastLoaded = DateTime.Now;
			// The defaults are written back into the fields, so later loads keep the same window
			// until the properties change; for example, a first load on day 30 of a month covers
			// day 16 through day 30.
			if ( _createdTo == null ) _createdTo = DateTime.Today;
			if ( _createdFrom == null ) _createdFrom = _createdTo.Value.AddDays(-14);
			DoBeginUpdate();
			// Clearing first means rows excluded by the current filters disappear instead of
			// lingering from an earlier load.
			Clear();
			// Each condition gets a leading AND only when something comes before it; the two date
			// bounds are always added, so the WHERE clause is never empty.
			string filters = "";
			filters += ( _emaillogMasterId.HasValue ) ? "u_EmailLog.[fk_master_masterid] = @MasterId " : "";
			filters += ( _sentBy.HasValue  ) ? ( filters != "" ? " AND " : "" ) + "u_EmailLog.[fk_loggedin_uoptionid] = @CreatedBy " : "";
			filters += ( ( filters != "" ? " AND " : "" ) + "u_EmailLog.[created] >= @DateFrom " );
			// DateTo receives CreatedTo plus one day, so the whole CreatedTo day is included:
			// midnight starting day 20 becomes midnight starting day 21, and a mail sent at 17:30
			// on day 20 passes.
			filters += ( ( filters != "" ? " AND " : "" ) + "u_EmailLog.[created] <= @DateTo " );
			filters += ( string.IsNullOrWhiteSpace( _searchText ) ) ? "" : ( ( filters != "" ? " AND " : "" ) + "u_EmailLog.[subject] LIKE ''%'' + @SearchText + ''%''" );
			filters += ( string.IsNullOrWhiteSpace( _addressedTo ) ) ? "" : ( ( filters != "" ? " AND " : "" ) + "(u_EmailLog.[To] LIKE ''%'' + @AddressedTo + ''%'' OR u_EmailLog.[CC] LIKE ''%'' + @AddressedTo + ''%'' OR u_EmailLog.[BCC] LIKE ''%'' + @AddressedTo + ''%'')" );

			// All six parameters are always passed, and the text ignores any that its filters do
			// not use. Sender is first names and surname joined by a space, with nulls as empty
			// text. MasterName uses the single Name column when the master's type is O, and first
			// names plus surname otherwise. Left joins keep log rows whose master or user row is
			// missing.
			DatabaseExtensions.with("SELECT u_EmailLog.EmailLogID, " +
			      	"u_EmailLog.fk_loggedin_uoptionid, " +
			      	"COALESCE(u_uoption.Firstnames, '''') + '' '' + COALESCE(u_uoption.surname, '''') AS SentBy , " +
			      	"u_EmailLog.fk_master_masterid, " +
			      	"[MasterName] = CASE WHEN u_master.[type] = ''O'' " +
			      			     "THEN COALESCE(u_master.Name, '''') " +
			      			     "ELSE COALESCE(u_master.Firstnames, '''') + '' '' + COALESCE(u_master.surname, '''') END , " +
			      	"u_EmailLog.fk_letter_letterid, " +
			      	"u_EmailLog.[Subject], " +
			      	"u_EmailLog.[TO], " +
			      	"u_EmailLog.[CC], " +
			      	"u_EmailLog.[BCC], " +
			      	"u_EmailLog.created, " +
			      	"u_EmailLog.attachment " +
			      "FROM dbo.u_emaillog " +
			      	"LEFT OUTER JOIN dbo.u_master " +
			      		"ON u_master.masterID = u_EmailLog.fk_master_masterid " +
			      	"LEFT OUTER JOIN dbo.u_uoption " +
			      		"ON u_uoption.uoptionID= u_EmailLog.fk_loggedin_uoptionid " +
			      "WHERE " + filters +
			      "ORDER BY u_EmailLog.created DESC", "@MasterId int, @CreatedBy int, @DateFrom datetime, @DateTo datetime, @SearchText varchar(max), @AddressedTo varchar(max) ", r =>
			      							    {
			      								    var item = FindById(DatabaseExtensions.to<int>("emaillogId", r));
			      								    if (item == null) { item = Add(DatabaseExtensions.to<int>("emaillogId", r), DatabaseExtensions.to<string>("subject", r)); }
			      								    item.EmailSubject = DatabaseExtensions.to<string>("subject", r);
			      								    item.EmailLetterId = DatabaseExtensions.to<int>("fk_letter_letterid", r);
			      								    item.EmailMasterId = DatabaseExtensions.to<int>("fk_master_masterid", r);
			      								    item.EmailMasterName = DatabaseExtensions.to<string>("mastername", r) ?? "";
			      								    item.LoggedInUserID = DatabaseExtensions.to<int>("fk_loggedin_uoptionid", r);
			      								    item.EmailSendBy = DatabaseExtensions.to<string>("SentBy", r) ?? "";
			      								    item.AddressedTO = DatabaseExtensions.to<string>("TO", r) ?? "";
			      								    item.AddressedCC = DatabaseExtensions.to<string>("CC", r) ?? "";
			      								    item.AddressedBCC = DatabaseExtensions.to<string>("BCC", r) ?? "";
			      										 item.EmailSent = DatabaseExtensions.to<DateTime?>("created", r);
			      								    // attachment is a tinyint in which only 1 means the
			      								    // message had attachments.
			      								    item.HasAttachments = DatabaseExtensions.to<byte>("attachment", r) == 1;
			      								    item.Dirty = false;
			      							    }, _emaillogMasterId, _sentBy, _createdFrom, _createdTo.Value.AddDays(1), _searchText, _addressedTo);
			// Sort is a no-op here, so the query's newest-first order stays, and SelectedIndex 0
			// points at the most recent mail.
			Sort();
			SelectedIndex = 0;
			DoEndUpdate();
		}


		/// <summary>
		/// Empty override that keeps the created DESC order the query produced.
		/// </summary>
		public override void Sort()
		{
		}


		public EmailLogItem Add(int? id, string name)
		{
			return Add<EmailLogItem>(id, name);
		}


		public new EmailLogItem FindById(int? id)
		{
			return FindById<EmailLogItem>(id);
		}


		public new EmailLogItem FindByName(string name)
		{
			return FindByName<EmailLogItem>(name);
		}


		public new EmailLogItem FindByItem(EmailLogItem t)
		{
			return FindByItem<EmailLogItem>(t);
		}


		public override string AvailableFilterTypes()
		{
			return "Status:Active,Inactive;";
		}


		public override string AvailableTextFilterTypes()
		{
			return "Name,Code";
		}


		/// <summary>
		/// Returns a new, unowned EmailLog that holds the same item instances as this list; the
		/// list itself is left unchanged.
		/// </summary>
		public override DataList Filter(string type, string match)
		{
			// The pattern built from the match text is used only for the Name type.
			var regMatch = MatchesRegex(match);
			var filteredList = new EmailLog(null);
			foreach (EmailLogItem td in List)
			{
				var f = false;
				if ( type == "Status" ) {
					// Status 0 counts as active and any other status as inactive; All accepts
					// every item.
					if ( match == "Active" ) { f = td.Status == 0; }
					else if ( match == "Inactive" ) { f = td.Status != 0; }
					else if ( match == "All" ) { f = true; }
				} else if ( type == "Name" ) { f = regMatch.IsMatch(td.Name);	}
				// An item rejected by the typed test is still kept when its ToString text starts
				// with the match, compared case-sensitively under the current culture.
				if ( !f ) { f = td.ToString().StartsWith(match); }
				// Items go into both List and IdHash so that id lookups also work on the filtered
				// copy.
				if ( f ) { filteredList.List.Add(td); filteredList.IdHash.Add(td.Id, td); }
			}
			return filteredList;
		}


		public override string[] ColumnNames(int columnMode)
		{
			// One header per ToStringArray entry, in the same order; the column mode is ignored
			// here and in ColumnWidths.
			return new[] { "Sent On", "Sent By", "Subject", "TO", "CC", "BCC", "Patient/Organisation", "Attachment" };
		}


		public override int[] ColumnWidths(int columnMode)
		{
			return new[] { 60, 80, 100, 100, 100, 100, 80, 30 };
		}
	}

	/// <summary>
	/// One logged e-mail; setters only assign when the value differs and do not mark Dirty.
	/// </summary>
	public class EmailLogItem : DataItem
	{
		private int? _loggedInUserID = null;
		public int? LoggedInUserID { 
			get { return _loggedInUserID; }
			set { if (value != _loggedInUserID) _loggedInUserID = value; }
		}
		private string _emailSendBy = "";
		public string EmailSendBy { 
			get { return _emailSendBy; }
			set { if (value != _emailSendBy) _emailSendBy = value; }
		}
		private int? _emailMasterId = null;
		public int? EmailMasterId { 
			get { return _emailMasterId; }
			set { if (value != _emailMasterId) _emailMasterId = value; }
		}
		private string _emailMasterName = "";
		public string EmailMasterName { 
			get { return _emailMasterName; }
			set { if (value != _emailMasterName) _emailMasterName = value; }
		}
		private int? _emailLetterId = null;
		public int? EmailLetterId { 
			get { return _emailLetterId; }
			set { if (value != _emailLetterId) _emailLetterId = value; }
		}

		private string _addressedTO = "";
		public string AddressedTO { 
			get { return _addressedTO; }
			set { if (value != _addressedTO) _addressedTO = value; }
		}
		private string _addressedCC = "";
		public string AddressedCC { 
			get { return _addressedCC; }
			set { if (value != _addressedCC) _addressedCC = value; }
		}
		private string _addressedBCC = "";
		public string AddressedBCC { 
			get { return _addressedBCC; }
			set { if (value != _addressedBCC) _addressedBCC = value; }
		}
		private string _emailSubject = "";
		public string EmailSubject { 
			get { return _emailSubject; }
			set { if (value != _emailSubject) _emailSubject = value; }
		}
		private byte[] _emailMsg = null;
		public byte[] EmailMsg { 
			get { return _emailMsg; }
			set { if (value != _emailMsg) _emailMsg = value; }
		}
		private DateTime? _emailSent = null;
		public DateTime? EmailSent { 
			get { return _emailSent; }
			set { if (value != _emailSent) _emailSent = value; }
		}
		private bool _hasAttachments = false;
		public bool HasAttachments { 
			get { return _hasAttachments; }
			set { if (value != _hasAttachments) _hasAttachments = value; }
		}


		public override string[] ToStringArray(int columnMode)
		{
			// A null created date is shown as empty text.
			return new[] {
				(_emailSent == null ? "" : _emailSent.Value.ToString()),
				_emailSendBy,
				_emailSubject,
				_addressedTO,
				_addressedCC,
				_addressedBCC,
				_emailMasterName,
				_hasAttachments ? "Yes" : "No"
			};
		}

		public override void Save()
		{
			// Save always inserts and never updates. The appended SELECT SCOPE_IDENTITY() returns
			// the new key, which the callback stores in _id for SaveMailMessage and GetEmailFile.
			// HasAttachments is stored as 1 or 0, status as 0 and both timestamps as server time.
			// Creator and modifier both receive EmailSendBy.
			DatabaseExtensions.with("INSERT INTO [dbo].[u_EmailLog] ([fk_loggedin_uoptionid], [TO], [CC], [BCC], [Subject], [attachment], [fk_letter_letterid], [fk_master_masterid], [status], [creator], [created], [updated],[modifier]) VALUES (@fk_loggedin_uoptionid, @TO, @CC, @BCC, @Subject, @attachment, @fk_letter_letterid, @fk_master_masterid, 0, @username, getdate(), getdate(), @username)  SELECT SCOPE_IDENTITY()",
					"@fk_loggedin_uoptionid int, @TO varchar(max), @CC varchar(max), @BCC varchar(max), @Subject varchar(500), @attachment tinyint, @fk_letter_letterid int, @fk_master_masterid int, @username varchar(300)",
					r => { _id = Convert.ToInt32(r.GetValue(0)); },
					_loggedInUserID,
					_addressedTO,
					_addressedCC,
					_addressedBCC,
					_emailSubject,
					Convert.ToByte( _hasAttachments ),
					_emailLetterId,
					_emailMasterId,
					EmailSendBy );
		}

		/// <summary>
		/// Stores the whole message as EML bytes in fullMessage of the row with this item's id, so
		/// Save must have run first to set _id.
		/// </summary>
		public void SaveMailMessage(MailMessage mailMessage) {
			var emlBytes = mailMessage.ToEml();
			// Opens its own SqlConnection from the connector's connection string and allows the
			// command 120 seconds.
			using (var connection = new System.Data.SqlClient.SqlConnection(DatabaseConnector.ConnectionString())) {
				using (var command = new System.Data.SqlClient.SqlCommand("update dbo.u_emaillog set [fullMessage] = @bindata where [emaillogID] = @id", connection)) {
					connection.Open();
					command.CommandTimeout = 120;
					command.Parameters.AddWithValue("@bindata", emlBytes);
					command.Parameters.AddWithValue("@id", _id);
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Returns the path of a new .eml file in the temp folder that holds the stored message;
		/// when the row has no stored message, the file is still created and left empty.
		/// </summary>
		public string GetEmailFile()
		{
			// for comaptbility with other systems, tempFileName doesnt work, we need a proper file with .eml extension
			// Path for .eml file 
			var tempFileName = Path.GetTempFileName();
			// GetTempFileName has already created an empty .tmp file; only its name is reused with
			// the .eml extension, and the .tmp file is then deleted with any failure ignored.
			var txtFile = Path.ChangeExtension(tempFileName, ".eml");
			try { File.Delete(tempFileName); } catch { }
			// Creating .eml file and writing the stored message to it
			using (var dest = new FileStream(txtFile,FileMode.OpenOrCreate))
				{
					byte[] byteArray = null;
					// The callback copies the bytes only when FullMessage is not NULL, leaving
					// byteArray null otherwise.
					DatabaseExtensions.with("SELECT [FullMessage] FROM dbo.u_EmailLog WHERE [EmailLogID] = @id" , "@id int" , r => {
							var col = r.GetOrdinal("FullMessage");
							if (!r.IsDBNull(col))
							{
								byteArray =(byte[])r[col]; 
							}
					 }, _id );

					if (byteArray != null)
					{
						for (var index=0; index < byteArray.Length; index++){ dest.WriteByte(byteArray[index]);	}
					}
				}
			// The file stream is closed by the using block before the path is returned.
			return txtFile;
		}
	}

	public static class MailMessageExtensions
	{
			  //https://stackoverflow.com/questions/3474978/save-email-to-file
			  public static byte[] ToEml(this MailMessage message)
			  {
					// Looks up the internal MailWriter type in the assembly that holds SmtpClient;
					// a null result selects the MimeKit path below.
					Assembly assembly = typeof(System.Net.Mail.SmtpClient).Assembly;
					Type _mailWriterType = assembly.GetType("System.Net.Mail.MailWriter");
					// Runtimes without that internal writer (Mono) write the message with MimeKit.
					if (_mailWriterType == null)
					{
							 using (MemoryStream stream = new MemoryStream())
							 {
									// MimeKit converts the MailMessage and writes it into the
									// memory stream, whose contents are returned as the EML bytes.
									MimeKit.MimeMessage.CreateFromMailMessage(message).WriteTo(stream);
									return stream.ToArray();
							 }
					}

					// In this path the message is written through the internal writer's non-public
					// constructor and the non-public Send and Close methods, all reached through
					// reflection.
					using (MemoryStream _fileStream = new MemoryStream())
					{
							 // Get reflection info for MailWriter contructor
							 ConstructorInfo _mailWriterContructor =
									_mailWriterType.GetConstructor(
										 BindingFlags.Instance | BindingFlags.NonPublic,
										 null,
										 new Type[] { typeof(Stream) },
										 null);

							 // Construct MailWriter object with our MemoryStream
							 object _mailWriter = _mailWriterContructor.Invoke(new object[] { _fileStream });

							 // Get reflection info for Send() method on MailMessage
							 MethodInfo _sendMethod =
									typeof(MailMessage).GetMethod(
										 "Send",
										 BindingFlags.Instance | BindingFlags.NonPublic);

							 // Call method passing in MailWriter
							 _sendMethod.Invoke(
									message,
									BindingFlags.Instance | BindingFlags.NonPublic,
									null,
									new object[] { _mailWriter, true, true },
									null);

							 // Finally get reflection info for Close() method on our MailWriter
							 MethodInfo _closeMethod =
									_mailWriter.GetType().GetMethod(
										 "Close",
										 BindingFlags.Instance | BindingFlags.NonPublic);

							 // Call close method
							 _closeMethod.Invoke(
									_mailWriter,
									BindingFlags.Instance | BindingFlags.NonPublic,
									null,
									new object[] { },
									null);
							 return _fileStream.ToArray();
					}
			  }
	}
}
