/*
 * Keeps the static, cached list of provider specialties read from dbo.r_hiproviderspecialty, the
 * source for HIProviderSpecialtyForHIProviderTypeList and for specialty lookups made while
 * specialisations load. Each row is merged by id, with its code, provider type and status
 * overwritten; the provider type is resolved through HIProviderTypeList.All. All loads the list on
 * first use and reloads the same instance when Expired, and Refresh also reloads it after the base
 * refresh. Lookups and Filter then work on the items in memory.
 */
using System;
using System.Text.RegularExpressions;
using quariria.model;
using quariria.setup;

using lanvevel;

namespace quariria.healthidentifiers {
    public class HIProviderSpecialtyList : DataList {
        #region static
        /* STATIC */
        private static HIProviderSpecialtyList _all = null;
        // ---------------------------------------------------------------
        public static HIProviderSpecialtyList All {
            get {
                // The instance is created once and never replaced; only its contents are reloaded.
                if (_all == null) {
                    _all = new HIProviderSpecialtyList(null);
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
        public HIProviderSpecialtyList(DataItem owner) : base(owner) { }
                
        // ---------------------------------------------------------------
        public override void Refresh() {
            // Base refresh first, then a database reload that merges into the existing items.
            base.Refresh();
            this.Load();
        }
        
        // ---------------------------------------------------------------
        public void Load() {
            this.LastLoaded = DateTime.Now;
            this.DoBeginUpdate();
            // Rows are merged without clearing, so an id already present is updated and a new id
            // is added; the description is used only when the item is first added.
            DatabaseExtensions.@with("select * from [dbo].[r_hiproviderspecialty]", "", row => {
                // The lookup reads the id as a nullable int, while Add receives the plain int
                // conversion of the same column.
                HIProviderSpecialty hps = this.FindById(DatabaseExtensions.to<int?>("hiproviderspecialtyid", row));
                if (hps == null) {
                    hps = this.Add(DatabaseExtensions.to<int>("hiproviderspecialtyid", row), DatabaseExtensions.to<string>("description", row));
                }
                hps.ProviderSpecialtyCode			= DatabaseExtensions.to<string>("providerspecialtycode", row);
                // Resolved against HIProviderTypeList.All, which is loaded on first access, so
                // provider types must be readable before specialties can point at them.
                hps.HIProviderType					= HIProviderTypeList.All.FindById(DatabaseExtensions.to<int?>("fk_hiprovidertype_hiprovidertypeid", row));
                hps.Status			                = DatabaseExtensions.to<byte>("status", row);
            });
            this.DoEndUpdate();
        }

        // ---------------------------------------------------------------
        public HIProviderSpecialty FindById(int? id) {
            return this.FindById<HIProviderSpecialty>(id);
        }

        // ---------------------------------------------------------------
        public HIProviderSpecialty FindByName(string name) {
            return this.FindByName<HIProviderSpecialty>(name);
        }

        // ---------------------------------------------------------------
        public HIProviderSpecialty FindByCode(string code) {
            // Returns the first specialty whose code is exactly equal (ordinal, case-sensitive),
            // or null.
            return (HIProviderSpecialty)this._list.Find(delegate(DataItem item) { return ((HIProviderSpecialty)item).ProviderSpecialtyCode == code; });
        }

        // ---------------------------------------------------------------
        public HIProviderSpecialty Add(int? id, string name) {
            return this.Add<HIProviderSpecialty>(id, name);
        }

        // ---------------------------------------------------------------
        public override string AvailableFilterTypes() {
            return @"Status:Active;";
        }
        public override string AvailableTextFilterTypes() {
            return @"Description,Code";
        }
        // ---------------------------------------------------------------
        public override DataList Filter(string type, string match) {
            // Example: Status "Active" keeps specialties with Status 0; Code and Description run
            // the same regex against the code or the name.
            Regex mtch = this.MatchesRegex(match);
            // The result has no owner, shares its item objects with this list, and gets only its
            // List filled.
            HIProviderSpecialtyList all = new HIProviderSpecialtyList(null);
            foreach (HIProviderSpecialty hips in this.List) {
                bool check = false;
                if (type == "Status") {
                    if (match == "Active") {
                        check = hips.Status == (byte)0;
                    }
                }
                else if (type == "Code") {
                    check = mtch.IsMatch(hips.ProviderSpecialtyCode);
                }
                else if (type == "Description") {
                    check = mtch.IsMatch(hips.Name);
                }

                if (check) {
                    all.List.Add(hips);
                }
            }
            return all;
        }

        // ---------------------------------------------------------------
        public override string[] ColumnNames(int columnMode) {
            // Matches the order of HIProviderSpecialty.ToStringArray.
            return new string[] { "Code", "Description" };
        }

        // ---------------------------------------------------------------
        public override int[] ColumnWidths(int columnMode) {
            return new int[] { 100, 300 };
        }
        #endregion
    }
}  
