/*
 * Caches ethnicity codes from dbo.u_ethnic and handles the move between the level-2 and level-4
 * code sets. Load reads rows with status below 2, updates items by id, and records in
 * EthnicityLevel the highest level among active rows. GetLvl4CodeFromLvl2 uses that level to
 * decide whether a short code needs mapping. Factory holds static helpers that shorten a level-4
 * code and run the database conversion. EthnicitiesCoded is a second cache listing only the items
 * of Ethnicities.All that have a code.
 */
using lanvevel;
using System;
using System.Collections.Generic;
using quariria.model;
using System.Text.RegularExpressions;
using static quariria.viewinterfaces.Statics;

namespace quariria.setup
{
    public class Ethnicities : DataList
    {
        static Ethnicities _all = null;

        public static Ethnicities All
        {
			get
			{
				if (_all == null)
				{
					_all = new Ethnicities(null);
					_all.Load();
				}
				else if (_all.Expired)
				{
					_all.Load();
				}

				return _all;
			}
		}

		public Ethnicities(DataItem owner) : base(owner) 
        {
			AddOnFly = AddOnFlySelector.Get("ethnicity");
        }

		/// <summary>
		/// Refresh empties the list before reloading, so items whose rows were retired disappear.
		/// </summary>
		public override void Refresh()
		{
			Clear();
			Load();
		}

		public void Load()
        {
            // Reset so a reload reflects only the current active rows; it stays 0 when none are
            // active.
            EthnicityLevel = 0;
			LastLoaded = DateTime.Now;
			DoBeginUpdate();

			lanvevel.DatabaseExtensions.with(
				@"select * from dbo.u_ethnic where [status] < 2",
				"",
				r =>
				{
					// Reuses an item with the same id or adds one, so a reload after Clear
					// rebuilds the whole list.
					Ethnicity item = FindById(r.to<int>("ethnicid")) ?? Add(r.to<int>("ethnicid"), r.to<string>("name"));
					item.Name = r.to<string>("name");
                    item.Code = r.to<string>("code") ?? "";
					item.Status = r.to<byte>("status");
					item.Dirty = false;
                    // Only active rows (status 0) count towards the level; status 1 rows load but
                    // are ignored here.
                    if (item.Status == 0)
                        EthnicityLevel = Math.Max(EthnicityLevel, r.to<Int16>("level"));
				}
			);

            Sort();
			SelectedIndex = 0;
			DoEndUpdate();
        }

		public override void Sort()
		{
			// Orders by Code with null codes treated as empty, so uncoded items sort first, then
			// notifies listeners.
			_list.Sort((x, y) => (((Ethnicity)x).Code ?? "").CompareTo(((Ethnicity)y).Code ?? ""));
			DoDataChanged();
		}

		public Ethnicity Add(int? id, string name)
        {
            return (Ethnicity)Add<Ethnicity>(id, name);
        }

        /// <summary>
        /// After a confirmed dialog and a full Refresh, returns the id of the item whose name
        /// equals AddOnFly.Key(). It returns null if the dialog was cancelled or no item has that
        /// name. On an EthnicitiesCoded instance, Refresh runs the derived version.
        /// </summary>
        public override int? ShowAddOnFly(string text)
        {
            int? selectedId = null;
            if (AddOnFly.Show(text, ""))
            {
                Refresh();
                Ethnicity ethnicity = FindByName<Ethnicity>(AddOnFly.Key());
                if (ethnicity != null)
                    selectedId = ethnicity.Id;
            }
            return selectedId;
        }

        public Ethnicity FindById(int? id)
        {
            return FindById<Ethnicity>(id);
        }

        public Ethnicity FindByCode(string code)
        {
            // Stored codes are upper-cased, and nulls are compared as empty, but the argument is
            // used as given, so callers should pass it in upper case.
            return (Ethnicity) _list.Find(item => (((Ethnicity) item).Code ?? "").ToUpper() == code);
		}

        public string GetLvl4CodeFromLvl2(string code)
        {
            // Maps only when level 4 is in use and the code has fewer than 3 characters, e.g. a
            // 2-character code. Longer codes and null are returned unchanged, because null?.Length
            // < 3 is false.
            return (CheckLvl4ethnicitiesExist() && code?.Length < 3) ?
                 lanvevel.DatabaseExtensions.Scaler<string>(@"select [Level4Code] from dbo.r_MapLvl4ethnicitiesToLvl2
                   where r_MapLvl4ethnicitiesToLvl2.Level2Code = @code", "@code varchar(100)", code) : code;
        }

        private bool CheckLvl4ethnicitiesExist() => EthnicityLevel == 4;

        /// <summary>
        /// Highest level among active rows from the last Load; 4 means the level-4 code set is in
        /// use.
        /// </summary>
        internal int EthnicityLevel { get; private set; }

        public Ethnicity FindByName(string name)
        {
            return FindByName<Ethnicity>(name);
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
        /// Status accepts Active (0), Inactive (non-zero) and All, and Name treats a null name as
        /// empty. Items failing the chosen test are dropped, with no prefix fallback.
        /// </summary>
        public override DataList Filter(string type, string match)
        {
            Regex r = MatchesRegex(match);
            Ethnicities list = new Ethnicities(null);

            foreach (Ethnicity item in List)
            {
                bool include = false;

                if (type == "Status")
                {
                    if (match == "Active")
                    {
                        include = item.Status == 0;
                    }
                    else if (match == "Inactive")
                    {
                        include = item.Status != 0;
                    }
                    else if (match == "All")
                    {
                        include = true;
                    }
                }
                else if (type == "Name")
                {
                    include = r.IsMatch(item.Name ?? "");
                }
                else if (type == "Code")
                {
                    include = r.IsMatch(item.Code);
                }

                if (include)
                {
                    list.List.Add(item);
                    list.IdHash.Add(item.Id, item);
                }
            }

            return list;
        }

        public override string[] ColumnNames(int columnMode)
        {
			return new string[] { "Name", "Code" };
        }

        public override int[] ColumnWidths(int columnMode)
        {
            return new int[] { 250, 150 };
        }

        public static class Factory
        {
            /// <summary>
            /// Drops the last three characters of codes longer than two, e.g. "12345" becomes "12";
            /// shorter codes and null pass through.
            /// </summary>
            public static string TruncateLevel4ToLevel2(string code) => code?.Length > 2 ? code.Remove(code.Length - 3) : code;

            /// <summary>
            /// Retires the active level-2 rows by setting status 2, which Load's status &lt; 2
            /// condition then hides, and runs the stored procedure that maps them to level 4. No
            /// cache is reloaded here.
            /// </summary>
            public static void ConvertLevel2ToLevel4()
            {
                lanvevel.DatabaseExtensions.with
                        (
                            @"Update dbo.u_ethnic set status = 2 where level = 2 and status = 0;
Exec dbo.[MapLevel2EthnicitiesToLevel4]", ""
                        );
            }
        }
    }

	/// <summary>
	/// Separate cache holding only coded ethnicities. It keeps its own static _all, and its items
	/// are the same objects held by Ethnicities.All.
	/// </summary>
	public class EthnicitiesCoded : Ethnicities
	{
		static EthnicitiesCoded _all = null;

		public static EthnicitiesCoded All
		{
			get
			{
				if (_all == null)
				{
					_all = new EthnicitiesCoded(null);
					_all.Load();
				}
				else if (_all.Expired)
				{
					_all.Load();
				}

				return _all;
			}
		}

		public EthnicitiesCoded(DataItem owner) : base(owner)
		{
		}

		public override void Refresh()
		{
			// Reloads the shared base cache first so the copy below sees fresh rows.
			Ethnicities.All.Refresh();
			Load();
		}

		/// <summary>
		/// Hides Ethnicities.Load rather than overriding it, so a call through an Ethnicities
		/// reference runs the base version. EthnicityLevel is not set here, and no sort runs, so
		/// the list keeps Ethnicities.All's code order.
		/// </summary>
		public new void Load()
		{
			LastLoaded = DateTime.Now;
			DoBeginUpdate();
			Clear();
			// Reading Ethnicities.All may itself reload that cache when it has expired.
			foreach (Ethnicity item in Ethnicities.All)
			{
				if (!String.IsNullOrEmpty(item.Code))
				{
					List.Add(item);
					IdHash.Add(item.Id, item);
				}
			}
			DoEndUpdate();
		}
	}
}
