/*
 * Presents the provider specialties that belong to one chosen provider type, or all of them when
 * no type is set, taken from HIProviderSpecialtyList.All. A single static instance backs All.
 * SetHIProviderType replaces it with a list bound to the given type and loads it, so every later
 * caller of All sees that subset. Load clears the list and copies the matching specialty objects
 * from the full list, which loads from the database on first use. Refresh and expiry reload with
 * the same type, held on the instance.
 */
using System;
using System.Text.RegularExpressions;
using quariria.model;
using quariria.setup;

using lanvevel;

namespace quariria.healthidentifiers {
    public class HIProviderSpecialtyForHIProviderTypeList : DataList {
        #region static
        /* STATIC */
        private static HIProviderSpecialtyForHIProviderTypeList _all = null;
        /// <summary>
        /// Instance field in the static region; null means every specialty is kept.
        /// </summary>
        private HIProviderType _hiProviderType = null;
        // ---------------------------------------------------------------
        public static void SetHIProviderType(HIProviderType hiProviderType) {
            // A new object replaces the shared one, so references taken from All before this call
            // keep the old list.
            _all = new HIProviderSpecialtyForHIProviderTypeList(null, hiProviderType);
            _all.Load();
        }
        // ---------------------------------------------------------------
        public static HIProviderSpecialtyForHIProviderTypeList All {
            get {
                if (_all == null) {
                    // The default list used before any SetHIProviderType call holds every
                    // specialty.
                    _all = new HIProviderSpecialtyForHIProviderTypeList(null, null);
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
        public HIProviderSpecialtyForHIProviderTypeList(DataItem owner, HIProviderType hiProviderType) : base(owner) { this._hiProviderType = hiProviderType; }
        
        // ---------------------------------------------------------------
        public override void Refresh() {
            // Base refresh first, then the rebuild from the full specialty list.
            base.Refresh();
            this.Load();
        }
        
        // ---------------------------------------------------------------
        public void Load() {
            this.LastLoaded = DateTime.Now;
            this.DoBeginUpdate();
            // Cleared so the list holds only what matches this time.
            this.Clear();
            foreach (HIProviderSpecialty hpsp in HIProviderSpecialtyList.All) {
                // Matched on Id, with specialties lacking a type excluded once a type is set.
                // Example: with type Id 5 set, a specialty with type Id 5 is kept, while one with
                // type Id 6 or no type is dropped.
                if ((this._hiProviderType == null) || (hpsp.HIProviderType != null && hpsp.HIProviderType.Id == this._hiProviderType.Id)) {
                    this.List.Add(hpsp);
                    // Items are shared with HIProviderSpecialtyList.All, and IdHash is filled in
                    // step with List.
                    this.IdHash.Add(hpsp.Id, hpsp);
                }
            }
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
            Regex mtch = this.MatchesRegex(match);
            // The result keeps this list's provider type but is not loaded; only the passing items
            // go into its List.
            HIProviderSpecialtyForHIProviderTypeList all = new HIProviderSpecialtyForHIProviderTypeList(null, this._hiProviderType);
            foreach (HIProviderSpecialty hips in this.List) {
                bool check = false;
                if (type == "Status") {
                    if (match == "Active") {
                        // Status 0 is active; any other value fails the test.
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
            return new string[] { "Code", "Description" };
        }

        // ---------------------------------------------------------------
        public override int[] ColumnWidths(int columnMode) {
            return new int[] { 100, 300 };
        }
        #endregion
    }
}
