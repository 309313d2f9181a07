/*
 * Keeps a cached, sorted list of named entries read from the r_acclook rows whose type is 'CG',
 * and gives filtered copies of it for display in a single Name column. The static All property
 * builds the shared list on first use and calls Load again whenever the base class reports it
 * expired. Load merges rows into existing items by id. Filter returns a new unowned list that
 * holds the same item objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lanvevel;
using quariria.model;
using System.Text.RegularExpressions;

namespace quariria.setup
{
    public class FamilyMemberTypes : DataList
    {
        public FamilyMemberTypes(DataItem owner)
            : base(owner)
        {
        }

        /// <summary>
        /// The shared instance behind All; it stays null until All is first read.
        /// </summary>
        private static FamilyMemberTypes _all = null;
        public static FamilyMemberTypes All
        {
            get
            {
                if (_all == null)
                {
                    _all = new FamilyMemberTypes(null);
                    _all.Load();
                }
                else if (_all.Expired)
                {
                    _all.Load();
                }
                return _all;
            }
        }

        public override void Refresh()
        {
            base.Refresh();
            Load();
        }

        public void Load()
        {
            // The time is stamped before the query runs, so LastLoaded records when the load
            // began, not when it finished.
            LastLoaded = DateTime.Now;

            DoBeginUpdate();

            DatabaseExtensions.with("select * from dbo.r_acclook where [type] = 'CG'", "", r =>
            {
                // Rows are matched to existing items by id, so a reload updates the same objects
                // in place. Only ids not yet in the list create new items.
                var item = FindById(DatabaseExtensions.to<int>("acclookid", r));
                if (item == null)
                {
                    item = Add(DatabaseExtensions.to<int>("acclookid", r), DatabaseExtensions.to<string>("name", r));
                }
                item.Name = DatabaseExtensions.to<string>("name", r);
                // Every loaded row gets Status 0, which Filter treats as Active. Dirty is cleared
                // because the item now matches the table.
                item.Status = 0;
                item.Dirty = false;
            });

            Sort();
            SelectedIndex = 0;

            DoEndUpdate();
        }

        public FamilyMemberType Add(int? id, string name)
        {
            return base.Add<FamilyMemberType>(id, name);
        }

        /// <summary>
        /// Hides the base FindById so that callers get a typed FamilyMemberType without casting.
        /// </summary>
        public new FamilyMemberType FindById(int? id)
        {
            return (FamilyMemberType)base.FindById<FamilyMemberType>(id);
        }

        public new FamilyMemberType FindByName(string name)
        {
            return (FamilyMemberType)base.FindByName<FamilyMemberType>(name);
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
        /// A Status filter compares Status with 0, and "All" passes everything. A Name filter tests
        /// the regex from MatchesRegex, and any other type yields an empty list. The result shares
        /// the item objects with this list rather than copying them.
        /// </summary>
        public override DataList Filter(string type, string match)
        {
            Regex re = MatchesRegex(match);

            FamilyMemberTypes result = new FamilyMemberTypes(null);
            foreach (FamilyMemberType s in List)
            {
                bool ok = false;
                if (type == "Status")
                {
                    if (match == "Active")
                        ok = s.Status == 0;
                    else if (match == "Inactive")
                        ok = s.Status != 0;
                    else if (match == "All")
                        ok = true;
                }
                else if (type == "Name")
                {
                    ok = re.IsMatch(((FamilyMemberType)s).Name);
                }

                if (ok == true)
                {
                    result.List.Add(s);
                    result.IdHash.Add(s.Id, s);
                }
            }
            return result;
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

    public class FamilyMemberType : DataItem
    {
    }
}
