/*
 * Keeps cached lists of occupations read from u_occupat, each with a name, a code and a status.
 * Occupations.All is the shared full list: it loads on first use and reloads when expired.
 * ShowAddOnFly lets the user add an occupation through a selector keyed "occupation" and returns
 * the new entry's id. OccupationsCoded keeps a separate cache holding only occupations with a
 * non-empty code, taken from Occupations.All, so both lists share the same Occupation objects.
 * Refreshing the coded list refreshes the full one first.
 */
using quariria.model;
using System;
using System.Collections.Generic;
using System.Linq;
using lanvevel;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;

namespace quariria.setup
{
    public class Occupations : DataList
    {
        #region STATIC

        static Occupations _all = null;
        public new static Occupations All
        {
            get
            {
                if (_all == null)
                {
                    _all = new Occupations(null);
                    _all.Load();
                }
                else if (_all.Expired)
                {
                    _all.Load();
                }

                return _all;
            }
        }

        #endregion

        #region CONSTRUCTORS

        public Occupations(DataItem owner)
            : base(owner)
        {
            AddOnFly = quariria.viewinterfaces.Statics.AddOnFlySelector.Get("occupation");
        }

        #endregion

        public override void Refresh()
        {
            base.Refresh();

            Load();
        }

        public void Load()
        {
            LastLoaded = DateTime.Now;

            DoBeginUpdate();

            "select * from dbo.u_occupat".with("", delegate (IDataReader r)
            {
                // Matching on occupatid lets a reload update entries in place. Ids not seen before
                // are added under the row's name.
                Occupation item = FindById(r.to<int>("occupatid"));
                if (item == null) item = Add(r.to<int>("occupatid"), r.to<string>("name"));
                item.Name = r.to<string>("name");
                item.Code = r.to<string>("code");
                item.Status = r.to<byte>("status");
                // Marked clean after the row's values are copied, so a load alone leaves nothing
                // flagged as edited.
                item.Dirty = false;
            });

            Sort();

            SelectedIndex = 0;

            DoEndUpdate();
        }

        #region FINDINGS

        public Occupation Add(int? id, string name) { return (Occupation)this.Add<Occupation>(id, name); }

        public override int? ShowAddOnFly(string text) 
        {
            if (AddOnFly.Show(text, ""))
            {
                // Reloads before looking up the key so the occupation just added through the
                // selector is found. The result is null when the selector returns false or no
                // entry has that name.
                Refresh();
                var occupation = FindByName<Occupation>(AddOnFly.Key());
                if (occupation != null) return occupation.Id;
            }
            return null;
        }

        public Occupation FindById(int? id) { return (Occupation)this.FindById<Occupation>(id); }

        public Occupation FindByName(string name) { return (Occupation)this.FindByName<Occupation>(name); }

        public Occupation FindByItem(Occupation t) { return (Occupation)this.FindByItem<Occupation>(t); }
        #endregion

        #region FILTERING

        public override string AvailableFilterTypes() { return "Status:Active,Inactive;"; }

        public override string AvailableTextFilterTypes() { return "Name,Code"; }

        public override DataList Filter(string type, string match)
        {
            var regex = MatchesRegex(match);
            Occupations list = new Occupations(null);
            foreach (Occupation item in List)
            {
                bool matched = false;

                if (type == "Status")
                {
                    if (match == "Active") matched = (item.Status == 0);
                    else if (match == "Inactive") matched = (item.Status != 0);
                    else if (match == "All") matched = true;
                }
                else if (type == "Code")
                {
                    // A null Code or Name is tested as an empty string, so the regex is never
                    // handed null here.
                    matched = regex.IsMatch(item.Code ?? "");
                }
                else if (type == "Name")
                {
                    matched = regex.IsMatch(item.Name ?? "");
                }

                // An item whose ToString text begins with the match text also passes, whatever the
                // filter type. For example, a "Status" filter for "Active" also keeps an inactive
                // entry whose text starts with "Active".
                if (!matched) matched = item.ToString().StartsWith(match);

                if (matched)
                {
                    list.List.Add(item);
                    list.IdHash.Add(item.Id, item);
                }
            }

            return list;
        }

        public override string[] ColumnNames(int columnMode) { return new string[] { "Code", "Name" }; }

        public override int[] ColumnWidths(int columnMode) { return new int[] { 160, 240 }; }

        #endregion
    }

    /// <summary>
    /// Its static All and its Load hide those of Occupations. This class therefore keeps its own
    /// cached instance, separate from Occupations.All.
    /// </summary>
    public class OccupationsCoded : Occupations
    {
        #region STATIC

        static OccupationsCoded _all = null;
        public new static OccupationsCoded All
        {
            get
            {
                if (_all == null)
                {
                    _all = new OccupationsCoded(null);
                    _all.Load();
                }
                else if (_all.Expired)
                {
                    _all.Load();
                }

                return _all;
            }
        }

        #endregion

        #region CONSTRUCTORS

        public OccupationsCoded(DataItem owner) : base(owner) { }

        #endregion

        public override void Refresh()
        {
            // The full list is reloaded from the database first, because this list is rebuilt from
            // it rather than queried.
            Occupations.All.Refresh();

            Load();
        }

        /// <summary>
        /// Hides rather than overrides the base Load. A call through an Occupations-typed reference
        /// runs the database query, not this rebuild.
        /// </summary>
        public new void Load()
        {
            LastLoaded = DateTime.Now;

            DoBeginUpdate();

            // Emptied first, because every entry is copied in again on each load.
            Clear();
            
            // Reading Occupations.All may reload that list if it has expired. Entries are kept in
            // that list's order with no further sort. Example: occupations coded "A1", "" and null
            // leave only the "A1" entry.
            foreach (Occupation occupation in Occupations.All)
            {
                if (!String.IsNullOrEmpty(occupation.Code))
                {
                    List.Add(occupation);
                    IdHash.Add(occupation.Id, occupation);
                }
            }

            DoEndUpdate();
        }
    }

    public class Occupation : DataItem
    {
        #region ATTRIBUTES
        
        private string _code = null;
        public string Code { get { return _code; } set { if (value != _code) { _code = value; } } }
        public override string[] ToStringArray(int columnMode) { return new string[] { _code, _name }; }
        #endregion
    }


}
