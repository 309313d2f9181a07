/*
 * Keeps a cached, filterable list of charge items, narrowed to those with Status 0 and Type 1,
 * copied from ChargeItems.All. The shared instance from All is built on first use and is reloaded
 * once it reports Expired. Filter builds detached result lists that are never loaded themselves.
 */
using System;

using System.Collections.Generic;
using System.Text.RegularExpressions;
using quariria.model;
using lanvevel;

namespace quariria.fin
{
    public class ACCServiceChargeItems : DataList
    {
        private static ACCServiceChargeItems _all;

        public static ACCServiceChargeItems All
        {
            get
            {
                // The first access creates and loads the list; later accesses reload it only when
                // Expired is set, and otherwise return the cached items as they are.
                if (_all == null) { _all = new ACCServiceChargeItems(null); _all.Load(); }
                else if (_all.Expired) { _all.Load(); }
                return _all;
            }
        }

        public ACCServiceChargeItems(DataItem owner) : base(owner)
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
            // Clear runs inside the begin/end update pair, so every load rebuilds the list from
            // scratch rather than merging into it.
            Clear();
            foreach (ChargeItem i in ChargeItems.All)
            {
                // Only items with Status 0 and Type 1 are kept, so an item that changes either
                // value drops out at the next load.
                if ((i.Status == 0) && (i.Type == 1))
                {
                    List.Add(i);
                    IdHash.Add(i.Id, i);
                }
            }
            DoEndUpdate();
        }

        public ChargeItem FindById(int? id)
        {
            return this.FindById<ChargeItem>(id);
        }

        public override string AvailableFilterTypes()
        {
            return "Status:Active,Inactive;";
        }

        public override string AvailableTextFilterTypes()
        {
            return "ShortCode,Name";
        }

        public override DataList Filter(string type, string match)
        {
            Regex r = MatchesRegex(match);
            ACCServiceChargeItems results = new ACCServiceChargeItems(null);
            foreach (ChargeItem i in this.List)
            {
                bool add = false;
                if (type == "Status")
                {
                    // Because Load keeps only Status 0 items, on a list it has filled Active keeps
                    // every item and Inactive keeps none.
                    if (match == "Active") { add = (i.Status == 0); }
                    else if (match == "Inactive") { add = (i.Status != 0); }
                }
                else if (type == "ShortCode")
                {
                    add = r.IsMatch(i.Code);
                }
                else if (type == "Name")
                {
                    // Name is a case-insensitive substring test on match itself, whereas ShortCode
                    // tests the regex built from match.
                    add = i.Name.ToUpper().Contains(match.ToUpper());
                }
                if (add) { results.List.Add(i); results.IdHash.Add(i.Id, i); }
            }
            return results;
        }

        public override string[] ColumnNames(int columnMode)
        {
            return (new string[] { "Name", "ShortCode", "Charges" });
        }

        public override int[] ColumnWidths(int columnMode)
        {
            // Widths pair with ColumnNames by position, and columnMode is ignored in both methods.
            return (new int[] { 400, 150, 150 });
        }


    }
}
