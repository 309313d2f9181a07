/*
 * Keeps the static, cached list of provider specialisations read from
 * dbo.r_hiproviderspecialisation, the source that both filtered specialisation lists copy from.
 * Each row is merged by id, its code and status are overwritten, and its specialty is resolved
 * through HIProviderSpecialtyList.All, which loads specialties and, through them, provider types
 * on first use. All creates and loads the list once and then reloads that same instance when
 * Expired. The lookup methods and Filter work only on the items held in memory.
 */
using System;
using System.Text.RegularExpressions;
using quariria.model;
using quariria.setup;

using lanvevel;

namespace quariria.healthidentifiers {
    public class HIProviderSpecialisationList : DataList {
        #region static
        /* STATIC */
        private static HIProviderSpecialisationList _all = null;
        // ---------------------------------------------------------------
        public static HIProviderSpecialisationList All {
            get {
                // Created only while _all is null; afterwards the same object is reloaded in place
                // when Expired.
                if (_all == null) {
                    _all = new HIProviderSpecialisationList(null);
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
        public HIProviderSpecialisationList(DataItem owner) : base(owner) { }

        // ---------------------------------------------------------------
        public void Load() {
            this.LastLoaded = DateTime.Now;
            this.DoBeginUpdate();
            // No Clear before the query: existing ids are updated in place and new ones are added.
            // The description reaches only Add, so a reload does not rename an existing item.
            DatabaseExtensions.@with("select * from [dbo].[r_hiproviderspecialisation]", "", row => {
                HIProviderSpecialisation hips = this.FindById(DatabaseExtensions.to<int>("hiproviderspecialisationid", row));
                if (hips == null) {
                    hips = this.Add(DatabaseExtensions.to<int>("hiproviderspecialisationid", row), DatabaseExtensions.to<string>("description", row));
                }
                hips.ProviderSpecialisationCode		= DatabaseExtensions.to<string>("providerspecialisationcode", row);
                // Looked up by id in the cached specialty list, which is loaded on first access;
                // specialties are therefore read before the specialisations that point at them.
                hips.HIProviderSpecialty			= HIProviderSpecialtyList.All.FindById(DatabaseExtensions.to<int>("fk_hiproviderspecialty_hiproviderspecialtyid", row));
                // The provider type is copied from the specialty. A specialisation whose specialty
                // key is not found gets no provider type.
                hips.HIProviderType					= hips.HIProviderSpecialty != null ? hips.HIProviderSpecialty.HIProviderType : null;
                // Status is overwritten on every load; Filter treats 0 as active.
                hips.Status			                = DatabaseExtensions.to<byte>("status", row);
            });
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
            // Case-sensitive ordinal comparison; returns the first of any duplicate codes, or null
            // when there is no match.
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
            // Example: filtering by Code with a pattern that matches "P2" keeps the specialisation
            // coded "P2". An unknown type yields an empty list.
            Regex mtch = this.MatchesRegex(match);
            // The result has no owner and shares item objects with this list; its IdHash is not
            // filled here.
            HIProviderSpecialisationList all = new HIProviderSpecialisationList(null);
            foreach (HIProviderSpecialisation hips in this.List) {
                bool check = false;
                if (type == "Status") {
                    if (match == "Active") {
                        check = hips.Status == (byte)0;
                    }
                }
                else if (type == "Code") {
                    check = mtch.IsMatch(hips.ProviderSpecialisationCode);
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
            // Same order as ToStringArray: code first, then name.
            return new string[] { "Code", "Description" };
        }

        // ---------------------------------------------------------------
        public override int[] ColumnWidths(int columnMode) {
            return new int[] { 100, 300 };
        }
        #endregion
    }
}  
