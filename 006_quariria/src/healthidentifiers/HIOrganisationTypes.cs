/*
 * Keeps a static, cached list of organisation types loaded from dbo.r_orgtype, and offers lookup,
 * filtering and grid column layout for them. The All property builds and loads the list on first
 * use and later reloads the same instance whenever the base class reports it Expired, so a
 * reference taken from All stays current. Load stamps LastLoaded and then merges each row into the
 * list by id, between DoBeginUpdate and DoEndUpdate. Filter returns a new list with no owner that
 * holds the same item objects that pass its test.
 */
using System;
using System.Text.RegularExpressions;
using quariria.model;
using quariria.setup;

using lanvevel;

namespace quariria.healthidentifiers {
    public class HIOrganisationTypes : DataList {
        #region static
        /* STATIC */
        private static HIOrganisationTypes _all = null;
        // ---------------------------------------------------------------
        public static HIOrganisationTypes All {
            // The instance is created only while _all is null; after that it is reloaded in place
            // when Expired and is never replaced.
            get {
                if (_all == null) {
                    _all = new HIOrganisationTypes(null);
                    _all.Load();
                }
                else if (_all.Expired) {
                    _all.Load();
                }
                return _all;
            }
        }
        #endregion

        #region methods
        // ---------------------------------------------------------------
        public HIOrganisationTypes(DataItem owner) : base(owner) {}

        // ---------------------------------------------------------------
        public void Load() {
            this.LastLoaded = DateTime.Now;
            this.DoBeginUpdate();
            // The list is not cleared before the query, so rows are merged: an id already present
            // is updated in place and any other id is added. The description is passed only to
            // Add, so a reload leaves an existing item's name as it was first read.
            DatabaseExtensions.@with("select * from dbo.r_orgtype", "", row => {
                HIOrganisationType ot = this.FindById(DatabaseExtensions.to<int>("orgtypeid", row));
                if (ot == null) {
                    ot = this.Add(DatabaseExtensions.to<int>("orgtypeid", row), DatabaseExtensions.to<string>("description", row));
                }
                // Code and status are overwritten on every load, for new and existing items alike.
                ot.OrgTypeCode		= DatabaseExtensions.to<string>("orgtypecode", row);
                ot.Status			= DatabaseExtensions.to<byte>("status", row);
            });
            this.DoEndUpdate();
        }

        // ---------------------------------------------------------------
        public HIOrganisationType FindById(int? id) {
            return this.FindById<HIOrganisationType>(id);
        }

        // ---------------------------------------------------------------
        public HIOrganisationType FindByName(string name) {
            return this.FindByName<HIOrganisationType>(name);
        }

        // ---------------------------------------------------------------
        public HIOrganisationType FindByCode(string code) {
            // Linear search comparing codes with case-sensitive ordinal string equality; it
            // returns the first item when codes repeat and null when none matches.
            return (HIOrganisationType)this._list.Find(delegate(DataItem item) { return ((HIOrganisationType)item).OrgTypeCode == code; });
        }

        // ---------------------------------------------------------------
        public HIOrganisationType Add(int? id, string name) {
            return this.Add<HIOrganisationType>(id, name);
        }

        // ---------------------------------------------------------------
        public override string AvailableFilterTypes() {
            // Only the "Active" status value is offered, and it is the only Status value that
            // Filter acts on.
            return @"Status:Active;";
        }
        public override string AvailableTextFilterTypes() {
            return @"Description,Code";
        }
        // ---------------------------------------------------------------
        public override DataList Filter(string type, string match) {
            // Status tests ignore the regex, while Code and Description test it against every
            // item. An unknown type, or any Status value other than "Active", leaves check false
            // and so gives an empty result. Example: items with Status 0 and 2 filtered by Status
            // "Active" keep only the first.
            Regex mtch = this.MatchesRegex(match);
            // The result has no owner and shares the item objects; only its List is filled here,
            // not its IdHash.
            HIOrganisationTypes all = new HIOrganisationTypes(null);
            foreach (HIOrganisationType irt in this.List) {
                bool check = false;
                if (type == "Status") {
                    if (match == "Active") {
                        check = irt.Status == (byte)0;
                    }
                }
                else if (type == "Code") {
                    check = mtch.IsMatch(irt.OrgTypeCode);
                }
                else if (type == "Description") {
                    check = mtch.IsMatch(irt.Name);
                }

                if (check) {
                    all.List.Add(irt);
                }
            }
            return all;
        }

        // ---------------------------------------------------------------
        public override string[] ColumnNames(int columnMode) {
            // Column order matches ToStringArray, code first and then name; columnMode is ignored,
            // as it is for the widths.
            return new string[] { "Code", "Description" };
        }

        // ---------------------------------------------------------------
        public override int[] ColumnWidths(int columnMode) {
            return new int[] { 30, 150};
        }
        #endregion
    }
}
