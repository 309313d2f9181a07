/*
 * Records and lists confidential access to patient records. LogBreakGlass inserts one row stamped
 * with the server's current time. An instance loads the rows whose log date falls between
 * StartDate and EndDate, joined to the patient master record, into ConfidentialAccessLogItem
 * objects for a six-column grid. Changing either date sets RunRequired and raises a data change;
 * Run clears the list, loads and sorts the rows, then clears the flag. Users and reasons are
 * resolved through setup.Users.All and ConfidentialAccessReasons.All.
 */
using quariria.model;
using quariria.viewinterfaces;
using lanvevel;
using System;
using System.Data.SqlClient;

namespace quariria.med
{
    public class ConfidentialAccessLog : DataList
    {
        // Statics

        public static void LogBreakGlass(int userId, int masterId, int reasonId)
        {
            // Opens its own connection for each call. Because the insert uses getdate(), the
            // stored time comes from the database server's clock, not this machine's.
            using (SqlConnection conn = new SqlConnection(DatabaseConnector.ConnectionString()))
            {
                conn.Open();

                using (var cmd = new SqlCommand(@"
                    insert into dbo.u_confidentialaccesslog
                        ([logdate], [fk_uoption_uoptionid], [fk_master_masterid], [fk_confidentialaccessreason_confidentialaccessreasonid])
                    values
                        (getdate(), @userid, @masterid, @reasonid)
                ", conn))
                {
                    cmd.CommandTimeout = 300;

                    cmd.Parameters.AddWithValue("userid", userId);
                    cmd.Parameters.AddWithValue("masterid", masterId);
                    cmd.Parameters.AddWithValue("reasonid", reasonId);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        // Members

        private DateTime _startDate;
        private DateTime _endDate;
        /// <summary>
        /// Starts true so that a new list reports it has not been loaded yet.
        /// </summary>
        private bool _runRequired = true;

        // Properties

        public bool RunRequired { get { return _runRequired; } }

        public DateTime StartDate
        {
            get { return _startDate; }
            // Only a real change, compared by ticks, marks the list for a rerun; setting the same
            // value does nothing.
            set { if (value.Ticks != _startDate.Ticks) { _startDate = value; ParametersChanged(); } }
        }
        public DateTime EndDate
        {
            get { return _endDate; }
            set { if (value.Ticks != _endDate.Ticks) { _endDate = value; ParametersChanged(); } }
        }

        // Construction

        public ConfidentialAccessLog(DataItem owner)
            : base(owner)
        {
            SetDefaults();
        }

        // Methods

        public void SetDefaults()
        {
            // The default range is the whole current month, from day 1 at 00:00:00 to one second
            // before the next month starts (for example, day 30 at 23:59:59 in a 30-day month).
            // The fields are set directly, so ParametersChanged is not called here.
            _startDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1, 0, 0, 0);
            _endDate = _startDate.AddMonths(1).AddSeconds(-1);

            DoBeginUpdate();

            // Empties the list so that no rows from an earlier range remain until Run loads.
            Clear();

            DoEndUpdate();
            DoDataChanged();
        }

        /// <summary>
        /// Flags that the shown rows no longer match the parameters; it does not reload them.
        /// </summary>
        public void ParametersChanged()
        {
            _runRequired = true;
            DoDataChanged();
        }

        public void Run()
        {
            DoBeginUpdate();

            // Clears first because Load only adds or updates items and never removes those outside
            // the new range.
            Clear();

            Statics.ProgressBar.Show("Loading log records");

            Load();
            Sort();

            // The flag is reset only after loading and sorting have finished.
            _runRequired = false;

            DoColumnsChanged();
            DoEndUpdate();
            DoDataChanged();

            Statics.ProgressBar.Stop();
        }

        public void Load()
        {
            LastLoaded = DateTime.Now;

            DoBeginUpdate();

            using (SqlConnection conn = new SqlConnection(DatabaseConnector.ConnectionString()))
            {
                conn.Open();

                using (var cmd = new SqlCommand(@"
                    select
                        [confidentialaccesslogid],
	                    [logdate], 
	                    [fk_uoption_uoptionid], 
                        [fk_master_masterid], [surname], [firstnames], [fileprefix], [filenumber], [filesuffix],
	                    [fk_confidentialaccessreason_confidentialaccessreasonid]
                    from
                        dbo.u_confidentialaccesslog
	                    join dbo.u_master on (u_master.[masterid] = u_confidentialaccesslog.[fk_master_masterid])
                    where
                        [logdate] >= @startdate and [logdate] <= @enddate
                ", conn))
                {
                    cmd.CommandTimeout = 300;

                    // Both bounds are inclusive, which matches EndDate being the last second of
                    // the range.
                    cmd.Parameters.AddWithValue("startdate", _startDate);
                    cmd.Parameters.AddWithValue("enddate", _endDate);

                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            int id = (int)r["confidentialaccesslogid"];
                            // The patient name is shown as "surname, firstnames".
                            string name = (string)r["surname"] + ", " + (string)r["firstnames"];

                            // Existing items are matched by id and updated in place, so a reload
                            // keeps the same objects for rows already listed.
                            var dataItem = FindById(id);

                            if (dataItem == null)
                                dataItem = Add(id, name);

                            dataItem.Name = name;
                            // Missing parts are skipped, and each present prefix or number is
                            // followed by a space. For example, prefix "A" and number "12" with no
                            // suffix give "A 12 ".
                            dataItem.FileNumber = (
                                (r["fileprefix"] == DBNull.Value ? "" : ((string)r["fileprefix"]) + " ") +
                                (r["filenumber"] == DBNull.Value ? "" : ((string)r["filenumber"]) + " ") +
                                (r["filesuffix"] == DBNull.Value ? "" : (string)r["filesuffix"]));
                            dataItem.LogDate = (DateTime)r["logdate"];
                            // User and reason come from the application-wide lists rather than
                            // from this query, so their names follow those lists.
                            dataItem.User = setup.Users.All.FindById((int)r["fk_uoption_uoptionid"]);
                            dataItem.MasterId = (int)r["fk_master_masterid"];
                            dataItem.ConfidentialAccessReason = ConfidentialAccessReasons.All.FindById((int)r["fk_confidentialaccessreason_confidentialaccessreasonid"]);

                            // Cleared because values just read from the database are not unsaved
                            // edits.
                            dataItem.Dirty = false;
                        }
                    }
                }
            }

            Sort();

            // Selects the first row after every load.
            SelectedIndex = 0;
            DoEndUpdate();
        }

        /// <param name="id"></param>
        /// <param name="name"></param>
        public new ConfidentialAccessLogItem Add(int? id, string name)
        {
            var item = base.Add<ConfidentialAccessLogItem>(id, name);

            return item;
        }

        /// <param name="id"></param>
        public new ConfidentialAccessLogItem FindById(int? id)
        {
            return base.FindById<ConfidentialAccessLogItem>(id);
        }

        public override void Sort()
        {
            // Orders entries by log date, oldest first, and by id when two share a time, so the
            // order is the same on every reload.
            _list.Sort((x, y) =>
            {
                var _x = (ConfidentialAccessLogItem)x;
                var _y = (ConfidentialAccessLogItem)y;

                int ret = _x.LogDate.Ticks.CompareTo(_y.LogDate.Ticks);

                if (ret == 0)
                    ret = _x.Id.Value.CompareTo(_y.Id.Value);

                return ret;
            });
        }

        /// <param name="columnMode"></param>
        public override string[] ColumnNames(int columnMode)
        {
            // These six names line up with ColumnWidths and with the six cases of
            // ConfidentialAccessLogItem.ToCell, so change all three together.
            return new string[]
                {
                    "Date/Time",
                    "User",
                    "Provider",
                    "Patient",
                    "File No:",
                    "Reason",
                };
        }

        /// <param name="columnMode"></param>
        public override int[] ColumnWidths(int columnMode)
        {
            return new int[]
                {
                    130, 150, 150, 160, 90, 520,
                };
        }

        /// <param name="i"></param>
        /// <param name="j"></param>
        public override quariria.model.Colour GetBackColour(int i, int j)
        {
            // Even values of j get light grey and odd values get white.
            if ((j % 2) == 0)
                return model.Colour.FromArgb(240, 240, 240);
            else
                return model.Colour.FromArgb(255, 255, 255);
        }

    }
}
