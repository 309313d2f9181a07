/*
 * Presents a subset of HIProviderSpecialisationList.All: the specialisations whose provider type
 * matches one chosen type, or all of them when no type is set. A single static instance backs All.
 * SetHIProviderType swaps in a new list bound to that type and loads it, so later callers of All
 * get the subset. Load clears the list and copies the matching items from the full list, which
 * loads from the database on first use. Refresh and expiry reuse the type stored on the instance.
 */
using System;
using System.Text.RegularExpressions;
using quariria.model;
using quariria.setup;

using lanvevel;

namespace quariria.healthidentifiers {
    public class HIProviderSpecialisationForProviderTypeList : DataList {
        #region static
        /* STATIC */
        private static HIProviderSpecialisationForProviderTypeList _all = null;
        /// <summary>
        /// Instance field despite the static region; null keeps every specialisation.
        /// </summary>
        private HIProviderType _hiProviderType = null;
        // ---------------------------------------------------------------
        public static void SetHIProviderType(HIProviderType hiProviderType) {
            // Replaces the shared instance; callers holding the previous list keep the old,
            // unfiltered or differently filtered contents.
            _all = new HIProviderSpecialisationForProviderTypeList(null, hiProviderType);
            _all.Load();
        }
        // ---------------------------------------------------------------
        public static HIProviderSpecialisationForProviderTypeList All {
            get {
                if (_all == null) {
                    // The default instance, used until SetHIProviderType is called, applies no
                    // type filter.
                    _all = new HIProviderSpecialisationForProviderTypeList(null, null);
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
        public HIProviderSpecialisationForProviderTypeList(DataItem owner, HIProviderType hiProviderType) : base(owner) { this._hiProviderType = hiProviderType; }
        
        // ---------------------------------------------------------------
        public override void Refresh() {
            // Base refresh first, then a rebuild from the full list.
            base.Refresh();
            this.Load();
        }
        
        // ---------------------------------------------------------------
        public void Load() {
            this.LastLoaded = DateTime.Now;
            this.DoBeginUpdate();
            // Clearing first means an item whose type changed or disappeared is not kept from the
            // previous load.
            this.Clear();
            // The provider type tested here is the one HIProviderSpecialisationList copied from
            // each specialisation's specialty, so a specialisation with no resolved specialty also
            // has no type.
            foreach (HIProviderSpecialisation hpst in HIProviderSpecialisationList.All) {
                // Compared by Id, and a specialisation without a type is excluded whenever a type
                // is set. Example: with a filter type of Id 3, items whose type Id is 3 are kept,
                // and those with Id 4 or a null type are dropped.
                if ((this._hiProviderType == null) || (hpst.HIProviderType != null && hpst.HIProviderType.Id == this._hiProviderType.Id)) {
                    this.List.Add(hpst);
                    // IdHash is kept in step with List; the items are shared with the full list
                    // rather than copied.
                    this.IdHash.Add(hpst.Id, hpst);
                }
            }
            this.DoEndUpdate();
        }

        // ---------------------------------------------------------------
        public HIProviderSpecialisation FindById(int? id) {
            return this.FindById<HIProviderSpecialisation>(id);
        }

        // ---------------------------------------------------------------
        public HIProviderSpecialisation FindByName(string name) {
            return this.FindByName<HIProviderSpecialisation>(name);
        }

        // ---------------------------------------------------------------
        public HIProviderSpecialisation FindByCode(string code) {
            return (HIProviderSpecialisation)this._list.Find(delegate(DataItem item) { return ((HIProviderSpecialisation)item).ProviderSpecialisationCode == code; });
        }

        // ---------------------------------------------------------------
        public HIProviderSpecialisation Add(int? id, string name) {
            return this.Add<HIProviderSpecialisation>(id, name);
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
            // The filtered result carries the same provider type but is never loaded; only its
            // List is filled.
            HIProviderSpecialisationForProviderTypeList all = new HIProviderSpecialisationForProviderTypeList(null, this._hiProviderType);
            foreach (HIProviderSpecialisation hpst in this.List) {
                bool check = false;
                if (type == "Status") {
                    if (match == "Active") {
                        // Only Status 0 passes as active.
                        check = hpst.Status == (byte)0;
                    }
                }
                else if (type == "Code") {
                    // The regex comes from the base class's MatchesRegex, built once before the
                    // loop.
                    check = mtch.IsMatch(hpst.ProviderSpecialisationCode);
                }
                else if (type == "Description") {
                    check = mtch.IsMatch(hpst.Name);
                }

                if (check) {
                    all.List.Add(hpst);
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
