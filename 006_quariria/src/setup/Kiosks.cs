/*
 * Keeps an in-memory list of workstations acting as kiosks that have checked in within the last 31
 * seconds, each with the name of the master record it is bound to. CreateKiosk marks a workstation
 * row as a kiosk and stamps its login time, which is what lets Load pick it up; SetKiosk then
 * binds or clears its master. Load reconciles the cached list with the query by flagging every row
 * it reads and dropping every item it did not flag. The static All property shares one instance
 * and reloads it once it reports Expired.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using quariria.model;
using lanvevel;

namespace quariria.setup
{
    public class Kiosks : DataList
    {
        static Kiosks _all = null;
        /// <summary>
        /// Builds and loads the shared list on first use; later calls reload that same instance in
        /// place only when Expired is true, so callers holding a reference see the refreshed
        /// contents.
        /// </summary>
        public new static Kiosks All { 
            get
            {
                if (_all == null)
                {
                    _all = new Kiosks(null); _all.Load();
                }
                else if (_all.Expired) _all.Load();
                return _all;
            }
        }



        public static void CreateKiosk(int kioskId)
        {
            using (SqlConnection connection = new SqlConnection(DatabaseConnector.ConnectionString()))
            {
                connection.Open();
                // Clearing kioskmasterid makes a newly created kiosk start unbound, and setting
                // loggedintimestamp to the server's time puts it inside Load's 31-second window
                // straight away.
                string sql = "update dbo.u_woption set [kioskmasterid] = null, [iskiosk] = 1, [loggedintimestamp] = getdate() where [woptionid] = @id";
                using (var command = new SqlCommand(sql, connection))
                {
                    command.CommandTimeout = 300;
                    command.Parameters.AddWithValue("id", kioskId);
                    command.ExecuteScalar();
                }
            }
        }

        public static void SetKiosk(int kioskId, int? masterId)
        {
            string sql = "update dbo.u_woption set [kioskmasterid] = @masterid where [woptionid] = @id";
            // Binds masterId and kioskId to the declared parameters in that order; passing a null
            // masterId unbinds the kiosk.
            sql.with("@masterid int, @id int", masterId, kioskId);
        }


        public Kiosks(DataItem owner) : base(owner)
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
            DoBeginUpdate();
            // Only kiosks with status 0 whose loggedintimestamp is no older than 31 seconds are
            // returned; a kiosk last stamped 40 seconds ago is left out and so gets removed by the
            // sweep below. The left join keeps kiosks with no master, giving null surname and
            // firstnames.
            string sql = @"
                select u_woption.[woptionid], u_woption.[name], u_woption.[kioskmasterid], u_master.[surname], u_master.[firstnames]
                from dbo.u_woption left outer join dbo.u_master on (u_master.[masterid] = u_woption.[kioskmasterid])
                where u_woption.[iskiosk] = 1 and u_woption.[status] = 0 and u_woption.[loggedintimestamp] >= dateadd(second, -31, getdate())
            ";
            // The sweep after the read removes every item whose Flagged is still false, so the
            // flags need to start cleared here for kiosks that dropped out of the query to be
            // detected.
            ResetFlagged();
            sql.with("", (r) =>
            {
                Kiosk k = FindById("woptionid".to<int>(r));
                if (k == null)
                {
                    // Rows that are returned get added or updated here; kiosks that drop out of
                    // the query are removed after the read.
                    k = Add("woptionid".to<int>(r), "name".to<string>(r)??"");
                }
                k.Flagged = true;


                k.Name = "name".to<string>(r) ?? "";
                k.KioskMasterId = "kioskmasterid".to<int?>(r);
                k.MasterName = "";
                if (k.KioskMasterId != null)
                {
                    // With surname S and firstnames F this gives "S F"; unbound kiosks keep the
                    // empty MasterName, which ToString relies on to leave out the suffix.
                    k.MasterName = "surname".to<string>(r) + " " + "firstnames".to<string>(r);
                }
                k.Dirty = false;
            });
            // ToList copies the stale items first, because removing from List while enumerating it
            // directly would throw; each one is removed from both List and IdHash so lookups by id
            // stay in step with the list.
            foreach (DataItem stale in List.Where(x => !x.Flagged).ToList())
            {
                List.Remove(stale);
                IdHash.Remove(stale.Id);
            }
            Sort();
            SelectedIndex = 0;
            DoEndUpdate();
        }

        public Kiosk Add(int? id, string name)
        {
            return Add<Kiosk>(id, name);
        }

        public Kiosk FindById(int? id)
        {
            return FindById<Kiosk>(id);
        }

        public Kiosk FindByName(string name)
        {
            return FindByName<Kiosk>(name);
        }

        public override string AvailableFilterTypes()
        {
            return "Status:Active,Inactive";
        }

        public override string AvailableTextFilterTypes()
        {
            return "Name";
        }


        /// <summary>
        /// Builds a separate Kiosks list holding the same Kiosk objects, adding each to both List
        /// and IdHash. A kiosk that fails the chosen test is still kept when its ToString text
        /// begins with match, compared case-sensitively, so a prefix of the name or of "name -
        /// master" is accepted even when the regex misses.
        /// </summary>
        public override DataList Filter(string type, string match)
        {
            Regex reg = MatchesRegex(match);
            Kiosks match_kiosk = new Kiosks(null);

            foreach (Kiosk kiosk in List)
            {
                bool isMatched = false;

                if (type == "Status")
                {
                    if (match == "Active") { isMatched = kiosk.Status == 0; }
                    else if (match == "Inactive") { isMatched = kiosk.Status != 0; }
                }
                else if (type == "Name")
                {
                    isMatched = reg.IsMatch(kiosk.Name);
                }
                if (isMatched == false)
                {
                    isMatched = kiosk.ToString().StartsWith(match);
                }

                if (isMatched)
                {
                    match_kiosk.List.Add(kiosk);
                    match_kiosk.IdHash.Add(kiosk.Id, kiosk);
                }
            }

            return match_kiosk;
        }
    }
    /// <summary>
    /// Kiosk entry whose master setters raise DoDataChanged only when the value actually changes,
    /// so assigning an equal value is silent.
    /// </summary>
    public class Kiosk : DataItem
    {
        public int? KioskMasterId
        {
            get { return _kioskMasterId; }
            set
            {
                if (value != _kioskMasterId)
                {
                    _kioskMasterId = value;
                    DoDataChanged();
                }
            }
        }

        public string MasterName
        {
            get { return _masterName; }
            set
            {
                if (value != _masterName)
                {
                    _masterName = value;
                    DoDataChanged();
                }
            }
        }

        public override string ToString()
        {
            // For name N and master name "S F" this returns "N - S F"; with an empty master name
            // it returns just N.
            return _name + (_masterName == "" ? "" : " - " + _masterName);
        }

        private int? _kioskMasterId = default(int?);
        private string _masterName = "";
    }
}
