/*
 * Builds a transaction summary report from the transaction, debit item and credit item tables for
 * a date window and a set of filters, and keeps the result as SummaryItem rows that the grid reads
 * through the column overrides at the end. Run fixes the order of work: debit item rows are
 * loaded, then credit allocation rows, then reversal rows that adjust items already loaded; after
 * that, subtotal and heading rows are added, detail rows are merged by a grouping key, empty
 * detail rows are dropped and the list is sorted. The split, grouping, sort and filter choices
 * live in fields. The property setters and the saved-report loader report changes to them through
 * ParametersChanged. A MasterDictionary built at the start of each run is shared by the loaders to
 * name payees and billed parties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using quariria.model;
using lanvevel;
using quariria.viewinterfaces;
using quariria.helpers.selection;
using quariria.setup;
using quariria.helpers;
using quariria.fin.reportbase;
using static quariria.viewinterfaces.Statics;

namespace quariria.fin.transactionsummary
{
    /// <summary>
    /// The filter lists (_providersIDList and the others) and the _useSystemDate flag are not
    /// declared in this class, so they come from ReportList. They are read here when SQL is built
    /// and rows are filtered.
    /// </summary>
    public class SummaryList : ReportList
    {
        /// <summary>
        /// Inclusive lower bound of the report window. DateWhereClause compares either the created
        /// column or the date column against this value and _endDate.
        /// </summary>
        private DateTime _startDate;
        private DateTime _endDate;
        /// <summary>
        /// Split1 and Split2 labels come from these two choices. CalculateTotals builds subtotal
        /// sections from the labels, and Sort uses them as its first two keys.
        /// </summary>
        private SummarySplitBy _splitBy1;
        private SummarySplitBy _splitBy2;
        /// <summary>
        /// Decides which fields Group folds into a row key. Audit sets no key and leaves every row
        /// unmerged.
        /// </summary>
        private SummaryGroupBy _groupBy;
        /// <summary>
        /// Only detail rows are ordered by this choice. Headings, spacers and totals keep their
        /// place through split labels and line type.
        /// </summary>
        private SummarySortBy _sortBy;
        private SummarySortDirection _sortDirection;
        public SelectionList _savedReports;

        /// <summary>
        /// Stays null until Run creates it. The loaders index it by master id, so they can only
        /// work inside a run.
        /// </summary>
        private MasterDictionary _masterDictionary = null;

        /// <summary>
        /// When this is "AU", CalculateConsultations uses the bulk, surcharge and subaccount
        /// handling instead of the plain subsidy handling.
        /// </summary>
        private string _country;

        /// <summary>
        /// Reads the [intermed] option and grants access only when the value equals "ok". If the
        /// query yields no row, the result stays false. If the callback runs more than once, the
        /// last row decides.
        /// </summary>
        public static bool AllowAccess()
        {
            bool allow = false;

            "select [intermed] from dbo.u_aoption".with
            (
                "",
                rd => allow = rd.to<string>("intermed") == "ok"
            );

            return allow;
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            // Compares Ticks, so ParametersChanged fires only when the moment actually changes.
            // Assigning the same value again does nothing.
            set
            {
                if (value.Ticks != _startDate.Ticks)
                {
                    _startDate = value;
                    ParametersChanged();
                }
            }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            // Same change check as StartDate. Because the window is inclusive, an end date at
            // midnight leaves out the rest of that day.
            set
            {
                if (value.Ticks != _endDate.Ticks)
                {
                    _endDate = value;
                    ParametersChanged();
                }
            }
        }

        /// <summary>
        /// Filters on [created] when system dates are in use, otherwise on [date]. For example, t =
        /// "u_transact" with system dates gives ((u_transact.[created] &gt;= start) and
        /// (u_transact.[created] &lt;= end)), with both bounds rendered by the sql() extension.
        /// </summary>
        public string DateWhereClause(string t)
        {
            return @"(({0}.{1} >= {2}) and ({0}.{1} <= {3}))".format(t, _useSystemDate ? "[created]" : "[date]", _startDate.sql(), _endDate.sql());
        }

        public SummarySplitBy SplitBy1
        {
            get { return _splitBy1; }
            // This setter and the four below follow one pattern: an equal value is ignored, and
            // only a new value is stored and reported.
            set
            {
                if (value != _splitBy1)
                {
                    _splitBy1 = value;
                    ParametersChanged();
                }
            }
        }

        public SummarySplitBy SplitBy2
        {
            get { return _splitBy2; }
            set
            {
                if (value != _splitBy2)
                {
                    _splitBy2 = value;
                    ParametersChanged();
                }
            }
        }

        public SummaryGroupBy GroupBy
        {
            get { return _groupBy; }
            set
            {
                if (value != _groupBy)
                {
                    _groupBy = value;
                    ParametersChanged();
                }
            }
        }

        public SummarySortBy SortBy
        {
            get { return _sortBy; }
            set
            {
                if (value != _sortBy)
                {
                    _sortBy = value;
                    ParametersChanged();
                }
            }
        }

        public SummarySortDirection SortDirection
        {
            get { return _sortDirection; }
            set
            {
                if (value != _sortDirection)
                {
                    _sortDirection = value;
                    ParametersChanged();
                }
            }
        }

        /// <summary>
        /// Read-only view of the saved settings list. The list is filled and changed only through
        /// SaveSavedReport and RemoveSavedReport.
        /// </summary>
        public SelectionList SavedReports
        {
            get { return _savedReports; }
        }

        /// <summary>
        /// The saved-report list is created before SetDefaults, and the country is stored before
        /// any run reads it.
        /// </summary>
        public SummaryList(string country)
        {
            _savedReports = new SelectionList("transactionsummary");

            _country = country;

            SetDefaults();
        }

        /// <summary>
        /// Writes the fields directly instead of going through the setters, so ParametersChanged is
        /// not raised. ResetList and DoDataChanged are called once at the end instead. The item
        /// codes list is cleared along with the other lists, so ItemWhere then adds no item clause.
        /// </summary>
        public void SetDefaults()
        {
            _useSystemDate = true;
            // The window runs from midnight on the first of the current month to one second before
            // the first of the next month. Both bounds are inclusive, so this covers every second
            // of the month.
            _startDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1, 0, 0, 0);
            _endDate = _startDate.AddMonths(1).AddSeconds(-1);
            _providersIDList = "";
            _revenuesIDList = "";
            _locationsIDList = "";
            _itemsIDList = "";
            _itemCodesIDList = "";
            _materialsIDList = "";
            _categoriesIDList = "";
            _matchItemCategories = true;
            _splitBy1 = SummarySplitBy.Nothing;
            _splitBy2 = SummarySplitBy.Nothing;
            _groupBy = SummaryGroupBy.All;
            _sortBy = SummarySortBy.Date;
            _sortDirection = SummarySortDirection.Ascending;
            ResetList();
            DoDataChanged();
        }

        /// <summary>
        /// _reportRunning is true for the whole load. The list is cleared and the display told
        /// before the begin-update bracket, so the grid shows an empty report while data loads.
        /// </summary>
        public void Run()
        {
            _reportRunning = true;
            Clear();
            DoDataChanged();
            DoBeginUpdate();

            ProgressBar.Show("Loading master records.");
            // A fresh MasterDictionary is created on every run, so master names reflect the data
            // as it is at run time.
            _masterDictionary = new MasterDictionary();

            // Order matters here. CalculateReversals builds its lookups from the items added by
            // the two loaders before it, so it must run after both.
            CalculateConsultations();
            CalculatePayments();
            CalculateReversals();
            ProgressBar.Show("Grouping and sorting data.");
            // Totals are added before Group. Subtotal rows therefore get keys as well, and the key
            // always includes LineType.
            CalculateTotals();
            Group();
            // Runs after Group, so a zero test applies to rows as they are after merging.
            RemoveZeroItems();
            // _runRequired is cleared only once the list is complete. The end-update and final
            // DoDataChanged then let the display redraw with the finished rows.
            Sort();
            _runRequired = false;
            ProgressBar.Show("Updating display.");
            DoEndUpdate();

            _reportRunning = false;
            DoDataChanged();
            ProgressBar.Stop();
        }

        /// <summary>
        /// Picks which table's category id links to u_itemcat. ItemWhere filters categories on the
        /// same table, so the shown category name and the category filter always agree.
        /// </summary>
        private string ItemJoin()
        {
            return "left outer join dbo.u_itemcat on (u_itemcat.[itemcatid] = " + (_matchItemCategories ? "u_item" : "u_debtitem") + ".[fk_itemcat_itemcatid])";
        }

        /// <summary>
        /// Blank entries are dropped and each remaining entry is trimmed and passed through
        /// asInt(0). For example, " 4, ,12," yields "4,12".
        /// </summary>
        private static string SafeIdList(string list)
        {
            return string.Join(",", list.Split(',').Where(s => s.Trim() != "").Select(s => s.Trim().asInt(0)));
        }

        /// <summary>
        /// Each clause begins with " and" because it is appended after DateWhereClause in the
        /// loader queries. An empty list adds nothing, and with all lists empty the result is "".
        /// </summary>
        private string ItemWhere()
        {
            var r = "";
            if (_itemCodesIDList != "")
            {
                // This list already holds quoted codes built by LoadSavedReportSettings, so only
                // the surrounding commas are trimmed here.
                r += " and (u_debtitem.[code] in (" + _itemCodesIDList.Trim(',') + "))";
            }
            if (_materialsIDList != "")
            {
                r += " and (u_debtitem.[fk_item_itemid] in (" + SafeIdList(_materialsIDList) + "))";
            }
            if (_categoriesIDList != "")
            {
                r += " and (" + (_matchItemCategories ? "u_item" : "u_debtitem") + ".[fk_itemcat_itemcatid] in (" + SafeIdList(_categoriesIDList) + "))";

            }

            return r;
        }

        private bool MatchesFilter(int providerId, int revenueId)
        {
            // The filter lists are compared with a comma on each side of the id, so a list like
            // ",3,12," matches 3 and 12 but not 1 or 2. An empty list matches everything.
            if (_providersIDList == "" || _providersIDList.Contains("," + providerId + ","))
            {
                // The provider must also be in GroupSecurityProviders.All, even when no provider
                // filter is set.
                if (GroupSecurityProviders.All.Contains(providerId))
                {
                    // The location id is null when the provider is not found. The search text then
                    // becomes ",,", so a non-empty location list rejects such a row unless it
                    // contains that text.
                    int? loc = null;
                    var prov = Providers.All.FindById(providerId);
                    if (prov != null) loc = prov.HospitalId;
                    if (_locationsIDList == "" || _locationsIDList.Contains("," + loc + ","))
                    {
                        if (_revenuesIDList == "" || _revenuesIDList.Contains("," + revenueId + ","))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Turns a split choice into the label text stored on an item. Nothing gives "", which puts
        /// every row into one section.
        /// </summary>
        private string CalculateSplitBy(SummaryItem item, SummarySplitBy splitBy)
        {
            var r = "";

            if (splitBy == SummarySplitBy.Nothing)
            {
                r = "";
            }
            else if (splitBy == SummarySplitBy.DebtorType)
            {
                // Master types other than A, O and P leave the label "".
                switch (item.MasterType)
                {
                    case "A":
                        r = "Associates";
                        break;
                    case "O":
                        r = "Organisations";
                        break;
                    case "P":
                        r = "Patients";
                        break;
                }
            }
            else if (splitBy == SummarySplitBy.Item)
            {
                r = item.ItemCode;
            }
            else if (splitBy == SummarySplitBy.Category)
            {
                // A missing category is labelled "(no category)" rather than "", so uncategorised
                // rows form their own named section.
                r = item.ItemCategory ?? "";
                if (r == "")
                {
                    r = "(no category)";
                }
            }
            else if (splitBy == SummarySplitBy.Provider)
            {
                var provider = Providers.All.FindById(item.ProviderId);
                // The provider's location description is appended directly after the name.
                // Provider and ProviderName therefore split differently for one name at two
                // locations.
                r = provider == null ? "" : provider.Name + provider.LocationDescription;
            }
            else if (splitBy == SummarySplitBy.ProviderName)
            {
                var provider = Providers.All.FindById(item.ProviderId);
                r = provider == null ? "" : provider.Name;
            }
            else if (splitBy == SummarySplitBy.Location)
            {
                r = item.Location ?? "";
                if (r == "")
                {
                    r = "(no location)";
                }
            }
            else if (splitBy == SummarySplitBy.Revenue)
            {
                var revenue = RevenueAccounts.All.FindById(item.RevenueId);
                r = revenue == null ? "" : revenue.Name;
            }

            return r;
        }

        /// <summary>
        /// Shares a GST total across part of an amount in proportion. For example, gst 10, total
        /// 110 and amount 55 give 10 / 110 * 55 = 5.00. The result is rounded to two decimals, and
        /// a zero total returns 0 instead of dividing.
        /// </summary>
        private decimal CalculateGSTProRata(decimal gst, decimal total, decimal amount)
        {
            return total == 0 ? 0 : Math.Round(gst / total * amount, 2);
        }

        /// <summary>
        /// Loads one row per debit item on an active transaction in the window, for every
        /// transaction type outside the credit set P, O, W, M, C, N. Each row is sorted into Debit,
        /// Credit, Quote, Subsidy or quantity columns depending on its type and link type.
        /// </summary>
        private void CalculateConsultations()
        {
            ProgressBar.Show("Loading debits.");
            var rowCount = 0;
            (@"
                select 
                    u_transact.[fk_provider_providerid], u_transact.[fk_revenue_revenueid], u_transact.[type], u_transact.[transactid],
                    u_transact.[fk_link_transactid], u_transact.[date], u_transact.[created], u_transact.[linktype], u_transact.[master],
                    u_transact.[fk_paytype_paytypeid], u_transact.[fk_master_masterid], u_transact.[bulk], u_debtitem.[debtitemid], 
                    u_debtitem.[quantity], u_debtitem.[fk_item_itemid], u_debtitem.[code], u_debtitem.[fee], u_debtitem.[subsidy],
                    u_debtitem.[subaccount], u_debtitem.[surcharge], u_debtitem.[gsttotal], u_debtitem.[fk_subsidiser_masterid],
                    u_itemcat.[name] as [itemcatname]
                from 
                    dbo.u_debtitem
                    join dbo.u_transact on (u_transact.[transactid] = u_debtitem.[fk_transact_transactid])
                    left outer join dbo.u_item on (u_item.[itemid] = u_debtitem.[fk_item_itemid]) " + ItemJoin() + @"
                where
                    (u_transact.[type] not in ('P', 'O', 'W', 'M', 'C', 'N')) and (u_transact.[status] = 0) and " + DateWhereClause("u_transact") + " " + ItemWhere() + @"
                order by 
                    u_transact.[created]
            ").with
            (
                "",
                r =>
                {
                    // Only the provider and revenue ids are read before filtering. Rows that fail
                    // MatchesFilter still count toward the progress figure.
                    var providerId = r.to<int>("fk_provider_providerid");
                    var revenueId = r.to<int>("fk_revenue_revenueid");
                    if (MatchesFilter(providerId, revenueId))
                    {
                        // Items are added to the list under the debit item id.
                        var item = Add<SummaryItem>(r.to<int>("debtitemid"));
                        item.ProviderId = providerId;
                        var prov = Providers.All.FindById(providerId);
                        if (prov != null)
                        {
                            // The location label is the provider's location description with any
                            // leading '@' removed.
                            item.Location = prov.LocationDescription.TrimStart('@');
                        }
                        item.RevenueId = revenueId;
                        item.Type = (r.to<string>("type") ?? "").ToUpper();
                        item.TransactId = r.to<int>("transactid");
                        item.Link = r.to<int?>("fk_link_transactid");
                        item.Date = r.to<DateTime>("date");
                        item.Created = r.to<DateTime>("created");
                        item.LinkType = (r.to<string>("linktype") ?? "").ToUpper();
                        item.LinkedToType = (r.to<string>("master") ?? "").ToUpper();
                        var paymentTypeId = r.to<int>("fk_paytype_paytypeid");
                        item.MasterId = r.to<int>("fk_master_masterid");
                        // Master type and name are both taken from the dictionary by the
                        // transaction's master id. Master type later drives the DebtorType split.
                        item.MasterType = _masterDictionary.Masters[item.MasterId].Type;
                        item.Payee = _masterDictionary.Masters[item.MasterId].Name;
                        var bulk = r.to<byte>("bulk") == 1;
                        var qty = r.to<decimal>("quantity");
                        item.ItemId = r.to<int>("fk_item_itemid");
                        item.ItemCode = r.to<string>("code") ?? "";
                        var fee = r.to<decimal>("fee");
                        var subsidy = r.to<decimal>("subsidy");
                        var subaccount = r.to<byte>("subaccount");
                        var surcharge = r.to<decimal>("surcharge");
                        var gst = r.to<decimal>("gsttotal");
                        var subsidiserId = r.to<int?>("fk_subsidiser_masterid");
                        item.ItemCategory = r.to<string>("itemcatname") ?? "";

                        // Payment type is set before the amounts and applies whatever column the
                        // amounts go to. Type Y and type R with link C, R or V use the payment
                        // type table. R with Q or T and type L get fixed labels, and all other
                        // types keep PaymentType unset.
                        if ((item.Type == "R" && (item.LinkType == "C" || item.LinkType == "R" || item.LinkType == "V")) || item.Type == "Y")
                        {
                            var pt = PaymentTypes.All.FindById(paymentTypeId);
                            item.PaymentType = pt == null ? "" : pt.Name;
                        }
                        else if (item.Type == "R" && item.LinkType == "Q")
                        {
                            item.PaymentType = "COH Refund";
                        }
                        else if (item.Type == "R" && item.LinkType == "T")
                        {
                            item.PaymentType = "Transferred";
                        }
                        else if (item.Type == "L")
                        {
                            item.PaymentType = "Decline";
                        }

                        // Each branch writes only its own columns. A row that matches none of the
                        // earlier tests falls to the final branch and counts as a debit with
                        // quantity.
                        if (item.Type == "B")
                        {
                            //Only interested in billings
                        }
                        else if (item.Type == "D")
                        {
                            // A D transaction linked to a master of type Q goes to the Quote
                            // columns. Any other D transaction goes to Debit.
                            if (item.LinkedToType == "Q")
                            {
                                item.Quote = fee;
                                item.QuoteGST = gst;
                            }
                            else
                            {
                                item.Debit = fee;
                                item.DebitGST = gst;
                            }
                        }
                        else if ((item.Type == "Y") || (item.Type == "R" && ((item.LinkType == "C") || (item.LinkType == "R") || (item.LinkType == "V") || (item.LinkType == "Q") || (item.LinkType == "T"))))
                        {
                            // Credits are stored as the negated fee. For example, a fee of 50
                            // gives Credit -50 and a CreditGST that is the GST total negated.
                            item.Credit = -fee;
                            item.CreditGST = -gst;
                        }
                        else if ((item.Type == "E") || (item.Type == "L") || (item.Type == "R" && ((item.LinkType == "D") || (item.LinkType == "Y") || (item.LinkType == "Z"))))
                        {
                            item.Debit = fee;
                            item.DebitGST = gst;
                        }
                        else if (item.Type == "V")
                        {
                            // A V row contributes only a quantity: zero when linked to a Q or D
                            // master, otherwise the row's quantity. Its money columns stay unset
                            // here, and CalculateReversals adjusts them later.
                            if (item.LinkedToType == "Q" || item.LinkedToType == "D")
                            {
                                item.DebitQty = 0;
                            }
                            else
                            {
                                item.DebitQty = qty;
                            }
                        }
                        else if (item.Type == "Q")
                        {
                            // For AU non-bulk quotes, the fee is replaced by the surcharge, plus
                            // the subsidy when subaccount is 1. For example, surcharge 20 and
                            // subsidy 80 give 100 with subaccount 1, and 20 otherwise. Bulk quotes
                            // keep the fee.
                            if (_country == "AU")
                            {
                                if (!bulk)
                                {
                                    fee = surcharge;
                                    if (subaccount == 1)
                                    {
                                        fee += subsidy;
                                    }
                                }
                            }

                            item.Quote = fee;
                            item.QuoteGST = gst;
                            // Quote rows carry no quantity, so they do not add to debit quantity
                            // totals.
                            item.DebitQty = 0;
                        }
                        else
                        {
                            //If is host country:
                            //Further: if is a subsidy line 
                            //Further: and is not insurer subsidy
                            //Project to subsidy column and configured subsidiser as BilledTo
                            //Further: If is an item line
                            //Exclude any surcharges and subsidies from income columns until matched off by quantity
                            //For the rest just add to the item
                            if (_country == "AU")
                            {
                                // An AU bulk row with a positive subsidy records the subsidy and,
                                // when a subsidiser is set, its name as BilledTo. Debit still
                                // receives the full fee.
                                if (bulk)
                                {
                                    if (subsidy > 0)
                                    {
                                        item.Subsidy = subsidy;
                                        if (subsidiserId != null)
                                        {
                                            item.BilledTo = _masterDictionary.Masters[subsidiserId.Value].Name;
                                        }
                                    }
                                }
                                else
                                {
                                    if (item.Type == "I")
                                    {
                                        fee = surcharge;
                                        if (subaccount == 1)
                                        {
                                            fee += subsidy;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Outside AU, the bulk flag is ignored. Any positive subsidy is
                                // recorded along with the subsidiser's name.
                                if (subsidy > 0)
                                {
                                    item.Subsidy = subsidy;
                                    if (subsidiserId != null)
                                    {
                                        item.BilledTo = _masterDictionary.Masters[subsidiserId.Value].Name;
                                    }
                                }
                            }

                            // The fee, possibly adjusted above, goes to Debit together with the
                            // row's quantity and GST total.
                            item.DebitQty = qty;
                            item.Debit = fee;
                            item.DebitGST = gst;
                        }

                        // Split labels are worked out last, once every field they read is set.
                        item.Split1 = CalculateSplitBy(item, _splitBy1);
                        item.Split2 = CalculateSplitBy(item, _splitBy2);
                    }

                    rowCount++;

                    // The progress text is refreshed every thousand rows, counted over all rows
                    // read, not only the kept ones.
                    if (rowCount % 1000 == 0) ProgressBar.Show("Loading debits (" + rowCount + ").");
                }
            );
        }

        /// <summary>
        /// Loads one row per credit item, joined to the debit item it settles, for transaction
        /// types P, O, W, M, C, N and F in the window. The allocated amount goes to Debit, Quote or
        /// Credit, and GST is shared in proportion to the debit item's fee.
        /// </summary>
        private void CalculatePayments()
        {
            ProgressBar.Show("Loading credits.");

            var rowCount = 0;
            (@"
                select 
                    u_transact.[fk_provider_providerid], u_transact.[fk_revenue_revenueid], u_transact.[type], u_transact.[transactid],
                    u_transact.[fk_link_transactid], u_transact.[date], u_transact.[created], u_transact.[linktype], u_transact.[master],
                    u_transact.[fk_paytype_paytypeid], u_transact.[fk_master_masterid], u_transact.[note], u_creditem.[amount],
                    u_debtitem.[debtitemid], u_debtitem.[fk_item_itemid], u_debtitem.[code], u_debtitem.[fee], u_debtitem.[quantity],
                    u_debtitem.[gsttotal], u_debtitem.[fk_itemcat_itemcatid], u_itemcat.[name] as [itemcatname], u_item.[type] as[itemtype]
                from 
                    dbo.u_transact 
                    join dbo.u_creditem on (u_creditem.[fk_transact_transactid] = u_transact.[transactid])
                    join dbo.u_debtitem on (u_debtitem.[debtitemid] = u_creditem.[fk_debtitem_debtitemid])
                    left outer join dbo.u_item on (u_item.[itemid] = u_debtitem.[fk_item_itemid]) " + ItemJoin() + @"
                where
                    (u_transact.[type] in ('P', 'O', 'W', 'M', 'C', 'N', 'F')) and (u_transact.[status] = 0) and " + DateWhereClause("u_transact") + " " + ItemWhere() + @"
                order by 
                    u_transact.[created]
            ").with
            (
                "",
                r =>
                {
                    var providerId = r.to<int>("fk_provider_providerid");
                    var revenueId = r.to<int>("fk_revenue_revenueid");
                    if (MatchesFilter(providerId, revenueId))
                    {
                        // As in CalculateConsultations, the item is added under the debit item id
                        // of the settled line.
                        var item = Add<SummaryItem>(r.to<int>("debtitemid"));
                        item.ProviderId = providerId;
                        var prov = Providers.All.FindById(providerId);
                        if (prov != null)
                        {
                            item.Location = prov.LocationDescription.TrimStart('@');
                        }
                        item.RevenueId = revenueId;
                        item.Type = (r.to<string>("type") ?? "").ToUpper();
                        item.TransactId = r.to<int>("transactid");
                        item.Link = r.to<int?>("fk_link_transactid");
                        item.Date = r.to<DateTime>("date");
                        item.Created = r.to<DateTime>("created");
                        item.LinkType = (r.to<string>("linktype") ?? "").ToUpper();
                        item.LinkedToType = (r.to<string>("master") ?? "").ToUpper();
                        var paymentTypeId = r.to<int>("fk_paytype_paytypeid");
                        item.MasterId = r.to<int>("fk_master_masterid");
                        item.MasterType = _masterDictionary.Masters[item.MasterId].Type;
                        item.Payee = _masterDictionary.Masters[item.MasterId].Name;
                        item.ItemId = r.to<int>("fk_item_itemid");
                        item.ItemCode = r.to<string>("code") ?? "";
                        var fee = r.to<decimal>("fee");
                        var amount = r.to<decimal>("amount");
                        var note = r.to<string>("note") ?? "";
                        var gst = r.to<decimal>("gsttotal");
                        item.ItemCategory = r.to<string>("itemcatname") ?? "";

                        // For C rows with link type A or B, a second query fetches the master of
                        // the active D transaction that shares this row's link. Link type A is
                        // searched as linktype "1" and B as "2", and the master's name becomes
                        // BilledTo.
                        if (item.Type == "C" && (item.LinkType == "A" || item.LinkType == "B"))
                        {
                            if (item.Link != null)
                            {
                                @"
                                select [fk_master_masterid]
                                from dbo.u_transact
                                where [fk_link_transactid] = @link and [type] = ''D'' and [linktype] = @linktype and [status] = 0
                                ".with
                                (
                                    "@link int, @linktype varchar(max)",
                                    rd =>
                                    {
                                        // BilledTo is assigned once per row the query returns, so
                                        // if several D transactions match, the last one read wins.
                                        item.BilledTo = _masterDictionary.Masters[rd.to<int>("fk_master_masterid")].Name;
                                    },
                                    item.Link, item.LinkType == "A" ? "1" : "2"
                                );
                            }
                        }

                        // Payment type: N is labelled "Decline". C with G or N is "Transferred"
                        // and C with Q is "COH Transfer". C with R is left blank, and everything
                        // else looks up the payment type table.
                        if (item.Type == "N")
                        {
                            item.PaymentType = "Decline";
                        }
                        else if (item.Type == "C" && (item.LinkType == "G" || item.LinkType == "N"))
                        {
                            item.PaymentType = "Transferred";
                        }
                        else if (item.Type == "C" && item.LinkType == "Q")
                        {
                            item.PaymentType = "COH Transfer";
                        }
                        else if (item.Type == "C" && item.LinkType == "R")
                        {
                            item.PaymentType = "";
                        }
                        else
                        {
                            var pt = PaymentTypes.All.FindById(paymentTypeId);
                            item.PaymentType = pt == null ? "" : pt.Name;
                        }
                        // O rows, and C rows with link A, B, T, O or X, reduce the Quote or Debit
                        // column by the amount. The choice depends on whether the transaction is
                        // linked to a Q master.
                        if (item.Type == "O" || (item.Type == "C" && (item.LinkType == "A" || item.LinkType == "B" || item.LinkType == "T" || item.LinkType == "O" || item.LinkType == "X")))
                        {
                            if (item.LinkedToType == "Q")
                            {
                                item.Quote = -amount;
                                // The GST share is taken against the debit item's fee. For
                                // example, fee 110, GST 10 and amount 55 give QuoteGST -5.00.
                                item.QuoteGST = CalculateGSTProRata(gst, fee, -amount);
                            }
                            else
                            {
                                item.Debit = -amount;
                                item.DebitGST = CalculateGSTProRata(gst, fee, -amount);
                            }
                        }
                        else if ((item.Type == "F") ||
                            (item.Type == "M") ||
                            (item.Type == "N") ||
                            (item.Type == "W") ||
                            (item.Type == "C" && ((item.LinkType == "D") ||
                            (item.LinkType == "E") ||
                            (item.LinkType == "M") ||
                            (item.LinkType == "R") ||
                            (item.LinkType == "V") ||
                            (item.LinkType == "W") ||
                            (item.LinkType == "Y") ||
                            (item.LinkType == "Z"))))
                        {
                            // F, M, N and W rows, and C rows with the listed link types, reduce
                            // Debit by the amount, with GST shared the same way.
                            item.Debit = -amount;
                            item.DebitGST = CalculateGSTProRata(gst, fee, -amount);
                        }
                        else
                        {
                            // The remaining types count as credits with a positive amount. For
                            // example, a payment of 22 against a fee of 110 with GST 10 gives
                            // Credit 22 and CreditGST 2.00.
                            item.Credit = amount;
                            item.CreditGST = CalculateGSTProRata(gst, fee, amount);
                        }

                        item.Split1 = CalculateSplitBy(item, _splitBy1);
                        item.Split2 = CalculateSplitBy(item, _splitBy2);
                    }

                    rowCount++;

                    if (rowCount % 1000 == 0) ProgressBar.Show("Loading credits (" + rowCount + ").");
                }
            );
        }

        /// <summary>
        /// Applies V transactions in the window to the items already loaded. Each V transaction's
        /// linked transaction is read back with its debit items, and the matching loaded item of
        /// that V transaction is adjusted by type.
        /// </summary>
        private void CalculateReversals()
        {
            ProgressBar.Show("Loading reversals.");

            var rowCount = 0;
            // The lookups snapshot the items loaded so far: one by transaction id, one by link. An
            // id with no items yields an empty sequence rather than an error.
            var lookup = List.OfType<SummaryItem>().ToLookup(f => f.TransactId);
            var linkLookup = List.OfType<SummaryItem>().ToLookup(f => f.Link);

            // Processed is cleared first because it marks which items a reversal or discount has
            // already used during this pass.
            foreach (SummaryItem item in List)
            {
                item.Processed = false;
            }

            (@"
                    select
                        t1.[transactid], t1.[fk_link_transactid],
                        t2.[type], t2.[master], t2.[bulk],
                        d2.[code], d2.[fee], d2.[gsttotal], d2.[subsidy], d2.[fk_batch_transactid]
                    from
                        dbo.u_transact t1
                        join dbo.u_transact t2 on (t2.[transactid] = t1.[fk_link_transactid])
                        join dbo.u_debtitem d2 on (d2.[fk_transact_transactid] = t2.[transactid])
                    where
                        (t1.[type] = 'V') and
                        (t1.[status] = 0) and
                        (t2.[status] = 0) and " + DateWhereClause("t1"))
            .with("", r =>
            {
                var transactId = r.to<int>("transactid");
                // The link is read as a plain int. The join to t2 on this column means every
                // returned row has one.
                var link = r.to<int>("fk_link_transactid");
                var type = r.to<string>("type");
                var master = r.to<string>("master");
                var bulk = r.to<byte>("bulk") == 1;
                var code = r.to<string>("code");
                var fee = r.to<decimal>("fee");
                var gst = r.to<decimal>("gsttotal");
                var subsidy = r.to<decimal>("subsidy");
                // The batched flag is true when the reversed line has a batch transaction id.
                var batched = r.to<int?>("fk_batch_transactid") != null;

                var reversed = false;
                // Only the first unprocessed item with the same item code is adjusted. The
                // reversed flag then makes later candidates for the same row do nothing.
                foreach (var foo in lookup[transactId])
                {
                    if (!reversed)
                    {
                        if (code == foo.ItemCode)
                        {
                            if (!foo.Processed)
                            {
                                if (type == "I")
                                {
                                    if ((subsidy > 0) && !batched && bulk)
                                    {
                                        foo.Debit -= subsidy;
                                        foo.DebitGST -= CalculateGSTProRata(gst, fee, subsidy);
                                        foo.Processed = true;
                                        reversed = true;
                                    }
                                }
                                else if (type == "D")
                                {
                                    // A D line reverses only when its master type is Q. The fee is
                                    // added to Debit and the GST total replaces DebitGST rather
                                    // than adding to it.
                                    if (master == "Q")
                                    {
                                        foo.Debit += fee;
                                        foo.DebitGST = gst;
                                        foo.Processed = true;
                                        reversed = true;
                                    }
                                }
                                else if (type == "Q")
                                {
                                    // A Q line always reverses: its fee is added and its GST total
                                    // replaces DebitGST. Credit items that share the same link and
                                    // item code are then folded in.
                                    foo.Debit += fee;
                                    foo.DebitGST = gst;
                                    foreach (var bar in linkLookup[link])
                                    {
                                        if (!bar.Processed)
                                        {
                                            if (bar.ItemCode == code)
                                            {
                                                // A discount (O, or C with link O) adds its Quote
                                                // amounts once per item, guarded by
                                                // DiscountProcessed, and the credit item is marked
                                                // as used.
                                                if (!foo.DiscountProcessed && (bar.Type == "O" || (bar.Type == "C" && bar.LinkType == "O")))
                                                {
                                                    foo.Debit += bar.Quote;
                                                    foo.DebitGST += bar.QuoteGST;
                                                    bar.Processed = true;
                                                    foo.DiscountProcessed = true;
                                                }

                                                // A C credit with link A, B or T adds its Quote
                                                // amounts at most once per item. An empty link type
                                                // also passes this test, because every string
                                                // contains the empty string.
                                                if (!foo.Processed && bar.Type == "C" && "ABT".Contains(bar.LinkType))
                                                {
                                                    foo.Debit += bar.Quote;
                                                    foo.DebitGST += bar.QuoteGST;
                                                    bar.Processed = true;
                                                    foo.Processed = true;
                                                }

                                            }
                                        }
                                    }
                                    // The item is marked processed after the scan, so a later
                                    // reversal row with the same code moves on to the next
                                    // unprocessed item.
                                    foo.Processed = true;
                                    reversed = true;
                                }
                            }
                        }
                    }
                }

                rowCount++;

                if (rowCount % 1000 == 0) ProgressBar.Show("Loading reversals (" + rowCount + ").");
            }
            );
        }

        /// <summary>
        /// Adds subtotal, heading and spacer rows for each Split1 value and each Split2 value under
        /// it, and a grand total and spacer at the end. Split values are collected in first-seen
        /// order, and Sort later places these rows.
        /// </summary>
        public void CalculateTotals()
        {
            var total = new SummaryItem("", "", SummaryLineType.SubTotals, this);
            var total2 = new SummaryItem("", "", SummaryLineType.Spacer3, this);
            var list1 = new List<string>();

            // Distinct Split1 values are collected before any row is added, so this loop only sees
            // loaded items. With an empty list, only the grand total and its spacer are added.
            foreach (SummaryItem item in _list)
            {
                if (!list1.Contains(item.Split1)) list1.Add(item.Split1);
            }

            foreach (var item1 in list1)
            {
                var sub = new SummaryItem(item1, "", SummaryLineType.SubTotals, this);
                var sub2 = new SummaryItem(item1, "", SummaryLineType.Spacer3, this);
                var list2 = new List<string>();

                foreach (SummaryItem item2 in _list)
                {
                    if (item2.Split1 == item1)
                    {
                        if (!list2.Contains(item2.Split2)) list2.Add(item2.Split2);
                    }
                }

                foreach (var item22 in list2)
                {
                    // For each (Split1, Split2) pair, four rows are made: a subtotal, a spacer, a
                    // heading and a second spacer.
                    var sub2a = new SummaryItem(item1, item22, SummaryLineType.SubTotals, this);
                    var sub2b = new SummaryItem(item1, item22, SummaryLineType.Spacer3, this);
                    var sub2c = new SummaryItem(item1, item22, SummaryLineType.Headings, this);
                    var sub2d = new SummaryItem(item1, item22, SummaryLineType.Spacer4, this);
                    // Every row with this pair is passed to the pair's subtotal. Rows added in
                    // earlier passes never carry the current pair, so each loaded item reaches one
                    // pair subtotal.
                    foreach (SummaryItem item in _list)
                    {
                        if (item.Split1 == item1 && item.Split2 == item22)
                        {
                            sub2a.Add(item);
                        }
                    }
                    // Pair subtotals go to the Split1 subtotal, and each Split1 subtotal goes to
                    // the grand total, so totals nest in three levels.
                    sub.Add(sub2a);
                    // Heading and spacer rows are always added for every pair, even when no split
                    // is chosen.
                    _list.Add(sub2c);
                    _list.Add(sub2d);
                    // Pair subtotals appear only when a second split is chosen, and Split1
                    // subtotals only when a first split is chosen. Every level still feeds the
                    // grand total.
                    if (_splitBy2 != SummarySplitBy.Nothing)
                    {
                        _list.Add(sub2a);
                        _list.Add(sub2b);
                    }
                }
                total.Add(sub);
                if (_splitBy1 != SummarySplitBy.Nothing)
                {
                    _list.Add(sub);
                    _list.Add(sub2);
                }
            }

            _list.Add(total);
            _list.Add(total2);
        }

        public void Group()
        {
            // With All, the key holds every identifying field down to the day, so only rows
            // identical in all of them share a key. Audit sets no key and keeps every row.
            if (_groupBy == SummaryGroupBy.All)
            {
                foreach (SummaryItem item in _list)
                {
                    // The day compared is the created date when system dates are used, otherwise
                    // the transaction date.
                    var d = _useSystemDate ? item.Created : item.Date;
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + d.Year + "|" + d.DayOfYear + "|" + item.MasterId + "|" + item.ItemId + "|" + item.PaymentType + "|" + item.BilledTo + "|" + item.ProviderId + "|" + item.Location + "|" + item.RevenueId;
                }
            }
            else if (_groupBy == SummaryGroupBy.Date)
            {
                foreach (SummaryItem item in _list)
                {
                    var d = _useSystemDate ? item.Created : item.Date;
                    // Date grouping keys on split, line type, year and day of year. For example,
                    // two rows on the same calendar day at different times share a key.
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + d.Year + "|" + d.DayOfYear;
                    // Fields outside the key are cleared so a merged row shows nothing that would
                    // belong to only one of its parts.
                    item.MasterId = 0;
                    item.Payee = "";
                    item.ItemId = 0;
                    item.ItemCode = "";
                    item.PaymentType = "";
                    item.BilledTo = "";
                    item.ProviderId = 0;
                    item.Location = "";
                    item.RevenueId = 0;
                }
            }
            else if (_groupBy == SummaryGroupBy.Item)
            {
                foreach (SummaryItem item in _list)
                {
                    // Item grouping keeps ItemId, ItemCode and ItemCategory and clears dates and
                    // the other identifying fields.
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.ItemCode;
                    item.Created = new DateTime(0);
                    item.Date = new DateTime(0);
                    item.MasterId = 0;
                    item.Payee = "";
                    item.PaymentType = "";
                    item.BilledTo = "";
                    item.ProviderId = 0;
                    item.Location = "";
                    item.RevenueId = 0;
                }
            }
            else if (_groupBy == SummaryGroupBy.Category)
            {
                foreach (SummaryItem item in _list)
                {
                    // Category grouping clears dates and other identifying fields, but ItemId and
                    // ItemCode are left as they were.
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.ItemCategory;
                    item.Created = new DateTime(0);
                    item.Date = new DateTime(0);
                    item.MasterId = 0;
                    item.Payee = "";
                    item.PaymentType = "";
                    item.BilledTo = "";
                    item.ProviderId = 0;
                    item.Location = "";
                    item.RevenueId = 0;
                }
            }
            else if (_groupBy == SummaryGroupBy.Payee)
            {
                foreach (SummaryItem item in _list)
                {
                    // Payee grouping keys on MasterId, so two masters with the same name stay
                    // separate rows.
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.MasterId;
                    item.Created = new DateTime(0);
                    item.Date = new DateTime(0);
                    item.ItemId = 0;
                    item.ItemCode = "";
                    item.PaymentType = "";
                    item.BilledTo = "";
                    item.ProviderId = 0;
                    item.Location = "";
                    item.RevenueId = 0;
                }
            }
            else if (_groupBy == SummaryGroupBy.Provider)
            {
                foreach (SummaryItem item in _list)
                {
                    // Provider grouping keeps Location, since it comes from the provider.
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.ProviderId;
                    item.Created = new DateTime(0);
                    item.Date = new DateTime(0);
                    item.MasterId = 0;
                    item.Payee = "";
                    item.ItemId = 0;
                    item.ItemCode = "";
                    item.PaymentType = "";
                    item.BilledTo = "";
                    item.RevenueId = 0;
                }
            }
            else if (_groupBy == SummaryGroupBy.ProviderName)
            {
                foreach (SummaryItem item in _list)
                {
                    // ProviderName grouping keys on the looked-up name. ProviderId is not cleared,
                    // so the surviving row carries the id of its first member.
                    var provider = Providers.All.FindById(item.ProviderId);
                    var providerName = provider == null ? "" : provider.Name;
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + providerName;
                    item.Created = new DateTime(0);
                    item.Date = new DateTime(0);
                    item.MasterId = 0;
                    item.Payee = "";
                    item.ItemId = 0;
                    item.ItemCode = "";
                    item.PaymentType = "";
                    item.BilledTo = "";
                    item.Location = "";
                    item.RevenueId = 0;
                }
            }
            else if (_groupBy == SummaryGroupBy.Location)
            {
                foreach (SummaryItem item in _list)
                {
                    // Location grouping keeps Location and clears the provider and the other
                    // fields.
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.Location;
                    item.Created = new DateTime(0);
                    item.Date = new DateTime(0);
                    item.MasterId = 0;
                    item.Payee = "";
                    item.ItemId = 0;
                    item.ItemCode = "";
                    item.PaymentType = "";
                    item.BilledTo = "";
                    item.ProviderId = 0;
                    item.RevenueId = 0;
                }
            }
            else if (_groupBy == SummaryGroupBy.Revenue)
            {
                foreach (SummaryItem item in _list)
                {
                    // Revenue grouping keys on the revenue id and clears the other identifying
                    // fields.
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.RevenueId;
                    item.Created = new DateTime(0);
                    item.Date = new DateTime(0);
                    item.MasterId = 0;
                    item.Payee = "";
                    item.ItemId = 0;
                    item.ItemCode = "";
                    item.PaymentType = "";
                    item.BilledTo = "";
                    item.ProviderId = 0;
                    item.Location = "";
                }
            }

            if (_groupBy != SummaryGroupBy.Audit)
            {
                // Within each key group, the first row takes in every later row through Add, and
                // each absorbed row is marked Expanded. The marking is done on a copied list so
                // _list is not changed while it is being read.
                _list.OfType<SummaryItem>().GroupBy(item => item.Key).ToList().ForEach(
                    itemGroup => itemGroup.Skip(1).ToList().ForEach(
                        item =>
                        {
                            itemGroup.First().Add(item);
                            item.Expanded = true;
                        }
                    )
                );

                // Rows marked Expanded are dropped, leaving one row per key.
                _list.RemoveAll(item => item.Expanded);
            }
        }

        /// <summary>
        /// Drops detail rows with no debit, credit or debit quantity. A detail row whose only
        /// non-zero values are Quote, Subsidy or GST columns is dropped too. Heading, spacer and
        /// total rows are never removed.
        /// </summary>
        public void RemoveZeroItems()
        {
            ProgressBar.Show("Removing zero items.");
            int rowCount = 0;

            // Walking from the end means RemoveAt only shifts rows that have already been checked.
            for (var x = _list.Count - 1; x >= 0; x--)
            {
                var item = (SummaryItem)_list[x];
                if (item.LineType == SummaryLineType.Details)
                {
                    if (item.Debit == 0 && item.Credit == 0 && item.DebitQty == 0)
                    {
                        _list.RemoveAt(x);
                    }
                }

                rowCount++;

                if (rowCount % 1000 == 0) ProgressBar.Show("Removing zero items (" + rowCount + ").");
            }
        }

        /// <summary>
        /// Orders rows by Split1, then Split2, then line type. Rows that still tie and are detail
        /// rows are then ordered by the chosen key with fixed tie-breakers, so headings, spacers
        /// and totals sit by line type within each section.
        /// </summary>
        public override void Sort()
        {
            _list.Sort
                (
                    (x, y) =>
                    {
                        var a = (SummaryItem)x;
                        var b = (SummaryItem)y;
                        var t1 = a.Split1.CompareTo(b.Split1);

                        if (t1 == 0)
                        {
                            t1 = a.Split2.CompareTo(b.Split2);
                            if (t1 == 0)
                            {
                                t1 = a.LineType.CompareTo(b.LineType);
                                if (t1 == 0)
                                {
                                    // Only detail rows go past line type. Non-detail rows with
                                    // equal splits and line type compare as equal.
                                    if (a.LineType == SummaryLineType.Details)
                                    {
                                        t1 = 0;
                                        switch (_sortBy)
                                        {
                                            case SummarySortBy.Date:
                                                t1 = (_useSystemDate ? a.Created.Date : a.Date.Date).Ticks.CompareTo((_useSystemDate ? b.Created.Date : b.Date.Date).Ticks);
                                                break;
                                            case SummarySortBy.Patient:
                                                t1 = a.Payee.CompareTo(b.Payee);
                                                break;
                                            case SummarySortBy.Item:
                                                t1 = (a.ItemCode ?? "").CompareTo(b.ItemCode ?? "");
                                                break;
                                            case SummarySortBy.Category:
                                                t1 = (a.ItemCategory ?? "").CompareTo(b.ItemCategory ?? "");
                                                break;
                                            case SummarySortBy.Provider:
                                                // This looks up both providers by id and compares
                                                // their names, using an empty name when FindById
                                                // returns no provider.
                                                t1 = (Providers.All.FindById(a.ProviderId)?.Name ?? "").CompareTo(Providers.All.FindById(b.ProviderId)?.Name ?? "");
                                                break;
                                            case SummarySortBy.Location:
                                                t1 = a.Location.CompareTo(b.Location);
                                                break;
                                            case SummarySortBy.Revenue:
                                                // Revenue names are read from the lookup, using an
                                                // empty name when FindById returns no revenue
                                                // account.
                                                t1 = (RevenueAccounts.All.FindById(a.RevenueId)?.Name ?? "").CompareTo(RevenueAccounts.All.FindById(b.RevenueId)?.Name ?? "");
                                                break;
                                            case SummarySortBy.HasGST:
                                                // Negated so that, in ascending order, rows with GST
                                                // come before rows without.
                                                t1 = -a.HasGST().CompareTo(b.HasGST());
                                                break;
                                            case SummarySortBy.Type:
                                                // Type compares the type and link type joined
                                                // together. For example, "CA" sorts before "CB" and
                                                // before "D".
                                                t1 = (a.Type + a.LinkType).CompareTo(b.Type + b.LinkType);
                                                break;
                                        }

                                        // When the chosen key ties, date, payee, item code,
                                        // transaction id and list id break the tie in that order.
                                        // Two distinct rows therefore never compare equal.
                                        if (t1 == 0)
                                        {
                                            //default sort is by date, then by patient, then by item, then by transact
                                            t1 = (_useSystemDate ? a.Created.Date : a.Date.Date).Ticks.CompareTo((_useSystemDate ? b.Created.Date : b.Date.Date).Ticks);
                                        }

                                        if (t1 == 0) t1 = a.Payee.CompareTo(b.Payee);
                                        if (t1 == 0) t1 = (a.ItemCode ?? "").CompareTo(b.ItemCode ?? "");
                                        if (t1 == 0) t1 = a.TransactId.CompareTo(b.TransactId);
                                        // Assumes every detail row has an Id value.
                                        if (t1 == 0) t1 = a.Id.Value.CompareTo(b.Id.Value);

                                        // Descending only flips the detail-row comparison.
                                        // Sections and line-type order stay ascending.
                                        if (_sortDirection == SummarySortDirection.Descending)
                                        {
                                            t1 = -t1;
                                        }
                                    }
                                }
                            }
                        }

                        return t1;
                    }
                );
        }

        /// <summary>
        /// Eleven column headers, one per width in ColumnWidths. All of them are blank except the
        /// sixth.
        /// </summary>
        public override string[] ColumnNames(int columnMode)
        {
            return new[]
				{
					"",
					"",
					"",
					"",
					"",
					"E",
					"",
					"",
					"",
					"",
					""
				};
        }

        /// <summary>
        /// Widths follow header order. Both arrays must stay the same length if a column is added.
        /// </summary>
        public override int[] ColumnWidths(int columnMode)
        {
            return new[]
				{
					100,
					160,
					150,
					80,
					100,
					40,
					110,
					110,
					150,
					110,
					110
				};
        }

        public override bool ColumnAlignRight(int colIndex)
        {
            // Right-aligns columns 5, 6, 7, 9 and 10, counted from zero.
            return colIndex == 5 || colIndex == 6 || colIndex == 7 || colIndex == 9 || colIndex == 10;
        }

        public override Colour GetBackColour(int i, int j)
        {
            // Even j gets light grey (240, 240, 240) and odd j gets white, which gives alternating
            // bands.
            return j % 2 == 0
                        ? Colour.FromArgb(240, 240, 240)
                        : Colour.FromArgb(255, 255, 255);
        }

        /// <summary>
        /// Restores filters, splits, grouping and sorting from saved XML. The date window and
        /// _useSystemDate are not stored, so they keep their current values. Fields are written
        /// directly and reported once through ParametersChanged at the end.
        /// </summary>
        public void LoadSavedReportSettings(SelectionItem selectionItem)
        {
            var xml = XElement.Parse(selectionItem.Items);

            // The string cast of a missing element gives null rather than throwing.
            _providersIDList = (string)xml.Element("providers");
            _revenuesIDList = (string)xml.Element("revenues");
            _locationsIDList = (string)xml.Element("locations");

            // The int cast of a missing element throws. A stored value below zero leaves the
            // current setting in place.
            var splitBy1 = (int)xml.Element("financialsummarysplitby");
            if (splitBy1 > -1)
            {
                _splitBy1 = (SummarySplitBy)splitBy1;
            }

            var splitBy2 = (int)xml.Element("financialsummarysplitby2");
            if (splitBy2 > -1)
            {
                _splitBy2 = (SummarySplitBy)splitBy2;
            }

            var groupBy = (int)xml.Element("financialsummarygroupby");
            if (groupBy > -1)
            {
                _groupBy = (SummaryGroupBy)groupBy;
            }

            _itemsIDList = (string)xml.Element("items");
            _materialsIDList = (string)xml.Element("materials");

            _categoriesIDList = (string)xml.Element("categories");
            // Only the exact text "True", as SaveSavedReport writes it, turns category matching
            // on.
            _matchItemCategories = (string)xml.Element("matchitemcategories") == "True";

            var sortBy = (int)xml.Element("financialsummarysortby");
            if (sortBy > -1)
            {
                _sortBy = (SummarySortBy)sortBy;
            }

            var sortDir = (int)xml.Element("financialsummarysortdirection");
            if (sortDir > -1)
            {
                _sortDirection = (SummarySortDirection)sortDir;
            }

            // Rebuilds the quoted code list from item ids because only ids are saved. For example,
            // ids "3,7" with codes A and B'C give ",'A','B''C',", and ItemWhere trims that to
            // 'A','B''C'. Ids with no charge item are skipped.
            _itemCodesIDList = "";
            foreach (var item in _itemsIDList.Split(','))
            {
                var ci = ChargeItems.All.FindById(item.asInt(0));
                if (ci != null)
                {
                    if (_itemCodesIDList == "")
                    {
                        _itemCodesIDList += ",";
                    }
                    _itemCodesIDList += "'" + (ci.Code ?? "").Replace("'", "''") + "',";
                }
            }

            ParametersChanged();
        }

        /// <summary>
        /// Writes the same element names that LoadSavedReportSettings reads, with the enums stored
        /// as integers. The date window and the derived item code list are left out.
        /// </summary>
        public void SaveSavedReport(string name)
        {
            var xml = new XElement("finsumm",
                                   new XElement("providers", _providersIDList),
                                   new XElement("revenues", _revenuesIDList),
                                   new XElement("locations", _locationsIDList),

                                   new XElement("financialsummarysplitby", (int)_splitBy1),
                                   new XElement("financialsummarysplitby2", (int)_splitBy2),
                                   new XElement("financialsummarygroupby", (int)_groupBy),
                                   new XElement("items", _itemsIDList),
                                   new XElement("materials", _materialsIDList),

                                   new XElement("categories", _categoriesIDList),
                                   new XElement("matchitemcategories", _matchItemCategories ? "True" : "False"),

                                   new XElement("financialsummarysortby", (int)_sortBy),
                                   new XElement("financialsummarysortdirection", (int)_sortDirection)
                );

            // The settings are stored under the given name, and DoDataChanged refreshes whatever
            // shows the saved list.
            _savedReports.Save(name, xml.ToString());
            DoDataChanged();
        }

        public void RemoveSavedReport(string name)
        {
            // Removes the named settings and refreshes the display the same way saving does.
            _savedReports.Remove(name);
            DoDataChanged();
        }
    }
}
