/*
 * Keeps a cached list of languages read from r_language, each with a code and a name, and gives
 * filtered copies shown in Code and Name columns. All creates the shared list on first use and
 * reloads it whenever the base class reports it expired. Load merges rows into existing items by
 * id, and the list hides the New button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lanvevel;
using quariria.model;
using System.Text.RegularExpressions;

namespace quariria.setup
{
    public class LanguagesPrimary : DataList
    {
        public LanguagesPrimary(DataItem owner)
            : base(owner)
        {
        }

        private static LanguagesPrimary _all = null;
        public static LanguagesPrimary All
        {
            get
            {
                if (_all == null)
                {
                    _all = new LanguagesPrimary(null);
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
            // LastLoaded is set before the query, so it records when the load began.
            LastLoaded = DateTime.Now;

            DoBeginUpdate();

            DatabaseExtensions.with("select [languageid], [name], [code] from dbo.r_language", "", r =>
            {
                // Matching by languageid updates existing items in place. Status is not assigned
                // here, so each item keeps whatever Status it already has.
                var item = FindById(DatabaseExtensions.to<int>("languageid", r));
                if (item == null)
                {
                    item = Add(DatabaseExtensions.to<int>("languageid", r), DatabaseExtensions.to<string>("name", r));
                }
                item.Name = DatabaseExtensions.to<string>("name", r);
                item.Code = DatabaseExtensions.to<string>("code", r);
                item.Dirty = false;
            });

            Sort();
            SelectedIndex = 0;

            DoEndUpdate();
        }

        public LanguagePrimary Add(int? id, string name)
        {
            return base.Add<LanguagePrimary>(id, name);
        }

        public new LanguagePrimary FindById(int? id)
        {
            return (LanguagePrimary)base.FindById<LanguagePrimary>(id);
        }

        public new LanguagePrimary FindByName(string name)
        {
            return (LanguagePrimary)base.FindByName<LanguagePrimary>(name);
        }

        public LanguagePrimary FindByItem(LanguagePrimary t)
        {
            return (LanguagePrimary)base.FindByItem<LanguagePrimary>(t);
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
        /// Status, Code and Name are tested as in the other lookups. Any item that fails its test
        /// is still included when its ToString text starts with match, compared case-sensitively.
        /// So a Status filter of "Active" also lets through an item whose text begins with
        /// "Active".
        /// </summary>
        public override DataList Filter(string type, string match)
        {
            Regex re = MatchesRegex(match);

            LanguagesPrimary result = new LanguagesPrimary(null);
            foreach (LanguagePrimary s in List)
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
                else if (type == "Code")
                {
                    ok = re.IsMatch(s.Code);
                }
                else if (type == "Name")
                {
                    ok = re.IsMatch(s.Name);
                }

                if (!ok)
                {
                    ok = s.ToString().StartsWith(match);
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
            return new string[] { "Code", "Name" };
        }

        /// <summary>
        /// The widths pair with ColumnNames by index: 160 for Code and 240 for Name, 400 in all.
        /// </summary>
        public override int[] ColumnWidths(int columnMode)
        {
            return new int[] { 160, 240 };
        }

        public override bool DisplayNewButton()
        {
            return false;
        }
    }


    /// <summary>
    /// Adds a Code to the base item. ToStringArray returns the code and then the name, in the same
    /// order as the list's ColumnNames, so each value lands under its header.
    /// </summary>
    public class LanguagePrimary : DataItem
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
            return new string[] { _code, _name };
        }
    }
}
