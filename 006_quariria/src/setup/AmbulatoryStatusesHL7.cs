/*
 * Keeps a shared, lazily loaded list of HL7 ambulatory statuses read from
 * dbo.r_hl7ambulatorystatus and exposes it to list views. The static All property builds the list
 * on first use and reloads it whenever it reports Expired. Load updates one AmbulatoryStatusHL7
 * per row by id, then sorts and selects the first entry. Filter builds a fresh, unloaded list that
 * holds the same item objects. The column methods describe the two-column grid that ToStringArray
 * fills.
 */
using lanvevel;
using quariria.model;
using Hl7.Fhir.Model;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace quariria.setup
{
    public class AmbulatoryStatusesHL7 : DataList
    {
        /// <summary>
        /// Process-wide cache behind All; it stays null until the first read.
        /// </summary>
        static AmbulatoryStatusesHL7 _all = null;

        public static AmbulatoryStatusesHL7 All
        {
            get
            {
                if (_all == null)
                {
                    _all = new AmbulatoryStatusesHL7(null);
                    _all.Load();
                }
                else if (_all.Expired)
                {
                    _all.Load();
                }

                return _all;
            }
        }

        public AmbulatoryStatusesHL7(DataItem owner) : base(owner) { }

        public override void Refresh()
        {
            base.Refresh();
            Load();
        }

        /// <summary>
        /// Rows are matched by id, so existing items are updated in place and items whose rows have
        /// left the table are not removed. The query has no status condition, so inactive rows load
        /// too.
        /// </summary>
        public void Load()
        {
            LastLoaded = DateTime.Now;
            DoBeginUpdate();

            lanvevel.DatabaseExtensions.with(
                @"select [hl7ambulatorystatusid], [name], [code] from dbo.r_hl7ambulatorystatus",
                "",
                r =>
                {
                    var item = FindById(r.to<int>("hl7ambulatorystatusid"));
                    if (item == null)
                    {
                        item = Add(r.to<int>("hl7ambulatorystatusid"), r.to<string>("name"));
                    }

                    item.Name = r.to<string>("name");
                    item.Code = r.to<string>("code");
                    // Cleared after the copies so the item counts as matching the database.
                    item.Dirty = false;
                }
            );

            Sort();
            SelectedIndex = 0;
            DoEndUpdate();
        }

        public AmbulatoryStatusHL7 Add(int? id, string name)
        {
            return Add<AmbulatoryStatusHL7>(id, name);
        }

        public AmbulatoryStatusHL7 FindById(int? id)
        {
            return FindById<AmbulatoryStatusHL7>(id);
        }

        public AmbulatoryStatusHL7 FindByName(string name)
        {
            return FindByName<AmbulatoryStatusHL7>(name);
        }

        public AmbulatoryStatusHL7 FindByItem(AmbulatoryStatusHL7 t)
        {
            return FindByItem<AmbulatoryStatusHL7>(t);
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
        /// type picks the test. "Status" takes match Active (Status 0), Inactive (any other status)
        /// or All, while "Code" and "Name" test the regex built from match. Any other type, or an
        /// unknown status value, leaves include false before the prefix check below.
        /// </summary>
        public override DataList Filter(string type, string match)
        {
            Regex r = MatchesRegex(match);
            AmbulatoryStatusesHL7 list = new AmbulatoryStatusesHL7(null);

            foreach (AmbulatoryStatusHL7 item in List)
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
                else if (type == "Code")
                {
                    include = r.IsMatch(item.Code);
                }
                else if (type == "Name")
                {
                    include = r.IsMatch(item.Name);
                }

                if (!include)
                {
                    // Items the chosen test rejected are still kept when their ToString() text
                    // starts with match, so a text prefix always widens the result.
                    include = item.ToString().StartsWith(match);
                }

                if (include)
                {
                    // The new list shares the item objects with this one; nothing is copied.
                    list.List.Add(item);
                    list.IdHash.Add(item.Id, item);
                }
            }

            return list;
        }

        public override string[] ColumnNames(int columnMode)
        {
            return new string[] { "Code", "Name" };
        }

        public override int[] ColumnWidths(int columnMode)
        {
            // Widths pair by index with ColumnNames: Code gets 160 and Name gets 240.
            return new int[] { 160, 240 };
        }

        public override bool DisplayNewButton()
        {
            return false;
        }

    }

    /// <summary>
    /// One status row, with Id and Name from DataItem and Code from the table's code column.
    /// </summary>
    public class AmbulatoryStatusHL7 : DataItem
    {
        private string _code;

        public string Code
        {
            get { return _code; }
            set
            {
                if (value != _code)
                {
                    _code = value;
                }
            }
        }

        public override string[] ToStringArray(int columnMode)
        {
            // Order matches ColumnNames: code first, then name.
            return new string[] { _code, _name };
        }
    }
}
