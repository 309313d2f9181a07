/*
 * Keeps the static, cached list of healthcare facilities, built from u_master rows with role
 * 'Facility' joined to their u_org rows. All loads the list on first use and reloads the same
 * instance when Expired, and Refresh reloads it after the base refresh. Load merges each row into
 * a HealthcareOrganisation by masterid, copies name, address, codes, colours, role, HPIO number,
 * status and internal flag, clears Dirty, and sorts the list once at the end. Filter builds a new
 * list from the items in memory, applying status, short code or name tests plus a prefix match on
 * each item's text form.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using quariria.fin.orgs;
using quariria.model;
using quariria.setup;

using lanvevel;

namespace quariria.healthidentifiers {
    public class HealthcareOrganisations : DataList {
        #region static
        /* STATIC */
        private static HealthcareOrganisations _all = null;
        // ---------------------------------------------------------------
        public static HealthcareOrganisations All {
            get {
                // Created once; later accesses reload the same object when Expired.
                if (_all == null) {
                    _all = new HealthcareOrganisations(null);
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
        public HealthcareOrganisations(DataItem owner) : base(owner) {}

        // ---------------------------------------------------------------
        public override void Refresh() {
            // Base refresh first, then the database merge below.
            base.Refresh();
            this.Load();
        }

        // ---------------------------------------------------------------
        public void Load() {
            this.LastLoaded = DateTime.Now;
            this.DoBeginUpdate();
            // The join is an inner join, so a master row without a matching u_org row is not read.
            // Existing ids are updated in place, because the list is not cleared first.
            DatabaseExtensions.@with(@"
                select
                    u_master.[masterid], u_master.[name], u_master.[bldgbox], u_master.[streetnum], 
                    u_master.[streetname], u_master.[fk_town_townid], u_org.[shortcode], u_master.[status],
                    u_master.[isdphone], u_master.[stdphone], u_master.[phone], u_master.[isdfax],
                    u_master.[stdfax], u_master.[fax], u_org.[facilityid], u_org.[facilitycode],
                    u_org.[backcolour], u_org.[forecolour], [u_master].[role], [u_org].[hpionumber],
                    u_org.[internal]
                from
                    dbo.u_master join dbo.u_org on (u_org.[fk_master_masterid] = u_master.[masterid])
                where
                    u_master.[role] = 'Facility'
            ", "", row => {
                HealthcareOrganisation hcp = this.FindById(DatabaseExtensions.to<int?>("masterid", row));
                if (hcp == null) {
                    hcp = this.Add(DatabaseExtensions.to<int?>("masterid", row), DatabaseExtensions.to<string>("name", row));
                    // A newly added item is marked not dirty at once; a second reset follows the
                    // assignments below.
                    hcp.Dirty = false;
                }

                // Unlike the reference lists, the name is reassigned on every load, so a renamed
                // row also updates an existing item.
                hcp.Name = DatabaseExtensions.to<string>("name", row);
                // The ?? "" turns database nulls into empty strings for text fields; the colours
                // stay nullable ints.
                hcp.BuildingBox = DatabaseExtensions.to<string>("bldgbox", row) ?? "";
                hcp.StreetNumber = DatabaseExtensions.to<string>("streetnum", row) ?? "";
                hcp.StreetName = DatabaseExtensions.to<string>("streetname", row) ?? "";
                // The town is resolved through Towns.All, which is loaded on first access.
                hcp.Town = Towns.All.FindById(DatabaseExtensions.to<int?>("fk_town_townid", row));
                hcp.ShortCode = DatabaseExtensions.to<string>("shortcode", row) ?? "";
                hcp.FacilityId = DatabaseExtensions.to<string>("facilityid", row) ?? "";
                hcp.FacilityCode = DatabaseExtensions.to<string>("facilitycode", row) ?? "";
                hcp.BackColor = DatabaseExtensions.to<int?>("backcolour", row);
                hcp.ForeColor = DatabaseExtensions.to<int?>("forecolour", row);
                hcp.Role = DatabaseExtensions.to<string>("role", row) ?? "";
                hcp.HPIONumber = DatabaseExtensions.to<string>("hpionumber", row) ?? "";
                // Reset after the setters above, of which the address ones raise DoDataChanged;
                // Status and Internal are assigned after this reset.
                hcp.Dirty = false;
                hcp.Status = DatabaseExtensions.to<byte>("status", row);
                // Only a stored value of exactly 1 counts as internal; 0, 2 or any other byte
                // gives false.
                hcp.Internal = DatabaseExtensions.to<byte>("internal", row) == 1;
            });
            // Sorted once, after every row has been merged, by the base class's ordering.
            this.Sort();
            this.DoEndUpdate();
        }

        // ---------------------------------------------------------------
        public HealthcareOrganisation Add(int? id, string name) {
            return this.Add<HealthcareOrganisation>(id, name);
        }

        // ---------------------------------------------------------------
        public HealthcareOrganisation FindById(int? id) {
            return this.FindById<HealthcareOrganisation>(id);
        }
        
        // ---------------------------------------------------------------
        public HealthcareOrganisation FindByName(string name) {
            return this.FindByName<HealthcareOrganisation>(name);
        }

        // ---------------------------------------------------------------
        public override string AvailableFilterTypes() {
            // Both status values are offered: Filter treats Status 0 as Active and any other value
            // as Inactive.
            return @"Status:Active,Inactive";
        }
        public override string AvailableTextFilterTypes() {
            return @"Name,ShortCode";
        }
        // ---------------------------------------------------------------
        public override DataList Filter(string type, string match) {
            Regex mtch = this.MatchesRegex(match);
            HealthcareOrganisations all = new HealthcareOrganisations(null);
            foreach (HealthcareOrganisation io in this.List) {
                bool check = false;
                if (type == "Status") {
                    if (match == "Active") {
                        // Example: an item with Status 3 passes "Inactive" and fails "Active".
                        check = io.Status == (byte)0;
                    } else if (match == "Inactive") {
                        check = io.Status != (byte)0;
                    }
                }
                else if (type == "ShortCode") {
                    check = mtch.IsMatch(io.ShortCode);
                }
                else if (type == "Name") {
                    // A null name is tested as empty text.
                    check = mtch.IsMatch(io.Name ?? "");
                }
                // Fallback for every type, Status included: an item not matched above is still
                // kept if its "shortcode, name" text starts with the match string, using the
                // culture-sensitive comparison of StartsWith(string). Example: short code "AB" and
                // name "Clinic" give "AB, Clinic", so the match "AB" keeps the item under the Name
                // type even when the name regex fails.
                if (!check) {
                    check = io.ToString().StartsWith(match); 
                }
                if (check) {
                    all.List.Add(io);
                    // Unlike the other lists' filters, this one also fills the result's IdHash,
                    // keeping it in step with List.
                    all.IdHash.Add(io.Id, io);
                }
            }
            return all;
        }

        // ---------------------------------------------------------------
        public override string[] ColumnNames(int columnMode) {
            // Column order follows HealthcareOrganisation.ToStringArray: short code, then name.
            return new string[] { "Code", "Name" };
        }

        // ---------------------------------------------------------------
        public override int[] ColumnWidths(int columnMode) {
            return new int[] { 100, 300 };
        }

        #endregion
    }
}
