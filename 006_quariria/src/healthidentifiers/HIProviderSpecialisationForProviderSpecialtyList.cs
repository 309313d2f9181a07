/*
 * Presents a subset of HIProviderSpecialisationList.All: the specialisations under one chosen
 * specialty, or all of them when no specialty is set. A single static instance backs All.
 * SetHIProviderSpecialty replaces it with a new list bound to the given specialty and loads it, so
 * every later caller of All sees that subset. Load rebuilds the list from the full specialisation
 * list, which itself loads specialisations, specialties and provider types from the database on
 * first use. Refresh and expiry reload with the same specialty, because the filter is held on the
 * instance.
 */
using System;
using System.Text.RegularExpressions;
using quariria.model;
using quariria.setup;

using lanvevel;

namespace quariria.healthidentifiers {
    public class HIProviderSpecialisationForProviderSpecialtyList : DataList {
        #region static
        /* STATIC */
        private static HIProviderSpecialisationForProviderSpecialtyList _all = null;
        /// <summary>
        /// Instance field, although it sits in the static region; null means no filtering by
        /// specialty.
        /// </summary>
        private HIProviderSpecialty _hiProviderSpecialty = null;
        // ---------------------------------------------------------------
        public static void SetHIProviderSpecialty(HIProviderSpecialty hiProviderSpecialty) {
            // Replaces the shared instance rather than updating it, so a reference taken from All
            // earlier keeps pointing at the old list.
            _all = new HIProviderSpecialisationForProviderSpecialtyList(null, hiProviderSpecialty);
            _all.Load();
        }
        // ---------------------------------------------------------------
        public static HIProviderSpecialisationForProviderSpecialtyList All {
            get {
                if (_all == null) {
                    // With no earlier SetHIProviderSpecialty call, this default list holds every
                    // specialisation.
                    _all = new HIProviderSpecialisationForProviderSpecialtyList(null, null);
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
        public HIProviderSpecialisationForProviderSpecialtyList(DataItem owner, HIProviderSpecialty hiProviderSpecialty) : base(owner) { this._hiProviderSpecialty = hiProviderSpecialty; }
        
        // ---------------------------------------------------------------
        public override void Refresh() {
            // The base refresh runs first, then the list is rebuilt from the full specialisation
            // list.
            base.Refresh();
            this.Load();
        }
        
        // ---------------------------------------------------------------
        public void Load() {
            this.LastLoaded = DateTime.Now;
            this.DoBeginUpdate();
            // Cleared first, unlike the database-backed lists, so items that no longer match are
            // dropped on each reload.
            this.Clear();
            foreach (HIProviderSpecialisation hips in HIProviderSpecialisationList.All) {
                // Matching uses Id rather than object identity, and once a specialty is set, a
                // specialisation without a specialty is excluded. Example: with the filter's Id 7,
                // specialisations whose specialty has Id 7 are kept, while those with Id 8 or with
                // no specialty are not.
                if ((this._hiProviderSpecialty == null) || (hips.HIProviderSpecialty != null && hips.HIProviderSpecialty.Id == this._hiProviderSpecialty.Id)) {
                    // The items are the same objects held by the full list, so a change to one
                    // shows in both; IdHash is filled in step with List.
                    this.List.Add(hips);
                    this.IdHash.Add(hips.Id, hips);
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
            // The result keeps this list's specialty but is not loaded; only the items that pass
            // go into its List, and its IdHash is not filled here.
            HIProviderSpecialisationForProviderSpecialtyList all = new HIProviderSpecialisationForProviderSpecialtyList(null, this._hiProviderSpecialty);
            foreach (HIProviderSpecialisation hpsl in this.List) {
                bool check = false;
                if (type == "Status") {
                    if (match == "Active") {
                        // Status 0 counts as active; any other Status value fails.
                        check = hpsl.Status == (byte)0;
                    }
                }
                else if (type == "Code") {
                    check = mtch.IsMatch(hpsl.ProviderSpecialisationCode);
                }
                else if (type == "Description") {
                    check = mtch.IsMatch(hpsl.Name);
                }

                if (check) {
                    all.List.Add(hpsl);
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
            // Two widths, one for each of the two columns named above.
            return new int[] { 100, 300 };
        }
        #endregion
    }
}
