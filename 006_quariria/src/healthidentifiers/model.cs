/*
 * Loads provider types from the r_hiprovidertype table into a shared cached list. The list offers
 * lookup by id, name and code, filtering, and the grid columns used to show the items. All creates
 * and loads the list on first use and reloads it when Expired. Load merges rows by id rather than
 * rebuilding the list. HIProviderType supplies each item's code and its text forms for display.
 */
using System;

using System.Collections.Generic;
using System.Text.RegularExpressions;
using quariria.model;
using lanvevel;
using System.Linq;

namespace quariria.healthidentifiers
{
    public class HIProviderTypeList : DataList
    {
        private static HIProviderTypeList _all;

        public static HIProviderTypeList All
        {
            get
            {
                if (_all == null)
                {
                    _all = new HIProviderTypeList(null);
                    _all.Load();
                }
                else if (_all.Expired)
                {
                    _all.Load();
                }

                return _all;
            }
        }

        public HIProviderTypeList(DataItem owner) : base(owner)
        {
        }

        public void Load()
        {
            LastLoaded = DateTime.Now;
            DoBeginUpdate();
            // Each row is matched to an existing item by hiprovidertypeid. A new item is created
            // with its description only when none exists, and code and status are overwritten
            // either way. The list is not cleared first, so items whose rows are gone stay in it.
            DatabaseExtensions.with("select * from [dbo].[r_hiprovidertype]", "", r => {
                    HIProviderType o = FindById(DatabaseExtensions.to<int?>("hiprovidertypeid", r));
                    if (o == null) { o = Add(DatabaseExtensions.to<int>("hiprovidertypeid", r), DatabaseExtensions.to<string>("description", r)); }
                    o.ProviderTypeCode = DatabaseExtensions.to<string>("providertypecode", r);
                    o.Status = DatabaseExtensions.to<byte>("status", r);
                }
            );
            DoEndUpdate();
        }



        public HIProviderType FindById(int? id)
        {
            return this.FindById<HIProviderType>(id);
        }

        public HIProviderType FindByName(string name)
        {
            return this.FindByName<HIProviderType>(name);
        }
        public HIProviderType FindByCode(string code)
        {
            // Returns the first item whose code equals code exactly, with case counting, or null
            // when none does.
            return (HIProviderType)_list.Find(item => ((HIProviderType)item).ProviderTypeCode == code);
        }

        public HIProviderType Add(int? id, string name)
        {
            return this.Add<HIProviderType>(id, name);
        }

        public override string AvailableFilterTypes()
        {
            return "Status:Active;";
        }

        public override string AvailableTextFilterTypes()
        {
            return "Description,Code";
        }

        public override DataList Filter(string type, string match)
        {
            Regex r = MatchesRegex(match);
            HIProviderTypeList results = new HIProviderTypeList(null);
            foreach (HIProviderType i in this.List)
            {
                bool add = false;
                if (type == "Status")
                {
                    // Only Active is recognised, so any other Status value selects nothing.
                    if (match == "Active") { add = (i.Status == 0); }
                }
                else if (type == "Code")
                {
                    // Code and Description both test the regex built from match.
                    add = r.IsMatch(i.ProviderTypeCode);
                }
                else if (type == "Description")
                {
                    add = r.IsMatch(i.Name);
                }
                // Results are added to List only, not to IdHash.
                if (add) { results.List.Add(i); }
            }
            return results;
        }

        public override string[] ColumnNames(int columnMode)
        {
            return new string[] { "Code", "Description" };
        }

        public override int[] ColumnWidths(int columnMode)
        {
            return new int[] { 100, 300 };
        }

    }

    public class HIProviderType : DataItem
    {

        public string ProviderTypeCode
        {
            // Stored as given; the field starts as an empty string, so an unset code reads as
            // empty.
            set { if (value != _providerTypeCode) _providerTypeCode = value; }
            get { return _providerTypeCode; }
        }

        private string _providerTypeCode = "";

 
        public override string ToString()
        {
            // With code GP and name General this gives GP: General.
            return _providerTypeCode + ": " + _name;
        }

        public override string[] ToStringArray(int columnMode)
        {
            return new string[] { _providerTypeCode, _name };
        }

    }
}
