/*
 * Holds the billing settings of an organisation that subsidises charges, and saves its default
 * rule and ordered rule list at three levels: the organisation, one charge item, or one charge
 * item for one provider. Each property setter raises DoDataChanged only when the value changes.
 * Each save writes a header, clears the stored rules for that level and re-inserts the current
 * rules numbered from 1. The item-level saves read back an item-organisation id from the header
 * procedure and reuse it in the later steps. LoadBatchData fills the two read-only totals.
 */
using System;
using System.Data;
using System.Linq;
using quariria.model;
using quariria.helpers;
using lanvevel;
using quariria.setup;

namespace quariria.fin.orgs
{
    public class Subsidiser : FinancialOrganisation
    {
        #region Property backingfields
        /// <summary>
        /// Fee scale id written by the organisation-level Save together with the default rule.
        /// </summary>
        protected int? _feeScalerId;
        protected bool _batch;
        protected EBatch _ebatch;
        protected bool _useAccEMG;
        protected bool _eBatchOK;
        protected string _ipaMailBox;
        protected short _batchSize;
        protected bool _autoNumber;
        protected bool _zeroAmount;
        protected bool _batchPrint;
        protected string _slNumber;
        protected string _contractNo;
        private bool _separateBatches;
        protected Provider _provider;
        protected RevenueAccount _revenueAccount;
        protected int? _bulkTemplateId;
        protected bool _bulkAutoPrint;
        protected int? _standardTemplateId;
        protected bool _standardAutoPrint;
        /// <summary>
        /// Set only by LoadBatchData in this class; the matching properties have no setters, so
        /// both stay zero until batch data is loaded.
        /// </summary>
        protected decimal _totalWaiting;
        protected decimal _totalResubmitted;
        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string _treatmentLocCde = "";
        private string _privateFeeScale;
        private bool _useOrgFees;
		#endregion

		#region Properties
        /// <summary>
        /// Like every setter below, an equal value is ignored, so DoDataChanged fires only on a
        /// real change.
        /// </summary>
        public int? FeeScalerId
        {
            get { return _feeScalerId; }
            set
            {
                if (value != _feeScalerId)
                {
                    _feeScalerId = value;
                    DoDataChanged();
                }
            }
        }

        public bool Batch
        {
            get { return _batch; }
            set
            {
                if (value != _batch)
                {
                    _batch = value;
                    DoDataChanged();
                }
            }
        }

        public EBatch EBatch
        {
            get { return _ebatch; }
            set
            {
                if (value != _ebatch)
                {
                    _ebatch = value;
                    DoDataChanged();
                }
            }
        }

        public bool UseAccEMG
        {
            get { return _useAccEMG; }
            set
            {
                if (value != _useAccEMG)
                {
                    _useAccEMG = value;
                    DoDataChanged();
                }
            }
        }

        public bool EBatchOK
        {
            get { return _eBatchOK; }
            set
            {
                if (value != _eBatchOK)
                {
                    _eBatchOK = value;
                    DoDataChanged();
                }
            }
        }

        public string IPAMailBox
        {
            get { return _ipaMailBox; }
            set
            {
                if (value != _ipaMailBox)
                {
                    _ipaMailBox = value;
                    DoDataChanged();
                }
            }
        }

        public short BatchSize
        {
            get { return _batchSize; }
            set
            {
                if (value != _batchSize)
                {
                    _batchSize = value;
                    DoDataChanged();
                }
            }
        }
        
        public bool AutoNumber
        {
            get { return _autoNumber; }
            set
            {
                if (value != _autoNumber)
                {
                    _autoNumber = value;
                    DoDataChanged();
                }
            }
        }

        public bool ZeroAmount
        {
            get { return _zeroAmount; }
            set
            {
                if (value != _zeroAmount)
                {
                    _zeroAmount = value;
                    DoDataChanged();
                }
            }
        }

        public bool BatchPrint
        {
            get { return _batchPrint; }
            set
            {
                if (value != _batchPrint)
                {
                    _batchPrint = value;
                    DoDataChanged();
                }
            }
        }

        public string SLNumber
        {
            get { return _slNumber; }
            set
            {
                if (value != _slNumber)
                {
                    _slNumber = value;
                    DoDataChanged();
                }
            }
        }

        public string ContractNo
        {
            get { return _contractNo; }
            set
            {
                if (value != _contractNo)
                {
                    _contractNo = value;
                    DoDataChanged();
                }
            }
        }

        public bool SeparateBatches
        {
            get { return _separateBatches; }
            set
            {
                if (value != _separateBatches)
                {
                    _separateBatches = value;
                    DoDataChanged();
                }
            }
        }

        /// <summary>
        /// Provider and RevenueAccount are compared with !=, which is a reference comparison unless
        /// those types define their own operator.
        /// </summary>
        public Provider Provider
        {
            get { return _provider; }
            set
            {
                if (value != _provider)
                {
                    _provider = value;
                    DoDataChanged();
                }
            }
        }

        public RevenueAccount RevenueAccount
        {
            get { return _revenueAccount; }
            set
            {
                if (value != _revenueAccount)
                {
                    _revenueAccount = value;
                    DoDataChanged();
                }
            }
        }

        public int? BulkTemplateId
        {
            get { return _bulkTemplateId; }
            set
            {
                if (value != _bulkTemplateId)
                {
                    _bulkTemplateId = value;
                    DoDataChanged();
                }
            }
        }

        public bool BulkAutoPrint
        {
            get { return _bulkAutoPrint; }
            set
            {
                if (value != _bulkAutoPrint)
                {
                    _bulkAutoPrint = value;
                    DoDataChanged();
                }
            }
        }

        public int? StandardTemplateId
        {
            get { return _standardTemplateId; }
            set
            {
                if (value != _standardTemplateId)
                {
                    _standardTemplateId = value;
                    DoDataChanged();
                }
            }
        }

        public bool StandardAutoPrint
        {
            get { return _standardAutoPrint; }
            set
            {
                if (value != _standardAutoPrint)
                {
                    _standardAutoPrint = value;
                    DoDataChanged();
                }
            }
        }

        public decimal TotalWaiting
        {
            get { return _totalWaiting; }
        }

        public decimal TotalResubmitted
        {
            get { return _totalResubmitted; }
        }
        public string TreatmentLocCde            
        {
            get { return _treatmentLocCde; }
            set
            {
                if (value != _treatmentLocCde)
                {
                    _treatmentLocCde = value;
                    DoDataChanged();
                }
            }
        }

        public string PrivateFeeScale
        {
            get { return _privateFeeScale; }
            set
            {
                if (value != _privateFeeScale)
                {
                    _privateFeeScale = value;
                    DoDataChanged();
                }
            }
        }

        public bool UseOrgFees
        {
            get { return _useOrgFees; }
            set
            {
                if (value != _useOrgFees)
                {
                    _useOrgFees = value;
                    DoDataChanged();
                }
            }
        }
        #endregion
        
        #region Method
        /// <summary>
        /// Delete all Subsidiser defaults and charge item settings for this financial.
        /// </summary>
        /// <param name="user">String containing the login name of the current user.</param>
        public void Reset(string user)
        {
            "exec dbo.FinancialMasterReset"
                .with("", _id, user);

            // After the stored procedure clears the database side, this subsidiser is removed from
            // every charge item's cached collections so memory matches without a reload. For each
            // item, the direct entry and, for each provider, the provider-level entry with this id
            // are removed. Only the single entry FindById returns is removed from each collection.
            foreach (ChargeItem item in ChargeItems.All)
            {
                Subsidiser findItemSubsidiser = item.ItemSubsidisers.FindById(_id);
                if (findItemSubsidiser != null)
                    item.ItemSubsidisers.List.Remove(findItemSubsidiser);
                // Remove Subsidisers from the Provider collections also.
                foreach (Provider provider in Providers.All)
                {
                    // Provider-level subsidisers are grouped per provider; a provider with no
                    // group for this item is skipped.
                    ItemSubsidisersProvider findItemSubsidisersProvider = item.ItemSubsidisersProviders.FindById(provider.Id);
                    if (findItemSubsidisersProvider != null)
                    {
                        Subsidiser findSubsidiser = findItemSubsidisersProvider.FindById(_id);
                        if (findSubsidiser != null)
                            findItemSubsidisersProvider.List.Remove(findSubsidiser);
                    }   
                }
                // Raised for every charge item, whether or not anything was removed from it.
                item.DoDataChanged(); // Refreshes the Financial Master and its Item in the grid .

            }
        }

        /// <summary>
        /// Delete all Subsidiser defaults and charge item settings related to the selected Provider for this financial.
        /// </summary>
        /// <param name="user">String containing the login name of the current user.</param>
        public void ResetProviders(string user)
        {
            "exec [dbo].[FinancialItemProviderReset]"
                .with("", _id, user);

            // Unlike Reset, only the provider-level entries are removed here; each item's direct
            // subsidiser entry stays in place.
            foreach (ChargeItem item in ChargeItems.All)
            {
                foreach (Provider provider in Providers.All.List)
                {
                    ItemSubsidisersProvider findItemSubsidisersProvider = item.ItemSubsidisersProviders.FindById(provider.Id);
                    if (findItemSubsidisersProvider != null)
                    {
                        Subsidiser findSubsidiser = findItemSubsidisersProvider.FindById(_id);
                        if (findSubsidiser != null)
                            findItemSubsidisersProvider.List.Remove(findSubsidiser);
                    }

                }
                // Raised for every item, even when none of its provider groups held this
                // subsidiser.
                item.DoDataChanged(); // Refreshes the Financial Master and its Item in the grid .

            }
        }

        /// <summary>
        /// Copies from the argument, not from this instance, into a new Subsidiser: id, name, short
        /// code, fee scale fields, the default rule's pricing fields and a copy of each rule made
        /// by that rule's own Copy. Batch, template, provider, account and total fields are not
        /// carried over and keep their initial values. FeeScalerId, PrivateFeeScale and UseOrgFees
        /// go through setters that raise DoDataChanged on the new object when the value differs.
        /// </summary>
        public Subsidiser Copy(Subsidiser subsidiser)
        {
            Subsidiser newSubsidiser = new Subsidiser();
            newSubsidiser.Id = subsidiser._id;
            newSubsidiser.Name = subsidiser._name;
            newSubsidiser.ShortCode = subsidiser._shortCode;
            newSubsidiser.FeeScalerId = subsidiser._feeScalerId;
            newSubsidiser.PrivateFeeScale = subsidiser._privateFeeScale;
            newSubsidiser.UseOrgFees = subsidiser._useOrgFees;
            newSubsidiser.DefaultRule.Adjust = subsidiser._defaultRule.Adjust;
            newSubsidiser.DefaultRule.Fee = subsidiser._defaultRule.Fee;
            newSubsidiser.DefaultRule.Percent = subsidiser._defaultRule.Percent;
            newSubsidiser.DefaultRule.Round = subsidiser._defaultRule.Round;
            newSubsidiser.DefaultRule.RoundTo = subsidiser._defaultRule.RoundTo;
            newSubsidiser.DefaultRule.Scale = subsidiser._defaultRule.Scale;
            newSubsidiser.DefaultRule.Scaler = subsidiser._defaultRule.Scaler;
            newSubsidiser.DefaultRule.ItemSortOrderBy = subsidiser._defaultRule.ItemSortOrderBy;
            // Rules are copied in list order, so saving the copy gives them the same order
            // numbers.
            foreach (FinancialOrganisationRule rule in subsidiser.FinancialOrganisationRules.List)
            {
                FinancialOrganisationRule newRule = rule.Copy(rule);
                newSubsidiser.FinancialOrganisationRules.List.Add(newRule);
            }
            return (newSubsidiser);
        }

        /// <summary>
        /// Keeps only digits and commas of an id list pasted into the query text.
        /// </summary>
        private static string SafeIdList(string idList)
        {
            // A null list becomes empty and every other character is dropped, so "12, 7;x" gives
            // "12,7".
            if (idList == null)
                return "";
            return new string(idList.Where(c => (c >= '0' && c <= '9') || c == ',').ToArray());
        }

        /// <summary>
        /// Builds shared filter fragments, then runs two aggregate queries for this organisation.
        /// Provider ids are always limited to the providers FilterForGroupSecurity returns, and
        /// further to providerIDList when it is not empty; revenueIDList narrows by revenue account
        /// the same way. Each list sits between a leading and a trailing 0, so an empty list still
        /// gives a valid "in (00)" that matches only id 0, and ",5,9," becomes "in (0,5,9,0)".
        /// </summary>
        public void LoadBatchData(DateTime cutOffDate, string country, string providerIDList, string revenueIDList)
        {
            Providers allowedProviders = Providers.All.FilterForGroupSecurity();
            string bulkList = "";
            // The bulk filter is added only for country code AU and is used only by the waiting
            // total; the resubmitted query leaves it out.
            if (country == "AU")
                bulkList = "(u_transact.[bulk] = 1) and ";
            string providerList = "([u_transact].[fk_provider_providerid] in (0" + SafeIdList(allowedProviders.IDList) + "0)) and ";
            if (providerIDList != "")
                providerList += "([u_transact].[fk_provider_providerid] in (0" + SafeIdList(providerIDList) + "0)) and ";
            string revenueList = "";
            if (revenueIDList != "")
                revenueList = "([u_transact].[fk_revenue_revenueid] in (0" + SafeIdList(revenueIDList) + "0)) and ";

            ("select sum(case when [u_debtitem].[subaccount] = 0 then [u_debtitem].[subsidy] else 0 end) as [totalwaiting] from u_transact join u_debtitem on (u_debtitem.[fk_transact_transactid] = u_transact.[transactid]) where (u_debtitem.[fk_subsidiser_masterid] = @id) and ([u_transact].[date] < @cutoff) and ((u_transact.[type] = ''I'') or ((u_transact.[type] = ''D'') and (u_transact.[linktype] = ''S''))) and " + bulkList + providerList + revenueList + "(u_debtitem.[fk_batch_transactid] is null) and (u_debtitem.[reversed] = 0) and (u_transact.[status] = 0)")
                .with("@id int, @cutoff datetime", delegate (IDataReader r)
                {
                    // The waiting total sums subsidy on subaccount 0 items of invoices, or of
                    // debits linked with type S. Items must be unbatched and not reversed, on
                    // status 0 transactions dated before the day after the cut-off. Example: a
                    // cut-off at the start of day D is compared with the start of D+1, so the
                    // whole of day D counts.
                    _totalWaiting = r.to<decimal>("totalwaiting");
                }, _id, cutOffDate.AddDays(1));

            ("select sum(u_debtitem.[resub]) as [totalresubmitted] from u_transact join u_debtitem on (u_debtitem.[fk_transact_transactid] = u_transact.[transactid]) where (u_transact.[fk_master_masterid] = @id) and " + providerList + revenueList + "(u_debtitem.[resub] > 0) and (u_debtitem.[fk_batch_transactid] is null) and ((select count(*) from u_transact where ([type] = ''V'') and ([status] = 0) and ([fk_link_transactid] = u_debtitem.[fk_batched_transactid])) = 0) and (u_transact.[status] = 0)")
                .with("@id int", delegate (IDataReader r)
                {
                    // The resubmitted total sums resub amounts above zero on unbatched items of
                    // this organisation's status 0 transactions. It leaves out items whose
                    // fk_batched_transactid is linked from a status 0 transaction of type V, and
                    // it uses no cut-off date.
                    _totalResubmitted = r.to<decimal>("totalresubmitted");
                }, _id);
        }

        /// <summary>
        /// Saves the subsidiser.
        /// </summary>
        public override void Save()
        {
            "exec dbo.financialsubsidisersave @id, @subscaler, @subpercent, @subroundto, @subround, @subadjust, @feescalerid, @useorgfees, @username, @ItemSortOrder"
                .with("@id int, @subscaler tinyint, @subpercent decimal(10,2), @subroundto int, @subround tinyint, @subadjust decimal(10,2), @feescalerid int, @useorgfees tinyint, @username varchar(max), @ItemSortOrder tinyint", _id, _defaultRule.Scaler, _defaultRule.Percent, _defaultRule.RoundTo, _defaultRule.Round, _defaultRule.Adjust, _feeScalerId, _useOrgFees, DatabaseConnector.UserName, _defaultRule.ItemSortOrderBy);

            "exec dbo.financialmasterrulesclear @id"
                .with("@id int", _id);

            // Stored rules for this organisation are cleared first, then each rule is re-inserted
            // with its 1-based position; three rules get orders 1, 2 and 3. The six fee parameters
            // are passed as null, so only subsidy values and the EncodeVFPRule text are supplied
            // for each rule.
            int order = 1;
            foreach (FinancialOrganisationRule rule in _financialOrganisationRules.List)
            {
                // A rule without a business rule is saved with a null business rule id.
                int? busruleId = null;
                if (rule.BusRule != null)
                    busruleId = rule.BusRule.Id;

                ("exec dbo.financialmasterrulesave @itemruleid, @masterid, @busruleid, @order, @vfprule, "
                + "@feescaler, @fee, @feepercent, @feeround, @feeroundto, @feeadjust, "
                + "@subscaler, @subsidy, @subpercent, @subround, @subroundto, @subadjust, "
                + "@username")
                .with("@itemruleid int, @masterid int, @busruleid int, @order int, @vfprule varchar(max), "
                + "@feescaler tinyint, @fee decimal(10,2), @feepercent decimal(6,2), @feeround tinyint, @feeroundto int, @feeadjust decimal(10,2), "
                + "@subscaler tinyint, @subsidy decimal(10,2), @subpercent decimal(6,2), @subround tinyint, @subroundto int, @subadjust decimal(10,2), "
                + "@username varchar(max)",
                    rule.Id, _id, busruleId, order, rule.EncodeVFPRule(),
                    null, null, null, null, null, null,
                    rule.Scaler, rule.Fee, rule.Percent, rule.Round, rule.RoundTo, rule.Adjust,
                    DatabaseConnector.UserName);

                order++;
            }
            // Raised once, after the header and all rules are written.
            DoDataChanged();
        }

        /// <summary>
        /// Save the item subsidy and rules.
        /// </summary>
        /// <param name="chargeItem"></param>
        public void Save(ChargeItem chargeItem)
        {

            "exec dbo.financialitemorgsave @itemorgid, @fk_item_itemid, @fk_master_masterid, @feescaler, @fee, @fee1, @prostheses, @feepercent, @feeround, @feeroundto, @feeadjust, @subscaler, @subsidy, @subpercent, @subround, @subroundto, @subadjust, @startdate, @enddate, @privatefeescale, @username"
                .with("@itemorgid int, @fk_item_itemid int, @fk_master_masterid int, "
                + "@feescaler tinyint, @fee decimal(10,2), @fee1 decimal(10,2), @prostheses varchar(max), @feepercent decimal(6,2), @feeround tinyint, @feeroundto int, @feeadjust decimal(10,2), "
                + "@subscaler tinyint, @subsidy decimal(10,2), @subpercent decimal(6,2), @subround tinyint, @subroundto int, @subadjust decimal(10,2), "
                + "@startdate datetime, @enddate datetime, @privatefeescale varchar(max), @username varchar(max)", delegate(System.Data.IDataReader r)
                {
                    // The first result column is read back as the item-organisation id. A new
                    // entry passes _itemOrgId as it stands and gets its id here. The clear and
                    // rule saves below depend on this value, so this call must come first. Fee and
                    // prosthesis parameters and the end date are null; the start date comes from
                    // _startDate.
                    _itemOrgId = (int?)r.GetValue(0);
                }, _itemOrgId, chargeItem.Id, _id,
                    null, null, null, null, null, null, null, null,
                    _defaultRule.Scaler, _defaultRule.Fee, _defaultRule.Percent, _defaultRule.Round, _defaultRule.RoundTo, _defaultRule.Adjust,
                    _startDate, null, _privateFeeScale, DatabaseConnector.UserName);

            "exec dbo.financialitemrulesclear @id"
                .with("@id int", _itemOrgId);

            // Rules for the item-organisation entry are cleared and re-inserted in list order,
            // numbered from 1 as in the organisation-level Save. Each row also carries the charge
            // item and organisation ids.
            int order = 1;
            foreach (FinancialOrganisationRule rule in _financialOrganisationRules.List)
            {
                int? busruleId = null;
                if (rule.BusRule != null)
                    busruleId = rule.BusRule.Id;

                ("exec dbo.financialitemrulesave @itemruleid, @itemorgid, @fk_item_itemid, @fk_master_masterid, @busruleid, @order, @vfprule, "
                + "@feescaler, @fee, @feepercent, @feeround, @feeroundto, @feeadjust, "
                + "@subscaler, @subsidy, @subpercent, @subround, @subroundto, @subadjust, "
                + "@username")
                .with("@itemruleid int, @itemorgid int, @fk_item_itemid int, @fk_master_masterid int, @busruleid int, @order int, @vfprule varchar(max), "
                + "@feescaler tinyint, @fee decimal(10,2), @feepercent decimal(6,2), @feeround tinyint, @feeroundto int, @feeadjust decimal(10,2), "
                + "@subscaler tinyint, @subsidy decimal(10,2), @subpercent decimal(6,2), @subround tinyint, @subroundto int, @subadjust decimal(10,2), "
                + "@username varchar(max)",
                    rule.Id, _itemOrgId, chargeItem.Id, _id, busruleId, order, rule.EncodeVFPRule(),
                    null, null, null, null, null, null,
                    rule.Scaler, rule.Fee, rule.Percent, rule.Round, rule.RoundTo, rule.Adjust,
                    DatabaseConnector.UserName);

                order++;
            }
            DoDataChanged();
        }

        /// <summary>
        /// Save the item subsidy with a provider and rules.
        /// </summary>
        /// <param name="chargeItem"></param>
        /// <param name="provider"></param>
        public void Save(ChargeItem chargeItem, Provider provider)
        {

            "exec dbo.financialitemorgprovidersave @itemorgid, @fk_item_itemid, @fk_master_masterid, @fk_provider_providerid, @feescaler, @fee, @feepercent, @feeround, @feeroundto, @feeadjust, @subscaler, @subsidy, @subpercent, @subround, @subroundto, @subadjust, @startdate, @enddate, @privatefeescale, @username"
                .with("@itemorgid int, @fk_item_itemid int, @fk_master_masterid int, @fk_provider_providerid int, "
                + "@feescaler tinyint, @fee decimal(10,2), @feepercent decimal(6,2), @feeround tinyint, @feeroundto int, @feeadjust decimal(10,2), "
                + "@subscaler tinyint, @subsidy decimal(10,2), @subpercent decimal(6,2), @subround tinyint, @subroundto int, @subadjust decimal(10,2), "
                + "@startdate datetime, @enddate datetime, @privatefeescale varchar(max), @username varchar(max)", delegate(System.Data.IDataReader r)
                {
                    // Same pattern as the item-level save, scoped to one provider. The returned
                    // id, together with the provider id, is used to clear and rewrite only that
                    // provider's rules for the entry.
                    _itemOrgId = (int?)r.GetValue(0);
                }, _itemOrgId, chargeItem.Id, _id, provider.Id,
                    null, null, null, null, null, null,
                    _defaultRule.Scaler, _defaultRule.Fee, _defaultRule.Percent, _defaultRule.Round, _defaultRule.RoundTo, _defaultRule.Adjust,
                    _startDate, null, _privateFeeScale, DatabaseConnector.UserName);

            "exec dbo.financialitemproviderrulesclear @itemorgid, @providerid"
                .with("@itemorgid int, @providerid int", _itemOrgId, provider.Id);

            // Order numbers restart at 1 on every save, so the stored numbering always follows the
            // current list.
            int order = 1;
            foreach (FinancialOrganisationRule rule in _financialOrganisationRules.List)
            {
                int? busruleId = null;
                if (rule.BusRule != null)
                    busruleId = rule.BusRule.Id;

                ("exec dbo.financialitemproviderrulesave  @itemruleid, @itemorgid, @fk_item_itemid, @fk_master_masterid, @providerid, @busruleid, @order, @vfprule, "
                + "@feescaler, @fee, @feepercent, @feeround, @feeroundto, @feeadjust, "
                + "@subscaler, @subsidy, @subpercent, @subround, @subroundto, @subadjust, "
                + "@username")
                .with("@itemruleid int, @itemorgid int, @fk_item_itemid int, @fk_master_masterid int, @providerid int, @busruleid int, @order int, @vfprule varchar(max), "
                + "@feescaler tinyint, @fee decimal(10,2), @feepercent decimal(6,2), @feeround tinyint, @feeroundto int, @feeadjust decimal(10,2), "
                + "@subscaler tinyint, @subsidy decimal(10,2), @subpercent decimal(6,2), @subround tinyint, @subroundto int, @subadjust decimal(10,2), "
                + "@username varchar(max)",
                    rule.Id, _itemOrgId, chargeItem.Id, _id, provider.Id, busruleId, order, rule.EncodeVFPRule(),
                    null, null, null, null, null, null,
                    rule.Scaler, rule.Fee, rule.Percent, rule.Round, rule.RoundTo, rule.Adjust,
                    DatabaseConnector.UserName);

                order++;
            }
            DoDataChanged();
        }

        /// <summary>
        /// Returns all the Financial Subsidiser PrivateFeeScale previously used
        /// </summary>
        public System.Collections.Generic.List<string> AppliedPrivateFeeScales()
        {
            System.Collections.Generic.List<string> scales = new System.Collections.Generic.List<string>();
            // The leading empty entry gives callers a blank choice first. Only this organisation's
            // rows with status below 2 are read, and the query's distinct removes duplicates.
            scales.Add("");
            "select distinct u_itemorg.[privatefeescale] from dbo.u_itemorg where [status] <2 and u_itemorg.[fk_master_masterid] = @id"
                .with("@id int", delegate(System.Data.IDataReader r)
                {
                    // A null stored scale is treated as empty and skipped, which keeps the blank
                    // entry unique.
                    string privateFeeScale = r.to<string>("privatefeescale") ?? "";
                    if (privateFeeScale != "")
                        scales.Add(privateFeeScale);
                }, this.Id);

            return scales;
        }

        public void ApplyPrivateFeeScale(string privateFeeScale, DataList selectedDataItems)
        {
            foreach (ChargeItem chargeItem in selectedDataItems)
            {
                Subsidiser subsidiser = null;
                // The selected provider of the shared charge item list decides the level. With a
                // provider, the scale is saved on the provider-level entry; without one, it is
                // saved on the item-level entry effective today.
                if (ChargeItems.All.SelectedProvider != null) // Provider selected
                {
                    ItemSubsidisersProvider findItemSubsidisersProvider = chargeItem.ItemSubsidisersProviders.FindById(ChargeItems.All.SelectedProvider.Id);
                    if (findItemSubsidisersProvider == null)
                    {
                        // When the item has no group for this provider, one is created together
                        // with this subsidiser.
                        subsidiser = chargeItem.ItemSubsidisersProviders.Add(ChargeItems.All.SelectedProvider, this.Id, this.Name, 0);
                    }
                    else
                    {
                        subsidiser = findItemSubsidisersProvider.FindById(this._id);
                    }
                    // A group can exist without this subsidiser in it; this second check adds it
                    // in that case, so subsidiser is not null when its scale is set below.
                    if (subsidiser == null)
                        subsidiser = chargeItem.ItemSubsidisersProviders.Add(ChargeItems.All.SelectedProvider, this.Id, this.Name, 0);
                    // Each item is saved as soon as its scale is set, so items processed earlier
                    // are already written when a later one is reached.
                    subsidiser.PrivateFeeScale = privateFeeScale;
                    subsidiser.Save(chargeItem, ChargeItems.All.SelectedProvider);
                }
                else
                {
                    // The lookup uses this organisation's id and today's date, so an entry that is
                    // not effective today is not reused and a new one is added.
                    subsidiser = chargeItem.ItemSubsidisers.FindById(this.Id, DateTime.Today);
                    if (subsidiser == null)
                    {
                        subsidiser = chargeItem.ItemSubsidisers.Add(this.Id, this.Name, 0);
                    }
                    subsidiser.PrivateFeeScale = privateFeeScale;
                    subsidiser.Save(chargeItem);
                }
            }
        }

        /// <summary>
        /// Returns the Subsidiser data as a string[].
        /// </summary>
        /// <returns>Selected fields in a string[].</returns>
        public override string[] ToStringArray(int columnMode)
        {
            // Column mode 1 adds the two totals from LoadBatchData, which hold zero until that has
            // run; any other mode returns only code and name.
            if (columnMode == 1)
               return new string[] { _shortCode, _name, _totalWaiting.toString2BZ(), _totalResubmitted.toString2BZ() };
            else
                return new string[] { _shortCode, _name };
        }

        /// <summary>
        /// Subsidiser text description for the class instance.
        /// </summary>
        /// <returns>Subsidiser description.</returns>
        public override string ToString()
        {
            // A null short code or name concatenates as an empty string, giving for example ",
            // name".
            return _shortCode + ", " + _name;
        }
        #endregion
    }
}
