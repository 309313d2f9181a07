/*
 * Keeps item charge categories read from the item category table in a shared list that reloads
 * itself once it expires. Load reuses or adds one ChargeCategory per row, copies its name and
 * status, clears Dirty, and then sorts and selects the first entry. ShowAddOnFly lets a user add a
 * category on the fly, then reloads and returns the new entry's id. Filter builds a separate list
 * by status or by a name pattern.
 */
using System;
using System.Collections.Generic;
using quariria.model;
using quariria.setup;
using System.Data.SqlClient;
using System.Linq;
using static quariria.viewinterfaces.Statics;
using lanvevel;

namespace quariria.fin
{
    public class ChargeCategories : DataList
    {
        private static ChargeCategories _all;

        /// <summary>
        /// Unlike a plain lazy load, this getter also reloads an existing instance whenever it
        /// reports Expired, so callers get fresh data after expiry.
        /// </summary>
        public static ChargeCategories All
        {
            get
            {
                if (_all == null)
                {
                    _all = new ChargeCategories(null);
                    _all.Load();
                }
                else if (_all.Expired)
                {
                    _all.Load();
                }

                return _all;
            }
        }

        public ChargeCategories(DataItem owner)
            :base(owner)
        {
            // Gets the add-on-the-fly handler registered under "chargecategory"; ShowAddOnFly
            // depends on it being set here.
            this.AddOnFly = AddOnFlySelector.Get("chargecategory");
        }

        public override void Refresh()
        {
            base.Refresh();

            Load();
        }

        public void Load()
        {
            this.LastLoaded = DateTime.Now;
            this.DoBeginUpdate();
            this.Clear();

            lanvevel.DatabaseExtensions.with(@"select * from dbo.u_itemcat", "", r =>
            {
                // Matching by id lets a reload update entries that are already present. A null
                // name becomes an empty string both when adding and when updating.
                var fg = this.FindById(lanvevel.DatabaseExtensions.to<int>("itemcatid", r));
                if (fg == null)
                {
                    fg = this.Add(lanvevel.DatabaseExtensions.to<int>("itemcatid", r), lanvevel.DatabaseExtensions.to<string>("name", r) ?? "");
                }

                fg.Name = lanvevel.DatabaseExtensions.to<string>("name", r) ?? "";
                fg.Status = lanvevel.DatabaseExtensions.to<byte>("status", r);
                fg.Dirty = false;
            });

            this.Sort();
            // Set after Sort, so the first item in sorted order is selected; this runs even when
            // no rows were read.
            this.SelectedIndex = 0;
            this.DoEndUpdate();
        }

        public ChargeCategory Add(int? id, string name)
        {
            return this.Add<ChargeCategory>(id, name);
        }

        /// <summary>
        /// Returns null when the dialog is not confirmed, or when no category carries the name the
        /// dialog reports as its key after the reload. The lookup is by name, so two categories
        /// with the same name resolve to whichever one FindByName returns.
        /// </summary>
        public override int? ShowAddOnFly(string text)
        {
            if (this.AddOnFly.Show(text, ""))
            {
                this.Refresh();

                ChargeCategory cand = (ChargeCategory)this.FindByName(this.AddOnFly.Key());

                if (cand != null)
                    return cand.Id;
            }

            return null;
        }

        public ChargeCategory FindById(int? id)
        {
            return this.FindById<ChargeCategory>(id);
        }

        public ChargeCategory FindByName(string name)
        {
            return this.FindByName<ChargeCategory>(name);
        }

        public override string AvailableFilterTypes()
        {
            return "Status:Active,Inactive;";
        }

        public override string AvailableTextFilterTypes()
        {
            return "Name";
        }

        /// <summary>
        /// Status "Active" keeps categories with Status 0, and "Inactive" keeps the rest. A Name
        /// filter tests the regex built from match. There is no prefix fallback here, so an unknown
        /// type or match returns an empty list. The result has no owner and shares the same
        /// category objects.
        /// </summary>
        public override DataList Filter(string type, string match)
        {
            var regex = this.MatchesRegex(match);

            ChargeCategories cands = new ChargeCategories(null);

            foreach (ChargeCategory cand in this.List)
            {
                bool include = false;

                if (type == "Status")
                {
                    if (match == "Active")
                        include = cand.Status == 0;
                    else if (match == "Inactive")
                        include = cand.Status != 0;
                }

                else if (type == "Name")
                {
                    include = regex.IsMatch(cand.Name);
                }

                if (include)
                {
                    cands.List.Add(cand);
                    cands.IdHash.Add(cand.Id, cand);
                }
            }

            return cands;
        }

        public override string[] ColumnNames(int columnMode)
        {
            return new string[] { "Name" };
        }

        public override int[] ColumnWidths(int columnMode)
        {
            return new int[] { 400 };
        }
    }

    /// <summary>
    /// Declares no members of its own; Load and Filter use only the Name, Status, Id and Dirty that
    /// it inherits.
    /// </summary>
    public class ChargeCategory : DataItem
    {
    }
}
