/*
 * Caches the active countries from dbo.u_country for lookup by id, name or abbreviation and for
 * display in list views. All builds the cache on first use and reloads it when Expired. Load trims
 * the text columns, updates items by id, and uses the Flagged marks to drop any cached country the
 * query no longer returns. Filter returns a new Countries holding the same Country objects, and
 * ColumnNames, ColumnWidths and Country.ToStringArray agree on a name and abbreviation grid.
 */
using lanvevel;
using System;
using System.Collections.Generic;
using quariria.model;
using System.Text.RegularExpressions;
using static quariria.viewinterfaces.Statics;

namespace quariria.setup
{
    public class Countries : DataList
    {	
		static Countries _all = null;

		public static Countries All
		{
			get
			{
				if (_all == null)
				{
					_all = new Countries(null);
					_all.Load();
				}
				else if (_all.Expired)
				{
					_all.Load();
				}

				return _all;
			}
		}

		public Countries(DataItem owner) : base(owner) 
        {
			// The add-on-the-fly helper is looked up by the "country" key for every instance,
			// including the temporary lists built by Filter.
			AddOnFly = AddOnFlySelector.Get("country");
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
			// Flags are reset before reading so that only countries returned by this load end up
			// flagged for the sweep below.
			ResetFlagged();

			lanvevel.DatabaseExtensions.with(
				@"
	            select
		            [countryid],
		            rtrim([name]) as [name],
		            [isd],
		            [abbrev],
		            [sacccode]
	            from
		            dbo.u_country
	            where
		            ([name] is not null) and ([name] != '') and
		            ([status] = 0)
	            order by
		            [name]
            ",
            "",
			r =>
			{
				Country item = FindById(r.to<int>("countryid"));
				if (item == null)
				{
					item = Add(r.to<int>("countryid"), r.to<string>("name"));
					item.Dirty = false;
				}

				// Null isd and abbrev become empty strings, so Abbrev stays non-null for
				// FindByAbbr.
				item.ISD = (r.to<string>("isd") ?? "").Trim();
				item.Abbrev = (r.to<string>("abbrev") ?? "").Trim();
				// sacccode is read as an int and stored as its decimal text, e.g. 61 becomes "61".
				item.SaccCode = r.to<int>("sacccode").ToString();
				item.Dirty = false;
				item.Flagged = true;
			}
			);
			// Walks backwards so RemoveAt does not shift entries not yet checked. Each unflagged
			// item leaves both IdHash and List, which keeps the two in step.
			for (int i = List.Count - 1; i >= 0; i--)
			{
				if (!List[i].Flagged)
				{
					IdHash.Remove(List[i].Id);
					List.RemoveAt(i);
				}
			}

			// Sort still runs because countries added in this load were appended after the ones
			// already cached.
			Sort();
			DoEndUpdate();
        }

        public Country Add(int? id, string name)
        {
            return (Country)Add<Country>(id, name);
        }

        public Country FindById(int? id)
        {
            return FindById<Country>(id);
        }

        public Country FindByName(string name)
        {
            return FindByName<Country>(name);
        }

		/// <summary>
		/// Linear scan that returns the first country whose abbreviation matches ignoring case. It
		/// returns null when none matches, including for a null argument.
		/// </summary>
		public Country FindByAbbr(string abbrev)
		{
			foreach(Country item in _list)
			{
				if(item.Abbrev.Equals(abbrev, StringComparison.OrdinalIgnoreCase))
				{
					return item;
				}
			}
			return null;
		}

		public override string AvailableFilterTypes()
        {
            return "Status:Active;";
        }

        public override string AvailableTextFilterTypes()
        {
            return "Name";
        }

        /// <summary>
        /// Only the Status/Active and Name tests can include items, and there is no prefix
        /// fallback, so an unknown type returns an empty list.
        /// </summary>
        public override DataList Filter(string type, string match)
        {
            Regex r = MatchesRegex(match);
            Countries list = new Countries(null);

            foreach (Country item in List)
            {
                bool include = false;

                if (type == "Status")
                {
                    if (match == "Active")
                    {
                        include = item.Status == 0;
                    }
                }
                else if (type == "Name")
                {
                    include = r.IsMatch(item.Name);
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
            return new string[] { "Name", "Abbrev" };
        }

        public override int[] ColumnWidths(int columnMode)
        {
            // Widths pair by index with ColumnNames.
            return new int[] { 260, 140 };
        }
    }
}
