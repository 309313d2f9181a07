/*
 * Keeps an in-memory list of next-appointment recall rows from dbo.u_NextAppRecall for display in
 * a grid, and writes single rows back. NextAppointmentRecalls is a shared, lazily loaded list. Its
 * Load reads every row and merges each one by id into a NextAppointmentRecall item. The list's
 * column names and widths, together with each item's ToStringArray, define two grid layouts chosen
 * by column mode. A single recall can also be read by id through its own constructor, which also
 * derives a resolved date. Save either inserts a new row or, for an existing id, records only the
 * resolved flag along with the update time and user.
 */
using lanvevel;
using quariria.model;
using static quariria.viewinterfaces.Statics;
using System;

namespace quariria.Appt
{
	public class NextAppointmentRecalls : DataList
	{
		/// <summary>
		/// Backing field for All; one instance is shared by every caller of All.
		/// </summary>
		private static NextAppointmentRecalls _all;
		public static new NextAppointmentRecalls All
		{
			get
			{
				// The first access builds the list with no owner and loads it; later accesses
				// return the same instance and reload it only when the base class reports Expired.
				if ( _all == null ) { _all = new NextAppointmentRecalls(null); _all.Load(); }
				else if ( _all.Expired == true ) { _all.Load(); }
				return _all;
			}
		}

		// constructor
		public NextAppointmentRecalls(DataItem owner) : base(owner)
		{
			AddOnFly = AddOnFlySelector.Get("street");
		}

		public override void Refresh()
		{
			// The base refresh runs first, and a full reload from the table always follows it.
			base.Refresh();
			Load();
		}

		public void Load()
		{
			// LastLoaded is stamped before the query runs, so it marks the start of the load
			// rather than its end.
			LastLoaded = DateTime.Now;
			DoBeginUpdate();
			// Every row of the table is read with no WHERE clause and no parameters, so the empty
			// second argument declares no parameter types.
			DatabaseExtensions.with( "SELECT * FROM dbo.[u_NextAppRecall] ", "", r =>
			{
				// The list is not cleared before this, so rows are matched to items already held
				// by id and updated in place instead of being added twice.
				var item = FindById(DatabaseExtensions.to<int?>("nextapprecallid", r));
				// A new item is named after its due date in default DateTime text, or empty text
				// when the due date is null.
				if ( item == null ) { item = Add(DatabaseExtensions.to<int?>("nextapprecallid", r), DatabaseExtensions.to<DateTime?>("duedate", r) == null ? "" : DatabaseExtensions.to<DateTime?>("duedate", r).ToString()); item.Dirty = false; }
				item.Duedate = DatabaseExtensions.to<DateTime?>("duedate", r);
				item.Notes = DatabaseExtensions.to<string>("notes", r) ?? "";
				// The tinyint column counts as resolved only when it equals 1; any other value,
				// such as 2, reads as false.
				item.Resolved = DatabaseExtensions.to<byte>("resolved", r) == 1;
				// This load fills only ids, due date, notes and the resolved flag; ResolvedDate
				// and the name, phone, file-number and booked-appointment display fields keep
				// their defaults here.
				item.PatientId = DatabaseExtensions.to<int?>("fk_master_masterid", r);
				item.PageownerId = DatabaseExtensions.to<int?>("fk_resource_resourceid", r);
				item.AbtypeId = DatabaseExtensions.to<int?>("fk_abtype_abtypeid", r);		
				// Dirty is cleared after all assignments so that a freshly loaded item counts as
				// unchanged.
				item.Dirty = false;
			});
			// Sorting runs once, after every row has been merged.
			Sort();
			DoEndUpdate();
		}

		//Add new item to internal array
		public NextAppointmentRecall Add(int? id, string name)
		{
			// Typed wrapper over the generic base Add, so callers get a NextAppointmentRecall
			// without casting.
			var t = Add<NextAppointmentRecall>(id, name);
			return t;
		}

		//find item by Id
		public new NextAppointmentRecall FindById( int? id )
		{
			return FindById<NextAppointmentRecall>(id);
		}

		//return available filter types
		public override string AvailableFilterTypes()
		{
			return "Status:Active;";
		}

		//return available text filer types
		public override string AvailableTextFilterTypes()
		{
			return "Name";
		}


		//return column names according to column mode passed
		public override string[] ColumnNames(int columnMode)
		{
			// Only mode 1 selects the wide eleven-column layout with contact and
			// booked-appointment details; any other value, including 0 or negatives, falls back to
			// five columns.
			if ( columnMode == 1 )
				return new[] { "Patient", "File No.", "Phone", "Mobile", "Due Date", "Page Owner", "Booking Type", "Notes", "Booked Appt Date", "Booked With", "Booked Type" };
			else
				return new[] { "Patient", "Due Date", "Page Owner", "Booking Type", "Notes" };
		}

		//return column widths accorfingthe column mode passed
		public override int[] ColumnWidths(int columnMode)
		{
			// Widths pair with ColumnNames by position, so for each mode both arrays must keep the
			// same length and order.
			if ( columnMode == 1 )
				return new[] { 150, 50, 50, 70, 80, 100, 50, 100, 80, 100, 50 };
			else
				return new[] { 150, 80, 100, 50, 100 };
		}
	}


	/// <summary>
	/// One recall row; its properties hold both stored columns and display-only text read by
	/// ToStringArray.
	/// </summary>
	public class NextAppointmentRecall : DataItem
	{
		private DateTime? _duedate = null;
		/// <summary>
		/// Like every property here, the setter only assigns when the value differs and does not
		/// touch Dirty.
		/// </summary>
		public DateTime? Duedate  { get { return _duedate; }	set { if ( value != _duedate ) _duedate = value; } }
		private string _notes = "";
		public string Notes { get { return _notes; } set { if ( value != _notes ) _notes = value; } }
		private bool _resolved = false;
		public bool Resolved { get { return _resolved; } set { if ( value != _resolved ) _resolved = value; } }
		private DateTime? _resolvedDate = null;
		public DateTime? ResolvedDate { get { return _resolvedDate; }	set { if ( value != _resolvedDate ) _resolvedDate = value; } }
		private int? _patientId = null;
		public int? PatientId { get { return _patientId; } set { if ( value != _patientId ) _patientId = value; } }
		private string _patientName = "";
		public string PatientName { get { return _patientName; } set { if ( value != _patientName ) _patientName = value; } }
		private string _patientPhoneNo = "";
		public string PatientPhoneNo { get { return _patientPhoneNo; } set { if ( value != _patientPhoneNo ) _patientPhoneNo = value; } }
		private string _patientMobileNo = "";
		public string PatientMobileNo { get { return _patientMobileNo; } set { if ( value != _patientMobileNo ) _patientMobileNo = value; } }
		private string _patientFileNo = "";
		public string PatientFileNo { get { return _patientFileNo; } set { if ( value != _patientFileNo ) _patientFileNo = value; } }
		public int? _pageownerId = null;
		public int? PageownerId { get { return _pageownerId; } set { if ( value != _pageownerId ) _pageownerId = value; } }
		private string _pageownerName = "";
		public string PageownerName { get { return _pageownerName; } set { if ( value != _pageownerName ) _pageownerName = value; } }
		private int? _abtypeId = null;
		public int? AbtypeId { get { return _abtypeId; } set { if ( value != _abtypeId ) _abtypeId = value; } }
		private string _bookingTypeName = "";
		public string BookingTypeName { get { return _bookingTypeName; } set { if ( value != _bookingTypeName ) _bookingTypeName = value; } }
		private DateTime? _actualBookedDate = null;
		public DateTime? ActualBookedDate { get { return _actualBookedDate; } set { if ( value != _actualBookedDate ) _actualBookedDate = value; } }
		private string _actualBookedWith = "";
		public string ActualBookedWith { get { return _actualBookedWith; } set { if ( value != _actualBookedWith ) _actualBookedWith = value; } }
		private string _actualBookedType = "";
		public string ActualBookedType { get { return _actualBookedType; } set { if ( value != _actualBookedType ) _actualBookedType = value; } }

		public NextAppointmentRecall()
		{
		}

		//item grid column values array
		public override string[] ToStringArray(int columnMode)
		{
			// Column mode 1 shows eleven columns and any other mode shows five; this must match
			// ColumnNames and ColumnWidths. A null due date is shown as empty
			// text. The resolved date is shown in brackets after the due date, e.g. "01/03/2024
			// (05/03/2024)".
			if ( columnMode == 1 )
				return new[] { _patientName, _patientFileNo, _patientPhoneNo, _patientMobileNo, ((_duedate == null ? "" : _duedate.Value.ToString("dd/MM/yyyy")) + (_resolvedDate.HasValue ? " (" + _resolvedDate.Value.ToString("dd/MM/yyyy") + ")" : "")), _pageownerName, _bookingTypeName, _notes, (_actualBookedDate == null ? "" : _actualBookedDate.Value.ToString("dd/MM/yyyy hh:mm")), _actualBookedWith, _actualBookedType };
			else
				return new[] { _patientName, (_duedate == null ? "" : _duedate.Value.ToString("dd/MM/yyyy")), _pageownerName, _bookingTypeName, _notes };
		}	
		
		//load item from DB given id
		public NextAppointmentRecall(int? id)
		{
			// Reads the single row with the given id; if no row matches, the callback never runs
			// and every field keeps its default.
			DatabaseExtensions.with("SELECT * FROM dbo.[u_NextAppRecall] WHERE [NextAppRecallID] = @nextAppRecallid", "@nextAppRecallid int", r =>
			{
				_id = DatabaseExtensions.to<int?>("NextAppRecallID", r);
				_duedate = DatabaseExtensions.to<DateTime?>("duedate", r);
				_notes = DatabaseExtensions.to<string>("notes", r)??"";
				_resolved = DatabaseExtensions.to<byte>("resolved", r)== 1;
				_patientId = DatabaseExtensions.to<int?>("fk_master_masterid", r);
				_pageownerId = DatabaseExtensions.to<int?>("fk_resource_resourceid", r);
				_abtypeId = DatabaseExtensions.to<int?>("fk_abtype_abtypeid", r);
				// For a resolved row, ResolvedDate comes from the updated column, which Save's
				// UPDATE stamps with the server time whenever it writes the flag; an unresolved
				// row gets null.
				_resolvedDate = _resolved ? DatabaseExtensions.to<DateTime?>("updated", r) : null;
			}, id);
		}
		
		public override void Save()
		{
			// A null id means the row is new and is inserted; any non-null id takes the update
			// branch.
			if ( _id == null ) {
				// New rows get status 0, created and updated set to the server's current time, and
				// the connected user as both creator and modifier.
				DatabaseExtensions.with( "INSERT INTO [dbo].[u_NextAppRecall] ([duedate], [notes], [resolved], [fk_master_masterID], [fk_abtype_abtypeID], [fk_resource_resourceID], [status], [created], [updated], [creator], [modifier]) VALUES (@duedate, @notes, @resolved, @fk_master_masterID, @fk_abtype_abtypeID, @fk_resource_resourceID, 0, GETDATE(), GETDATE(), @username, @username)",
																			"@duedate datetime, @notes varchar(max), @resolved tinyint, @fk_master_masterID int, @fk_abtype_abtypeID int, @fk_resource_resourceID int, @username varchar(max)",
																			_duedate, _notes, _resolved, _patientId, _abtypeId, _pageownerId, DatabaseConnector.UserName);
			} else {
				// For an existing row only resolved, updated and modifier are written; edited
				// notes, due date or ids are not sent.
				DatabaseExtensions.with( "UPDATE dbo.u_NextAppRecall SET [resolved] = @resolved, [updated] = GETDATE(), [modifier] = @username WHERE NextAppRecallID = @id",
																			"@resolved tinyint, @id int, @username varchar(max)",
																			_resolved, _id, DatabaseConnector.UserName);
			}
		}
	}
}
