/*
 * Keeps the list of workstation rows with their display, dialling, terminal and kiosk settings,
 * and identifies the machine the program is running on. GetWorkStationId resolves the current
 * machine's name against the shared All list and, when it is missing, registers it through a
 * stored procedure and adds it to the cache so later calls find it. Load refreshes items in place
 * and marks long-unchanged active stations read-only in memory. All caches one instance, reloading
 * it when Expired.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Policy;
using System.Text.RegularExpressions;
using quariria.model;
using lanvevel;

namespace quariria.setup
{
    public class Workstations : DataList
    {
        #region Static memory
        static Workstations _all = null;
        public new static Workstations All 
        { 
            get 
            {
                if (_all == null)
                {
                    _all = new Workstations(null); _all.Load();
                }
                else if (_all.Expired) _all.Load();
                return _all; 
            } 
        }
        #endregion

        public static string WorkStationName()
        {
            string name = Environment.GetEnvironmentVariable("COMPUTERNAME"); // default PC name of physical PC/device
            string termName = WTS.ClientName(); // sometimes cannot read environment variable when PC is in session in server. This should work
            if (termName != "")
            {
                name = termName; //overwrite if terminal name resolved
            }
            // Apostrophes are stripped before the name is used for lookup and registration, so a
            // machine whose name contains one is stored and found without it.
            return name.Replace("'", "");
        }

        public static int GetWorkStationId()
        {
            string name = WorkStationName();

            // The lookup goes through All, which may reload the whole cache first if it has
            // expired.
            Workstation w = All.FindByName(name);
            if (w == null)
            {
                // not found, so need to create a new one
                int retId = -1;
                using (SqlConnection connection = new SqlConnection(lanvevel.DatabaseConnector.ConnectionString()))
                {
                    connection.Open();
                    using (var command = new SqlCommand("woptioninsertbyname", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        command.CommandTimeout = 300;
                        command.Parameters.AddWithValue("name", name);
                        command.Parameters.AddWithValue("username", lanvevel.DatabaseConnector.UserName);
                        // The procedure's scalar result is taken as the id of the row; the
                        // username parameter passes the database login name held by the connector.
                        retId = Convert.ToInt32(command.ExecuteScalar());
                    }
                }
                // Only a non-negative id is cached; adding the item directly spares a full reload,
                // and Dirty is cleared because the row already exists in the database.
                if (retId > -1)
                {
                    Workstation w2 = new Workstation();
                    w2.Id = retId;
                    w2.Name = name;
                    w2.Dirty = false;
                    All.Add(w2);
                }


                // The procedure's result is returned as is, including a negative value that was
                // not cached.
                return retId;
            }
            return w.Id.Value;
            
        }

        public Workstations(DataItem owner) : base(owner)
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
            // All named rows are read whatever their status; the list is not cleared first, so
            // rows deleted since the last load stay.
            string sql = "select * from dbo.u_woption where [name] is not null";
            sql.with("", (r) =>
            {
                Workstation w = FindById("woptionid".to<int>(r));
                if (w == null)
                {
                    w = Add("woptionid".to<int>(r), "name".to<string>(r)??"");
                }


                w.Name = "name".to<string>(r) ?? "";
                w.Status = "status".to<byte>(r);
                w.Physical = "physical".to<string>(r);
                w.FontSize = "abfontsize".to<short>(r);
                w.ZoomMode = "abdefault".to<byte>(r);
                w.VIPPath = "vippath".to<string>(r);
                w.Isd = "callisd".to<string>(r) ?? "";
                w.Std = "callstd".to<string>(r) ?? "";
                w.Prefix = "callprefix".to<string>(r) ?? "";
                w.Suffix = "callsuffix".to<string>(r) ?? "";
                w.CallLocal = "calllocal".to<string>(r) ?? "";
                w.CallInternet = "callinternet".to<string>(r) ?? "";
                w.CallIntSuffix = "callintsuffix".to<string>(r) ?? "";
                w.DialDevice = "dialdevice".to<string>(r) ?? "";
                w.Terminal = "terminal".to<string>(r);
                w.TerminalId = "terminalid".to<string>(r);
                w.IsKiosk = "iskiosk".to<byte>(r) == 1;
                w.KioskMasterId = "kioskmasterid".to<int?>(r);
                // A station last updated seven months ago gives a date one month in the past, so
                // its Status becomes 1; one updated five months ago keeps status 0. Only the
                // in-memory Status changes here, not the stored row.
                if (w.Status == 0) // IF this PC is active, check that it is up to date
                {
                    DateTime dt = "updated".to<DateTime>(r);
                    dt = dt.AddMonths(6);
                    if (dt.Ticks < DateTime.Now.Ticks)
                    {
                        w.Status = 1; // AUTO READONLY SO OLDER LINUX AND WIN7 VERSION DO NOT UPDATE THINGS
                    }
                }
                // A stored 0, or anything else below 20, becomes 100; values of 20 and above are
                // kept.
                if (w.FontSize < 20) // BE CAREFUL of bad input values
                {
                    w.FontSize = 100;
                }
                w.Dirty = false;
            });
            Sort();
            SelectedIndex = 0;
            DoEndUpdate();
        }

        public Workstation Add(int? id, string name)
        {
            return Add<Workstation>(id, name);
        }

        

        public Workstation FindById(int? id)
        {
            return FindById<Workstation>(id);
        }

        public Workstation FindByName(string name)
        {
            return FindByName<Workstation>(name);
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
        /// Builds a separate Workstations list of the same objects in both List and IdHash. A
        /// station that fails the chosen test is still kept when its ToString text begins with
        /// match, compared case-sensitively.
        /// </summary>
        public override DataList Filter(string type, string match)
        {
            Regex reg = MatchesRegex(match);
            Workstations match_ws = new Workstations(null);

            foreach (Workstation ws in List)
            {
                bool isMatched = false;
                
                if (type == "Status")
                {
                    if (match == "Active") { isMatched = ws.Status == 0; }
                    else if (match == "Inactive") { isMatched = ws.Status != 0; }
                }
                else if (type == "Name")
                {
                    isMatched = reg.IsMatch(ws.Name);
                }
                if (isMatched == false)
                {
                    isMatched = ws.ToString().StartsWith(match);
                }

                if (isMatched)
                {
                    match_ws.List.Add(ws);
                    match_ws.IdHash.Add(ws.Id, ws);
                }
            }

            return match_ws;
        }
    }
}
