/*
 * Loads and caches lists of subsidiser, supplier and hospital-unit organisations from the master
 * and organisation tables, each selected by role, and defines the supplier and unit item types.
 * Each list keeps one lazily created static instance in All, which reloads when Expired. Load runs
 * its row callback between DoBeginUpdate and DoEndUpdate, updates any item already held under a
 * master id in place instead of replacing it, and then sorts. Filter builds a fresh unowned list
 * of matching items, with a prefix test on ToString as a fallback. Add-on-fly opens the
 * organisation selector, refreshes the list and returns the id of the item whose short code equals
 * the selector's key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using quariria.html;
using quariria.setup;
using quariria.util;
using lanvevel;
using quariria.model;
using static quariria.viewinterfaces.Statics;

namespace quariria.fin.orgs
{
    #region Subsidisers
    public class Subsidisers : DataList
    {
        /// <summary>
        /// Shared instance behind All. It is created and loaded on first access, and later accesses
        /// reload it only when Expired reports true.
        /// </summary>
        static Subsidisers _all;
        public static Subsidisers All
        {
            get
            {
                if (_all == null)
                {
                    _all = new Subsidisers(null);
                    _all.Load();
                }
                else if (_all.Expired) _all.Load();
                return _all;
            }
        }

        public Subsidisers(quariria.model.DataItem owner) : base(owner)
        {
           // Subsidisers and Suppliers both take the selector registered as "organisation";
           // ShowAddOnFly passes the role name to it.
           AddOnFly = AddOnFlySelector.Get("organisation");
        }

        public override void Refresh()
        {
            base.Refresh();
            Load();
        }

        public void Load()
        {
            LastLoaded = DateTime.Now;
            DoBeginUpdate();
            "select u_master.[masterid], u_master.[name], u_master.[status], u_org.[shortcode], u_org.[subscaler], u_org.[subpercent], u_org.[subroundto], u_org.[subround], u_org.[subadjust], u_master.[fk_feescaler_masterid], u_org.[batch], u_org.[fk_ebatch_ebatchid], u_org.[useaccemg], u_org.[ebatchok], u_org.[ipamailbox], u_org.[batchsize], u_org.[autonumber], u_org.[zeroamt], u_org.[batprint], u_org.[slnumber], u_org.[contractno], u_org.[fk_provider_providerid], u_org.[fk_revenue_revenueid], u_org.[separate], u_org.[fk_bbform_templateid], u_org.[autobbform], u_org.[fk_form_templateid], u_org.[autoform], u_org.[treatloccde], u_org.[internal], u_org.[useorgfees], u_org.[ItemSortOrder] from dbo.u_master join dbo.u_org on (u_org.[fk_master_masterid] = u_master.[masterid]) where (u_master.[role] = 'Subsidiser')"
                .with("", (r) =>
                {
                    // A row whose master id is already in the list updates that object in place,
                    // so code holding a reference sees the new values. Load itself never removes
                    // items.
                    Subsidiser d = FindById("masterid".to<int>(r));
                    // New items start with a zero fee and the default rule set up in Add; the
                    // fields below then overwrite most of it.
                    if (d == null) d = Add("masterid".to<int>(r), "name".to<string>(r) ?? "", 0M);

                    d.Name = "name".to<string>(r) ?? "";
                    d.Status = "status".to<byte>(r);
                    d.ShortCode = "shortcode".to<string>(r) ?? "";
                    // Database codes are cast straight to the enums. C# does not check such casts,
                    // so a stored value with no matching member is kept as a bare number.
                    d.DefaultRule.Scaler = (Scaler)"subscaler".to<byte>(r);
                    d.DefaultRule.Percent = "subpercent".to<decimal>(r);
                    d.DefaultRule.RoundTo = (RoundTo)"subroundto".to<int>(r);
                    d.DefaultRule.Round = (Round)"subround".to<byte>(r);
                    d.DefaultRule.Adjust = "subadjust".to<decimal>(r);
                    d.DefaultRule.ItemSortOrderBy = (ItemSortOrderBy)"ItemSortOrder".to<byte>(r);
                    // Nullable reads keep null where no fee scaler or template is linked.
                    d.FeeScalerId = "fk_feescaler_masterid".to<int?>(r);
                    // Byte flags count as true only when exactly 1; any other stored value reads
                    // as false.
                    d.Batch = "batch".to<byte>(r) == 1;
                    // EBatch, Provider and RevenueAccount are resolved through those lists' own
                    // All caches, which may trigger their load during this one.
                    d.EBatch = EBatches.All.FindById("fk_ebatch_ebatchid".to<int>(r));
                    d.UseAccEMG = "useaccemg".to<byte>(r) == 1;
                    d.EBatchOK = "ebatchok".to<byte>(r) == 1;
                    d.IPAMailBox = "ipamailbox".to<string>(r) ?? "";
                    d.BatchSize = "batchsize".to<short>(r);
                    d.AutoNumber = "autonumber".to<byte>(r) == 1;
                    d.ZeroAmount = "zeroamt".to<byte>(r) == 1;
                    d.BatchPrint = "batprint".to<byte>(r) == 1;
                    d.SLNumber = "slnumber".to<string>(r) ?? "";
                    d.ContractNo = "contractno".to<string>(r) ?? "";
                    d.SeparateBatches = "separate".to<byte>(r) == 1;
                    d.Provider = Providers.All.FindById("fk_provider_providerid".to<int>(r));
                    d.RevenueAccount = RevenueAccounts.All.FindById("fk_revenue_revenueid".to<int>(r));
                    d.BulkTemplateId = "fk_bbform_templateid".to<int?>(r);
                    d.BulkAutoPrint = "autobbform".to<byte>(r) == 1;
                    d.StandardTemplateId = "fk_form_templateid".to<int?>(r);
                    d.StandardAutoPrint = "autoform".to<byte>(r) == 1;
                    d.TreatmentLocCde = "treatloccde".to<string>(r) ?? "";
                    d.Internal = "internal".to<byte>(r) == 1;
                    d.UseOrgFees = "useorgfees".to<byte>(r) == 1;
                    // Cleared last so that values just read from the database do not count as
                    // unsaved edits.
                    d.Dirty = false;
                });
            Sort();
            // Selection goes back to the first item after every load.
            SelectedIndex = 0;
            DoEndUpdate();
        }

        /// <summary>
        /// Passes the same cut-off date, country and id lists to each subsidiser's own
        /// LoadBatchData, in list order.
        /// </summary>
        public void LoadBatchData(DateTime cutOffDate, string country, string providerIDList, string revenueIDList)
        {
            foreach (Subsidiser item in List)
            {
                item.LoadBatchData(cutOffDate, country, providerIDList, revenueIDList);
            }
        }

        /// <summary>
        /// Creates the item through the base Add, then sets the scaler to NoChange, the fee to the
        /// given value and the sort order to FeescalerFee. Load overwrites the scaler and sort
        /// order from the row but keeps the fee.
        /// </summary>
        public Subsidiser Add(int? id, string name, decimal fee)
        {
            Subsidiser item = Add<Subsidiser>(id, name);
            item.DefaultRule.Scaler = Scaler.NoChange;
            item.DefaultRule.Fee = fee;
            item.DefaultRule.ItemSortOrderBy = ItemSortOrderBy.FeescalerFee;
            return item;
        }

        /// <summary>
        /// Returns null when the selector is cancelled or when no subsidiser carries the returned
        /// short code after the refresh.
        /// </summary>
        public override int? ShowAddOnFly(string text)
        {
            if (AddOnFly.Show(text, "Subsidiser"))
            {
                Refresh();
                Subsidiser addOnItem = FindByShortCode(AddOnFly.Key());
                return addOnItem == null ? null : addOnItem.Id;
            }
            return null;
        }

        public Subsidiser FindById(int? id)
        {
            return FindById<Subsidiser>(id);
        }

        /// <summary>
        /// Picks the revision with this id that is active on activeDate: the latest StartDate not
        /// after it, with ties broken by the later UpdatedDate. For example, with revisions
        /// starting at ticks 100 and 200, activeDate 150 returns the first and 250 returns the
        /// second. If both StartDate and UpdatedDate tie, the one found first is kept. It returns
        /// null when no revision has started.
        /// </summary>
        public Subsidiser FindById(int? id, DateTime activeDate)
        {
            Subsidiser useThisRevision = null;
            foreach (Subsidiser revision in List)
            {
                if (revision.Id == id)
                    if (!(revision.StartDate.Ticks > activeDate.Ticks))
                        if (useThisRevision == null)
                            useThisRevision = revision;
                        else
                            if (revision.StartDate.Ticks == useThisRevision.StartDate.Ticks)
                            {
                                if (revision.UpdatedDate.Ticks > useThisRevision.UpdatedDate.Ticks)
                                    useThisRevision = revision;
                            }
                            else if (revision.StartDate.Ticks > useThisRevision.StartDate.Ticks)
                                useThisRevision = revision;

            }
            return useThisRevision;
        }

        public Subsidiser FindByItemOrgId(int? itemOrgId)
        {
            // Returns the first item with a matching ItemOrgId, or null when none matches.
            return (Subsidiser)_list.Find(item => (item as Subsidiser).ItemOrgId == itemOrgId);
        }

        public Subsidiser FindByShortCode(string shortCode)
        {
            // Short codes are compared case-insensitively and the first match in list order wins.
            return _list.OfType<Subsidiser>().FirstOrDefault<Subsidiser>(d => d.ShortCode.Equals(shortCode, StringComparison.OrdinalIgnoreCase));
        }

        public override string AvailableFilterTypes()
        {
            // The format is a filter type, a colon, then its comma-separated options.
            return "Status:Active,Inactive";
        }

        public override string AvailableTextFilterTypes()
        {
            return "Name,ShortCode";
        }

        /// <summary>
        /// Status splits items on Status 0 (Active) versus any other value (Inactive). ShortCode
        /// and Name apply the regex built from match. Batching keeps items with anything waiting or
        /// resubmitted, though it is not among the advertised filter types.
        /// </summary>
        public override DataList Filter(string type, string match)
        {
            Regex match1 = MatchesRegex(match);
            Subsidisers list = new Subsidisers(null);
            foreach (Subsidiser d in List)
            {
                bool found = false;
                if (type == "Status")
                {
                    if (match == "Active") found = d.Status == 0;
                    else if (match == "Inactive") found = d.Status != 0;
                }
                else if (type == "ShortCode") found = match1.IsMatch(d.ShortCode);
                else if (type == "Name") found = match1.IsMatch(d.Name);
                else if (type == "Batching") found = d.TotalWaiting != 0 || d.TotalResubmitted != 0;

                // Runs for every filter type, so an item that failed its test still passes when
                // its ToString text starts with match. This test is case-sensitive and
                // culture-aware.
                if (!found) found = d.ToString().StartsWith(match);

                if (found)
                {
                    list.List.Add(d);
                    // The result list shares the item objects with this list rather than copies of
                    // them.
                    list.IdHash.Add(d.Id, d);
                }

            }
            return list;
        }

        public override string[] ColumnNames(int columnMode)
        {
            // Mode 1 adds the waiting and resubmitted columns. The widths below follow the same
            // mode, so both arrays stay the same length.
            if (columnMode == 1) return new[] { "Short Code", "Name", "Waiting", "Resubmitted" };
            else return new[] { "Short Code", "Name" };
        }

        public override int[] ColumnWidths(int columnMode)
        {
            if (columnMode == 1) return new int[] { 100, 176, 100, 100 };
            else return new int[] { 160, 240 };
        }
    }
    #endregion

    #region Supplier
    /// <summary>
    /// Shows the short code and name in grid columns, while ToString gives only the name.
    /// </summary>
    public class Supplier : FinancialOrganisation
    {
        public override string[] ToStringArray(int columnMode)
        {
            return new string[] { _shortCode, _name };
        }

        public override string ToString()
        {
            return _name;
        }
    }
    #endregion

    #region Suppliers
    /// <summary>
    /// Same caching and load pattern as Subsidisers, but it reads only id, name, status and short
    /// code, and it leaves SelectedIndex as it was after loading.
    /// </summary>
    public class Suppliers : DataList
    {
        static Suppliers _all;
        public static Suppliers All
        {
            get
            {
                if (_all == null)
                {
                    _all = new Suppliers(null);
                    _all.Load();
                }
                else if (_all.Expired) _all.Load();
                return _all;
            }
        }

        public Suppliers(quariria.model.DataItem owner)
            : base(owner)
        {
            AddOnFly = AddOnFlySelector.Get("organisation");
        }

        public override void Refresh()
        {
            base.Refresh();
            Load();
        }

        public void Load()
        {
            LastLoaded = DateTime.Now;
            DoBeginUpdate();
            "select u_master.[masterid], u_master.[name], u_master.[status], u_org.[shortcode] from dbo.u_master join dbo.u_org on (u_org.[fk_master_masterid] = u_master.[masterid]) where (u_master.[role] = 'Supplier')"
                .with("", (r) =>
                {
                    Supplier d = FindById("masterid".to<int>(r));
                    if (d == null) d = Add("masterid".to<int>(r), "name".to<string>(r) ?? "");

                    d.Name = "name".to<string>(r) ?? "";
                    d.Status = "status".to<byte>(r);
                    d.ShortCode = "shortcode".to<string>(r) ?? "";
                });
            Sort();
            DoEndUpdate();
        }

        public Supplier Add(int? id, string name)
        {
            return Add<Supplier>(id, name);
        }

        public override int? ShowAddOnFly(string text)
        {
            if (AddOnFly.Show(text, "Supplier"))
            {
                Refresh();
                Supplier addOnItem = FindByShortCode(AddOnFly.Key());
                return addOnItem == null ? null : addOnItem.Id;
            }
            return null;
        }

        public Supplier FindById(int? id)
        {
            return FindById<Supplier>(id);
        }

        public Supplier FindByName(string name)
        {
            return FindByName<Supplier>(name);
        }

        public Supplier FindByShortCode(string shortCode)
        {
            return _list.OfType<Supplier>().FirstOrDefault<Supplier>(d => d.ShortCode.Equals(shortCode, StringComparison.OrdinalIgnoreCase));
        }

        public override string AvailableFilterTypes()
        {
            // Same format as the subsidiser filter, with a trailing semicolon.
            return "Status:Active,Inactive;";
        }

        public override string AvailableTextFilterTypes()
        {
            return "Name,ShortCode";
        }

        public override DataList Filter(string type, string match)
        {
            Regex match1 = MatchesRegex(match);
            Suppliers list = new Suppliers(null);
            foreach (Supplier d in List)
            {
                bool found = false;
                if (type == "Status")
                {
                    if (match == "Active") found = d.Status == 0;
                    else if (match == "Inactive") found = d.Status != 0;
                }
                else if (type == "ShortCode") found = match1.IsMatch(d.ShortCode);
                else if (type == "Name") found = match1.IsMatch(d.Name);

                // Supplier.ToString returns the name, so the fallback keeps suppliers whose name
                // starts with match.
                if (!found) found = d.ToString().StartsWith(match);

                if (found)
                {
                    list.List.Add(d);
                    list.IdHash.Add(d.Id, d);
                }

            }
            return list;
        }

        public override string[] ColumnNames(int columnMode)
        {
            return new[] { "ShortCode", "Name" };
        }

        public override int[] ColumnWidths(int columnMode)
        {
            return new int[] { 60, 120 };
        }
    }
    #endregion

    #region Unit
    /// <summary>
    /// Holds a hospital unit. Changing the address fields or town raises DataChanged. Changing the
    /// facility parent, campus code or facility type only stores the new value.
    /// </summary>
    public class Unit : FinancialOrganisation
    {
        /// <summary>
        /// Facility parent, campus code and facility type start as null, empty and PrivateHospital
        /// until Load or a caller sets them.
        /// </summary>
        Facility _facilityParent = null;
        string _chpCampusCode = "";
        FacilityTypeCode _facilityType = FacilityTypeCode.PrivateHospital;

        public Facility FacilityParent
        {
            get { return _facilityParent; }
            set
            {
                // Compared by reference; a change only stores the new value and raises no event.
                if (!ReferenceEquals(value, _facilityParent))
                {
                    _facilityParent = value;
                }
            }
        }

        string _buildingBox;
        public string BuildingBox
        {
            get { return _buildingBox; }
            set
            {
                if (value != _buildingBox)
                {
                    _buildingBox = value;
                    DoDataChanged();
                }
            }
        }

        string _streetNumber;
        public string StreetNumber
        {
            get { return _streetNumber; }
            set
            {
                if (value != _streetNumber)
                {
                    _streetNumber = value;
                    DoDataChanged();
                }
            }
        }

        string _streetName;
        public string StreetName
        {
            get { return _streetName; }
            set
            {
                if (value != _streetName)
                {
                    _streetName = value;
                    DoDataChanged();
                }
            }
        }

        Town _town;
        public Town Town
        {
            get { return _town; }
            set
            {
                if (!ReferenceEquals(value, _town))
                {
                    _town = value;
                    DoDataChanged();
                }
            }
        }
        public string CHPCampusCode
        {
            get { return _chpCampusCode; }
            // Stores a differing value without raising DataChanged, unlike the address setters.
            set { if (value != _chpCampusCode) _chpCampusCode = value; }
        }

        public string AddressDescription
        {
            get
            {
                string result = "";
                // Joins the parts that are not empty. With building box "B", street number "N" and
                // street name "S" the result is "B/N S". The street parts are trimmed, but the
                // building box is not.
                if (!string.IsNullOrEmpty(_buildingBox)) result = result + _buildingBox + "/";
                if (!string.IsNullOrEmpty(_streetNumber)) result = result + _streetNumber.Trim() + " ";
                if (!string.IsNullOrEmpty(_streetName)) result = result + _streetName.Trim() + " ";
                return result.Trim();
            }
        }

        public FacilityTypeCode FacilityType
        {
            get { return _facilityType; }
            set
            {
                if (value != _facilityType)
                {
                    _facilityType = value;
                }
            }
        }

        public override string[] ToStringArray(int columnMode)
        {
            // The third column shows the parent facility's name, or blank when there is none.
            return new string[] { _shortCode, _name, _facilityParent == null ? "" : _facilityParent.Name };
        }

        public override string ToString()
        {
            // The text is "code, name", so the Filter fallback matches a prefix of the short code.
            return _shortCode + ", " + _name;
        }
        public static string GetHospitalContactDetails(int hospitalId, int contacttype)
        {
            // contacttype 0 returns the phone number, any other value the fax number
            string phone = "";
            string fax = "";
            "select [Phone - Bus] AS phone, [Phone - Fax] as fax from dbo.dd_Name_and_address where masterid = @id".with("@id int", (r) =>
            {
                // If the query returns several rows, the last row's values win. With no rows, both
                // values stay empty strings.
                phone = "phone".to<string>(r);
                fax = "fax".to<string>(r);
            }, hospitalId);

            return contacttype == 0 ? phone : fax;


        }
    }
    #endregion

    #region Units
    /// <summary>
    /// Holds only units marked internal and bookable, so lookups here miss any other unit.
    /// </summary>
    public class Units : DataList
    {
        static Units _all;
        public static Units All
        {
            get
            {
                if (_all == null)
                {
                    _all = new Units(null);
                    _all.Load();
                }
                else if (_all.Expired) _all.Load();
                return _all;
            }
        }

        public Units(quariria.model.DataItem owner)
            : base(owner)
        {
        }

        public override void Refresh()
        {
            base.Refresh();
            // Clears before loading, so units no longer returned by the query drop out. The other
            // two lists here do not clear.
            Clear();
            Load();
        }

        public virtual void Load()
        {
            LastLoaded = DateTime.Now;
            DoBeginUpdate();

            "select u_master.[masterid], u_master.[name], u_master.[bldgbox], u_master.[streetnum], u_master.[streetname], u_master.[fk_town_townid], u_org.[shortcode], u_master.[status], u_master.[isdphone], u_master.[stdphone], u_master.[phone], u_master.[isdfax], u_master.[stdfax], u_master.[fax], u_org.[backcolour], u_org.[forecolour], u_org.[internal], u_org.[inhosp], u_org.[fk_facility_masterid], u_org.[CHPCampusCode] from dbo.u_master join dbo.u_org on (u_org.[fk_master_masterid] = u_master.[masterid]) where (u_master.[role] = 'Unit') and u_org.[internal] = 1 and u_org.[bookable] = 1".with("", (r) =>
            {
                Unit d = FindById("masterid".to<int?>(r));
                if (d == null)
                {
                    d = Add("masterid".to<int?>(r), "name".to<string>(r));
                    // Dirty is reset here and again after the name and address setters, which
                    // raise DataChanged. Status, the flags, the facility parent and the campus
                    // code are assigned after that second reset.
                    d.Dirty = false;
                }

                d.Name = "name".to<string>(r);
                d.BuildingBox = "bldgbox".to<string>(r);
                d.StreetNumber = "streetnum".to<string>(r);
                d.StreetName = "streetname".to<string>(r);
                // Town and facility parent are resolved through the global Towns and Facilities
                // caches; an unmatched id leaves them null.
                d.Town = Towns.All.FindById("fk_town_townid".to<int?>(r));
                d.ShortCode = "shortcode".to<string>(r);
                d.BackColor = "backcolour".to<int?>(r);
                d.ForeColor = "forecolour".to<int?>(r);
                d.Dirty = false;

                d.Status = "status".to<byte>(r);
                d.Internal = "internal".to<byte>(r) == 1;
                d.InHosp = "inhosp".to<byte>(r) == 1;

                d.FacilityParent = Facilities.All.FindById("fk_facility_masterid".to<int?>(r));
                d.CHPCampusCode = "CHPCampusCode".to<string>(r);
                });
            Sort();
            DoEndUpdate();
        }

        public Unit Add(int? id, string name)
        {
            return Add<Unit>(id, name);
        }

        /// <summary>
        /// No New button is offered for this list.
        /// </summary>
        public override bool DisplayNewButton()
        {
            return false;
        }

        public Unit FindById(int? id)
        {
            return FindById<Unit>(id);
        }
        public Unit FindByName(string name)
        {
            return FindByName<Unit>(name);
        }

        /// <summary>
        /// Follows resource to provider to hospital master id in one query, then looks up the unit.
        /// It returns null when no row matches or when the hospital is not an internal, bookable
        /// unit held here.
        /// </summary>
        public Unit FindByPageOwner(int resourceId)
        {
            int? hospid = null;

            "SELECT [fk_hospital_masterID] FROM [dbo].[u_provider] WHERE [providerID] = (SELECT [fk_provider_providerID] FROM [dbo].[u_resource] WHERE [resourceID] = @a)"
                .with("@a int", (r) =>
                {
                    hospid = "fk_hospital_masterID".to<int?>(r);
                }, resourceId);
            return FindById<Unit>(hospid);
        }

        public override string AvailableFilterTypes()
        {
            return "Status:Active,Inactive";
        }

        public override string AvailableTextFilterTypes()
        {
            return "Name,ShortCode";
        }

        public override DataList Filter(string type, string match)
        {
            Regex match1 = MatchesRegex(match);
            Units list = new Units(null);
            foreach (Unit d in List)
            {
                bool found = false;
                if (type == "Status")
                {
                    if (match == "Active") found = d.Status == 0;
                    else if (match == "Inactive") found = d.Status != 0;
                }
                else if (type == "ShortCode") found = match1.IsMatch(d.ShortCode);
                else if (type == "Name") found = match1.IsMatch(d.Name);

                if (!found) found = d.ToString().StartsWith(match);

                if (found)
                {
                    list.List.Add(d);
                    list.IdHash.Add(d.Id, d);
                }

            }
            return list;
        }

        public override string[] ColumnNames(int columnMode)
        {
            return new[] { "Code", "Name", "Facility" };
        }

        public override int[] ColumnWidths(int columnMode)
        {
            // Three widths, one for each of the three column names above.
            return new int[] { 100, 300, 300 };
        }
    }
    #endregion
}
