/*
 * Provides one shared, cached list of place-of-death reference entries, each with a code and a
 * name, loaded from r_placeofdeath. All builds the instance with no owner on first access and
 * calls Load again when Expired is true. Load merges rows into existing entries by id. Filter
 * returns a new list holding the matching item objects. The grid columns Code and Name follow the
 * order of ToStringArray, and no new-entry button is shown.
 */
using quariria.model;
using lanvevel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;

namespace quariria.setup
{
    public class PlacesOfDeath : DataList
    {
        #region STATIC

        static PlacesOfDeath _all = null;
        /// <summary>
        /// Hides the base All so callers get this typed, shared list. It is created only once and
        /// afterwards reloaded in place.
        /// </summary>
        public new static PlacesOfDeath All
        {
            get
            {
                if (_all == null)
                {
                    _all = new PlacesOfDeath(null);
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

        public PlacesOfDeath(DataItem owner) : base(owner) { }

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

            "select [placeofdeathid], [name], [code] from dbo.r_placeofdeath".with("", delegate (IDataReader r)
            {
                // The placeofdeathid is looked up first. A new entry is added only when no entry
                // has that id, so repeated loads reuse the same objects.
                PlaceOfDeath item = FindById(r.to<int>("placeofdeathid"));
                if (item == null) item = Add(r.to<int>("placeofdeathid"), r.to<string>("name"));
                item.Name = r.to<string>("name");
                item.Code = r.to<string>("code");
                // Reset after copying code and name, so a loaded entry starts out unedited.
                item.Dirty = false;
            });

            Sort();

            // Sorting comes first, so index 0 is the first entry in sorted order.
            SelectedIndex = 0;

            DoEndUpdate();
        }

        #region FINDINGS

        public PlaceOfDeath Add(int? id, string name) { return (PlaceOfDeath)this.Add<PlaceOfDeath>(id, name); }

        public PlaceOfDeath FindById(int? id) { return (PlaceOfDeath)this.FindById<PlaceOfDeath>(id); }

        public PlaceOfDeath FindByName(string name) { return (PlaceOfDeath)this.FindByName<PlaceOfDeath>(name); }

        public PlaceOfDeath FindByItem(PlaceOfDeath t) { return (PlaceOfDeath)this.FindByItem<PlaceOfDeath>(t); }

        #endregion

        #region FILTERING

        public override string AvailableFilterTypes() { return "Status:Active,Inactive;"; }

        public override string AvailableTextFilterTypes() { return "Name,Code"; }

        public override DataList Filter(string type, string match)
        {
            var regex = MatchesRegex(match);
            PlacesOfDeath list = new PlacesOfDeath(null);
            foreach (PlaceOfDeath item in List)
            {
                bool matched = false;

                if (type == "Status")
                {
                    // Active means Status equals 0 and inactive means any other value. This Load
                    // sets no Status, so entries keep whatever Status they already hold.
                    if (match == "Active") matched = (item.Status == 0);
                    else if (match == "Inactive") matched = (item.Status != 0);
                    else if (match == "All") matched = true;
                }
                else if (type == "Code")
                {
                    matched = regex.IsMatch(item.Code);
                }
                else if (type == "Name")
                {
                    matched = regex.IsMatch(item.Name);
                }

                // After the type-specific test fails, an item still qualifies when its ToString
                // output starts with the match text, for any filter type.
                if (!matched) matched = item.ToString().StartsWith(match);

                if (matched)
                {
                    list.List.Add(item);
                    // The filtered list receives the same item objects and id entries, so edits
                    // made through it change the cached entries too.
                    list.IdHash.Add(item.Id, item);
                }
            }
            return list;
        }
        #endregion

        public override string[] ColumnNames(int columnMode) { return new string[] { "Code", "Name" }; }

        public override int[] ColumnWidths(int columnMode) { return new int[] { 160, 240 }; }

       
        public override bool DisplayNewButton() { return false; }


    }
    public class PlaceOfDeath : DataItem
    {
        #region ATTRIBUTES

        private string _code = null;
        public string Code { get { return _code; } set { if (value != _code) { _code = value; } } }
        /// <summary>
        /// Values are code first, then name, matching ColumnNames and ColumnWidths.
        /// </summary>
        public override string[] ToStringArray(int columnMode) { return new string[] { _code, _name }; }
        #endregion
    }


}
