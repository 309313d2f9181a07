/*
 * Keeps one shared, cached list of HL7 living-arrangement reference entries, each with a code and
 * a name, read from r_hl7livingarrangement. The static All property builds and loads the list on
 * first read, and reloads that same instance once it reports Expired. Load merges rows into
 * existing entries by id. Filter builds a separate list that holds the same item objects, not
 * copies. The grid shows Code then Name, matching the order ToStringArray returns.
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
    public class LivingArrangementsHL7 : DataList
    {
        #region STATIC

        static LivingArrangementsHL7 _all = null;
        /// <summary>
        /// Hides the base All. The cache is created with no owner and loaded once. Later reads
        /// reload the same instance only after Expired becomes true, so every caller keeps sharing
        /// one object.
        /// </summary>
        public new static LivingArrangementsHL7 All
        {
            get
            {
                if (_all == null)
                {
                    _all = new LivingArrangementsHL7(null);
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

        public LivingArrangementsHL7(DataItem owner) : base(owner) { }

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

            "select [hl7livingarrangementid], [name], [code] from dbo.r_hl7livingarrangement".with("", delegate (IDataReader r)
            {
                // An entry with the same id is reused and overwritten, so a reload keeps the
                // objects other code already holds. Only ids not yet present are added, named from
                // the row.
                LivingArrangementHL7 item = FindById(r.to<int>("hl7livingarrangementid"));
                if (item == null) item = Add(r.to<int>("hl7livingarrangementid"), r.to<string>("name"));
                item.Name = r.to<string>("name");
                item.Code = r.to<string>("code");
                // Marked clean after its fields are copied from the row, so loading alone leaves
                // no entry flagged as edited.
                item.Dirty = false;
            });

            Sort();

            // Runs after Sort, so the selection starts on the first entry in sorted order.
            SelectedIndex = 0;

            DoEndUpdate();
        }

        #region FINDINGS

        public LivingArrangementHL7 Add(int? id, string name) { return (LivingArrangementHL7)this.Add<LivingArrangementHL7>(id, name); }

        public LivingArrangementHL7 FindById(int? id) { return (LivingArrangementHL7)this.FindById<LivingArrangementHL7>(id); }

        public LivingArrangementHL7 FindByName(string name) { return (LivingArrangementHL7)this.FindByName<LivingArrangementHL7>(name); }

        public LivingArrangementHL7 FindByItem(LivingArrangementHL7 t) { return (LivingArrangementHL7)this.FindByItem<LivingArrangementHL7>(t); }

        #endregion

        #region FILTERING

        public override string AvailableFilterTypes() { return "Status:Active,Inactive;"; }

        public override string AvailableTextFilterTypes() { return "Name,Code"; }

        public override DataList Filter(string type, string match)
        {
            var regex = MatchesRegex(match);
            LivingArrangementsHL7 list = new LivingArrangementsHL7(null);
            foreach (LivingArrangementHL7 item in List)
            {
                bool matched = false;

                if (type == "Status")
                {
                    // Status 0 counts as active and any other value as inactive. "All" passes
                    // every item, and any other match text under Status passes none at this step.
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

                // Fallback for every filter type: an item whose ToString text begins with the
                // match text is kept even when the test above failed. For example, a "Code" filter
                // for "Own" keeps an entry whose code does not match but whose text starts with
                // "Own".
                if (!matched) matched = item.ToString().StartsWith(match);

                if (matched)
                {
                    list.List.Add(item);
                    list.IdHash.Add(item.Id, item);
                }
            }
            return list;
        }
        #endregion

        public override string[] ColumnNames(int columnMode) { return new string[] { "Code", "Name" }; }

        public override int[] ColumnWidths(int columnMode) { return new int[] { 160, 240 }; }

       
        /// <summary>
        /// The list offers no button for creating new entries.
        /// </summary>
        public override bool DisplayNewButton() { return false; }


    }
    public class LivingArrangementHL7 : DataItem
    {
        #region ATTRIBUTES

        private string _code = null;
        public string Code { get { return _code; } set { if (value != _code) { _code = value; } } }
        public override string[] ToStringArray(int columnMode) { return new string[] { _code, _name }; }
        #endregion
    }

}
