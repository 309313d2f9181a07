/*
 * Keeps one shared, cached list of marital statuses read from u_marital, each with a name and a
 * status byte. All creates and loads the shared instance on first read, and reloads it once
 * Expired is true. Every instance takes an add-on-the-fly selector keyed "maritalstatus".
 * ShowAddOnFly shows that selector, reloads the list and returns the id of the entry named by the
 * selector's key. Filter copies matching items into a new, unowned list by status or by a name
 * regex.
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
    public class MaritalStatuses : DataList
    {
        #region STATIC

        static MaritalStatuses _all = null;
        public new static MaritalStatuses All
        {
            get
            {
                if (_all == null)
                {
                    _all = new MaritalStatuses(null);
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

        public MaritalStatuses(DataItem owner)
            : base(owner)
        {
            // Set in the constructor, so each list built by Filter also gets its own selector.
            AddOnFly = quariria.viewinterfaces.Statics.AddOnFlySelector.Get("maritalstatus");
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

            "select * from dbo.u_marital".with("", delegate (IDataReader r)
            {
                // Rows are matched to existing entries by maritalid, so a reload updates objects
                // in place instead of adding duplicates.
                MaritalStatus item = FindById(r.to<int>("maritalid"));
                if (item == null) item = Add(r.to<int>("maritalid"), r.to<string>("name"));
                item.Name = r.to<string>("name");
                item.Status = r.to<byte>("status");
                // Cleared last, after name and status are copied, so a freshly loaded entry does
                // not look edited.
                item.Dirty = false;
            });

            Sort();

            SelectedIndex = 0;

            DoEndUpdate();
        }

        #region FINDINGS

        public MaritalStatus Add(int? id, string name) { return (MaritalStatus)this.Add<MaritalStatus>(id, name); }

        public override int? ShowAddOnFly(string text)
        {
            if (AddOnFly.Show(text, ""))
            {
                // The list is reloaded before the lookup so an entry just added through the
                // selector is present. The result is null when the selector returns false or no
                // entry has the key's name.
                Refresh();
                var ms = FindByName<MaritalStatus>(AddOnFly.Key());
                if (ms != null) return ms.Id;
            }
            return null;
        }


        public MaritalStatus FindById(int? id) { return (MaritalStatus)this.FindById<MaritalStatus>(id); }

        public MaritalStatus FindByName(string name) { return (MaritalStatus)this.FindByName<MaritalStatus>(name); }

        #endregion

        #region FILTERING

        public override string AvailableFilterTypes() { return "Status:Active,Inactive;"; }

        public override string AvailableTextFilterTypes() { return "Name"; }

        public override DataList Filter(string type, string match)
        {
            var regex = MatchesRegex(match);

            MaritalStatuses list = new MaritalStatuses(null);

            foreach (MaritalStatus item in List)
            {
                bool matched = false;

                if (type == "Status")
                {
                    // Status 0 is active and any nonzero value is inactive. "All" passes every
                    // item, and any other match text passes none.
                    if (match == "Active") matched = (item.Status == 0);
                    else if (match == "Inactive") matched = (item.Status != 0);
                    else if (match == "All") matched = true;
                }
                else if (type == "Name")
                {
                    matched = regex.IsMatch(item.Name);
                }

                // No fallback match follows. An item passes only through the status or name test
                // above, so an unrecognised type passes nothing.
                if (matched)
                {
                    list.List.Add(item);
                    list.IdHash.Add(item.Id, item);
                }
            }

            return list;
        }

        public override string[] ColumnNames(int columnMode) { return new string[] { "Name" }; }

        public override int[] ColumnWidths(int columnMode) { return new int[] { 400 }; }

        #endregion
    }

    /// <summary>
    /// Adds no members of its own; the id, name and status used by MaritalStatuses come from
    /// DataItem.
    /// </summary>
    public class MaritalStatus : DataItem
    {
    }


}
