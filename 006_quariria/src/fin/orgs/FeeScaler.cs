/*
 * Models fee scaler organisations and persists them at three levels: the scaler's own defaults and
 * rules, its rules for one charge item, and its rules for one charge item under one provider. Each
 * Save overload writes a header row, clears the stored rules for that scope, then re-inserts the
 * in-memory rules numbered from 1. The item-level saves take the new item-org id from the header
 * call and reuse it for the rule calls that follow. FeeScalers and FeeScalersAndInsurers are
 * lazily loaded, cached lists that reload when expired, with filtering, lookup and grid column
 * support. FeeScalerInsurer is a lighter row type used only by the combined list.
 */
using quariria.model;
using quariria.setup;
using static quariria.viewinterfaces.Statics;
using lanvevel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace quariria.fin.orgs
{
    /// <summary>
    /// A financial organisation in the 'Fee Scaler' role, extended with subsidy, private fee scale,
    /// assistance multiplier and inheritance settings. Each property setter calls DoDataChanged
    /// only when the new value differs from the stored one, so assigning an unchanged value raises
    /// nothing.
    /// </summary>
    public class FeeScaler : FinancialOrganisation
    {
        private int? _usualSubsidiserId;
        private string _privateFeeScale;
        private decimal _assistanceFeeMultiplier;
        private bool _useOrgFees;
        /// <summary>
        /// Id of another fee scaler this one is based on, from u_master.fk_feescaler_masterid;
        /// protected, so subclasses can read and set it without going through the setter.
        /// </summary>
        protected int? _basedOnFeeScalerId;

        public int? UsualSubsidiserId
        {
            get
            {
                return _usualSubsidiserId;
            }
            set
            {
                if(value != _usualSubsidiserId)
                {
                    _usualSubsidiserId = value;
                    DoDataChanged();
                }
            }
        }

        public string PrivateFeeScale
        {
            get
            {
                return _privateFeeScale;
            }
            set
            {
                if(value != _privateFeeScale)
                {
                    _privateFeeScale = value;
                    DoDataChanged();
                }
            }
        }

        public decimal AssistanceFeeMultiplier
        {
            get
            {
                return _assistanceFeeMultiplier;
            }
            set
            {
                if(value != _assistanceFeeMultiplier)
                {
                    _assistanceFeeMultiplier = value;
                    DoDataChanged();
                }
            }
        }

        public bool UseOrgFees
        {
            get
            {
                return _useOrgFees;
            }
            set
            {
                if(value != _useOrgFees)
                {
                    _useOrgFees = value;
                    DoDataChanged();
                }
            }
        }

        public int? BasedOnFeeScalerId
        {
            get
            {
                return _basedOnFeeScalerId;
            }
            set
            {
                if(value != _basedOnFeeScalerId)
                {
                    _basedOnFeeScalerId = value;
                    DoDataChanged();
                }
            }
        }

        /// <summary>
        /// Returns the private fee scales recorded on item-org rows for this master id, with an
        /// empty string always first in the list. The query uses distinct, and null or empty values
        /// from the database are skipped, so "" appears only once, as the leading entry.
        /// </summary>
        public List<string> AppliedPrivateFeeScales()
        {
            List<string> scales = new List<string>();
            // The leading empty entry gives callers a blank choice; it is added before the query,
            // so a scaler with no item rows still returns a list of one element.
            scales.Add("");

            // Get items...
            "select distinct u_itemorg.[privatefeescale] from dbo.u_itemorg inner join dbo.u_master on (u_itemorg.[fk_master_masterid] = u_master.[masterid]) where (u_itemorg.[fk_master_masterid] = @id)".with(
                "@id int",

                delegate (IDataReader r)
                {
                    // A database null becomes "" here and is then dropped by the check below.
                    string scale = r.to<string>("privatefeescale") ?? "";
                    if(scale != "")
                    {
                        scales.Add(scale);
                    }
                },

                _id
            );

            return scales;
        }

        /// <summary>
        /// Runs the FinancialMasterReset procedure for this id and user, then brings the cached
        /// charge items into line by removing this scaler from each item's item-level list and from
        /// the list held for every provider. Only the first entry that FindById returns is removed
        /// from each list.
        /// </summary>
        public void Reset(string user)
        {
            "exec dbo.FinancialMasterReset".with(
                "",
                _id, user
            );

            // ChargeItems.All and Providers.All are the shared caches, so the removals show up for
            // any other code that holds those lists.
            foreach(ChargeItem chargeItem in ChargeItems.All)
            {
                FeeScaler feeScaler = chargeItem.ItemFeeScalers.FindById(_id);
                if (feeScaler != null)
                {
                    chargeItem.ItemFeeScalers.List.Remove(feeScaler);
                }

                // Every provider in the cache is checked against every charge item, so the cost is
                // items × providers lookups; an item with no entry for a provider is skipped.
                foreach(Provider provider in Providers.All)
                {
                    ItemFeeScalersProvider itemFeeScalersProvider = chargeItem.ItemFeeScalersProviders.FindById(provider.Id);
                    if (itemFeeScalersProvider != null)
                    {
                        feeScaler = itemFeeScalersProvider.FindById(_id);
                        if (feeScaler != null)
                        {
                            itemFeeScalersProvider.List.Remove(feeScaler);
                        }
                    }
                }

                // DoDataChanged is raised on each charge item whether or not anything was removed
                // from it.
                chargeItem.DoDataChanged();
            }
        }

        /// <summary>
        /// Same as Reset but limited to provider-level data: it runs FinancialItemProviderReset and
        /// removes this scaler only from each item's per-provider lists, leaving the item-level
        /// ItemFeeScalers lists untouched.
        /// </summary>
        public void ResetProviders(string user)
        {
            "exec [dbo].[FinancialItemProviderReset]".with(
                "",
                _id, user
            );

            foreach (ChargeItem chargeItem in ChargeItems.All)
            {
                foreach (Provider provider in Providers.All)
                {
                    ItemFeeScalersProvider itemFeeScalersProvider = chargeItem.ItemFeeScalersProviders.FindById(provider.Id);
                    if (itemFeeScalersProvider != null)
                    {
                        FeeScaler feeScaler = itemFeeScalersProvider.FindById(_id);
                        if (feeScaler != null)
                        {
                            itemFeeScalersProvider.List.Remove(feeScaler);
                        }
                    }
                }

                chargeItem.DoDataChanged();
            }
        }

        /// <summary>
        /// Builds a new FeeScaler from the argument rather than from this instance: identity, name,
        /// short code, subsidiser, private fee scale, every default-rule field, and a per-rule copy
        /// of the organisation rules.
        /// </summary>
        public FeeScaler Copy(FeeScaler feeScalar)
        {
            FeeScaler copy = new FeeScaler();

            // The copy keeps the source's id, so it refers to the same database record; saving the
            // copy writes to that record.
            copy.Id = feeScalar._id;
            copy.Name = feeScalar._name;
            copy.ShortCode = feeScalar._shortCode;
            copy.UsualSubsidiserId = feeScalar._usualSubsidiserId;
            copy.PrivateFeeScale = feeScalar.PrivateFeeScale;

            // Default-rule fields are copied one by one into the copy's own DefaultRule instance,
            // so later edits to either rule do not affect the other through this object.
            copy.DefaultRule.Adjust = feeScalar._defaultRule.Adjust;
            copy.DefaultRule.Fee = feeScalar._defaultRule.Fee;
            copy.DefaultRule.Percent = feeScalar._defaultRule.Percent;
            copy.DefaultRule.Round = feeScalar._defaultRule.Round;
            copy.DefaultRule.RoundTo = feeScalar._defaultRule.RoundTo;
            copy.DefaultRule.Scale = feeScalar._defaultRule.Scale;
            copy.DefaultRule.Scaler = feeScalar._defaultRule.Scaler;
            copy.DefaultRule.ItemSortOrderBy = feeScalar._defaultRule.ItemSortOrderBy;

            // Each rule is copied through FinancialOrganisationRule.Copy and appended in the same
            // order, which keeps the sequence that Save later writes as @order.
            foreach (FinancialOrganisationRule rule in feeScalar._financialOrganisationRules.List)
            {
                FinancialOrganisationRule ruleCopy = rule.Copy(rule);
                copy.FinancialOrganisationRules.List.Add(ruleCopy);
            }

            return copy;
        }

        /// <summary>
        /// Saves organisation-level data in three steps: the default fee settings through
        /// financialfeescalersave, then financialmasterrulesclear removes every stored rule for
        /// this master, then each rule in the list is written again. Because of the clear, a rule
        /// taken out of the list is gone from the database after the save, and the clear has to
        /// come before the re-inserts or the new rules would be deleted as well.
        /// </summary>
        public override void Save()
        {
            // Save Fee Scaler Defaults
            @"exec dbo.financialfeescalersave 
                @id, @feescaler, @feepercent, @feeroundto, 
                @feeround, @feeadjust, @subsidiserid, 
                @assistmulti, @useorgfees, @basedonfeescalerid, @username, @ItemSortOrder".with(

                "@id int, @feescaler tinyint, @feepercent decimal(10,2), @feeroundto int, " +
                "@feeround tinyint, @feeadjust decimal(10,2), @subsidiserid int, " + 
                "@assistmulti decimal(8,6), @useorgfees tinyint, @basedonfeescalerid int, @username varchar(max), @ItemSortOrder tinyint",
                
                _id, _defaultRule.Scaler, _defaultRule.Percent, _defaultRule.RoundTo,
                _defaultRule.Round, _defaultRule.Adjust, _usualSubsidiserId, 
                _assistanceFeeMultiplier, _useOrgFees, _basedOnFeeScalerId, DatabaseConnector.UserName, _defaultRule.ItemSortOrderBy
            );

            // Clear out any Org Rules
            @"exec dbo.financialmasterrulesclear @id".with(
                "@id int",
                _id
            );

            // Save Fee Scaler Rules
            int ruleOrder = 1;
            // Rules are numbered 1, 2, 3… in list order; for a list of three rules the calls send
            // @order 1, 2 and 3. The six subsidy parameters are always sent as null from here.
            foreach (FinancialOrganisationRule rule in _financialOrganisationRules.List)
            {
                int? busRuleId = null;
                if (rule.BusRule != null)
                {
                    busRuleId = rule.BusRule.Id;
                }

                @"exec dbo.financialmasterrulesave 
                    @itemruleid, @masterid, @busruleid, @order, 
                    @vfprule, @feescaler, @fee, @feepercent, @feeround, @feeroundto, @feeadjust, 
                    @subscaler, @subsidy, @subpercent, @subround, @subroundto, @subadjust, @username".with(

                    "@itemruleid int, @masterid int, @busruleid int, @order int, " +
                    "@vfprule varchar(max), @feescaler tinyint, @fee decimal(10,2), @feepercent decimal(6,2), @feeround tinyint, @feeroundto int, @feeadjust decimal(10,2), " +
                    "@subscaler tinyint, @subsidy decimal(10,2),  @subpercent decimal(6,2), @subround tinyint, @subroundto int, @subadjust decimal(10,2), @username varchar(max)",

                    rule.Id, _id, busRuleId, ruleOrder,
                    rule.EncodeVFPRule(), rule.Scaler, rule.Fee, rule.Percent, rule.Round, rule.RoundTo, rule.Adjust,
                    null, null, null, null, null, null, DatabaseConnector.UserName
                );

                // ruleOrder is increased only after the procedure call, so the first rule goes out
                // as 1.
                ++ruleOrder;
            } 

            // Raised once after all the database calls; if any call throws, it is never reached.
            DoDataChanged();
        }

        public void Save(ChargeItem chargeItem)
        {
            // Save Item + Fee Scaler Item Org
            @"exec dbo.financialitemorgsave 
                @itemorgid, @fk_item_itemid, @fk_master_masterid, 
                @feescaler, @fee, @fee1, @prostheses, @feepercent, @feeround, @feeroundto, @feeadjust, 
                @subscaler, @subsidy, @subpercent, @subround, @subroundto, @subadjust, 
                @startdate, @enddate, @privatefeescale, @username".with(

                    "@itemorgid int, @fk_item_itemid int, @fk_master_masterid int, " +
                    "@feescaler tinyint, @fee decimal(10,2), @fee1 decimal(10,2), @prostheses varchar(max), " +
                    "@feepercent decimal(6,2), @feeround tinyint, @feeroundto int, @feeadjust decimal(10,2), " +
                    "@subscaler tinyint, @subsidy decimal(10,2),  @subpercent decimal(6,2), @subround tinyint, @subroundto int, @subadjust decimal(10,2), " +
                    "@startdate datetime, @enddate datetime, @privatefeescale varchar(max), @username varchar(max)",

                    delegate (IDataReader r)
                    {
                        // The id read here replaces _itemOrgId before the clear and rule saves
                        // run, so a scaler that started with no item-org id gets the id of the new
                        // record from this call.
                        _itemOrgId = (int?)r.GetValue(0);
                    },

                    _itemOrgId, chargeItem.Id, _id, 
                    _defaultRule.Scaler, _defaultRule.Fee, 0, "", _defaultRule.Percent, _defaultRule.Round, _defaultRule.RoundTo, _defaultRule.Adjust,
                    null, null, null, null, null, null, _startDate, null, _privateFeeScale, DatabaseConnector.UserName
            );

            // Clear out any item rules
            @"exec dbo.financialitemrulesclear @id".with(
                "@id int",
                _itemOrgId
            );

            // Save Item Fee Scaler Rules
            int ruleOrder = 1;
            // Same numbering as the organisation-level save: rules go out in list order with
            // @order starting at 1, each linked by item-org, item and master id.
            foreach (FinancialOrganisationRule rule in _financialOrganisationRules.List)
            {
                int? busRuleId = null;
                if (rule.BusRule != null)
                {
                    busRuleId = rule.BusRule.Id;
                }

                @"exec dbo.financialitemrulesave 
                    @itemruleid, @itemorgid, @fk_item_itemid, @fk_master_masterid, @busruleid, @order, 
                    @vfprule, @feescaler, @fee, @feepercent, @feeround, @feeroundto, @feeadjust, 
                    @subscaler, @subsidy, @subpercent, @subround, @subroundto, @subadjust, @username".with(

                    "@itemruleid int, @itemorgid int, @fk_item_itemid int, @fk_master_masterid int, @busruleid int, @order int, " +
                    "@vfprule varchar(max), @feescaler tinyint, @fee decimal(10,2), @feepercent decimal(6,2), @feeround tinyint, @feeroundto int, @feeadjust decimal(10,2), " +
                    "@subscaler tinyint, @subsidy decimal(10,2),  @subpercent decimal(6,2), @subround tinyint, @subroundto int, @subadjust decimal(10,2), @username varchar(max)",

                    rule.Id, _itemOrgId, chargeItem.Id, _id, busRuleId, ruleOrder,
                    rule.EncodeVFPRule(), rule.Scaler, rule.Fee, rule.Percent, rule.Round, rule.RoundTo, rule.Adjust,
                    null, null, null, null, null, null, DatabaseConnector.UserName
                );

                ++ruleOrder;
            }

            DoDataChanged();
        }

        public void Save(ChargeItem chargeItem, Provider provider)
        {
            @"exec dbo.financialitemorgprovidersave 
                @itemorgid, @fk_item_itemid, @fk_master_masterid, @fk_provider_providerid, 
                @feescaler, @fee, @feepercent, @feeround, @feeroundto, @feeadjust, 
                @subscaler, @subsidy, @subpercent, @subround, @subroundto, @subadjust, 
                @startdate, @enddate, @privatefeescale, @username".with(

                    "@itemorgid int, @fk_item_itemid int, @fk_master_masterid int, @fk_provider_providerid int, " +
                    "@feescaler tinyint, @fee decimal(10,2), @feepercent decimal(6,2), @feeround tinyint, @feeroundto int, @feeadjust decimal(10,2), " +
                    "@subscaler tinyint, @subsidy decimal(10,2),  @subpercent decimal(6,2), @subround tinyint, @subroundto int, @subadjust decimal(10,2), " +
                    "@startdate datetime, @enddate datetime, @privatefeescale varchar(max), @username varchar(max)",

                    delegate (IDataReader r)
                    {
                        // As in the item save, the returned id replaces _itemOrgId before the
                        // clear and rule saves that follow, so those steps must stay after this
                        // call.
                        _itemOrgId = (int?)r.GetValue(0);
                    },
                
                    _itemOrgId, chargeItem.Id, _id, provider.Id, 
                    _defaultRule.Scaler, _defaultRule.Fee, _defaultRule.Percent, _defaultRule.Round, _defaultRule.RoundTo, _defaultRule.Adjust,
                    null, null, null, null, null, null, _startDate, null, _privateFeeScale, DatabaseConnector.UserName
            );

            // Clear out any item rules
            @"exec dbo.financialitemproviderrulesclear @itemorgid, @providerid".with(
                "@itemorgid int, @providerid int",
                _itemOrgId, provider.Id
            );

            // Save Item Fee Scaler Rules
            int ruleOrder = 1;
            foreach (FinancialOrganisationRule rule in _financialOrganisationRules.List)
            {
                int? busRuleId = null;
                if (rule.BusRule != null)
                {
                    busRuleId = rule.BusRule.Id;
                }

                @"exec dbo.financialitemproviderrulesave 
                    @itemruleid, @itemorgid, @fk_item_itemid, @fk_master_masterid, @providerid, @busruleid, @order, 
                    @vfprule, @feescaler, @fee, @feepercent, @feeround, @feeroundto, @feeadjust, 
                    @subscaler, @subsidy, @subpercent, @subround, @subroundto, @subadjust, @username".with(

                    "@itemruleid int, @itemorgid int, @fk_item_itemid int, @fk_master_masterid int, @providerid int, @busruleid int, @order int, " +
                    "@vfprule varchar(max), @feescaler tinyint, @fee decimal(10,2), @feepercent decimal(6,2), @feeround tinyint, @feeroundto int, @feeadjust decimal(10,2), " +
                    "@subscaler tinyint, @subsidy decimal(10,2),  @subpercent decimal(6,2), @subround tinyint, @subroundto int, @subadjust decimal(10,2), @username varchar(max)",

                    rule.Id, _itemOrgId, chargeItem.Id, _id, provider.Id, busRuleId, ruleOrder,
                    rule.EncodeVFPRule(), rule.Scaler, rule.Fee, rule.Percent, rule.Round, rule.RoundTo, rule.Adjust,
                    null, null, null, null, null, null, DatabaseConnector.UserName
                );

                ++ruleOrder;
            }

            DoDataChanged();
        }

        /// <summary>
        /// Sets the given private fee scale on this scaler's entry for each selected charge item
        /// and saves it at once. When a provider is selected in ChargeItems.All, the provider-level
        /// entry is used; otherwise the item-level entry active today is used. A missing entry is
        /// created with fee 0 first.
        /// </summary>
        public void ApplyPrivateFeeScale(string privateFeeScale, DataList selectedDataItems)
        {
            // Each element of selectedDataItems is cast to ChargeItem by the foreach.
            foreach(ChargeItem chargeItem in selectedDataItems)
            {
                FeeScaler feeScaler = null;

                // The selected provider is read from the shared ChargeItems.All list, so the same
                // selection decides the level for every item in this loop.
                if(ChargeItems.All.SelectedProvider != null)
                {
                    ItemFeeScalersProvider itemFeeScalerProviders = chargeItem.ItemFeeScalersProviders.FindById(ChargeItems.All.SelectedProvider.Id);
                    if (itemFeeScalerProviders == null)
                    {
                        // A scaler with fee 0 is added when the item has no entry for that
                        // provider, or when its entry does not hold this scaler yet.
                        feeScaler = chargeItem.ItemFeeScalersProviders.Add(ChargeItems.All.SelectedProvider, _id, _name, 0);
                    }
                    else
                    {
                        // The item has an entry for the provider, but it may not include this
                        // scaler yet.
                        feeScaler = itemFeeScalerProviders.FindById(_id);
                        if (feeScaler == null)
                        {
                            feeScaler = chargeItem.ItemFeeScalersProviders.Add(ChargeItems.All.SelectedProvider, _id, _name, 0);
                        }
                    }

                    // Setting the scale on the entry found or created, not on this instance, means
                    // this organisation's own PrivateFeeScale stays as it was.
                    feeScaler.PrivateFeeScale = privateFeeScale;
                    feeScaler.Save(chargeItem, ChargeItems.All.SelectedProvider);
                }
                else
                {
                    // Picks the version active on today's date, meaning the latest StartDate on or
                    // before today, so an entry that starts only later is not found and a new one
                    // is added.
                    feeScaler = chargeItem.ItemFeeScalers.FindById(_id, DateTime.Today);
                    if (feeScaler == null)
                    {
                        feeScaler = chargeItem.ItemFeeScalers.Add(_id, _name, 0);
                    }

                    feeScaler.PrivateFeeScale = privateFeeScale;
                    feeScaler.Save(chargeItem);
                }
            }
        }

        /// <summary>
        /// Grid row values in the same order as the "Short Code" and "Name" columns of FeeScalers.
        /// </summary>
        public override string[] ToStringArray(int columnMode)
        {
            return new string[] { _shortCode, _name };
        }

        /// <summary>
        /// For short code "ABC" and name "Clinic" this gives "ABC, Clinic"; FeeScalers.Filter
        /// relies on this text for its prefix match.
        /// </summary>
        public override string ToString()
        {
            return _shortCode + ", " + _name;
        }
    }

    /// <summary>
    /// Cached list of every organisation in the 'Fee Scaler' role, merged from u_master and u_org.
    /// </summary>
    public class FeeScalers : DataList
    {
        /// <summary>
        /// Shared instance behind All; built on first use with no owner.
        /// </summary>
        private static FeeScalers _all;

        /// <summary>
        /// Loads the list on first access and reloads it whenever Expired reports true, so callers
        /// always go through All to get fresh data.
        /// </summary>
        public static FeeScalers All
        {
            get
            {
                if (_all == null)
                {
                    _all = new FeeScalers(null);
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
        /// The add-on-fly helper is looked up with the "organisation" key; ShowAddOnFly depends on
        /// it.
        /// </summary>
        public FeeScalers(DataItem owner) : base(owner)
        {
            AddOnFly = AddOnFlySelector.Get("organisation");
        }

        /// <summary>
        /// base.Refresh runs first, then the list is loaded again from the database.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            Load();
        }

        /// <summary>
        /// Reads every fee scaler row and merges it into the list: rows whose masterid is already
        /// present update that entry, and new rows are added. Load does not itself remove entries
        /// missing from the result. DoBeginUpdate and DoEndUpdate bracket the whole read and the
        /// sort.
        /// </summary>
        public void Load()
        {
            // LastLoaded is set before the query runs, so it records the start of the load rather
            // than its end.
            LastLoaded = DateTime.Now;
            DoBeginUpdate();

            ("select u_master.[masterid], u_master.[name], u_master.[status], u_master.[fk_feescaler_masterid], " +
            "u_org.[shortcode], u_org.[feescaler], u_org.[feepercent], u_org.[feeroundto], u_org.[feeround], u_org.[feeadjust], " +
            "u_master.[fk_subsidiser_masterid], u_org.[assistmulti], u_org.[useorgfees], u_org.[internal], u_org.[ItemSortOrder] " + 
            "from dbo.u_master " +
            "join dbo.u_org on (u_org.[fk_master_masterid] = u_master.[masterid]) " +
            "where (u_master.[role] = 'Fee Scaler')").with(

                "",

                delegate(IDataReader r)
                {
                    // Matching by masterid keeps existing FeeScaler objects, and any references
                    // held elsewhere, rather than replacing them.
                    FeeScaler feeScaler = FindById(r.to<int>("masterid"));

                    if (feeScaler == null)
                    {
                        // A new entry starts with fee 0 and the defaults that Add sets; the fields
                        // below then overwrite most of them.
                        feeScaler = Add(r.to<int>("masterid"), r.to<string>("name") ?? "", 0);
                        feeScaler.Dirty = false;
                    }

                    feeScaler.Name = r.to<string>("name") ?? "";
                    feeScaler.Status = r.to<byte>("status");
                    feeScaler.ShortCode = r.to<string>("shortcode") ?? "";
                    // Byte and int columns are cast straight to the Scaler, RoundTo, Round and
                    // ItemSortOrderBy enums, so a stored value with no named member is kept as an
                    // unnamed enum value.
                    feeScaler.DefaultRule.Scaler = (Scaler)r.to<byte>("feescaler");
                    feeScaler.DefaultRule.Percent = r.to<decimal>("feepercent");
                    feeScaler.DefaultRule.RoundTo = (RoundTo)r.to<int>("feeroundto");
                    feeScaler.DefaultRule.Round = (Round)r.to<byte>("feeround");
                    feeScaler.DefaultRule.Adjust = r.to<decimal>("feeadjust");
                    feeScaler.DefaultRule.ItemSortOrderBy = (ItemSortOrderBy)r.to<byte>("ItemSortOrder");
                    feeScaler.UsualSubsidiserId = r.to<int?>("fk_subsidiser_masterid");
                    feeScaler.BasedOnFeeScalerId = r.to<int?>("fk_feescaler_masterid");
                    feeScaler.AssistanceFeeMultiplier = r.to<decimal>("assistmulti");
                    // A stored multiplier of 0 is read as 1.0, so a scaler with 0 on file loads
                    // with a multiplier of 1.0.
                    if (feeScaler.AssistanceFeeMultiplier == 0.0M)
                    {
                        feeScaler.AssistanceFeeMultiplier = 1.0M;
                    }
                    // Only 1 maps to true; 0 and any other byte value give false.
                    feeScaler.UseOrgFees = r.to<byte>("useorgfees") == 1 ? true : false;
                    feeScaler.Internal = r.to<byte>("internal") == 1 ? true : false;

                    // Dirty is cleared after all the assignments, so the setter calls made while
                    // loading do not leave the row marked as changed.
                    feeScaler.Dirty = false;
                }
            );

            // Sorted once after the reader has finished.
            Sort();

            DoEndUpdate();
        }

        /// <summary>
        /// Adds an entry through the base generic Add and gives its default rule Scaler.NoChange,
        /// the given fee and the FeescalerFee sort order; these are the defaults for entries that
        /// ApplyPrivateFeeScale and Load create.
        /// </summary>
        public FeeScaler Add(int? id, string name, decimal fee)
        {
            FeeScaler feeScaler = this.Add<FeeScaler>(id, name);
            feeScaler.DefaultRule.Scaler = Scaler.NoChange;
            feeScaler.DefaultRule.Fee = fee;
            feeScaler.DefaultRule.ItemSortOrderBy = ItemSortOrderBy.FeescalerFee;
            return feeScaler;
        }

        /// <summary>
        /// Shows the add-on-fly dialog for a "Fee Scaler"; if it returns true, the whole list is
        /// reloaded and the new entry is found by the short code the dialog reports. Returns null
        /// when the dialog returns false or no entry has that short code.
        /// </summary>
        public override int? ShowAddOnFly(String text)
        {
            if(AddOnFly.Show(text, "Fee Scaler"))
            {
                Refresh();

                FeeScaler fs = FindByShortCode(AddOnFly.Key());

                if (fs != null)
                {
                    return fs.Id;
                }
            }

            return null;
        }

        /// <summary>
        /// Typed wrapper over the base id lookup; it does not consider dates.
        /// </summary>
        public FeeScaler FindById(int? id)
        {
            return this.FindById<FeeScaler>(id);
        }

        /// <summary>
        /// Returns the version of the given id that is active on activeDate: the latest StartDate
        /// not after activeDate, and among entries with that same StartDate, the one with the
        /// latest UpdatedDate. Example: starts of 1 Jan and 1 Mar with activeDate 15 Feb gives the
        /// 1 Jan entry; on 15 Mar it gives the 1 Mar entry. If every version starts later, it
        /// returns null.
        /// </summary>
        public FeeScaler FindById(int? id, DateTime activeDate)
        {
            FeeScaler found = null;

            foreach(FeeScaler feeScaler in List)
            {
                if(feeScaler.Id == id)
                {
                    // Comparing Ticks includes the time of day, so an entry starting later on the
                    // same day as activeDate is excluded.
                    if(feeScaler.StartDate.Ticks <= activeDate.Ticks)
                    {
                        if(found == null)
                        {
                            found = feeScaler;
                        }
                        else
                        {
                            // When StartDates are equal, an equal UpdatedDate keeps the entry
                            // found first in list order.
                            if(feeScaler.StartDate.Ticks == found.StartDate.Ticks)
                            {
                                if(feeScaler.UpdatedDate.Ticks > found.UpdatedDate.Ticks)
                                {
                                    found = feeScaler;
                                }
                            }
                            else if(feeScaler.StartDate.Ticks > found.StartDate.Ticks)
                            {
                                found = feeScaler;
                            }
                        }
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Returns the first entry with this id whose StartDate falls on the same calendar day as
        /// startDate; the time parts of both are ignored, or null when none matches.
        /// </summary>
        public FeeScaler FindByIdAndExactStartDate(int? id, DateTime startDate)
        {
            foreach (FeeScaler feeScaler in List)
            {
                if (feeScaler.Id == id)
                {
                    if (feeScaler.StartDate.Date.Ticks == startDate.Date.Ticks)
                    {
                        return feeScaler;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds by item-org id, the key the item-level Save overloads fill in; a null argument
        /// matches the first entry whose ItemOrgId is null.
        /// </summary>
        public FeeScaler FindByItemOrgId(int? itemOrgId)
        {
            return (FeeScaler)_list.Find(item => ((FeeScaler)item).ItemOrgId == itemOrgId);
        }

        /// <summary>
        /// Case-insensitive ordinal comparison, so "abc" finds "ABC"; returns the first match in
        /// list order.
        /// </summary>
        public FeeScaler FindByShortCode(string shortCode)
        {
            return _list.OfType<FeeScaler>().FirstOrDefault(d => d.ShortCode.Equals(shortCode, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Filter description in the form type:value,value; Filter handles these Status values.
        /// </summary>
        public override string AvailableFilterTypes()
        {
            return "Status:Active,Inactive";
        }

        /// <summary>
        /// The text filter types that Filter matches with the regex built from the match text.
        /// </summary>
        public override string AvailableTextFilterTypes()
        {
            return "Name,ShortCode";
        }

        /// <summary>
        /// Builds a new ownerless list of the entries that match. Status is tested against the
        /// literal values Active and Inactive; ShortCode and Name use the regex from MatchesRegex.
        /// Any entry that fails its test is still kept if its ToString text begins with the match
        /// text, so "AB" keeps "ABC, Clinic" under every filter type.
        /// </summary>
        public override DataList Filter(string type, String match)
        {
            var regMatch = MatchesRegex(match);
            FeeScalers feeScalers = new FeeScalers(null);

            foreach (FeeScaler feeScaler in List)
            {
                bool bMatch = false;

                // Status 0 counts as Active and any other value as Inactive.
                if (type == "Status")
                {
                    if (match == "Active")
                    {
                        bMatch = feeScaler.Status == 0 ? true : false;
                    }
                    else if (match == "Inactive")
                    {
                        bMatch = feeScaler.Status == 0 ? false : true;
                    }
                }
                else if (type == "ShortCode")
                {
                    bMatch = regMatch.IsMatch(feeScaler.ShortCode);
                }
                else if (type == "Name")
                {
                    bMatch = regMatch.IsMatch(feeScaler.Name);
                }

                // The prefix test runs for every type, including Status, so with match "Active" an
                // entry whose short code begins with "Active" passes either way.
                if (!bMatch)
                {
                    bMatch = feeScaler.ToString().StartsWith(match);
                }

                if (bMatch)
                {
                    feeScalers.List.Add(feeScaler);
                    // The filtered list fills IdHash as well as List, so id lookups on the result
                    // see the same entries.
                    feeScalers.IdHash.Add(feeScaler.Id, feeScaler);
                }
            }
            return feeScalers;
        }

        /// <summary>
        /// Returns a new list, under the same owner, holding the entries with Status 0, sorted; the
        /// FeeScaler objects are the same instances as in this list.
        /// </summary>
        public FeeScalers CurrentFeeScalers()
        {
            FeeScalers feeScalers = new FeeScalers(_owner);

            foreach(FeeScaler feeScaler in List)
            {
                if(feeScaler.Status == 0)
                {
                    feeScalers.List.Add(feeScaler);
                }
            }

            feeScalers.Sort();

            return feeScalers; 
        }

        /// <summary>
        /// Column headers; ToStringArray on FeeScaler returns values in this order.
        /// </summary>
        public override string[] ColumnNames(int columnMode)
        {
            return new string[] { "Short Code", "Name" };
        }

        /// <summary>
        /// Pixel widths for the two columns, in the order of ColumnNames.
        /// </summary>
        public override int[] ColumnWidths(int columnMode)
        {
            return new int[] { 160, 240 };
        }
    }

    /// <summary>
    /// Cached combined list of organisations in the 'Fee Scaler' or 'Insurer' role, loading only
    /// identity, status, short code, role and the internal flag.
    /// </summary>
    public class FeeScalersAndInsurers : DataList
    {
        private static FeeScalersAndInsurers _all;

        /// <summary>
        /// Same lazy load and reload-on-expiry pattern as FeeScalers.All, with its own separate
        /// cache.
        /// </summary>
        public static FeeScalersAndInsurers All
        {
            get
            {
                if(_all == null)
                {
                    _all = new FeeScalersAndInsurers(null);
                    _all.Load();
                }
                else if(_all.Expired)
                {
                    _all.Load();
                }

                return _all;
            }
        }

        public FeeScalersAndInsurers(DataItem owner) : base(owner)
        {
        }

        public override void Refresh()
        {
            base.Refresh();
            Load();
        }

        /// <summary>
        /// Merges rows by masterid in the same way as FeeScalers.Load, sorts, and then selects the
        /// first entry.
        /// </summary>
        public void Load()
        {
            LastLoaded = DateTime.Now;
            DoBeginUpdate();

            ("select u_master.[masterid], u_master.[name], u_master.[status], u_org.[shortcode], u_master.[role], u_org.[internal] " +
                "from dbo.u_master " +
                "join dbo.u_org on (u_org.[fk_master_masterid] = u_master.[masterid]) " +
                "where (u_master.[role] = 'Fee Scaler') or (u_master.[role] = 'Insurer')").with(

                "",

                delegate (IDataReader r)
                {
                    // Existing entries are updated in place, so the object for a given masterid is
                    // reused across reloads.
                    FeeScalerInsurer foInsurer = FindById(r.to<int>("masterid"));

                    if (foInsurer == null)
                    {
                        foInsurer = Add(r.to<int>("masterid"), r.to<string>("name") ?? "");
                    }

                    foInsurer.Name = r.to<string>("name") ?? "";
                    foInsurer.Status = r.to<byte>("status");
                    foInsurer.ShortCode = r.to<string>("shortcode") ?? "";
                    foInsurer.Role = r.to<string>("role") ?? "";
                    // Derived from the role text; any role other than exactly "Fee Scaler" gives
                    // false, which Filter treats as an insurer.
                    foInsurer.IsFeeScaler = foInsurer.Role == "Fee Scaler";
                    foInsurer.Internal = r.to<byte>("internal") == 1 ? true : false;

                    foInsurer.Dirty = false;
                }
            );

            Sort();

            // After sorting, index 0 is selected on every load, which replaces any earlier
            // selection.
            SelectedIndex = 0;

            DoEndUpdate();
        }

        /// <summary>
        /// Typed wrapper over the base generic Add; unlike FeeScalers.Add it sets no rule defaults.
        /// </summary>
        public FeeScalerInsurer Add(int? id, string name)
        {
            return this.Add<FeeScalerInsurer>(id, name);
        }

        public FeeScalerInsurer FindById(int? id)
        {
            return this.FindById<FeeScalerInsurer>(id);
        }

        /// <summary>
        /// Compares upper-cased strings with the current culture rules, unlike the ordinal
        /// comparison in FeeScalers.FindByShortCode; returns the first match or null.
        /// </summary>
        public FeeScalerInsurer FindByShortCode(string shortCode)
        {
            string upperShortCode = shortCode.ToUpper();
            return (FeeScalerInsurer)_list.Find(item => ((FeeScalerInsurer)item).ShortCode.ToUpper() == upperShortCode);
        }

        /// <summary>
        /// Two filter groups separated by ';': Role and Status, in the type:value,value form.
        /// </summary>
        public override string AvailableFilterTypes()
        {
            return "Role:Both,FeeScaler,Insurer;Status:Active,Inactive";
        }

        public override string AvailableTextFilterTypes()
        {
            return "Name,ShortCode";
        }

        /// <summary>
        /// Works like FeeScalers.Filter with an extra Role type: Both keeps every entry, and
        /// FeeScaler and Insurer split on IsFeeScaler. Entries that fail their test are still kept
        /// when their ToString text begins with the match text.
        /// </summary>
        public override DataList Filter(string type, String match)
        {
            var regMatch = MatchesRegex(match);
            FeeScalersAndInsurers feeScalersAndInsurers = new FeeScalersAndInsurers(null);

            foreach (FeeScalerInsurer feeScalerInsurer in List)
            {
                bool bMatch = false;

                // The values compared here must be spelled exactly as listed in
                // AvailableFilterTypes.
                if (type == "Role")
                {
                    if (match == "Both")
                    {
                        bMatch = true;
                    }
                    else if (match == "FeeScaler")
                    {
                        bMatch = feeScalerInsurer.IsFeeScaler;
                    }
                    else if (match == "Insurer")
                    {
                        // Insurer means not a fee scaler, so any role other than "Fee Scaler"
                        // lands here.
                        bMatch = !feeScalerInsurer.IsFeeScaler;
                    }
                }
                else if (type == "Status")
                {
                    if (match == "Active")
                    {
                        bMatch = feeScalerInsurer.Status == 0 ? true : false;
                    }
                    else if (match == "Inactive")
                    {
                        bMatch = feeScalerInsurer.Status == 0 ? false : true;
                    }
                }
                else if (type == "ShortCode")
                {
                    bMatch = regMatch.IsMatch(feeScalerInsurer.ShortCode);
                }
                else if (type == "Name")
                {
                    bMatch = regMatch.IsMatch(feeScalerInsurer.Name);
                }

                // The prefix fallback compares against the text that includes the role, for
                // example "ABC, Clinic (Insurer)".
                if (!bMatch)
                {
                    bMatch = feeScalerInsurer.ToString().StartsWith(match);
                }

                if (bMatch)
                {
                    feeScalersAndInsurers.List.Add(feeScalerInsurer);
                    feeScalersAndInsurers.IdHash.Add(feeScalerInsurer.Id, feeScalerInsurer);
                }
            }
            return feeScalersAndInsurers;
        }

        public override string[] ColumnNames(int columnMode)
        {
            return new string[] { "Short Code", "Name", "Role" };
        }

        public override int[] ColumnWidths(int columnMode)
        {
            return new int[] { 120, 160, 120 };
        }
    }

    /// <summary>
    /// Row type for the combined list, adding a fee-scaler flag to the base organisation.
    /// </summary>
    public class FeeScalerInsurer : FinancialOrganisation
    {
        private bool _isFeeScaler;

        /// <summary>
        /// Unlike the FeeScaler setters, this one does not call DoDataChanged.
        /// </summary>
        public bool IsFeeScaler
        {
            get
            {
                return _isFeeScaler;
            }
            set
            {
                _isFeeScaler = value;
            }
        }

        public override string[] ToStringArray(int columnMode)
        {
            return new string[] { _shortCode, _name, _role };
        }

        /// <summary>
        /// For short code "ABC", name "Clinic" and role "Insurer" this gives "ABC, Clinic
        /// (Insurer)".
        /// </summary>
        public override string ToString()
        {
            return _shortCode + ", " + _name + " (" + _role + ")";
        }
    }
}
