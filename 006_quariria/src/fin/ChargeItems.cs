/*
 * Reads charge items from u_item into ChargeItem objects, attaches per-organisation pricing links
 * and rules to them, and answers code, type and date lookups. Load reads the rows. LoadItemOrgs
 * then links fee scaler, subsidiser and insurer entries, optionally per provider, for a recent
 * span of years. LoadItemRules then attaches rules to those entries, so that order must hold.
 * Lookups first call PaginateItemOrgs, which loads earlier years on demand and rebuilds the rules.
 * A shared instance is exposed through All. Filtered views copy item references into new lists,
 * and the grid methods read column mode, display date and the shared selected provider.
 */
using lanvevel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using quariria.fin.orgs;
using quariria.helpers;
using quariria.model;
using quariria.setup;

namespace quariria.fin;

/// <summary>
/// A DataList whose entries are ChargeItem objects, with the lookup, filtering, sorting and
/// grid-display behaviour specialised for charge items.
/// </summary>
public class ChargeItems : DataList
{
    /// <summary>
    /// Backing field for All: created on first access and reloaded in place when Expired reports a
    /// change, so callers holding the reference see the refreshed contents.
    /// </summary>
    private static ChargeItems _all;
    /// <summary>
    /// Set by ColumnNames and read by ColumnFrozen and GetBackColour, so those two answer according
    /// to the mode most recently passed to ColumnNames.
    /// </summary>
    private int _currentColumnMode = 0;
    /// <summary>
    /// Used with string.Contains on item.Type.ToString(), so membership is a substring search of
    /// the decimal text of the type: type 9 matches because "9" occurs in the string, and type 10
    /// matches because "10" does.
    /// </summary>
    public const string ChargeableItemTypes = "145691011";
    /// <summary>
    /// Cleared by Add and AddNew and set by Sort, which skips re-sorting while it is true.
    /// SortByStartdate does not change it.
    /// </summary>
    private bool _sorted = false;
    /// <summary>
    /// Earliest start year whose item-org rows have been loaded. It is 0 before the first
    /// LoadItemOrgs and is passed, with the new year, to ItemOrgSelect. PaginateItemOrgs reloads
    /// only for years before it.
    /// </summary>
    private int _currentItemOrgYear;
    /// <summary>
    /// Read by CurrentItemsForFinancialOrganisation to limit items by type: All, Chargeable, or one
    /// specific type value.
    /// </summary>
    private ItemTypeFilter _typeFilter = ItemTypeFilter.All;
    /// <summary>
    /// Copied onto derived lists and used by GetForeColour to choose the fee scaler or subsidiser
    /// entry in effect on this date.
    /// </summary>
    private DateTime _displayDate;
    /// <summary>
    /// Changes raise DoDataChanged. The grid colour methods read this field from the shared All
    /// instance, not from the list being drawn.
    /// </summary>
    private Provider _selectedProvider = null;
    /// <summary>
    /// When set, CurrentItemsForFinancialOrganisation keeps only items with a non-zero fee or
    /// subsidy for this organisation.
    /// </summary>
    private FinancialOrganisation _selectedFinancialOrganisation = null;


    /// <summary>
    /// Shared, lazily built list with no owner. The first access loads it, and later accesses
    /// reload it only when Expired is true.
    /// </summary>
    public static ChargeItems All
    {
        get
        {
            if (_all == null)
            {
                _all = new ChargeItems(null);
                _all.Load();
            }
            else if (_all.Expired)
            {
                _all.Load();
            }
            return _all;
        }
    }

    /// <summary>
    /// Checks both u_item and u_itemorg, so a change in either table marks the shared list for
    /// reload on its next access through All.
    /// </summary>
    public override bool Expired => CheckLastUpdated("u_item", "u_itemorg");


    /// <summary>
    /// Unlike the other settable properties, assigning a new date raises no DoDataChanged, so views
    /// are not notified of the change.
    /// </summary>
    public DateTime DisplayDate
    {
        get => _displayDate;
        set
        {
            // Compares ticks only, so two values with the same instant but a different
            // DateTimeKind count as equal and the assignment is skipped.
            if (value.Ticks != _displayDate.Ticks)
            {
                _displayDate = value;
            }
        }
    }

    /// <summary>
    /// Raises DoDataChanged only when the value actually changes, so assigning the current filter
    /// again does not notify listeners.
    /// </summary>
    public ItemTypeFilter TypeFilter
    {
        get => _typeFilter;
        set
        {
            if (value != _typeFilter)
            {
                _typeFilter = value;
                DoDataChanged();
            }
        }
    }

    /// <summary>
    /// Same change-only notification as TypeFilter. GetBackColour and GetForeColour read this
    /// through ChargeItems.All.
    /// </summary>
    public Provider SelectedProvider
    {
        get => _selectedProvider;
        set
        {
            if (value != _selectedProvider)
            {
                _selectedProvider = value;
                DoDataChanged();
            }
        }
    }

    public FinancialOrganisation SelectedFinancialOrganisation
    {
        get => _selectedFinancialOrganisation;
        set
        {
            if (value != _selectedFinancialOrganisation)
            {
                _selectedFinancialOrganisation = value;
                DoDataChanged();
            }
        }
    }

    /// <summary>
    /// The owner is handed to the base DataList. The shared list and the temporary result lists in
    /// this class pass null or the current owner.
    /// </summary>
    public ChargeItems(DataItem owner) : base(owner)
    {
    }

    /// <summary>
    /// Runs the base refresh and then a full Load of every item without a location, which also
    /// rebuilds item-orgs and rules.
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();
        Load();
    }

    /// <summary>
    /// Loads every item with no location filter, so material and prosthesis items get their stock
    /// fields reset but not filled.
    /// </summary>
    public void Load()
    {
        Load(null, null);
    }

    /// <summary>
    /// Replaces the list contents with u_item rows, optionally only the row with itemId, and fills
    /// stock data for materials at locationId. It then sorts, reloads item-orgs from the default
    /// year window and rebuilds rules.
    /// </summary>
    public void Load(int? itemId, int? locationId)
    {
        // Stamped before the query runs, so LastLoaded is the moment the reload began, not when it
        // finished.
        LastLoaded = DateTime.Now;

        // Bracketed by DoEndUpdate at the end of the method, after items, item-orgs and rules have
        // all been rebuilt.
        DoBeginUpdate();

        // Existing items are discarded, so any references callers hold to old ChargeItem objects
        // are no longer part of this list.
        Clear();

        using (var conn = new SqlConnection(DatabaseConnector.ConnectionString()))
        {
            conn.Open();
            // The derived table ranks r_mbsitems rows per itemno by feeStartdate descending, and
            // the join keeps rank 1, the latest. Status < 2 sits in the join condition, not a
            // where clause, so higher-status items are still returned, just with null category and
            // group.
            using (var command = new SqlCommand($@"select *
                    from dbo.u_item item
                        left join 
                            (select [category], [group], [itemno], ROW_NUMBER() OVER(PARTITION BY[itemno] ORDER BY[feeStartdate] DESC) AS rank
                            from dbo.r_mbsitems) as mbs 
                        on item.code = mbs.itemno and item.[status] < 2 and mbs.rank = 1 {(itemId != null ? " where [itemid] = @itemid" : "")}", conn))
            {
                // Allows the query up to 300 seconds, since without an item filter it reads the
                // whole item table plus the ranked join.
                command.CommandTimeout = 300;
                if (itemId != null)
                {
                    command.Parameters.AddWithValue("itemid", itemId.Value);
                }
                using (var sqlDataReader = command.ExecuteReader())
                {
                    while (sqlDataReader.Read())
                    {
                        var chargeItem = Add();
                        // Each column is null-checked. Missing strings become "", missing decimals
                        // 0, and missing Time, LSPNNo and EquipmentId become -1.
                        chargeItem.Id = sqlDataReader["itemid"] == DBNull.Value ? null : (int?)sqlDataReader["itemid"];
                        chargeItem.Deplete = (sqlDataReader["depleting"] != DBNull.Value ? (byte)sqlDataReader["depleting"] : 0) == 1;
                        chargeItem.Type = sqlDataReader["type"] == DBNull.Value ? 0 : (int)sqlDataReader["type"];
                        chargeItem.Code = sqlDataReader["code"] == DBNull.Value ? "" : (string)sqlDataReader["code"];
                        chargeItem.Name = sqlDataReader["name"] == DBNull.Value ? "" : (string)sqlDataReader["name"];
                        chargeItem.Description = sqlDataReader["describe"] == DBNull.Value ? "" : (string)sqlDataReader["describe"];
                        // The category id is resolved against the shared ChargeCategories.All list
                        // instead of being kept as a raw id. RevenueAccount below is resolved the
                        // same way.
                        chargeItem.ChargeCategory = ChargeCategories.All.FindById(sqlDataReader["fk_itemcat_itemcatid"] == DBNull.Value ? null : (int?)sqlDataReader["fk_itemcat_itemcatid"]);
                        chargeItem.UserCode = sqlDataReader["usercode"] == DBNull.Value ? "" : (string)sqlDataReader["usercode"];
                        chargeItem.Fee = sqlDataReader["fee"] == DBNull.Value ? 0.0m : (decimal)sqlDataReader["fee"];
                        chargeItem.Subsidy = sqlDataReader["subsidy"] == DBNull.Value ? 0.0m : (decimal)sqlDataReader["subsidy"];
                        chargeItem.Subsidised = (sqlDataReader["subsidised"] != DBNull.Value ? (byte)sqlDataReader["subsidised"] : 0) == 1;
                        chargeItem.GST = (GSTMode)(sqlDataReader["gst"] != DBNull.Value ? (byte)sqlDataReader["gst"] : 0);
                        chargeItem.GSTPercent = sqlDataReader["gstpercent"] == DBNull.Value ? 0.0m : (decimal)sqlDataReader["gstpercent"];
                        chargeItem.Operation = (sqlDataReader["operation"] != DBNull.Value ? (byte)sqlDataReader["operation"] : 0) == 1;
                        chargeItem.Time = sqlDataReader["time"] == DBNull.Value ? -1 : (int)sqlDataReader["time"];
                        chargeItem.RevenueAccount = RevenueAccounts.All.FindById(sqlDataReader["fk_revenue_revenueid"] == DBNull.Value ? null : (int?)sqlDataReader["fk_revenue_revenueid"]);
                        chargeItem.LSPNNo = sqlDataReader["lspnno"] == DBNull.Value ? -1 : (int)sqlDataReader["lspnno"];
                        chargeItem.EquipmentId = sqlDataReader["equipmentid"] == DBNull.Value ? -1 : (int)sqlDataReader["equipmentid"];
                        // Unlike the other byte flags, a null refnotreqd defaults to 1, so a
                        // missing value reads as referral not required.
                        chargeItem.ReferralNotRequired = (sqlDataReader["refnotreqd"] != DBNull.Value ? (byte)sqlDataReader["refnotreqd"] : 1) == 1;
                        chargeItem.AllowZero = (sqlDataReader["allowzero"] != DBNull.Value ? (byte)sqlDataReader["allowzero"] : 0) == 1;
                        chargeItem.MBS = (sqlDataReader["mbs"] != DBNull.Value ? (byte)sqlDataReader["mbs"] : 0) == 1;
                        // A null status reads as 0, the value the lookups and filters treat as
                        // active.
                        chargeItem.Status = sqlDataReader["status"] == DBNull.Value ? (byte)0 : (byte)sqlDataReader["status"];
                        // Overwrites the today's-date default that Add assigned, so a row with a
                        // null start date ends up with a null StartDate.
                        chargeItem.StartDate = sqlDataReader["startdate"] == DBNull.Value ? null : (DateTime?)sqlDataReader["startdate"];
                        chargeItem.EndDate = sqlDataReader["enddate"] == DBNull.Value ? null : (DateTime?)sqlDataReader["enddate"];
                        chargeItem.TheatreBand = sqlDataReader["theatreband"] == DBNull.Value ? "" : (string)sqlDataReader["theatreband"];
                        // Computed before the type suffix is appended below. A type 4 item with
                        // code "ABC" and no user code gets CheckCode "ABC", while Code becomes
                        // "ABC (MA)".
                        chargeItem.CheckCode = chargeItem.UserCode == "" ? chargeItem.Code : chargeItem.UserCode;
                        chargeItem.CodeGroup = sqlDataReader["codegroup"] == DBNull.Value ? "" : (string)sqlDataReader["codegroup"];
                        chargeItem.Category = sqlDataReader["category"] == DBNull.Value ? "" : (string)sqlDataReader["category"];
                        chargeItem.Group = sqlDataReader["group"] == DBNull.Value ? "" : (string)sqlDataReader["group"];
                        // Appends a bracketed suffix per type unless the code already ends with
                        // it. Type 9 with code "X1" becomes "X1 (DR)", and "X1 (DR)" stays as is.
                        // UpperCodeWithTypeInBrackets builds the same form for lookups.
                        switch (chargeItem.Type)
                        {
                            case 4: // materials
                                if (!chargeItem.Code.EndsWith("(MA)"))
                                {
                                    chargeItem.Code += " (MA)";
                                }
                                break;
                            case 5: // prosthese
                                if (!chargeItem.Code.EndsWith("(PS)"))
                                {
                                    chargeItem.Code += " (PS)";
                                }
                                break;
                            case 6: // accommodation
                                if (!chargeItem.Code.EndsWith("(AC)"))
                                {
                                    chargeItem.Code += " (AC)";
                                }
                                break;
                            case 9: // drugs
                                if (!chargeItem.Code.EndsWith("(DR)"))
                                {
                                    chargeItem.Code += " (DR)";
                                }
                                break;
                            case 10: // consumables
                                if (!chargeItem.Code.EndsWith("(CB)"))
                                {
                                    chargeItem.Code += " (CB)";
                                }
                                break;
                            case 11: // dressings
                                if (!chargeItem.Code.EndsWith("(DT)"))
                                {
                                    chargeItem.Code += " (DT)";
                                }
                                break;
                        }
                        // Stock details are fetched per row while the item reader is still open.
                        // With a null locationId, LoadMaterial only resets the fields.
                        if (chargeItem.Type == 4 || chargeItem.Type == 5)
                        {
                            LoadMaterial(chargeItem, locationId);
                        }
                    }
                }

            }
        }
        // Every Add cleared _sorted, so this sort runs, ordering by code and then status.
        Sort();
        SelectedIndex = 0;
        // Reset so that the fresh item list gets its item-org rows loaded with 0 as the previous
        // year, rather than the span remembered from an earlier load.
        _currentItemOrgYear = 0;
        LoadItemOrgs(GetItemOrgYearFilter());
        // Must follow LoadItemOrgs: item-org level rules are attached by looking up entries that
        // LoadItemOrgs created.
        LoadItemRules();

        DoEndUpdate();
    }

    /// <summary>
    /// Returns the earliest year of item-org rows to load. If the ItemOrgYearFilter setting parses
    /// as an integer N, it is the current year minus N (3 gives three years back). Otherwise it is
    /// one year back. A negative N gives a future year.
    /// </summary>
    private int GetItemOrgYearFilter()
    {
        var haveItemOrgYearFilter = int.TryParse(GeneralFunctions.GetVipIni("ItemOrgYearFilter"), out var numberOfYearsToShow);
        return DateTime.Now.AddYears(haveItemOrgYearFilter ? -numberOfYearsToShow : -1).Year;
    }

    /// <summary>
    /// Resets and then fills the stock and supplier fields of i from the loadmaterial procedure for
    /// one location. It returns whether a facility with an id was found.
    /// </summary>
    public bool LoadMaterial(ChargeItem i, int? locationId)    // include stock etc for a materials item (call AFTER spas are loaded !!!!)
    {
        // Fields are cleared first, so when there is no location or no row, the item shows no
        // stock rather than values left from another location.
        i.Facility = null;
        i.OrderQuantity = 0;    // do in same order as spas listing
        i.OrderLevel = 0;
        i.StockLevel = 0.0m;
        i.ActualStock = 0.0m;
        i.MatfacId = null;
        i.DefaultSupplier = null;
        i.Discontinued = 0;

        // A null locationId makes this comparison false, so no query runs. Zero and negative ids
        // are skipped too.
        if (locationId > 0)
        {
            "exec dbo.loadmaterial @id, @locationid".with("@id int, @locationid int", r =>
            {
                // Each returned row overwrites all fields, so when the procedure returns several
                // rows the last one wins.
                i.Facility = StockRooms.All.FindById(r.to<int>("fk_facility_facilityid"));
                i.OrderQuantity = r.to<int>("orderqty");                // remember this must be in  sync with spas.currentitemspasload !!!!!!!
                i.OrderLevel = r.to<int>("orderlevel");
                i.StockLevel = r.to<decimal>("currentstock");            // remember this must be in  sync with materials.load !!!!!!!
                // StockLevel and ActualStock both come from currentstock here. GetBackColour
                // highlights the Actual Stock column in column mode 5.
                i.ActualStock = r.to<decimal>("currentstock");
                i.MatfacId = r.to<int?>("matfacid");
                i.DefaultSupplier = Suppliers.All.FindById(r.to<int>("fk_default_supplier_masterid"));
                i.Discontinued = r.to<byte>("status");      // remember this must be in  sync with materials.load !!!!!!!
            }, i.Id, locationId);
        }
        // True only when a facility was resolved from StockRooms.All and has an Id. False for
        // skipped or empty lookups.
        return i.Facility?.Id != null;
    }

    /// <summary>
    /// Builds a throwaway list holding just the requested item with its stock at the location.
    /// Non-positive ids return null without a query.
    /// </summary>
    public static ChargeItem LoadMaterialItemById(int itemId, int locationId)
    {
        if (itemId <= 0 || locationId <= 0)
        {
            return null;
        }
        ChargeItems chargeItems = new ChargeItems(null);
        // The full Load also reruns LoadItemOrgs and LoadItemRules for this one-item list.
        // LoadItemRules clears and rebuilds the rule lists on the shared FeeScalers.All and
        // Subsidisers.All.
        chargeItems.Load(itemId, locationId);
        // Null when no u_item row has that id.
        return (chargeItems.List.Count > 0) ? (ChargeItem)chargeItems.List[0] : null;
    }

    /// <summary>
    /// Attaches u_itemorg links returned by ItemOrgSelect to the loaded items. Rows without a
    /// provider are tried as fee scaler, then subsidiser, then insurer, and the first list
    /// containing the master id wins. Provider rows are tried as fee scaler, then subsidiser only.
    /// </summary>
    private void LoadItemOrgs(int itemOrgYearFilter)
    {
        "exec dbo.[ItemOrgSelect]".with(sqlDataReader =>
        {
            // Cast directly, so the procedure must return a non-null item id. Rows for items not
            // in this list are skipped at the next check.
            int itemId = (int)sqlDataReader["fk_item_itemid"];
            ChargeItem chargeItem = FindById(itemId);
            if (chargeItem == null) return;
            int masterId = (int)sqlDataReader["fk_master_masterid"];
            int? providerId = sqlDataReader.to<int?>("fk_provider_providerid");
            DateTime startDate = sqlDataReader.to<DateTime>("startdate");
            DateTime updatedDate = sqlDataReader.to<DateTime>("updated");

            // Organisation-wide link, not specific to a provider.
            if (!providerId.HasValue)
            {
                FeeScaler feeScaler = FeeScalers.All.FindById(masterId);
                if (feeScaler != null)
                {
                    // don't load if we already did
                    if (chargeItem.ItemFeeScalers.FindByItemOrgId(sqlDataReader.to<int>("itemorgid")) != null)
                        return;
                    
                    // The duplicate check matters because PaginateItemOrgs calls this again for
                    // earlier years. The entry starts with the organisation's default fee, which
                    // the row's fee then replaces.
                    FeeScaler feeScaler2 = chargeItem.ItemFeeScalers.Add(feeScaler.Id, feeScaler.Name, feeScaler.DefaultRule.Fee);
                    feeScaler2.ShortCode = feeScaler.ShortCode;
                    feeScaler2.ItemOrgId = (int)sqlDataReader["itemorgid"];
                    feeScaler2.StartDate = startDate;
                    feeScaler2.UpdatedDate = updatedDate;
                    feeScaler2.PrivateFeeScale = (sqlDataReader["privatefeescale"] == DBNull.Value) ? "" : ((string)sqlDataReader["privatefeescale"]);
                    // The numeric rule fields come from the row's fee columns, so the item's link
                    // can differ from the organisation's own default rule.
                    feeScaler2.DefaultRule.Scaler = (Scaler)sqlDataReader["feescaler"].GetField<byte>();
                    feeScaler2.DefaultRule.Fee = sqlDataReader["fee"].GetField<decimal>();
                    feeScaler2.DefaultRule.Percent = sqlDataReader["feepercent"].GetField<decimal>();
                    feeScaler2.DefaultRule.RoundTo = (RoundTo)sqlDataReader["feeroundto"].GetField<byte>();
                    feeScaler2.DefaultRule.Round = (Round)sqlDataReader["feeround"].GetField<int>();
                    feeScaler2.DefaultRule.Adjust = sqlDataReader["feeadjust"].GetField<decimal>();
                }
                else
                {
                    Subsidiser subsidiser = Subsidisers.All.FindById(masterId);
                    if (subsidiser != null)
                    {
                        // don't load if we already did
                        if (chargeItem.ItemSubsidisers.FindByItemOrgId(sqlDataReader.to<int>("itemorgid")) != null)
                            return;
                        
                        Subsidiser subsidiser2 = chargeItem.ItemSubsidisers.Add(subsidiser.Id, subsidiser.Name, subsidiser.DefaultRule.Fee);
                        subsidiser2.ShortCode = subsidiser.ShortCode;
                        subsidiser2.ItemOrgId = (int)sqlDataReader["itemorgid"];
                        subsidiser2.StartDate = startDate;
                        subsidiser2.UpdatedDate = updatedDate;
                        subsidiser2.PrivateFeeScale = (sqlDataReader["privatefeescale"] == DBNull.Value) ? "" : ((string)sqlDataReader["privatefeescale"]);
                        // Subsidiser links read the sub-prefixed columns and the subsidy amount,
                        // not the fee columns used for fee scalers.
                        subsidiser2.DefaultRule.Scaler = (Scaler)sqlDataReader["subscaler"].GetField<byte>();
                        subsidiser2.DefaultRule.Fee = sqlDataReader["subsidy"].GetField<decimal>();
                        subsidiser2.DefaultRule.Percent = sqlDataReader["subpercent"].GetField<decimal>();
                        subsidiser2.DefaultRule.RoundTo = (RoundTo)sqlDataReader["subroundto"].GetField<byte>();
                        subsidiser2.DefaultRule.Round = (Round)sqlDataReader["subround"].GetField<int>();
                        subsidiser2.DefaultRule.Adjust = sqlDataReader["subadjust"].GetField<decimal>();
                    }
                    else
                    {
                        Insurer insurer = Insurers.All.FindById(masterId);
                        if (insurer != null)
                        {
                            // don't load if we already did
                            if (chargeItem.ItemInsurers.FindByItemOrgId(sqlDataReader.to<int>("itemorgid")) != null)
                                return;
                            
                            // Insurer links take only the fee, fee1 and prostheses from the row.
                            // Percent, scaler and rounding are copied from the insurer's own
                            // default rule, and Adjust is not set.
                            Insurer insurer2 = chargeItem.ItemInsurers.Add(insurer.Id, insurer.Name, 0m);
                            insurer2.ShortCode = insurer.ShortCode;
                            insurer2.ItemOrgId = (int)sqlDataReader["itemorgid"];
                            insurer2.StartDate = startDate;
                            insurer2.UpdatedDate = updatedDate;
                            insurer2.DefaultRule.Fee = sqlDataReader["fee"].GetField<decimal>();
                            insurer2.Fee1 = ((sqlDataReader["fee1"] == DBNull.Value) ? 0m : ((decimal)sqlDataReader["fee1"]));
                            insurer2.Prostheses = ((sqlDataReader["prostheses"] == DBNull.Value) ? "" : ((string)sqlDataReader["prostheses"]));
                            insurer2.DefaultRule.Percent = insurer.DefaultRule.Percent;
                            insurer2.DefaultRule.Scaler = insurer.DefaultRule.Scaler;
                            insurer2.DefaultRule.Round = insurer.DefaultRule.Round;
                            insurer2.DefaultRule.RoundTo = insurer.DefaultRule.RoundTo;
                        }
                    }
                }
            }
            else
            {
                // Provider-specific link. If the provider is not in Providers.All, the row is
                // ignored.
                Provider provider = Providers.All.FindById(providerId);
                if (provider != null)
                {
                    FeeScaler feeScaler = FeeScalers.All.FindById(masterId);
                    if (feeScaler != null)
                    {
                        // The provider's group of entries may not exist yet, and the
                        // null-conditional then lets the duplicate check fall through to Add.
                        var feeScalers = chargeItem.ItemFeeScalersProviders.FindById(provider.Id);
                        // don't load if we already did
                        if (feeScalers?.FindByItemOrgId(sqlDataReader.to<int>("itemorgid")) != null)
                            return;

                        // Adding through ItemFeeScalersProviders files the entry under the
                        // provider. PrivateFeeScale is not copied in this branch.
                        FeeScaler feeScaler2 = chargeItem.ItemFeeScalersProviders.Add(provider, feeScaler.Id, feeScaler.Name, feeScaler.DefaultRule.Fee);
                        feeScaler2.ShortCode = feeScaler.ShortCode;
                        feeScaler2.ItemOrgId = (int)sqlDataReader["itemorgid"];
                        feeScaler2.StartDate = startDate;
                        feeScaler2.UpdatedDate = updatedDate;
                        feeScaler2.DefaultRule.Scaler = (Scaler)sqlDataReader["feescaler"].GetField<byte>();
                        feeScaler2.DefaultRule.Fee = sqlDataReader["fee"].GetField<decimal>();
                        feeScaler2.DefaultRule.Percent = sqlDataReader["feepercent"].GetField<decimal>();
                        feeScaler2.DefaultRule.RoundTo = (RoundTo)sqlDataReader["feeroundto"].GetField<byte>();
                        feeScaler2.DefaultRule.Round = (Round)sqlDataReader["feeround"].GetField<int>();
                        feeScaler2.DefaultRule.Adjust = sqlDataReader["feeadjust"].GetField<decimal>();
                    }
                    else
                    {
                        Subsidiser subsidiser = Subsidisers.All.FindById(masterId);
                        if (subsidiser != null)
                        {
                            var subsidisers = chargeItem.ItemSubsidisersProviders.FindById(provider.Id);
                            // don't load if we already did
                            if (subsidisers?.FindByItemOrgId(sqlDataReader.to<int>("itemorgid")) != null)
                                return;

                            Subsidiser subsidiser2 = chargeItem.ItemSubsidisersProviders.Add(provider, subsidiser.Id, subsidiser.Name, subsidiser.DefaultRule.Fee);
                            subsidiser2.ShortCode = subsidiser.ShortCode;
                            subsidiser2.ItemOrgId = (int)sqlDataReader["itemorgid"];
                            subsidiser2.StartDate = startDate;
                            subsidiser2.UpdatedDate = updatedDate;
                            subsidiser2.DefaultRule.Scaler = (Scaler)sqlDataReader["subscaler"].GetField<byte>();
                            subsidiser2.DefaultRule.Fee = sqlDataReader["subsidy"].GetField<decimal>();
                            subsidiser2.DefaultRule.Percent = sqlDataReader["subpercent"].GetField<decimal>();
                            subsidiser2.DefaultRule.RoundTo = (RoundTo)sqlDataReader["subroundto"].GetField<byte>();
                            subsidiser2.DefaultRule.Round = (Round)sqlDataReader["subround"].GetField<int>();
                            subsidiser2.DefaultRule.Adjust = sqlDataReader["subadjust"].GetField<decimal>();
                        }
                    }
                }
            }
        }, itemOrgYearFilter, _currentItemOrgYear);
        
        // Recorded after the rows are read, so a later PaginateItemOrgs reloads only for years
        // before this one.
        _currentItemOrgYear = itemOrgYearFilter;
    }

    /// <summary>
    /// Clears organisation rules and item business rules, then rebuilds them from active u_itemrule
    /// rows taken in [order] order, so each list keeps that sequence. Which target receives a row
    /// depends on which of provider, itemorg, item and master ids it carries.
    /// </summary>
    private void LoadItemRules()
    {
        // Clears rules on the shared organisation lists, so any ChargeItems instance that calls
        // this rebuilds the rules every other instance sees.
        foreach (FeeScaler item in FeeScalers.All)
        {
            item.FinancialOrganisationRules.List.Clear();
        }
        foreach (Subsidiser item2 in Subsidisers.All)
        {
            item2.FinancialOrganisationRules.List.Clear();
        }
        foreach (ChargeItem item3 in List.Cast<ChargeItem>())
        {
            // Null-conditional access skips items whose BusRules or its List has not been created.
            item3.BusRules?.List?.Clear();
        }

        @"
                select
                    [fk_provider_providerid], [fk_itemorg_itemorgid], [fk_item_itemid], [fk_master_masterid], [fk_busrule_busruleid], [itemruleid], 
                    [feescaler], [fee], [feepercent], [feeroundto], [feeround], [feeadjust], [vfprule],
                    [subscaler], [subsidy], [subpercent], [subroundto], [subround], [subadjust]
                from
                    dbo.u_itemrule
                where
                    [status] = 0
                order by
                    [order]
            "
        .with(r =>
        {
            if (!r.to<int?>("fk_provider_providerid").HasValue)
            {
                if (!r.to<int?>("fk_itemorg_itemorgid").HasValue)
                {
                    // No provider, item-org or item: an organisation-wide rule keyed only by
                    // master id.
                    if (!r.to<int?>("fk_item_itemid").HasValue)
                    {
                        if (r.to<int?>("fk_master_masterid").HasValue)
                        {
                            // The master id is tried as a fee scaler and then, separately, as a
                            // subsidiser, with no else. An id found in both lists gets the rule in
                            // both.
                            FeeScaler item = FeeScalers.All.FindById(r.to<int?>("fk_master_masterid"));
                            if (item != null)
                            {
                                FinancialOrganisationRule financialOrganisationRule = item.FinancialOrganisationRules.New();
                                // With no business rule id, the rule is built from the fee columns
                                // and the encoded vfprule text. With one, it refers to the named
                                // BusRule and is added even when that rule is not found.
                                if (!r.to<int?>("fk_busrule_busruleid").HasValue)
                                {
                                    financialOrganisationRule.Id = r.to<int>("itemruleid");
                                    financialOrganisationRule.Scaler = (Scaler)r.to<byte>("feescaler");
                                    financialOrganisationRule.Fee = r.to<decimal>("fee");
                                    financialOrganisationRule.Percent = r.to<decimal>("feepercent");
                                    financialOrganisationRule.RoundTo = (RoundTo)r.to<int>("feeroundto");
                                    financialOrganisationRule.Round = (Round)r.to<byte>("feeround");
                                    financialOrganisationRule.Adjust = r.to<decimal>("feeadjust");
                                    // A null vfprule is passed on as an empty string.
                                    financialOrganisationRule.DecodeVFPRule(r.to<string>("vfprule") ?? "");
                                }
                                else
                                {
                                    BusRule busRule = BusRules.All.FindById(r.to<int?>("fk_busrule_busruleid"));
                                    if (busRule != null)
                                    {
                                        financialOrganisationRule.BusRule = busRule;
                                    }
                                }

                                item.FinancialOrganisationRules.List.Add(financialOrganisationRule);
                            }
                            Subsidiser subsidiser = Subsidisers.All.FindById(r.to<int?>("fk_master_masterid"));
                            if (subsidiser != null)
                            {
                                FinancialOrganisationRule financialOrganisationRule2 = subsidiser.FinancialOrganisationRules.New();
                                if (!r.to<int?>("fk_busrule_busruleid").HasValue)
                                {
                                    financialOrganisationRule2.Id = r.to<int>("itemruleid");
                                    financialOrganisationRule2.Scaler = (Scaler)r.to<byte>("subscaler");
                                    financialOrganisationRule2.Fee = r.to<decimal>("subsidy");
                                    financialOrganisationRule2.Percent = r.to<decimal>("subpercent");
                                    financialOrganisationRule2.RoundTo = (RoundTo)r.to<int>("subroundto");
                                    financialOrganisationRule2.Round = (Round)r.to<byte>("subround");
                                    financialOrganisationRule2.Adjust = r.to<decimal>("subadjust");
                                    financialOrganisationRule2.DecodeVFPRule(r.to<string>("vfprule") ?? "");
                                }
                                else
                                {
                                    BusRule busRule2 = BusRules.All.FindById(r.to<int?>("fk_busrule_busruleid"));
                                    if (busRule2 != null)
                                    {
                                        financialOrganisationRule2.BusRule = busRule2;
                                    }
                                }

                                subsidiser.FinancialOrganisationRules.List.Add(financialOrganisationRule2);
                            }
                        }
                    }
                    else
                    {
                        // Item-level rows without an item-org only contribute business rules. Rows
                        // that carry just numeric fee columns are ignored here.
                        if (r.to<int?>("fk_busrule_busruleid").HasValue)
                        {
                            BusRule busRule3 = BusRules.All.FindById(r.to<int?>("fk_busrule_busruleid"));
                            if (busRule3 != null)
                            {
                                ChargeItem chargeItem = FindById(r.to<int?>("fk_item_itemid"));
                                if (chargeItem != null)
                                {
                                    chargeItem.BusRules.List.Add(busRule3);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Item-org level rule without a provider. It is attached to the item's
                    // non-provider fee scaler and subsidiser entries that share the item-org id,
                    // and both are checked.
                    if (r.to<int?>("fk_item_itemid").HasValue)
                    {
                        ChargeItem chargeItem2 = FindById(r.to<int?>("fk_item_itemid"));
                        if (chargeItem2 != null)
                        {
                            if (r.to<int?>("fk_master_masterid").HasValue)
                            {
                                FeeScaler feeScaler2 = chargeItem2.ItemFeeScalers.FindByItemOrgId(r.to<int?>("fk_itemorg_itemorgid"));
                                if (feeScaler2 != null)
                                {
                                    FinancialOrganisationRule financialOrganisationRule3 = feeScaler2.FinancialOrganisationRules.New();
                                    if (!r.to<int?>("fk_busrule_busruleid").HasValue)
                                    {
                                        financialOrganisationRule3.Id = r.to<int>("itemruleid");
                                        financialOrganisationRule3.Scaler = (Scaler)r.to<byte>("feescaler");
                                        financialOrganisationRule3.Fee = r.to<decimal>("fee");
                                        financialOrganisationRule3.Percent = r.to<decimal>("feepercent");
                                        financialOrganisationRule3.RoundTo = (RoundTo)r.to<int?>("feeroundto").Value;
                                        financialOrganisationRule3.Round = (Round)r.to<byte>("feeround");
                                        financialOrganisationRule3.Adjust = r.to<decimal>("feeadjust");
                                        financialOrganisationRule3.DecodeVFPRule(r.to<string>("vfprule") ?? "");
                                    }
                                    else
                                    {
                                        BusRule busRule4 = BusRules.All.FindById(r.to<int?>("fk_busrule_busruleid"));
                                        if (busRule4 != null)
                                        {
                                            financialOrganisationRule3.BusRule = busRule4;
                                        }
                                    }

                                    feeScaler2.FinancialOrganisationRules.List.Add(financialOrganisationRule3);
                                }
                                Subsidiser subsidiser = chargeItem2.ItemSubsidisers.FindByItemOrgId(r.to<int?>("fk_itemorg_itemorgid"));
                                if (subsidiser != null)
                                {
                                    FinancialOrganisationRule financialOrganisationRule4 = subsidiser.FinancialOrganisationRules.New();
                                    if (!r.to<int?>("fk_busrule_busruleid").HasValue)
                                    {
                                        financialOrganisationRule4.Id = r.to<int>("itemruleid");
                                        financialOrganisationRule4.Scaler = (Scaler)r.to<byte>("subscaler");
                                        financialOrganisationRule4.Fee = r.to<decimal>("subsidy");
                                        financialOrganisationRule4.Percent = r.to<decimal>("subpercent");
                                        financialOrganisationRule4.RoundTo = (RoundTo)r.to<int?>("subroundto").Value;
                                        financialOrganisationRule4.Round = (Round)r.to<byte>("subround");
                                        financialOrganisationRule4.Adjust = r.to<decimal>("subadjust");
                                        financialOrganisationRule4.DecodeVFPRule(r.to<string>("vfprule") ?? "");
                                    }
                                    else
                                    {
                                        BusRule busRule5 = BusRules.All.FindById(r.to<int?>("fk_busrule_busruleid"));
                                        if (busRule5 != null)
                                        {
                                            financialOrganisationRule4.BusRule = busRule5;
                                        }
                                    }

                                    subsidiser.FinancialOrganisationRules.List.Add(financialOrganisationRule4);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                Provider provider = Providers.All.FindById(r.to<int?>("fk_provider_providerid"));
                if (provider != null)
                {
                    // Provider rows are used only when they also carry an item-org and an item id.
                    // Other provider rows are ignored.
                    if (r.to<int?>("fk_itemorg_itemorgid").HasValue)
                    {
                        if (r.to<int?>("fk_item_itemid").HasValue)
                        {
                            ChargeItem chargeItem3 = FindById(r.to<int?>("fk_item_itemid"));
                            if (chargeItem3 != null)
                            {
                                if (r.to<int?>("fk_master_masterid").HasValue)
                                {
                                    // A matching non-provider fee scaler entry must exist before
                                    // the provider's own entry with the same item-org id receives
                                    // the rule.
                                    FeeScaler feeScaler3 = chargeItem3.ItemFeeScalers.FindByItemOrgId(r.to<int?>("fk_itemorg_itemorgid"));
                                    if (feeScaler3 != null)
                                    {
                                        ItemFeeScalersProvider itemFeeScalersProvider = chargeItem3.ItemFeeScalersProviders.FindById(provider.Id);
                                        if (itemFeeScalersProvider != null)
                                        {
                                            FeeScaler feeScaler4 = itemFeeScalersProvider.FindByItemOrgId(r.to<int?>("fk_itemorg_itemorgid"));
                                            FinancialOrganisationRule financialOrganisationRule5 = feeScaler4.FinancialOrganisationRules.New();
                                            if (!r.to<int?>("fk_busrule_busruleid").HasValue)
                                            {
                                                financialOrganisationRule5.Id = r.to<int>("itemruleid");
                                                financialOrganisationRule5.Scaler = (Scaler)r.to<byte>("feescaler");
                                                financialOrganisationRule5.Fee = r.to<decimal>("fee");
                                                financialOrganisationRule5.Percent = r.to<decimal>("feepercent");
                                                financialOrganisationRule5.RoundTo = (RoundTo)r.to<int?>("feeroundto").Value;
                                                financialOrganisationRule5.Round = (Round)r.to<byte>("feeround");
                                                financialOrganisationRule5.Adjust = r.to<decimal>("feeadjust");
                                                financialOrganisationRule5.DecodeVFPRule(r.to<string>("vfprule") ?? "");
                                            }
                                            else
                                            {
                                                BusRule busRule8 = BusRules.All.FindById(r.to<int?>("fk_busrule_busruleid"));
                                                if (busRule8 != null)
                                                {
                                                    financialOrganisationRule5.BusRule = busRule8;
                                                }
                                            }

                                            feeScaler4.FinancialOrganisationRules.List.Add(financialOrganisationRule5);
                                        }
                                    }
                                    // Subsidiser counterpart of the provider branch above, using
                                    // the sub-prefixed columns.
                                    Subsidiser subsidiser = chargeItem3.ItemSubsidisers.FindByItemOrgId(r.to<int?>("fk_itemorg_itemorgid"));
                                    if (subsidiser != null)
                                    {
                                        ItemSubsidisersProvider itemSubsidisersProvider = chargeItem3.ItemSubsidisersProviders.FindById(provider.Id);
                                        if (itemSubsidisersProvider != null)
                                        {
                                            Subsidiser subsidiser2 = itemSubsidisersProvider.FindByItemOrgId(r.to<int?>("fk_itemorg_itemorgid"));
                                            FinancialOrganisationRule financialOrganisationRule6 = subsidiser2.FinancialOrganisationRules.New();
                                            if (!r.to<int?>("fk_busrule_busruleid").HasValue)
                                            {
                                                financialOrganisationRule6.Id = r.to<int>("itemruleid");
                                                financialOrganisationRule6.Scaler = (Scaler)r.to<byte>("subscaler");
                                                financialOrganisationRule6.Fee = r.to<decimal>("subsidy");
                                                financialOrganisationRule6.Percent = r.to<decimal>("subpercent");
                                                financialOrganisationRule6.RoundTo = (RoundTo)r.to<int?>("subroundto").Value;
                                                financialOrganisationRule6.Round = (Round)r.to<byte>("subround");
                                                financialOrganisationRule6.Adjust = r.to<decimal>("subadjust");
                                                financialOrganisationRule6.DecodeVFPRule(r.to<string>("vfprule") ?? "");
                                            }
                                            else
                                            {
                                                BusRule busRule9 = BusRules.All.FindById(r.to<int?>("fk_busrule_busruleid"));
                                                if (busRule9 != null)
                                                {
                                                    financialOrganisationRule6.BusRule = busRule9;
                                                }
                                            }

                                            subsidiser2.FinancialOrganisationRules.List.Add(financialOrganisationRule6);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        });
    }

    /// <summary>
    /// Hides the base Add so new items default to today's start date, and marks the list unsorted
    /// so the next Sort call reorders it.
    /// </summary>
    public new ChargeItem Add()
    {
        var newItem = Add<ChargeItem>();
        newItem.StartDate = DateTime.Now.Date;
        _sorted = false;
        DoDataChanged();
        return newItem;
    }

    /// <summary>
    /// Typed wrapper over the base id lookup.
    /// </summary>
    public new ChargeItem FindById(int? id)
    {
        return base.FindById<ChargeItem>(id);
    }
    /// <summary>
    /// Loads item-org rows back to the requested year and rebuilds all rules when that year is
    /// earlier than any loaded so far. With rows loaded from Y-1, a lookup for Y-3 loads the extra
    /// years, and a later one for Y-2 does nothing.
    /// </summary>
    private void PaginateItemOrgs(int year)
    {
        if (year < _currentItemOrgYear)
        {
            LoadItemOrgs(year);
            LoadItemRules();
        }
    }

    /// <summary>
    /// Case-insensitive match on the full code, suffix included, among items that HadStartedBy the
    /// date. Status is not checked. The match with the latest StartDate wins, a null StartDate
    /// counts as the earliest, and on a tie the first in list order is kept.
    /// </summary>
    public ChargeItem FindByCode(string code, DateTime activeDate)
    {
        if (code.Trim() == "")
        {
            return null;
        }
        PaginateItemOrgs(activeDate.Year);
        ChargeItem result = null;
        foreach (ChargeItem item in List)
        {
            if (string.Equals(item.Code, code, StringComparison.OrdinalIgnoreCase) && item.HadStartedBy(activeDate))
            {
                if (result == null)
                {
                    result = item;
                }
                else if (item.StartDate.GetValueOrDefault().Ticks > result.StartDate.GetValueOrDefault().Ticks)
                {
                    result = item;
                }
            }
        }
        return result;
    }
    
    /// <summary>
    /// Returns the list index of the first item whose code begins with text, ignoring case. Find
    /// yields null when nothing matches, and IndexOf of null gives -1 in a list holding no null
    /// entries.
    /// </summary>
    public override int FindText(string text)
    {
        return List.IndexOf(List.Find((DataItem item) => ((ChargeItem)item).Code.StartsWith(text, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>
    /// The search text is the uppercased code plus the type suffix, so type 5 and "abc" look for
    /// "ABC (PS)". Latest start date wins as in FindByCode.
    /// </summary>
    public ChargeItem FindByCodeAndType(string code, int type, DateTime activeDate)
    {
        if (code.Trim() == "")
        {
            return null;
        }
        PaginateItemOrgs(activeDate.Year);
        string text = UpperCodeWithTypeInBrackets(type, code);
        ChargeItem result = null;
        foreach (ChargeItem item in List)
        {
            {
                if (item.Type == type && item.Code.ToUpper() == text && item.HadStartedBy(activeDate))
                {
                    if (result == null)
                    {
                        result = item;
                    }
                    else if (item.StartDate.GetValueOrDefault().Ticks > result.StartDate.GetValueOrDefault().Ticks)
                    {
                        result = item;
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns every active item of the type whose code or user code equals the suffixed text and
    /// whose date window contains activeDate. Start must be on or before, and end on or after, with
    /// either bound optional. The result list is filled through List only, not IdHash.
    /// </summary>
    public ChargeItems FindByCodeAndTypeForUpdate(string code, int type, DateTime activeDate)
    {
        PaginateItemOrgs(activeDate.Year);
        ChargeItems chargeItems = new ChargeItems(Owner);
        string text = UpperCodeWithTypeInBrackets(type, code);
        foreach (ChargeItem item in List)
        {
            if (item.Type == type && item.Status == 0 && (item.Code.ToUpper() == text || item.UserCode.ToUpper() == text) && (!item.StartDate.HasValue ? (!item.EndDate.HasValue || !(item.EndDate.Value.Ticks < activeDate.Ticks)) : (!item.EndDate.HasValue ? !(item.StartDate.Value.Ticks > activeDate.Ticks) : (item.StartDate.Value.Ticks <= activeDate.Ticks && !(item.EndDate.Value.Ticks < activeDate.Ticks)))))
            {
                chargeItems.List.Add(item);
            }
        }
        return chargeItems;
    }

    /// <summary>
    /// Compares the code uppercased but without adding a suffix, so for suffixed types the caller
    /// must pass the code with its bracket, such as "X1 (DR)".
    /// </summary>
    public ChargeItem FindByCodeChargeableOnly(string code, DateTime activeDate)
    {
        if (code.Trim() == "")
        {
            return null;
        }
        PaginateItemOrgs(activeDate.Year);
        string text = code.ToUpper();
        ChargeItem result = null;
        foreach (ChargeItem item in List)
        {
            if (item.Status == 0 && ChargeableItemTypes.Contains(item.Type.ToString()) && item.Code.ToUpper() == text && item.HadStartedBy(activeDate))
            {
                if (result == null)
                {
                    result = item;
                }
                else if (item.StartDate.GetValueOrDefault().Ticks > result.StartDate.GetValueOrDefault().Ticks)
                {
                    result = item;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Matches on UserCode instead of Code, and unlike FindByCodeChargeableOnly it accepts inactive
    /// items.
    /// </summary>
    public ChargeItem FindByClaimCodeChargeableOnly(string claimCode, DateTime activeDate)
    {
        if (claimCode.Trim() == "")
        {
            return null;
        }
        PaginateItemOrgs(activeDate.Year);
        string text = claimCode.ToUpper();
        ChargeItem result = null;
        foreach (ChargeItem item in List)
        {
            if (ChargeableItemTypes.Contains(item.Type.ToString()) && item.UserCode.ToUpper() == text && item.HadStartedBy(activeDate))
            {
                if (result == null)
                {
                    result = item;
                }
                else if (item.StartDate.GetValueOrDefault().Ticks > result.StartDate.GetValueOrDefault().Ticks)
                {
                    result = item;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Adds an exact match on the MBS flag to the code and type test. Among started items the
    /// latest start date wins.
    /// </summary>
    public ChargeItem FindByCodeAndTypeAndMbs(string code, int type, bool isMBS, DateTime activeDate)
    {
        if (code.Trim() == "")
        {
            return null;
        }
        PaginateItemOrgs(activeDate.Year);
        string text = UpperCodeWithTypeInBrackets(type, code);
        ChargeItem result = null;
        foreach (ChargeItem item in List)
        {
            if (item.Type == type && item.MBS == isMBS && item.Code.ToUpper() == text)
            {
                if (item.HadStartedBy(activeDate))
                {
                    if (result == null)
                    {
                        result = item;
                    }
                    else if (item.StartDate.GetValueOrDefault().Ticks > result.StartDate.GetValueOrDefault().Ticks)
                    {
                        result = item;
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the first item in list order whose start date equals startDate to the tick. Items
    /// without a start date never match, and HadStartedBy is not applied.
    /// </summary>
    public ChargeItem FindByCodeAndStartDateAndType(string code, int type, DateTime startDate)
    {
        if (code.Trim() == "")
        {
            return null;
        }
        PaginateItemOrgs(startDate.Year);
        string upperCode = UpperCodeWithTypeInBrackets(type, code);
        return (ChargeItem)_list.Find((DataItem item) =>
        {
            ChargeItem chargeItem2 = (ChargeItem)item;
            if (chargeItem2.Type == type && chargeItem2.Code.ToUpper() == upperCode && chargeItem2.StartDate.HasValue)
            {
                return chargeItem2.StartDate.Value.Ticks == startDate.Ticks;
            }
            return false;
        });
    }

    public ChargeItem FindFacilityFeeUninsuredChargeItem()
    {
        // Each row returned overwrites id, so if several active items are linked to a matching
        // business rule, the last row read decides. The name is matched with LIKE wildcards around
        // the words.
        int? id = null;
        "select [itemid] from dbo.u_item where [status] = 0 and [itemid] in (select [fk_item_itemid] from dbo.u_itemrule where [status] = 0 and [fk_busrule_busruleid] in (select [busruleid] from dbo.r_busrule where [name] like '%Facility%Fee%Uninsured%'))".with(r =>
        {
            id = (int?)r.GetValue(0);
        });
        
        // The id is resolved within this list, so an item absent from it returns null even though
        // the query found it.
        return id.HasValue ? FindById(id) : null;
    }

    /// <summary>
    /// Same pattern as FindFacilityFeeUninsuredChargeItem, keyed on business rules whose name
    /// contains "excess".
    /// </summary>
    public ChargeItem FindExcessChargeItem()
    {
        int? id = null;
        "select [itemid] from dbo.u_item where [status] = 0 and [itemid] in (select [fk_item_itemid] from dbo.u_itemrule where [status] = 0 and [fk_busrule_busruleid] in (select [busruleid] from dbo.r_busrule where [name] like '%excess%'))".with(r =>
        {
            id = (int?)r.GetValue(0);
        });
        
        return id.HasValue ? FindById(id) : null;
    }

    /// <summary>
    /// Same pattern again, keyed on business rule names containing "overpayment".
    /// </summary>
    public ChargeItem FindOverpaymentChargeItem()
    {
        int? id = null;
        "select [itemid] from dbo.u_item where [status] = 0 and [itemid] in (select [fk_item_itemid] from dbo.u_itemrule where [status] = 0 and [fk_busrule_busruleid] in (select [busruleid] from dbo.r_busrule where [name] like '%overpayment%'))".with(r =>
        {
            id = (int?)r.GetValue(0);
        });
        
        return id.HasValue ? FindById(id) : null;
    }

    /// <summary>
    /// Parses "CODE:QTY" and looks the code up in the shared All list, not this instance. "ABC:3"
    /// gives code ABC and quantity 3, and "ABC" gives quantity 1. A non-numeric quantity makes
    /// TryParse set it to 0.
    /// </summary>
    public ChargeItem FindByCodeGroupChargeItemCode(string codeGroupItemCode, DateTime? date, out int quantity)
    {
        ChargeItem chargeItem = null;
        quantity = 1;
        if (codeGroupItemCode.Trim() == "")
        {
            return chargeItem;
        }
        quantity = 1;
        // The colon is located in the untrimmed input, and the text before it is trimmed
        // afterwards.
        int num = codeGroupItemCode.IndexOf(":");
        string text = codeGroupItemCode.Trim();
        if (num > -1)
        {
            int.TryParse(codeGroupItemCode.Substring(num + 1).Trim(), out quantity);
            text = codeGroupItemCode.Substring(0, num);
        }
        text = text.Trim();
        // date.Value throws when date is null, so callers must supply a date for any non-blank
        // code.
        chargeItem = All.FindByCode(text, date.Value);
        if (chargeItem == null)
        {
            // Falls back to the prosthesis and then the materials suffix, so a bare code also
            // finds a type 5 or type 4 item.
            chargeItem = All.FindByCode(text + " (PS)", date.Value);
            if (chargeItem == null)
            {
                chargeItem = All.FindByCode(text + " (MA)", date.Value);
            }
        }
        return chargeItem;
    }

    public override string AvailableFilterTypes()
    {
        // Filter types in Name:Value,Value; form offered to the list UI. Filter handles them in
        // its Status case.
        return "Status:Active,Inactive;";
    }

    public override string AvailableTextFilterTypes()
    {
        return "Code,Name";
    }

    /// <summary>
    /// Builds a new list of items passing a named test. Unless the type starts with "Show Only", an
    /// item failing the test is still kept when its ToString begins with match, case-sensitively.
    /// An unrecognised type therefore relies on that fallback alone.
    /// </summary>
    public override DataList Filter(string type, string match)
    {
        Regex exp = MatchesRegex(match);
        var filteredItems = new ChargeItems(null);
        foreach (ChargeItem item in List)
        {
            bool addItem = false;
            switch (type)
            {
                case "Status":
                    switch (match)
                    {
                        case "Active":
                            // A status of 0 is active. Any other value, including the 1 set by
                            // Delete, is inactive.
                            addItem = item.Status == 0;
                            break;
                        case "Inactive":
                            addItem = item.Status != 0;
                            break;
                    }
                    break;
                case "Discontinued":
                    // Only the first letter of match counts, case-insensitively: N keeps
                    // non-discontinued items, Y keeps discontinued ones.
                    if (match.ToUpper().StartsWith("N"))
                    {
                        addItem = item.Discontinued == 0;
                    }
                    else if (match.ToUpper().StartsWith("Y"))
                    {
                        addItem = item.Discontinued != 0;
                    }

                    break;
                case "Code":
                case "ShortCode":
                    addItem = exp.IsMatch(item.Code);
                    break;
                case "Name":
                    addItem = item.Name.ToUpper().Contains(match.ToUpper());
                    break;
                case "Category":
                    // Items with no category are skipped. Otherwise the upper-cased category name
                    // must match the regex or begin with match.
                    if(item.ChargeCategory!=null) addItem = exp.IsMatch(item.ChargeCategory.Name.ToUpper()) || item.ChargeCategory.Name.ToUpper().StartsWith(match.ToUpper());
                    break;
                case "Description":
                    addItem = exp.IsMatch(item.Description);
                    break;
                case "Show Only Items At Specified Location":
                    // MatfacId is set only by LoadMaterial for a location, so this keeps items
                    // that have a stock record there.
                    addItem = item.MatfacId.HasValue;
                    break;
                case "Show Only Materials":
                    addItem = item.Type == 4;
                    break;
                case "Show Only Prostheses":
                    addItem = item.Type == 5;
                    break;
            }

            if (!addItem && !type.StartsWith("Show Only"))
            {
                addItem = item.ToString().StartsWith(match);
            }
            if (addItem)
            {
                filteredItems.List.Add(item);
                // Items go into IdHash as well as List, so FindById works on the filtered result.
                filteredItems.IdHash.Add(item.Id, item);
            }
        }

        return filteredItems;
    }

    /// <summary>
    /// Active items of the selected type started by the date and, when an organisation is selected,
    /// priced for it. One item per code is kept. A selected organisation that is neither a fee
    /// scaler nor a subsidiser leaves the result empty.
    /// </summary>
    public ChargeItems CurrentItemsForFinancialOrganisation(DateTime activeDate)
    {
        PaginateItemOrgs(activeDate.Year);
        Sort();
        ChargeItems chargeItems = new ChargeItems(_owner);
        foreach (ChargeItem item in List)
        {
            if (item.Status != 0)
            {
                continue;
            }
            bool flag = true;
            // Matches the exact type value, or any type for All, or any type passing the
            // ChargeableItemTypes substring test for Chargeable.
            flag = item.Type == (int)_typeFilter || _typeFilter == ItemTypeFilter.All || (_typeFilter == ItemTypeFilter.Chargeable && ChargeableItemTypes.Contains(item.Type.ToString()));
            if (flag && (flag = item.HadStartedBy(activeDate)))
            {
                flag = false;
                if (_selectedFinancialOrganisation == null)
                {
                    flag = true;
                }
                else if (_selectedFinancialOrganisation is FeeScaler && item.GetFeeScalerFee((FeeScaler)_selectedFinancialOrganisation, activeDate, null, null) != 0m)
                {
                    flag = true;
                } 
                else if (_selectedFinancialOrganisation is Subsidiser && item.GetSubsidiserSubsidy((Subsidiser)_selectedFinancialOrganisation, activeDate, null, null) != 0m)
                {
                    flag = true;
                }
            }

            if (flag)
            {
                // Relies on the preceding Sort to keep equal codes adjacent. For each run of one
                // code, the entry with the latest start date is kept, and an undated kept entry is
                // replaced by any later one. With codes A(no start), A(start D1), A(start D2>D1),
                // A(start D2) is kept.
                if (chargeItems.Count > 0)
                {
                    ChargeItem chargeItem = (ChargeItem)chargeItems[chargeItems.Count - 1];
                    if (chargeItem.Code == item.Code)
                    {
                        if (!chargeItem.StartDate.HasValue)
                        {
                            chargeItems.List.RemoveAt(chargeItems.Count - 1);
                            chargeItems.List.Add(item);
                        }
                        else if (item.StartDate.HasValue && item.StartDate.Value.Ticks > chargeItem.StartDate.Value.Ticks)
                        {
                            chargeItems.List.RemoveAt(chargeItems.Count - 1);
                            chargeItems.List.Add(item);
                        }
                    }
                    else
                    {
                        chargeItems.List.Add(item);
                    }
                }
                else
                {
                    chargeItems.List.Add(item);
                }
            }
        }

        chargeItems.DisplayDate = _displayDate;
        return chargeItems;
    }

    /// <summary>
    /// Active and status-1 material and prosthesis items started by the date, with stock loaded for
    /// the unit's location. The same ChargeItem objects are reused, so their stock fields change
    /// for every list holding them.
    /// </summary>
    public ChargeItems AllStockChargeItems(DateTime activeDate, Unit unit)
    {
        PaginateItemOrgs(activeDate.Year);
        Sort();
        ChargeItems chargeItems = new ChargeItems(_owner);
        foreach (ChargeItem item in List)
        {
            if (item.Status <= 1 && (item.Type == 4 || item.Type == 5) && (!item.StartDate.HasValue || item.StartDate.Value <= activeDate))
            {
                // unit.Id.Value requires the unit to have an id.
                chargeItems.LoadMaterial(item, unit.Id.Value);
                chargeItems.Add<ChargeItem>(item);
            }
        }

        chargeItems.DisplayDate = _displayDate;
        return chargeItems;
    }

    /// <summary>
    /// Active items of one type, with no date test and no per-code reduction. Entries are added to
    /// IdHash too.
    /// </summary>
    public ChargeItems FilterByType(int type)
    {
        Sort();
        ChargeItems chargeItems = new ChargeItems(_owner);
        foreach (ChargeItem item in List)
        {
            if (item.Status == 0 && item.Type == type)
            {
                chargeItems.List.Add(item);
                chargeItems.IdHash.Add(item.Id, item);
            }
        }

        return chargeItems;
    }

    /// <summary>
    /// Like CurrentItemsForFinancialOrganisation without the organisation test. It keeps one item
    /// per code, preferring the latest start date, and depends on Sort for adjacency.
    /// </summary>
    public ChargeItems FilterByType(int type, DateTime activeDate)
    {
        PaginateItemOrgs(activeDate.Year);
        Sort();
        ChargeItems chargeItems = new ChargeItems(_owner);
        foreach (ChargeItem item in List)
        {
            if (item.Status != 0 || item.Type != type || !item.HadStartedBy(activeDate))
            {
                continue;
            }
            if (chargeItems.Count > 0)
            {
                ChargeItem chargeItem = (ChargeItem)chargeItems[chargeItems.Count - 1];
                if (chargeItem.Code == item.Code)
                {
                    if (!chargeItem.StartDate.HasValue)
                    {
                        chargeItems.List.RemoveAt(chargeItems.Count - 1);
                        chargeItems.List.Add(item);
                    }
                    else if (item.StartDate.HasValue && item.StartDate.Value.Ticks > chargeItem.StartDate.Value.Ticks)
                    {
                        chargeItems.List.RemoveAt(chargeItems.Count - 1);
                        chargeItems.List.Add(item);
                    }
                }
                else
                {
                    chargeItems.List.Add(item);
                }
            }
            else
            {
                chargeItems.List.Add(item);
            }
        }

        return chargeItems;
    }

    public override bool DisplayNewButton()
    {
        // Always false: the grid hides its New button for this list.
        return false;
    }

    /// <summary>
    /// Column headers per mode, remembering the mode for ColumnFrozen and GetBackColour. Mode 1 is
    /// Code, Name, Category and Base Fee, then one column per current fee scaler and per active
    /// subsidiser. Two fee scalers and three subsidisers give nine columns, with subsidisers at
    /// indexes 6 to 8.
    /// </summary>
    public override string[] ColumnNames(int columnMode)
    {
        _currentColumnMode = columnMode;
        if (columnMode == 1)
        {
            FeeScalers feeScalers = FeeScalers.All.CurrentFeeScalers();
            DataList dataList = Subsidisers.All.Filter("Status", "Active");
            string[] array = new string[feeScalers.Count + dataList.Count + 4];
            array[0] = "Code";
            array[1] = "Name";
            array[2] = "Category";
            array[3] = "Base Fee";
            for (int i = 0; i < feeScalers.Count; i++)
            {
                array[i + 4] = ((FeeScaler)feeScalers[i]).ShortCode;
            }

            for (int j = 0; j < dataList.Count; j++)
            {
                array[j + feeScalers.Count + 4] = ((Subsidiser)dataList[j]).ShortCode;
            }

            return array;
        }

        if (columnMode == 3)
        {
            return new string[6] { "Code", "Name", "Category", "Max Benefit", "Min Benefit", "Gap" };
        }

        if (columnMode == 4)
        {
            return new string[7]
            {
                "Name",
                "ShortCode",
                "Type",
                "Category",
                "StockLevel",
                "Re-Order Point",
                "Discontinued"
            };
        }

        if (columnMode == 5)
        {
            return new string[8]
            {
                "Name",
                "ShortCode",
                "Type",
                "Category",
                "StockLevel",
                "Actual Stock",
                "Re-Order Point",
                "Discontinued"
            };
        }

        if (columnMode == 6)
        {
            return new string[7]
            {
                "Name",
                "ShortCode",
                "Category",
                "Discontinued",
                "Show Only Items At Specified Location",
                "Show Only Materials",
                "Show Only Prostheses"
            };
        }

        if (columnMode == 7)
        {
            return new string[3] { "Name", "ShortCode", "Charges" };
        }

        // Any other mode, including 2, falls back to a two-column code and name layout.
        return new string[2] { "Code", "Name" };
    }

    /// <summary>
    /// Widths for the same modes as ColumnNames. In mode 1 the first three widths are fixed and
    /// every later column, Base Fee included, is 70.
    /// </summary>
    public override int[] ColumnWidths(int columnMode)
    {
        if (columnMode == 1)
        {
            FeeScalers feeScalers = FeeScalers.All.CurrentFeeScalers();
            DataList dataList = Subsidisers.All.Filter("Status", "Active");
            int[] array = new int[feeScalers.Count + dataList.Count + 4];
            array[0] = 70;
            array[1] = 400;
            array[2] = 100;
            for (int i = 3; i < feeScalers.Count + dataList.Count + 4; i++)
            {
                array[i] = 70;
            }

            return array;
        }

        if (columnMode == 3)
        {
            return new int[6] { 70, 400, 100, 70, 70, 70 };
        }

        if (columnMode == 4)
        {
            return new int[7] { 270, 100, 100, 200, 110, 110, 110 };
        }

        if (columnMode == 5)
        {
            return new int[8] { 210, 100, 100, 150, 110, 110, 110, 110 };
        }

        if (columnMode == 7)
        {
            return new int[3] { 100, 200, 100 };
        }

        return new int[2] { 100, 300 };
    }

    public override bool ColumnAlignRight(int colIndex)
    {
        // Every column past Category, index 3 onwards, is right-aligned regardless of mode.
        return colIndex > 2;
    }

    public override bool ColumnFrozen(int colIndex)
    {
        // Mode 10 freezes no columns. Every other mode freezes indexes 0 to 3.
        if (_currentColumnMode == 10)
        {
            return false;
        }

        return colIndex < 4;
    }

    /// <summary>
    /// Background for column i and row j. In mode 5, rows within Count colour only the Actual Stock
    /// column specially. Otherwise fee scaler columns are orange when based on another scaler and
    /// blue if not, later columns green, and the first four grey or white, or purple when the
    /// shared list has a selected provider.
    /// </summary>
    public override Colour GetBackColour(int i, int j)
    {
        if (j < Count)
        {
            if (_currentColumnMode == 5)
            {
                if (i == 5)
                {
                    return SystemColours.ActualStock;
                }

                return base.GetBackColour(i, j);
            }
        }

        FeeScalers feeScalers = FeeScalers.All.CurrentFeeScalers();
        // Even rows get the darker of each colour pair, giving alternating row shading.
        bool flag = j % 2 == 0;
        // Fee scaler columns run from index 4 to 3 + Count; column 3 (Base Fee) takes the
        // default shading below.
        if (i >= 4 && i <= feeScalers.Count + 3)
        {
            // Column 4 maps to the first current fee scaler, column 5 to the second, and so on.
            FeeScaler feeScaler = (FeeScaler)feeScalers[i - 4];
            if (feeScaler != null && feeScaler.BasedOnFeeScalerId.HasValue)
            {
                if (flag)
                {
                    return Colour.FromArgb(byte.MaxValue, 192, 96);
                }

                return Colour.FromArgb(byte.MaxValue, 224, 112);
            }

            if (flag)
            {
                return Colour.FromArgb(96, 192, byte.MaxValue);
            }

            return Colour.FromArgb(112, 224, byte.MaxValue);
        }

        // Columns past the fee scalers are the subsidiser columns from ColumnNames mode 1.
        if (i > feeScalers.Count + 3)
        {
            if (flag)
            {
                return Colour.FromArgb(192, byte.MaxValue, 192);
            }

            return Colour.FromArgb(224, byte.MaxValue, 224);
        }


        // Reads the shared All instance's provider, so selecting a provider on All recolours these
        // columns in every list.
        if (ChargeItems.All.SelectedProvider == null)
        {
            if (flag)
            {
                return Colour.FromArgb(240, 240, 240);
            }

            return Colour.FromArgb(byte.MaxValue, byte.MaxValue, byte.MaxValue);
        }

        if (flag)
        {
            return Colour.FromArgb(192, 96, byte.MaxValue);
        }

        return Colour.FromArgb(224, 112, byte.MaxValue);
    }

    /// <summary>
    /// Fee scaler and subsidiser cells get the Changed colour when the item's entry in effect on
    /// _displayDate has a rule scaler other than NoChange. The provider-specific entry of the
    /// shared selected provider is checked first, then the organisation-wide one.
    /// </summary>
    public override Colour GetForeColour(int i, int j)
    {
        FeeScalers feeScalers = FeeScalers.All.CurrentFeeScalers();
        DataList dataList = Subsidisers.All.Filter("Status", "Active");
        if (j >= 0 && j < List.Count)
        {
            ChargeItem chargeItem = (ChargeItem)List[j];
            if (i < 4)
            {
                // Code, Name, Category and Base Fee cells use the normal text colour.
                return SystemColours.WindowText;
            }

            if (i < feeScalers.Count + 4)
            {
                FeeScaler feeScaler = (FeeScaler)feeScalers[i - 4];
                FeeScaler feeScaler2 = null;
                if (ChargeItems.All.SelectedProvider != null)
                {
                    ItemFeeScalersProvider itemFeeScalersProvider = chargeItem.ItemFeeScalersProviders.FindById(ChargeItems.All.SelectedProvider.Id);
                    if (itemFeeScalersProvider != null)
                    {
                        feeScaler2 = itemFeeScalersProvider.FindById(feeScaler.Id, _displayDate);
                    }
                }

                if (feeScaler2 == null)
                {
                    feeScaler2 = chargeItem.ItemFeeScalers.FindById(feeScaler.Id, _displayDate);
                }

                if (feeScaler2 != null && feeScaler2.DefaultRule.Scaler != Scaler.NoChange)
                {
                    return SystemColours.Changed;
                }
            }
            else if (i < feeScalers.Count + dataList.Count + 4)
            {
                // Subsidiser columns follow the fee scaler columns, so the subsidiser index is the
                // column minus the fee scaler count minus 4.
                Subsidiser subsidiser = (Subsidiser)dataList[i - feeScalers.Count - 4];
                Subsidiser subsidiser2 = null;
                if (ChargeItems.All.SelectedProvider != null)
                {
                    ItemSubsidisersProvider itemSubsidisersProvider =
                        chargeItem.ItemSubsidisersProviders.FindById(ChargeItems.All.SelectedProvider.Id);
                    if (itemSubsidisersProvider != null)
                    {
                        subsidiser2 = itemSubsidisersProvider.FindById(subsidiser.Id, _displayDate);
                    }
                }
                if (subsidiser2 == null)
                {
                    subsidiser2 = chargeItem.ItemSubsidisers.FindById(subsidiser.Id, _displayDate);
                }

                if (subsidiser2 != null && subsidiser2.DefaultRule.Scaler != Scaler.NoChange)
                {
                    return SystemColours.Changed;
                }
            }
        }

        // Rows outside the list and cells with no changed rule use the base colour.
        return base.GetForeColour(i, j);
    }

    /// <summary>
    /// Orders by code with string.CompareTo, which is culture-sensitive, and then by status, so an
    /// active version of a code comes before inactive ones. It runs only while _sorted is false.
    /// </summary>
    public override void Sort()
    {
        if (!_sorted)
        {
            _list.Sort((DataItem x, DataItem y) =>
            {
                string str = ((ChargeItem)x).Code ?? "";
                string str2 = ((ChargeItem)y).Code ?? "";
                int num = str.CompareTo(str2);
                if (num == 0)
                {
                    return ((ChargeItem)x).Status.CompareTo(((ChargeItem)y).Status);
                }

                return num;
            });
            _sorted = true;
            DoDataChanged();
        }
    }

    /// <summary>
    /// Undated items first, then newest start date first. Items with equal dates put the higher Id
    /// first, which requires both Ids to be set.
    /// </summary>
    public void SortByStartdate()
    {
        _list.Sort(delegate (DataItem x, DataItem y)
        {
            DateTime? startDate = ((ChargeItem)x).StartDate;
            DateTime? startDate2 = ((ChargeItem)y).StartDate;
            if (!startDate.HasValue && !startDate2.HasValue)
            {
                return 0;
            }

            if (!startDate.HasValue && startDate2.HasValue)
            {
                return -1;
            }

            if (startDate.HasValue && !startDate2.HasValue)
            {
                return 1;
            }

            if (startDate == startDate2)
            {
                int value = ((ChargeItem)y).Id.Value;
                return value.CompareTo(((ChargeItem)x).Id.Value);
            }

            return startDate2.Value.CompareTo(startDate.Value);
        });
    }

    /// <summary>
    /// Adds an item already holding an id to both List and IdHash and marks the list unsorted.
    /// Nothing is written to the database here.
    /// </summary>
    public void AddNew(ChargeItem chargeItem)
    {
        chargeItem.DoDataChanged();
        List.Add(chargeItem);
        IdHash.Add(chargeItem.Id, chargeItem);
        _sorted = false;
        DoDataChanged();
    }

    /// <summary>
    /// Every active item whose code matches exactly, case included, is deleted through
    /// financialchargeitemsdelete and marked status 1 in memory, so all dated versions of the code
    /// go.
    /// </summary>
    public void Delete(string code)
    {
        foreach (ChargeItem item in List)
        {
            if (item.Status == 0 && item.Code == code)
            {
                @"financialchargeitemsdelete @itemid".with("@itemid int", item.Id);
                item.Status = 1;
                DoDataChanged();
            }
        }
    }

    /// <summary>
    /// Applies the default GST mode and percent from FinancialOptions, using the materials settings
    /// for type 4 and the prosthesis settings for type 5. A mode text other than "1", "2" or "3"
    /// leaves GST as it was, but the percent is always assigned. The item is not saved.
    /// </summary>
    public void SetDefaultGST(ChargeItem chargeItem)
    {
        FinancialOptions financialOptions = new FinancialOptions();
        string text = financialOptions.GST;
        decimal gSTPercent = financialOptions.GSTPercent;
        if (chargeItem.Type == 4)
        {
            text = financialOptions.GSTM;
            gSTPercent = financialOptions.GSTPercentM;
        }
        else if (chargeItem.Type == 5)
        {
            text = financialOptions.GSTP;
            gSTPercent = financialOptions.GSTPercentP;
        }

        if (text == "1")
        {
            chargeItem.GST = GSTMode.Included;
        }
        else if (text == "2")
        {
            chargeItem.GST = GSTMode.AddWhenBilled;
        }
        else if (text == "3")
        {
            chargeItem.GST = GSTMode.Exempt;
        }

        chargeItem.GSTPercent = gSTPercent;
    }

    /// <summary>
    /// Uppercases the code and appends the type's suffix when the text does not already contain it
    /// anywhere. Type 6 and "room" give "ROOM (AC)", "room (ac)" gives "ROOM (AC)" unchanged, and
    /// other types are only uppercased.
    /// </summary>
    public string UpperCodeWithTypeInBrackets(int type, string code)
    {
        string text = code.ToUpper();
        switch (type)
        {
            case 4: // materials
                if (!text.Contains("(MA)"))
                {
                    text += " (MA)";
                }

                break;
            case 5: // prosthese
                if (!text.Contains("(PS)"))
                {
                    text += " (PS)";
                }
                break;
            case 6: // accommodation
                if (!text.Contains("(AC)"))
                {
                    text += " (AC)";
                }
                break;
            case 9: // drugs
                if (!text.Contains("(DR)"))
                {
                    text += " (DR)";
                }
                break;
            case 10: // consumables
                if (!text.Contains("(CB)"))
                {
                    text += " (CB)";
                }
                break;
            case 11: // dressings
                if (!text.Contains("(DT)"))
                {
                    text += " (DT)";
                }
                break;
        }

        return text;
    }

    /// <summary>
    /// Sets the GST mode (1 Included, 2 AddWhenBilled, 3 Exempt) and percent on every item of the
    /// type and saves each one. Any other gst value keeps the mode but still updates and saves the
    /// percent.
    /// </summary>
    public void ResetGSTDefaults(int type, int gst, decimal gstPercent)
    {
        foreach (ChargeItem item in List)
        {
            if (item.Type == type)
            {
                if (gst == 1)
                {
                    item.GST = GSTMode.Included;
                }
                else if (gst == 2)
                {
                    item.GST = GSTMode.AddWhenBilled;
                }
                else if (gst == 3)
                {
                    item.GST = GSTMode.Exempt;
                }

                item.GSTPercent = gstPercent;
                item.Save();
            }
        }
    }
}
