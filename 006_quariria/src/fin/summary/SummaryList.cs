/*
 * Builds a financial summary report as a flat list of SummaryItem rows held in the base DataList.
 * Setters and the Filter methods store criteria and call ParametersChanged, which only flags that
 * Run is needed. Run then loads debit rows and credit rows through two stored procedures, keeps
 * the rows that pass MatchesFilter, and patches reversals and refunds. It then drops filtered
 * rows, adds GST rows, appends heading, total and spacer rows, merges rows by the chosen grouping,
 * removes empty sections and sorts. The load steps share _batchDictionary, per-row Processed flags
 * and a quote-link cache, so their order in Run matters. Settings round-trip through XML in a
 * SelectionList.
 */
using quariria.fin.orgs;
using quariria.helpers;
using quariria.helpers.selection;
using quariria.setup;
using quariria.viewinterfaces;
using lanvevel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using static quariria.viewinterfaces.Statics;

namespace quariria.fin.summary {
    /// <summary>
    /// The list holds several kinds of row. Details rows are keyed by debt item id while loading.
    /// GST rows reuse their source row's id. Heading, spacer and total rows are added by
    /// CalculateTotals and carry the split labels of the section they belong to. Sort, Group and
    /// RemoveZeroLines all rely on LineType, Split1 and Split2 to keep each section's rows
    /// together.
    /// </summary>
    public class SummaryList : model.DataList {
        #region Rule(1) - Properties: Declarations

        //// Properties: Fields
        private bool _runRequired = true;
        /// <summary>
        /// Set once in the constructor. True gives a one-day default window and PayType grouping;
        /// false gives a whole-month window and All grouping (see SetDefaultDateTime and
        /// SetDefaults).
        /// </summary>
        private bool _dailyMode = false;
        /// <summary>
        /// Read only by FilterItems. When false, charge items of types 6, 9 and 10 are left out of
        /// the item picker.
        /// </summary>
        private bool _hasDayStay = true;

        private DateTime _startDate;
        private DateTime _endDate;
        /// <summary>
        /// Decides which column DateWhereClause tests and which timestamp Group and Sort use: the
        /// created stamp when true, the transaction date when false.
        /// </summary>
        private bool _useSystemDate;
        /// <summary>
        /// The ID list fields hold the text returned by SelectDataItems.SelectedIDList or read from
        /// a saved report; an empty string means no filter. MatchesFilter tests membership by
        /// searching for the id wrapped in commas. For example, a list such as ",3,17," matches 3
        /// and 17 but not 7 or 1.
        /// </summary>
        private string _providersIDList;
        private string _revenuesIDList;
        private string _locationsIDList;
        private string _workstationsIDList;
        private string _usersIDList;
        private string _paymentTypesIDList;
        private string _feeScalersIDList;
        private string _redirectorsIDList;
        private string _subsidisersIDList;
        /// <summary>
        /// Used only when grouping by Batch. RemoveFilteredOutItems uses it to pick which batch
        /// numbers to keep, and Group uses it to pick the key format.
        /// </summary>
        private BatchStatus _batchItemStatus;
        /// <summary>
        /// Compared with each row's claim id in MatchesFilter and filled from the claims picker in
        /// FilterClaims.
        /// </summary>
        private string _claimsIDList;
        private bool _daystay;
        private bool _excludeDaystay;
        /// <summary>
        /// Holds the picked charge item ids. They seed the picker again and are what a saved report
        /// stores. The query itself filters on the quoted codes in the next field.
        /// </summary>
        private string _itemsIDList;
        /// <summary>
        /// Holds the same picks as quoted codes. For example, codes A1 and X'Y give
        /// ",'A1','X''Y',". Only this form reaches the SQL, after CodeList extracts the quoted
        /// tokens.
        /// </summary>
        private string _itemCodesIDList;
        private string _materialsIDList;
        private string _categoriesIDList;
        /// <summary>
        /// When true, the category comes from the item master row with the same code (the ranked
        /// join in ItemJoin). When false, it comes from the category stored on the debt item
        /// itself.
        /// </summary>
        private bool _matchItemCategories;
        /// <summary>
        /// Controls GST arithmetic as well as display. CalculateGST yields GST only for All and
        /// InclusiveOnly. AddGSTLines adds separate GST rows for the two AndGST modes and takes GST
        /// off the amounts for the two Exclusive modes.
        /// </summary>
        private SummaryGST _showGST;
        private bool _excludeExempt;
        /// <summary>
        /// Compared with each row's status byte in MatchesFilter. Include keeps any status, Only
        /// keeps status above 0, and Exclude and Debug keep status 0.
        /// </summary>
        private SummaryDeleted _deleted;
        private SummaryFilterBy _filterBy;
        /// <summary>
        /// A value of -1 means no master is chosen. MasterWhere adds its clause only for a value
        /// above 0, while RemoveFilteredOutItems compares MasterId with this value directly for One
        /// and Current.
        /// </summary>
        private int _selectedMaster;
        private SummarySplitBy _splitBy1;
        private SummarySplitBy _splitBy2;
        private SummaryGroupBy _groupBy;
        /// <summary>
        /// Set by Group to the grouping it has just applied, so it tells what the current rows
        /// reflect even after GroupBy changes without a new Run.
        /// </summary>
        private SummaryGroupBy _groupedBy;
        private SummarySortBy _sortBy;
        private SummarySortDirection _sortDirection;
        private SummaryReportType _reportType;
        /// <summary>
        /// Exposed both as this public field and through SavedReports. Created in the constructor
        /// under the key "finsumm", the same name SaveSavedReport uses for its root element.
        /// </summary>
        public SelectionList _savedReports;
        /// <summary>
        /// Replaced with a new instance at the start of each Run. The load steps read its Lookup by
        /// transaction id and change the Balance and Status of the records they find there.
        /// </summary>
        private BatchDictionary _batchDictionary;
        /// <summary>
        /// Caches answers from IsTransactionLinkedToQuote by transaction id, so each id is queried
        /// at most once between calls to ClearLists.
        /// </summary>
        private readonly Dictionary<int, bool> _linkedQuoteSet = new Dictionary<int, bool>();
        /// <summary>
        /// Compared with "AU" in CalculateConsultations, where it changes which columns supply each
        /// row's fee and subsidy.
        /// </summary>
        private string _country;

        #endregion
        #region Rule(1) - Properties: Accessors

        //// Properties: Accessors
        public bool RunRequired { get { return _runRequired; } }

        public bool DailyMode { get { return _dailyMode; } }

        /// <summary>
        /// The setters in this region call ParametersChanged only when the value actually changes.
        /// Dates are compared by Ticks, so a difference of even one tick counts as a change.
        /// </summary>
        public DateTime StartDate {
            get { return _startDate; }
            set {
                if (value.Ticks != _startDate.Ticks) {
                    _startDate = value;
                    ParametersChanged();
                }
            }
        }

        public DateTime EndDate {
            get { return _endDate; }
            set {
                if (value.Ticks != _endDate.Ticks) {
                    _endDate = value;
                    ParametersChanged();
                }
            }
        }

        public bool UseSystemDate {
            get { return _useSystemDate; }
            set {
                if (value != _useSystemDate) {
                    _useSystemDate = value;
                    ParametersChanged();
                }
            }
        }

        /// <summary>
        /// Builds an inclusive range test on alias t. For example, t = "u_transact" with system
        /// dates gives ((u_transact.[created] &gt;= start) AND (u_transact.[created] &lt;= end)).
        /// Because both ends are inclusive, SetDefaultDateTime ends each window one second before
        /// midnight so the following day is left out.
        /// </summary>
        public string DateWhereClause(string t) {
            return "(({0}.{1} >= {2}) AND ({0}.{1} <= {3}))".format(t, _useSystemDate ? "[created]" : "[date]", _startDate.sql(), _endDate.sql());
        }

        /// <summary>
        /// These lists are read-only from outside. They change only through the Filter methods,
        /// SetDefaults and LoadSavedReportSettings.
        /// </summary>
        public string ProvidersIDList { get { return _providersIDList; } }

        public string RevenuesIDList { get { return _revenuesIDList; } }

        public string LocationsIDList { get { return _locationsIDList; } }

        public string WorkstationsIDList { get { return _workstationsIDList; } }

        public string UsersIDList { get { return _usersIDList; } }

        public string PaymentTypesIDList { get { return _paymentTypesIDList; } }

        public string FeeScalersIDList { get { return _feeScalersIDList; } }

        public string RedirectorsIDList { get { return _redirectorsIDList; } }

        /// <summary>
        /// Unlike most setters here, assigning this property does not call ParametersChanged, so
        /// RunRequired keeps its value. FilterSubsidisers does call ParametersChanged.
        /// </summary>
        public string SubsidisersIDList {
            get { return _subsidisersIDList; }
            set {
                if (value != _subsidisersIDList) {
                    _subsidisersIDList = value;
                }
            }
        }

        public BatchStatus BatchItemStatus {
            get { return _batchItemStatus; }
            set {
                if (value != _batchItemStatus) {
                    _batchItemStatus = value;
                    ParametersChanged();
                }
            }
        }

        public string ClaimsIDList { get { return _claimsIDList; } }

        /// <summary>
        /// When true, MatchesFilter tests the provider filters against the day-stay provider
        /// instead of the row's provider and drops quotes. DaystayJoin also switches to the
        /// per-transaction OUTER APPLY form.
        /// </summary>
        public bool Daystay {
            get { return _daystay; }
            set {
                if (value != _daystay) {
                    _daystay = value;
                    ParametersChanged();
                }
            }
        }

        /// <summary>
        /// When true, MatchesFilter drops any row that has a day-stay provider id. It also switches
        /// DaystayJoin to the OUTER APPLY form so that id is available.
        /// </summary>
        public bool ExcludeDaystay {
            get { return _excludeDaystay; }
            set {
                if (value != _excludeDaystay) {
                    _excludeDaystay = value;
                    ParametersChanged();
                }
            }
        }

        /// <summary>
        /// Setting this property directly does not rebuild the quoted-code list that the query
        /// uses. FilterItems and LoadSavedReportSettings keep the two lists in step.
        /// </summary>
        public string ItemsIDList {
            get { return _itemsIDList; }
            set {
                if (value != _itemsIDList) {
                    _itemsIDList = value;
                    ParametersChanged();
                }
            }
        }

        /// <summary>
        /// Expected in the quoted form that FilterItems builds, because CodeList extracts only
        /// single-quoted tokens; any text outside quotes is ignored.
        /// </summary>
        public string ItemCodesIDList {
            get { return _itemCodesIDList; }
            set {
                if (value != _itemCodesIDList) {
                    _itemCodesIDList = value;
                    ParametersChanged();
                }
            }
        }

        public string MaterialsIDList {
            get { return _materialsIDList; }
            set {
                if (value != _materialsIDList) {
                    _materialsIDList = value;
                    ParametersChanged();
                }
            }
        }

        public string CategoriesIDList {
            get { return _categoriesIDList; }
            set {
                if (value != _categoriesIDList) {
                    _categoriesIDList = value;
                    ParametersChanged();
                }
            }
        }

        public bool MatchItemCategories {
            get { return _matchItemCategories; }
            set {
                if (value != _matchItemCategories) {
                    _matchItemCategories = value;
                    ParametersChanged();
                }
            }
        }

        public SummaryGST ShowGST {
            get { return _showGST; }
            set {
                if (value != _showGST) {
                    _showGST = value;
                    // Switching back to All also clears ExcludeExempt directly, without a separate
                    // notification for it.
                    if (_showGST == SummaryGST.All) {
                        _excludeExempt = false;
                    }
                    ParametersChanged();
                }
            }
        }

        public bool ExcludeExempt {
            get { return _excludeExempt; }
            set {
                if (value != _excludeExempt) {
                    _excludeExempt = value;
                    ParametersChanged();
                }
            }
        }

        public SummaryDeleted Deleted {
            get { return _deleted; }
            set {
                if (value != _deleted) {
                    _deleted = value;
                    ParametersChanged();
                }
            }
        }

        public SummaryFilterBy FilterBy {
            get { return _filterBy; }
            set {
                // This setter and SelectedMaster's notify on every assignment, even when the value
                // is unchanged.
                _filterBy = value;
                ParametersChanged();
            }
        }

        public int SelectedMaster {
            get { return _selectedMaster; }
            set {
                _selectedMaster = value;
                ParametersChanged();
            }
        }

        /// <summary>
        /// Split labels are computed once per row at load time by CalculateSplitBy, so a change
        /// here only takes effect after a new Run.
        /// </summary>
        public SummarySplitBy SplitBy1 {
            get { return _splitBy1; }
            set {
                if (value != _splitBy1) {
                    _splitBy1 = value;
                    ParametersChanged();
                }
            }
        }

        public SummarySplitBy SplitBy2 {
            get { return _splitBy2; }
            set {
                if (value != _splitBy2) {
                    _splitBy2 = value;
                    ParametersChanged();
                }
            }
        }

        public SummaryGroupBy GroupBy {
            get { return _groupBy; }
            set {
                // Group merges and removes rows during Run, and merged rows cannot be split again,
                // so a different grouping needs a fresh load.
                if (value != _groupBy) {
                    _groupBy = value;
                    ParametersChanged();
                }
            }
        }

        public SummaryGroupBy GroupedBy {
            // Its getter reports the grouping that Group last applied.
            get { return _groupedBy; }
            set {
                if (value != _groupBy) {
                    _groupBy = value;
                    // Choosing Item here also turns on item-category matching, without going
                    // through the MatchItemCategories setter.
                    if (_groupBy == SummaryGroupBy.Item) {
                        _matchItemCategories = true;
                    }
                    ParametersChanged();
                }
            }
        }

        public SummarySortBy SortBy {
            get { return _sortBy; }
            set {
                // Sorting only reorders rows that are already loaded, so this setter re-sorts and
                // notifies at once instead of flagging a new Run.
                if (value != _sortBy) {
                    _sortBy = value;
                    Sort();
                    DoDataChanged();
                }
            }
        }

        public SummarySortDirection SortDirection {
            get { return _sortDirection; }
            set {
                if (value != _sortDirection) {
                    _sortDirection = value;
                    Sort();
                    DoDataChanged();
                }
            }
        }

        public SummaryReportType ReportType {
            get { return _reportType; }
            set {
                // The report type steers RemoveZeroLines and the column set chosen in
                // ColumnWidths.
                if (value != _reportType) {
                    _reportType = value;
                    ParametersChanged();
                }
            }
        }

        /// <summary>
        /// While FilterBy is None the list reports 5 rows, whatever it holds; otherwise it reports
        /// the base count.
        /// </summary>
        public override int Count { get { return _filterBy == SummaryFilterBy.None ? 5 : base.Count; } }

        #endregion
        #region Rule(1) - Properties: Calculated

        public SelectionList SavedReports { get { return _savedReports; } }

        //// Properties: Calculated
        public BatchDictionary BatchDictionary { get { return _batchDictionary; } }

        #endregion
        #region Rule(2) - Object: Constructors

        //// Constructors()
        public SummaryList(bool dailyMode, bool hasDayStay, string country) : base(null) {
            // Assigned before SetDefaults runs, because SetDefaults reads _dailyMode to choose the
            // date window and the default grouping.
            _dailyMode = dailyMode;
            _savedReports = new SelectionList("finsumm");
            _hasDayStay = hasDayStay;
            _country = country;
            SetDefaults();
            // On a fresh list this orders the five default summary rows by LineType, since rows
            // other than Details compare only on split labels and line type.
            Sort();
        }

        #endregion
        #region Rule(2) - Object: Methods

        //// Object: Load/Save
        public void SetDefaults() {
            // Fields are written directly rather than through the setters, so no notification
            // fires per field; a single DoDataChanged is raised at the end. RunRequired is not
            // touched here.
            _useSystemDate = true;
            SetDefaultDateTime();
            _providersIDList = "";
            _revenuesIDList = "";
            _locationsIDList = "";
            _workstationsIDList = "";
            _usersIDList = "";
            _paymentTypesIDList = "";
            _feeScalersIDList = "";
            _redirectorsIDList = "";
            _subsidisersIDList = "";
            // Declines is the default batch status. It has an effect only once GroupBy is Batch.
            _batchItemStatus = BatchStatus.Declines;
            _claimsIDList = "";
            _daystay = false;
            _excludeDaystay = false;
            _showGST = SummaryGST.All;
            _excludeExempt = false;
            _deleted = SummaryDeleted.Exclude;
            _filterBy = SummaryFilterBy.All;
            _selectedMaster = -1;
            _splitBy1 = SummarySplitBy.Nothing;
            _splitBy2 = SummarySplitBy.Nothing;
            // Daily mode groups by payment type by default. Otherwise all matching details are
            // merged using the All key in Group.
            _groupBy = _dailyMode ? SummaryGroupBy.PayType : SummaryGroupBy.All;
            _groupedBy = SummaryGroupBy.Nothing;
            _matchItemCategories = true;
            _itemsIDList = "";
            _itemCodesIDList = "";
            _materialsIDList = "";
            _categoriesIDList = "";
            _sortBy = SummarySortBy.Date;
            _sortDirection = SummarySortDirection.Ascending;
            _reportType = SummaryReportType.Condensed;
            // Clearing the list and then running CalculateTotals on it leaves only the grand
            // Totals, TotalsGST, SubTotals, SubTotalsGST and final spacer rows, because there are
            // no split labels to build sections from.
            DoBeginUpdate();
            Clear();
            CalculateTotals();
            DoEndUpdate();
            DoDataChanged();
        }

        public void SetDefaultDateTime() {
            // Daily mode covers today from midnight to 23:59:59. Otherwise the window is the
            // current month: it starts on day 1 at midnight and ends one month later minus a
            // second, for example day 30 at 23:59:59 in a 30-day month. No notification is raised
            // here.
            if (_dailyMode) {
                _startDate = DateTime.Today;
                _endDate = DateTime.Today.AddDays(1).AddSeconds(-1);
            } else {
                _startDate = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1, 0, 0, 0);
                _endDate = _startDate.AddMonths(1).AddSeconds(-1);
            }
        }

        /// <summary>
        /// Only marks the data stale and notifies views. The rows keep their old values until Run
        /// is called.
        /// </summary>
        public void ParametersChanged() {
            _runRequired = true;
            DoDataChanged();
        }

        //// Public: General
        public void Run() {
            // The steps depend on their order. Debits load before credits because the credit pass
            // adjusts batch records and reads rows created by the debit pass. Reversals and
            // refunds then adjust loaded amounts. Filtering comes before AddGSTLines so GST rows
            // are made only for kept rows. CalculateTotals appends total rows before Group merges
            // details, and RemoveZeroLines reads those totals to decide which sections survive.
            DoBeginUpdate();
            ClearLists();
            ProgressBar.Show("Loading master records");
            // A fresh dictionary each run keeps balances and statuses changed by the previous run
            // from carrying over.
            _batchDictionary = new BatchDictionary();
            CalculateConsultations();
            CalculatePayments();
            CalculateReversals();
            CalculateRefunds();
            CalculateInvoiceNumbers();
            RemoveFilteredOutItems();
            ProgressBar.Show("Grouping and sorting data");
            AddGSTLines();
            CalculateTotals();
            Group();
            RemoveZeroLines();
            Sort();
            // Only Run sets this flag back to false, and only after every step has finished.
            _runRequired = false;
            ProgressBar.Show("Updating display");
            DoColumnsChanged();
            DoEndUpdate();
            DoDataChanged();
            ProgressBar.Stop();
        }

        public void ClearLists() {
            // Emptying _linkedQuoteSet here makes IsLinkedToQuote query the database again in the
            // next run, instead of reusing answers from the previous data.
            Clear();
            _linkedQuoteSet.Clear();
        }

        public void FilterProviders() {
            // Each Filter method opens the picker seeded with the current list. Only a confirmed
            // dialog replaces the list and flags a new Run, so cancelling leaves the filter
            // unchanged.
            if (SelectDataItems.Show("Select Providers", "PROVIDERS", GroupSecurityProviders.All, _providersIDList)) {
                _providersIDList = SelectDataItems.SelectedIDList();
                ParametersChanged();
            }
        }

        public void FilterRevenues() {
            if (SelectDataItems.Show("Select Revenue Accounts", "REVENUES", RevenueAccounts.All, _revenuesIDList)) {
                _revenuesIDList = SelectDataItems.SelectedIDList();
                ParametersChanged();
            }
        }

        public void FilterLocations() {
            if (SelectDataItems.Show("Select Locations", "LOCATIONS", orgs.Units.All, _locationsIDList)) {
                _locationsIDList = SelectDataItems.SelectedIDList();
                ParametersChanged();
            }
        }

        public void FilterWorkstations() {
            if (SelectDataItems.Show("Select Workstations", "WORKSTATIONS", quariria.setup.Workstations.All, _workstationsIDList)) {
                _workstationsIDList = SelectDataItems.SelectedIDList();
                ParametersChanged();
            }
        }

        public void FilterUsers() {
            if (SelectDataItems.Show("Select Users", "USERS", quariria.setup.Users.All, _usersIDList)) {
                _usersIDList = SelectDataItems.SelectedIDList();
                ParametersChanged();
            }
        }

        public void FilterPayTypes() {
            if (SelectDataItems.Show("Select Payment Types", "PAYTYPES", PaymentTypes.All, _paymentTypesIDList)) {
                _paymentTypesIDList = SelectDataItems.SelectedIDList();
                ParametersChanged();
            }
        }

        public void FilterFeeScalers(bool showInsurersToo) {
            // The picker source depends on showInsurersToo, but both forms write the same
            // _feeScalersIDList, which MatchesFilter compares with the row's fee scaler id.
            if (showInsurersToo ? SelectDataItems.Show("Select FeeScalers/Insurers", "FEESCALERS", FeeScalersAndInsurers.All, _feeScalersIDList) : SelectDataItems.Show("Select FeeScalers", "FEESCALERS", FeeScalers.All, _feeScalersIDList)) {
                _feeScalersIDList = SelectDataItems.SelectedIDList();
                ParametersChanged();
            }
        }

        public void FilterRedirectors() {
            if (SelectDataItems.Show("Select Redirectors", "REDIRECTORS", Redirectors.All, _redirectorsIDList)) {
                _redirectorsIDList = SelectDataItems.SelectedIDList();
                ParametersChanged();
            }
        }

        public void FilterSubsidisers() {
            if (SelectDataItems.Show("Select Subsidisers", "SUBSIDISERS", Subsidisers.All, _subsidisersIDList)) {
                _subsidisersIDList = SelectDataItems.SelectedIDList();
                ParametersChanged();
            }
        }

        public void FilterItems() {
            // Builds its own ChargeItems list of eligible charge items rather than showing
            // ChargeItems.All. Each kept item goes into both List and IdHash.
            var chargeItems = new ChargeItems(null);
            foreach (ChargeItem d in ConsultationDateChargeItems.AllStartedBy()) {
                bool ok = true;
                // An item is offered only if its type is not 7 or 8 and it has no CodeGroup. When
                // _hasDayStay is false, its type must also not be 6, 9 or 10.
                if (!(d.Type != 7 && d.Type != 8 && string.IsNullOrEmpty(d.CodeGroup) && (_hasDayStay || d.Type != 9 && d.Type != 10 && d.Type != 6))) {
                    ok = false;
                }
                // Codes that are empty once the (AC), (MA), (PS), (DR) and (CB) tags are removed
                // are also left out, for example a code that is just "(MA)".
                if (d.Code.Replace("(AC)", "").Replace("(MA)", "").Replace("(PS)", "").Replace("(DR)", "").Replace("(CB)", "").Trim() == "") {
                    ok = false;
                }
                if (ok) {
                    chargeItems.List.Add(d);
                    chargeItems.IdHash.Add(d.Id, d);
                }
            }
            if (SelectDataItems.Show("Select Items", "ITEMS", chargeItems, _itemsIDList)) {
                // The quoted-code list is rebuilt from scratch. A leading comma goes in before the
                // first code, then each code is wrapped in single quotes with inner quotes doubled
                // and followed by a comma. For example, A1 and X'Y give ",'A1','X''Y',".
                _itemCodesIDList = "";
                foreach (ChargeItem r in SelectDataItems.SelectedDataItems()) {
                    if (_itemCodesIDList == "") {
                        _itemCodesIDList += ",";
                    }
                    _itemCodesIDList += "'" + (r.Code ?? "").Replace("'", "''") + "',";
                }
                // The id list is kept alongside the codes, for seeding the picker next time and
                // for saving the report.
                _itemsIDList = SelectDataItems.SelectedIDList();
                ParametersChanged();
            }
        }

        public void FilterMaterials() {
            // Type 4 charge items are also the ones the load passes book under Materials instead
            // of Fee.
            if (SelectDataItems.Show("Select Materials", "ITEMMATERIALS", ChargeItems.All.FilterByType(4), _materialsIDList)) {
                _materialsIDList = SelectDataItems.SelectedIDList();
                ParametersChanged();
            }
        }

        public void FilterCategories() {
            if (SelectDataItems.Show("Select Categories", "ITEMCATEGORIES", ChargeCategories.All, _categoriesIDList)) {
                _categoriesIDList = SelectDataItems.SelectedIDList();
                ParametersChanged();
            }
        }

        public void FilterClaims() {
            // The claims are loaded into a throwaway DataList used only by the picker. Each entry
            // is keyed by claim id and labelled with number, date, surname and first names,
            // separated by tabs.
            var d = new model.DataList(null);
            @"exec dbo.GetClaimsSummary".with("", delegate (IDataReader r) { d.Add<model.DataItem>(r.to<int>("claimid"), r.AsString("number") + " \t" + r.to<DateTime>("date").ToShortDateString() + " \t" + r.AsString("surname") + ", " + r.to<string>("firstnames")); });
            if (SelectDataItems.Show("Select Claims", "CLAIMS", d, _claimsIDList)) {
                _claimsIDList = SelectDataItems.SelectedIDList();
                ParametersChanged();
            }
        }

        private string ItemWhere() {
            // Returns extra AND conditions that are appended after the date clause; each part is
            // added only when its list is non-empty. Id lists pass through IdList and the code
            // list through CodeList before entering the SQL text. The category test targets either
            // the derived [u_itemcat] from ItemJoin or the debt item's own category column,
            // depending on _matchItemCategories, so this method and ItemJoin must agree.
            string sql = "";
            if (_itemCodesIDList != "") sql += " and ([u_debtitem].[code] in (" + CodeList(_itemCodesIDList) + "))";
            if (_materialsIDList != "") sql += " and ([u_debtitem].[fk_item_itemid] in (" + IdList(_materialsIDList) + "))";
            if (_categoriesIDList != "")
                sql += _matchItemCategories ? " and ([u_itemcat].[ITEMCATID] in (" + IdList(_categoriesIDList) + "))" : " and ([u_debtitem].[fk_itemcat_itemcatid] in (" + IdList(_categoriesIDList) + "))";
            sql += MasterWhere();
            sql += SubsidiserWhere();
            return sql;
        }

        private static string IdList(string idList) {
            // Normalises a comma-separated id list for an SQL IN list. Blank entries are dropped
            // and each remaining entry is parsed as an invariant-culture integer and printed back,
            // so ",3, 17," becomes "3,17". A non-numeric entry makes int.Parse throw
            // FormatException; a null or empty list gives an empty string.
            return string.Join(",", (idList ?? "").Split(',').Select(s => s.Trim()).Where(s => s != "").Select(s => int.Parse(s, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)));
        }

        private static string CodeList(string codeList) {
            // Pulls out every single-quoted token, allowing doubled quotes inside, and joins the
            // tokens with commas. For example, ",'A1','X''Y'," becomes "'A1','X''Y'". Text outside
            // quotes, including the leading and trailing commas, is discarded.
            return string.Join(",", Regex.Matches(codeList ?? "", "'(?:[^']|'')*'").Cast<Match>().Select(m => m.Value));
        }

        private string MasterWhere() {
            // Restricts rows to one master only when FilterBy is One or Current and the selected
            // master is above 0. RemoveFilteredOutItems repeats the One/Current test in memory
            // after loading.
            return (_filterBy == SummaryFilterBy.One || _filterBy == SummaryFilterBy.Current) && _selectedMaster > 0 ? " AND (u_transact.fk_master_masterid = " + _selectedMaster + ") " : "";
        }

        private string SubsidiserWhere() {
            // Tests the transaction's master id against the subsidiser list at query level.
            // RemoveFilteredOutItems applies the same test again to each loaded row's MasterId.
            return _subsidisersIDList != "" ? " AND (u_transact.fk_master_masterid in (" + IdList(_subsidisersIDList) + "))" : "";
        }

        private string ItemJoin() {
            // With category matching on and a category filter set, this joins a derived table that
            // ranks item rows per code by latest start date, then highest item id, and keeps rank
            // 1. The match uses the debt item code with (PS) and (MA) removed, so a code with
            // several item versions takes the category of its newest version. Otherwise a plain
            // left join to u_itemcat is used, from either the item row or the debt item row.
            return _matchItemCategories && _categoriesIDList != "" ? @"
                    LEFT OUTER JOIN (
                    select
                      cat.[ITEMCATID],
                      cat.[NAME],
	                  u_i.[code] c
	                  ,ROW_NUMBER() over(partition by u_i.[code] order by u_i.[startdate] DESC,u_i.[itemid] desc) [row]
                    from
                      dbo.u_item u_i
                      INNER join dbo.[u_itemcat] cat on cat.[ITEMCATID] = u_i.[FK_ITEMCAT_ITEMCATID]
                  ) [u_itemcat] on [u_itemcat].[c] = replace(replace([u_debtitem].code, '(PS)', ''),'(MA)', '') and [u_itemcat].[row] = 1
                " : "left outer join dbo.[u_itemcat] on (dbo.[u_itemcat].[ITEMCATID] = dbo." + (_matchItemCategories ? "[u_item]" : "[u_debtitem]") + ".[FK_ITEMCAT_ITEMCATID])";
        }

        private string DaystayJoin() {
            // Both forms expose the alias u_ds. When either day-stay option is on, the
            // DaystayProviderId function computes the provider per transaction through OUTER
            // APPLY; otherwise the transaction's stored day-stay reference is joined directly.
            return _daystay || _excludeDaystay ? @"
OUTER APPLY
                    (
                    select * from dbo.DaystayProviderId(dbo.[u_transact].transactID)
                    )u_ds" : @"
LEFT OUTER JOIN dbo.[u_ds] on ([u_ds].[dsid] = dbo.[u_transact].[fk_ds_dsid])";
        }

        private bool MatchesFilter(int redirectorId, int feeScalerId, int providerId, int revenueId, int workstationId, string user, int payTypeId, int claimId, int? daystayProviderId, byte status, TransactionType type) {
            // Applies the redirector, fee scaler, provider, provider security, location,
            // workstation, user, revenue, payment type, claim, day-stay and deleted-status tests
            // in that order. It returns true only if all of them pass. An empty list means that
            // test passes, and row ids are wrapped in commas before searching a list.
            if ((_redirectorsIDList == "" || _redirectorsIDList.Contains("," + redirectorId + ","))) {
                if ((_feeScalersIDList == "" || _feeScalersIDList.Contains("," + feeScalerId + ","))) {
                    // In day-stay mode the provider tests use the day-stay provider instead, so
                    // rows without one are tested as provider -1.
                    if (_daystay) {
                        providerId = daystayProviderId ?? -1;
                    }
                    if (_providersIDList == "" || _providersIDList.Contains("," + providerId + ",")) {
                        // This check applies even when there is no provider filter: rows whose
                        // provider is not in GroupSecurityProviders.All are dropped.
                        if (GroupSecurityProviders.All.Contains(providerId)) {
                            if (_locationsIDList == "" || _locationsIDList.Contains("," + GetProviderUnitId(providerId) + ",")) {
                                if (_workstationsIDList == "" || _workstationsIDList.Contains("," + workstationId + ",")) {
                                    // The row's creator initials are resolved to a user id through
                                    // Users.All before the list test.
                                    if (_usersIDList == "" || _usersIDList.Contains("," + Users.All.FindByInitials(user ?? "").Id + ",")) {
                                        if (_revenuesIDList == "" || _revenuesIDList.Contains("," + revenueId + ",")) {
                                            // Rows with payment type 0 pass whatever the payment
                                            // type filter holds.
                                            if (!(_paymentTypesIDList != "" && !_paymentTypesIDList.Contains("," + payTypeId + ",")) || payTypeId == 0) {
												if (_claimsIDList == "" || _claimsIDList.Contains("," + claimId + ",")) {
                                                    // Quotes are dropped in day-stay mode.
                                                    if (!_daystay || type != TransactionType.Quote) {
                                                        if (!_excludeDaystay || daystayProviderId == null) {
                                                            if (
                                                                _deleted == SummaryDeleted.Include ||
                                                                (_deleted == SummaryDeleted.Only && status > 0) ||
                                                                (_deleted == SummaryDeleted.Exclude || _deleted == SummaryDeleted.Debug) && status == 0) return true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        private static int? GetProviderUnitId(int providerId) {
            // Returns the provider's HospitalId, or null for an unknown provider. In MatchesFilter
            // a null concatenates as empty text, so the location test then searches for ",,".
            var p = Providers.All.FindById(providerId);
            return p?.HospitalId;
        }

        private string CalculateSplitBy(SummaryItem item, SummarySplitBy splitBy) {
            // Returns the section label for one split level. Unknown providers or revenue accounts
            // give an empty label. An empty category becomes "(no category)", so uncategorised
            // rows share one named section.
            string split = "";
            if (splitBy == SummarySplitBy.Nothing) split = "";
            else if (splitBy == SummarySplitBy.Category) {
                split = item.ItemCategory ?? "";
                if (split == "") split = "(no category)";
            } else if (splitBy == SummarySplitBy.Provider) {
                Provider provider = Providers.All.FindById(item.ProviderId);
                // Provider splits join the name and location description with no separator, so
                // each provider at each location forms its own section.
                split = provider == null ? "" : provider.Name + provider.LocationDescription;
            } else if (splitBy == SummarySplitBy.Revenue) {
                RevenueAccount revenue = RevenueAccounts.All.FindById(item.RevenueId);
                split = revenue == null ? "" : revenue.Name;
            } else if (splitBy == SummarySplitBy.Location) {
                Provider provider = Providers.All.FindById(item.ProviderId);
                split = provider == null ? "" : provider.LocationDescription;
            } else if (splitBy == SummarySplitBy.ProviderGroup) {
                split = item.ProviderGroup;
            }
            return split;
        }

        private decimal CalculateGSTProRata(decimal gst, decimal total) {
            // Returns GST as a fraction of the total; for example, 10 GST on 110 gives about
            // 0.0909. A zero total returns 0 instead of dividing by zero.
            return total == 0.0m ? 0.0m : gst / total;
        }

        private decimal CalculateGST(decimal amount, decimal rate, bool isGST) {
            // A GST row's amount already is GST and is returned unchanged. Otherwise the result is
            // amount times the fraction, rounded to 2 places (55 at 10/110 gives 5.00), but only
            // when ShowGST is All or InclusiveOnly. Other modes give 0 for ordinary rows, leaving
            // GST sums to come from the GST rows that AddGSTLines made.
            if (isGST) return amount;
            if (_showGST == SummaryGST.All || _showGST == SummaryGST.InclusiveOnly) return Math.Round(amount * rate, 2);
            return 0.0m;
        }

        private void CalculateConsultations() {
            // Debit-side pass. The stored procedure receives the join text from ItemJoin and
            // DaystayJoin and the WHERE text from DateWhereClause and ItemWhere. Each returned row
            // is checked by MatchesFilter in memory and, if kept, becomes one SummaryItem keyed by
            // its debt item id. The row's transaction type then decides which amount column
            // receives the fee, and batch types update records in _batchDictionary.
            ProgressBar.Show("Loading debits");
            int rowCount = 0;
            @"exec dbo.finsumcalculateconsultations @itemjoin, @where".with("@itemjoin varchar(max), @where varchar(max)", delegate (IDataReader r) {
                int redirectorId = r.to<int>("redirector");
                // When the row has no fee scaler but has an excess, the payer is borrowed from a
                // row loaded earlier in this pass that has the same link (see GetFeescalerId). If
                // no such row exists yet, 0 is used, so the order of rows from the procedure
                // matters.
                int feeScalerId = r.to<int?>("fk_feescaler_masterid") ?? (r.to<int>("hasexcess") > 0 ? GetFeescalerId(r.to<int>("fk_link_transactid")) : 0);
                int providerId = r.to<int>("fk_provider_providerid");
                int revenueId = r.to<int>("fk_revenue_revenueid");
                int workstationId = r.to<int>("fk_woption_woptionid");
                int payTypeId = r.to<int>("fk_paytype_paytypeid");
                int claimId = r.to<int>("fk_claim_claimid");
                int? daystayProviderId = r.to<int?>("dsproviderid");
                byte status = r.to<byte>("status");
                TransactionType type = (r.to<string>("type") ?? "").ToUpper().toTransactionType();
                bool bulkBilled = r.to<byte>("bulk") == 1;
                bool sendClaimXML = r.to<byte>("hicolsent") == 1;
                int? linkedDebitItemId = r.to<int?>("LinkedDebitItemId");
                if (MatchesFilter(redirectorId, feeScalerId, providerId, revenueId, workstationId, r.to<string>("creator"), payTypeId, claimId, daystayProviderId, status, type)) {
                    int? link = r.to<int?>("fk_link_transactid");
                    int? batchLink = r.to<int?>("batchlink");
                    string linkType = (r.to<string>("linktype") ?? "").ToUpper();
                    string masterType = (r.to<string>("master") ?? "").ToUpper();
                    string batchLinked = r.to<string>("batchlinked") ?? "";
                    string linkedToType = (r.to<string>("parentmaster") ?? "").ToUpper();
                    decimal fee = r.to<decimal>("fee");
                    decimal gst = r.to<decimal>("gsttotal");
                    int debtItemId = r.to<int>("debtitemid");
                    int resubmitIsModified = r.to<int>("ResubmitIsModified");
                    // Add creates the row under the debt item id. Every field below is filled from
                    // the same reader row.
                    SummaryItem item = Add<SummaryItem>(debtItemId);
                    Provider p = Providers.All.FindById(providerId);
                    // ProviderGroup is the provider name followed by the unique person id in
                    // brackets. It feeds the ProviderGroup split and grouping.
                    item.ProviderGroup = p == null ? "" : p.Name + "(" + p.UniquePersonId + ")";
                    item.NumTransactions = 1;
                    item.TransactId = r.to<int>("transactid");
                    item.MasterId = r.to<int>("fk_master_masterid");
                    item.MasterType = r.AsString("mastertype");
                    item.Patient = r.AsString("mastername");
                    item.Type = type.toString();
                    item.IsQuote = type == TransactionType.Quote;
                    item.Link = link;
                    item.LinkType = linkType;
                    item.LinkedToType = masterType;
                    item.ProviderId = providerId;
                    item.RevenueId = revenueId;
                    item.DSProviderId = daystayProviderId;
                    // The same id is looked up both as a fee scaler and as an insurer. Whichever
                    // list knows the id fills its field; the other field stays null.
                    item.Feescaler = FeeScalers.All.FindById(feeScalerId);
                    item.Insurer = Insurers.All.FindById(feeScalerId);
                    item.ItemId = r.to<int>("fk_item_itemid");
                    item.ItemCode = r.to<string>("code") ?? "";
                    item.ItemCategory = r.to<string>("itemcatname") ?? "";
                    item.Date = r.to<DateTime>("date");
                    item.Created = r.to<DateTime>("created");
                    item.Status = r.to<byte>("status");
                    // Split labels are computed only after ProviderId and ItemCategory are set,
                    // because CalculateSplitBy reads them.
                    item.Split1 = CalculateSplitBy(item, _splitBy1);
                    item.Split2 = CalculateSplitBy(item, _splitBy2);
                    item.InvoiceNumber = r.AsString("number");
                    // For debits, the note with "Transferred from" or "Transferred" and commas
                    // removed becomes the details and the source names. The fee goes to
                    // RedirectedQuoteFrom when the master column is Q, and to RedirectedFrom
                    // otherwise.
                    if (type == TransactionType.Debit) {
                        item.GST = gst;
                        item.ItemDetails = (r.to<string>("note") ?? "").Replace("Transferred from", "").Replace(",", "").Trim();
                        item.RedirectorFromNames = (r.to<string>("note") ?? "").Replace("Transferred", "").Replace(",", "").Trim();
                        if (masterType == "Q") {
                            item.RedirectedQuoteFrom = fee;
                            item.GSTProRata = CalculateGSTProRata(item.GST, item.RedirectedQuoteFrom);
                        } else {
                            item.RedirectedFrom = fee;
                            item.GSTProRata = CalculateGSTProRata(item.GST, item.RedirectedFrom);
                        }
                    } else if (type == TransactionType.Refund) {
                        // Refund rows are split by link type. C, R and V count as money refunded,
                        // with its payment type. D, Y and Z book the negated fee as a discount,
                        // manual credit or write-off. Q and T book a negated payment labelled COH
                        // Refunded or Reversed. Where the fee is negated, GST is negated too, so
                        // the fraction stays positive. Other link types book nothing.
                        if (linkType == "C" || linkType == "R" || linkType == "V") {
                            item.Refunded = fee;
                            PaymentType paymentType = PaymentTypes.All.FindById(payTypeId);
                            item.PaymentType = paymentType == null ? "" : paymentType.Name;
                            item.GST = gst;
                            item.GSTProRata = CalculateGSTProRata(item.GST, item.Refunded);
                        } else if (linkType == "D") {
                            item.Discounts = -fee;
                            item.PaymentType = "";
                            item.GST = -gst;
                            item.GSTProRata = CalculateGSTProRata(item.GST, -fee);
                        } else if (linkType == "Y") {
                            item.ManualCredits = -fee;
                            item.PaymentType = "";
                            item.GST = -gst;
                            item.GSTProRata = CalculateGSTProRata(item.GST, -fee);
                        } else if (linkType == "Z") {
                            item.WriteOffs = -fee;
                            item.PaymentType = "";
                            item.GST = -gst;
                            item.GSTProRata = CalculateGSTProRata(item.GST, -fee);
                        } else if (linkType == "Q") {
                            item.Paid = -fee;
                            item.PaymentType = "COH Refunded";
                            item.GST = -gst;
                            item.GSTProRata = CalculateGSTProRata(item.GST, item.Paid);
                        } else if (linkType == "T") { // reversal
                            item.Paid = -fee;
                            item.PaymentType = "Reversed";
                            item.GST = -gst;
                            item.GSTProRata = CalculateGSTProRata(item.GST, item.Paid);
                        }
                    } else if (type == TransactionType.Batch) {
                        // For every link type except 2, the fee is booked as Batched. Each record
                        // for this transaction with the same debt item gets a status: F or R when
                        // Resubmitted is above 0 (F if ResubmitIsModified is above 0), else T when
                        // hicolsent is 1, else B. The record's Balance grows by the fee.
                        if (linkType != "2") { // exclude resubmits
                            item.Batched = fee;
                            item.GST = gst;
                            item.GSTProRata = CalculateGSTProRata(item.GST, item.Batched);
                            foreach (var bd in _batchDictionary.Lookup[item.TransactId]) {
                                if (bd.DebtItemId == debtItemId) {
                                    bd.Status = bd.Resubmitted > 0 ? resubmitIsModified > 0 ? "F" : "R" : sendClaimXML ? "T" : "B";
                                    if (sendClaimXML) bd.Transmitted = true;
                                    bd.Balance += fee; // add to balance
                                    // Every loaded row of the batched transaction with the same
                                    // item code is pointed at the same record, so batch filtering
                                    // and grouping see those rows too. Resubmitted is copied onto
                                    // them only for modified resubmits.
                                    foreach (SummaryItem d in List) {
                                        if (d.TransactId == bd.BatchedTransactId) {
                                            if (d.ItemCode == item.ItemCode) {
                                                if (resubmitIsModified > 0) d.Resubmitted = bd.Resubmitted;
                                                d.BatchDictionaryRecord = bd;
                                            }
                                        }
                                    }
                                    item.BatchDictionaryRecord = bd;
                                }
                            }
                        }
                    } else if (type == TransactionType.DeclineAdjustment) {
                        // The negated fee is booked as the declined amount. The record under the
                        // linked batch whose debt item matches the resubmit column gets the fee
                        // added to its Balance, and is marked D unless its status is already R or
                        // I. This branch reads link.Value, so such rows need a link.
                        SetBatchDeclinedAmounts(gst, -fee, item);
                        foreach (var bd in _batchDictionary.Lookup[link.Value]) {
                            if (bd.DebtItemId == r.to<int?>("fk_resubmit_debtitemid")) {
                                bd.Balance += fee; // add to balance
                                if (bd.Status != "R" && bd.Status != "I")
                                    bd.Status = "D";
                                item.BatchDictionaryRecord = bd;
                            }
                        }
                    } else if (type == TransactionType.BatchOverpayment) {
                        // Overpayments reduce the matching record's Balance, the opposite
                        // direction to batch fees and batch refunds. Without a link, no record is
                        // touched.
                        item.BatchesOverpayment = fee;
                        item.GST = gst;
                        item.GSTProRata = CalculateGSTProRata(item.GST, item.BatchesOverpayment);
                        if (link != null) {
                            foreach (var bd in _batchDictionary.Lookup[link.Value]) {
                                if (bd.DebtItemId == r.to<int?>("fk_resubmit_debtitemid")) {
                                    bd.Balance -= fee;
                                    item.BatchDictionaryRecord = bd;
                                }
                            }
                        }
                    } else if (type == TransactionType.BatchRefund) {
                        item.Refunded = fee;
                        if (link != null) {
                            foreach (var bd in _batchDictionary.Lookup[link.Value]) {
                                if (bd.DebtItemId == r.to<int?>("fk_resubmit_debtitemid")) {
                                    bd.Balance += fee; // add to balance
                                    item.BatchDictionaryRecord = bd;
                                }
                            }
                        }
                        PaymentType paymentType = PaymentTypes.All.FindById(payTypeId);
                        item.PaymentType = paymentType == null ? "" : paymentType.Name;
                        item.GST = gst;
                        item.GSTProRata = CalculateGSTProRata(item.GST, item.Refunded);
                    } else if (type == TransactionType.Reversal) {
                        // Reversal rows linked to a Q or D master carry no quantity. D-linked
                        // reversals also take their details from the linked note.
                        if (masterType == "Q") item.Quantity = 0;
                        else if (masterType == "D") { item.Quantity = 0; item.ItemDetails = (r.to<string>("linkedtonote") ?? "").Replace("Transferred from", "").Replace(",", "").Trim(); } else item.Quantity = r.to<decimal>("quantity");
                    } else if (type == TransactionType.Quote) {
                        // When _country is "AU" and the quote is not bulk billed, the booked
                        // amount is the surcharge, plus the subsidy when subaccount is 1, instead
                        // of the fee column. The local fee variable itself changes, so the
                        // batch-link step below uses the same figure.
                        if (_country == "AU") {
                            if (!bulkBilled) {
                                fee = r.to<decimal>("surcharge");
                                if (r.to<byte>("subaccount") == 1) fee += r.to<decimal>("subsidy");
                            }
                        }
                        item.Quote = fee;
                        item.GST = gst;
                        item.GSTProRata = CalculateGSTProRata(item.GST, item.Quote);
                        item.Quantity = 0;
                    } else {
                        // All remaining debit types. With _country "AU", bulk-billed rows that
                        // have a subsidy record it as Subsidy with its subsidiser and are marked
                        // Waiting, while non-bulk-billed consultations take the surcharge (plus
                        // subsidy when subaccount is 1) as their fee. Elsewhere, any row with a
                        // subsidy records it the same way. Item type 4 rows book the fee as
                        // Materials; all others book it as Fee.
                        if (_country == "AU") {
                            if (bulkBilled) {
                                if (r.to<decimal>("subsidy") > 0) {
                                    item.Subsidy = r.to<decimal>("subsidy");
                                    item.Subsidiser = Subsidisers.All.FindById(r.to<int?>("fk_subsidiser_masterid"));
                                    item.Waiting = true;
                                }
                            } else {
                                if (type == TransactionType.Consultation) {
                                    fee = r.to<decimal>("surcharge");
                                    if (r.to<byte>("subaccount") == 1) fee += r.to<decimal>("subsidy");
                                }
                            }
                        } else {
                            if (r.to<decimal>("subsidy") > 0) {
                                item.Subsidy = r.to<decimal>("subsidy");
                                item.Subsidiser = Subsidisers.All.FindById(r.to<int?>("fk_subsidiser_masterid"));
                                item.Waiting = true;
                            }
                        }
                        if (r.to<int>("itemtype") == 4) {
                            item.Materials = fee;
                            item.GST = gst;
                            item.GSTProRata = CalculateGSTProRata(item.GST, item.Materials);
                        } else {
                            item.Fee = fee;
                            item.GST = gst;
                            item.GSTProRata = CalculateGSTProRata(item.GST, item.Fee);
                        }
                        item.Quantity = r.to<decimal>("quantity");
                    }
                    // When the row is batch-linked, records under batchLink whose debt item
                    // matches the linked debit item gain the fee. The row is pointed at each
                    // record in turn, so it ends up holding the last record in the lookup.
                    if (batchLinked == "B") {
                        if (batchLink != null) {
                            foreach (var bd in _batchDictionary.Lookup[batchLink.Value]) {
                                if (bd.DebtItemId == linkedDebitItemId) {
                                    bd.Balance += fee;
                                }
                                item.BatchDictionaryRecord = bd;
                            }
                        }
                    }
                }
                // Progress text refreshes every 1000 reader rows, counting rows that failed the
                // filter too.
                if (++rowCount % 1000 == 0) {
                    ProgressBar.Show("Loading debits (" + rowCount + ")");
                }
            }, ItemJoin() + DaystayJoin(), DateWhereClause("u_transact") + ItemWhere());
        }

        private int GetFeescalerId(int linkid) {
            // Scans the rows loaded so far for the first one with this link that has a fee scaler
            // or insurer, and returns that payer's id, preferring the fee scaler. A link of 0 or
            // less, or no such row, gives 0.
            if (linkid > 0) {
                foreach (SummaryItem item in List) {
                    if (item.Link == linkid && (item.Feescaler != null || item.Insurer != null)) {
                        model.DataItem payer = item.Feescaler;
                        if (payer == null) payer = item.Insurer;
                        return payer?.Id ?? 0;
                    }
                }
            }
            return 0;
        }

        private void CalculatePayments() {
            // Credit-side pass, built like CalculateConsultations and run after it. It uses the
            // same query fragments and filter and adds one row per debt item. It routes the row's
            // amount column, not its fee, into a field chosen by type and link type. Decline and
            // batch handling adjust records that the debit pass placed in _batchDictionary, and
            // IsLinkedToQuote redirects many amounts into Quote when the credit traces back to a
            // quote.
            ProgressBar.Show("Loading credits");
            int rowCount = 0;
            @"exec dbo.finsumcalculatepayments @itemjoin, @where".with("@itemjoin varchar(max), @where varchar(max)", delegate (IDataReader r) {
                int redirectorId = r.to<int>("redirector");
                int feeScalerId = r.to<int>("fk_feescaler_masterid");
                int providerId = r.to<int>("fk_provider_providerid");
                int revenueId = r.to<int>("fk_revenue_revenueid");
                int workstationId = r.to<int>("fk_woption_woptionid");
                int payTypeId = r.to<int>("fk_paytype_paytypeid");
                int claimId = r.to<int>("fk_claim_claimid");
                int? daystayProviderId = r.to<int?>("dsproviderid");
                byte status = r.to<byte>("status");
                TransactionType type = (r.to<string>("type") ?? "").ToUpper().toTransactionType();
                if (MatchesFilter(redirectorId, feeScalerId, providerId, revenueId, workstationId, r.to<string>("creator"), payTypeId, claimId, daystayProviderId, status, type)) {
                    int? link = r.to<int?>("fk_link_transactid");
                    int? batchLink = r.to<int?>("batchlink");
                    string linkType = r.to<string>("linktype") ?? "";
                    string masterType = r.to<string>("master") ?? "";
                    string batchLinked = r.to<string>("batchlinked") ?? "";
                    // True when the batchoverpaymentlinked column names a batch overpayment
                    // transaction type. It is used only for R and E credits further down.
                    bool batchOverpaymentLinked = r.AsString("batchoverpaymentlinked").ToUpper().toTransactionType() == TransactionType.BatchOverpayment;
                    decimal fee = r.to<decimal>("fee");
                    decimal gst = r.to<decimal>("gsttotal");
                    decimal amount = r.to<decimal>("amount");
                    int debtItemId = r.to<int>("debtitemid");
                    SummaryItem item = Add<SummaryItem>(debtItemId);
                    Provider p = Providers.All.FindById(providerId);
                    item.ProviderGroup = p == null ? "" : p.Name + "(" + p.UniquePersonId + ")";
                    item.NumTransactions = 1;
                    item.TransactId = r.to<int>("transactid");
                    item.MasterId = r.to<int>("fk_master_masterid");
                    item.MasterType = r.AsString("mastertype");
                    item.Patient = r.AsString("mastername");
                    item.Type = type.toString();
                    item.Link = link;
                    item.LinkType = linkType;
                    item.LinkedToType = masterType;
                    item.ProviderId = providerId;
                    item.RevenueId = revenueId;
                    item.DSProviderId = daystayProviderId;
                    item.Feescaler = FeeScalers.All.FindById(feeScalerId);
                    item.Insurer = Insurers.All.FindById(feeScalerId);
                    item.ItemId = r.to<int>("fk_item_itemid");
                    item.ItemCode = r.to<string>("code") ?? "";
                    item.ItemCategory = r.to<string>("itemcatname") ?? "";
                    item.Date = r.to<DateTime>("date");
                    item.Created = r.to<DateTime>("created");
                    item.Status = status;
                    item.Split1 = CalculateSplitBy(item, _splitBy1);
                    item.Split2 = CalculateSplitBy(item, _splitBy2);
                    item.InvoiceNumber = r.AsString("number");
                    // Rows linked to a D master take their details from the linked note, with
                    // "Transferred from" and commas removed.
                    if (masterType == "D") {
                        item.ItemDetails = (r.to<string>("linkedtonote") ?? "").Replace("Transferred from", "").Replace(",", "").Trim();
                    }
                    // Declines linked to a quote reduce Quote. With a link, each record under it
                    // that matches this debt item loses the amount from its Balance. If its status
                    // has no F, the record gains D once and the row books the amount as declined;
                    // an F record reduces Batched instead. If the link has no records at all and
                    // the row is not quote-linked, the amount is still booked as declined.
                    if (type == TransactionType.Decline) {
                        if (IsLinkedToQuote(item)) {
                            item.Quote -= amount;
                        }
                        if (link != null) {
                            bool foundBatch = false;
                            foreach (BatchDictionaryRecord bd in _batchDictionary.Lookup[link.Value]) {
                                foundBatch = true;
                                if (bd.DebtItemId == debtItemId) {
                                    bd.Balance -= amount;
                                    if (!bd.Status.Contains("F")) {
                                        if (!bd.Status.Contains("D")) {
                                            bd.Status += "D";
                                        }
                                        SetBatchDeclinedAmounts(gst, amount, item);
                                    } else {
                                        item.Batched -= amount;
                                        item.GST = gst;
                                        item.GSTProRata = CalculateGSTProRata(item.GST, item.BatchesDeclined);
                                    }
                                    item.BatchDictionaryRecord = bd;
                                }
                            }
                            if (!foundBatch && !IsLinkedToQuote(item)) {
                                SetBatchDeclinedAmounts(gst, amount, item);
                            }
                        }
                    } else if (type == TransactionType.Credit && "ABT".Contains(linkType)) {
                        if (IsLinkedToQuote(item)) {
                            item.RedirectedQuoteTo += amount;
                        } else {
                            item.RedirectorToNames += (r.to<string>("note") ?? "").Replace("Transferred to", "").Replace(",", "").Trim() + " ";
                            item.RedirectedTo += amount;
                        }
                    } else if (type == TransactionType.Credit && linkType == "G") {
                        item.Paid += amount;
                        item.PaymentType = "Transferred";
                    } else if (type == TransactionType.Credit && linkType == "N") {
                        item.Paid += amount;
                        item.PaymentType = "Transcredit";
                    } else if (type == TransactionType.Credit && linkType == "Q") {
                        item.Paid += amount;
                        item.PaymentType = "COH Transferred";
                    } else if (type == TransactionType.Credit && "RDVYZ".Contains(linkType)) {
                        if (linkType != "V") {
                            item.PaymentType = "";
                        }
                        if (r.to<int>("itemtype") == 4) {
                            item.Materials = -amount;
                        } else if (IsLinkedToQuote(item)) {
                            item.Quote -= amount;
                        } else {
                            item.Reversed = -amount;
                        }
                    } else if (type == TransactionType.Writeoff || type == TransactionType.Credit && linkType == "W") {
                        if (IsLinkedToQuote(item)) {
                            item.Quote -= amount;
                        } else {
                            item.WriteOffs += amount;
                        }
                    } else if (type == TransactionType.ManualCredit || type == TransactionType.Credit && linkType == "M") {
                        if (IsLinkedToQuote(item)) {
                            item.Quote -= amount;
                        } else {
                            item.ManualCredits += amount;
                        }
                    } else if (type == TransactionType.Discount || type == TransactionType.Credit && linkType == "O") {
                        if (IsLinkedToQuote(item)) {
                            item.Quote -= amount;
                        } else {
                            item.Discounts += amount;
                        }
                    } else if (type == TransactionType.Credit && linkType == "X") {
                        if (IsLinkedToQuote(item)) {
                            item.Quote -= amount;
                        } else {
                            item.Excess += amount;
                        }
                    } else if (type == TransactionType.Credit) {
                        if (IsLinkedToQuote(item)) {
                            item.Quote -= amount;
                        } else {
                            item.Adjustments += amount;
                        }
                    } else if (type == TransactionType.BatchOverpaymentAdjustment) {
                        item.BatchesOverpayment -= amount;
                    } else {
                        if (masterType == "B") {
                            item.QuantityPayments = 1;
                        } else {
                            item.QuantityPayments = r.to<decimal>("quantity");
                        }
                        item.Paid += amount;
                        PaymentType paymentType = PaymentTypes.All.FindById(payTypeId);
                        if (type == TransactionType.Payment && paymentType == null && item.MasterType == "O") {
                            item.PaymentType = "Direct Credit";
                        } else {
                            item.PaymentType = paymentType == null ? "" : paymentType.Name;
                        }
                    }
                    // R and E credits linked to a batch overpayment also record the negated amount
                    // as BatchesOverpaymentCredits, on top of whatever the branches above booked.
                    if (type == TransactionType.Credit && batchOverpaymentLinked && "RE".Contains(linkType)) {
                        item.BatchesOverpaymentCredits = -amount;
                    }
                    // Batch records are adjusted after the row's Type and master type are set,
                    // because LinkTobatchIFApplied reads both to decide what to change.
                    LinkTobatchIFApplied(masterType, batchLink, batchLinked, item, amount, debtItemId, link);
                    // GST is recomputed for every credit row from the whole debt item's GST share,
                    // replacing any GST set above. For example, fee 110 with 10 GST and a credit
                    // of 55 gives a fraction of about 0.0909 and GST of 5.00.
                    item.GSTProRata = CalculateGSTProRata(gst, fee);
                    item.GST = Math.Round(item.GSTProRata * amount, 2);
                    item.Status = status;
                }
                if (++rowCount % 1000 == 0) {
                    ProgressBar.Show("Loading credits (" + rowCount + ")");
                }
            }, ItemJoin() + DaystayJoin(), DateWhereClause("u_transact") + ItemWhere());
        }

        private void SetBatchDeclinedAmounts(decimal gstTotal, decimal amount, SummaryItem item) {
            // Books amount as the declined figure and sets GST and its fraction from it. Callers
            // pass the amount with the sign they want shown, such as the negated fee for decline
            // adjustments.
            item.BatchesDeclined = amount;
            item.GST = gstTotal;
            item.GSTProRata = CalculateGSTProRata(item.GST, item.BatchesDeclined);
        }

		private void LinkTobatchIFApplied(string linkedToType, int? batchlink, string batchlinked, SummaryItem item, decimal amount, int debtItemId, int? link) {
            // For rows on a B master, the record under the row's link with the same debt item
            // loses the amount from its Balance. Unless its status already has F, it gains P for a
            // type P row or D for a type N row, each letter at most once. For E masters or
            // batch-linked rows, each loaded row of the batchLink transaction that has a record
            // reduces that record once, so a record shared by two rows loses the amount twice. The
            // B branch reads link.Value.
            if (linkedToType == "B") {
                // the link ID of the item refers back to the debtItemID of the resubmit
                foreach (BatchDictionaryRecord bd in _batchDictionary.Lookup[link.Value]) {
                    if (bd.DebtItemId == debtItemId) {
                        bd.Balance -= amount;
                        if (!bd.Status.Contains("F")) {
                            if (!bd.Status.Contains("P") && item.Type == "P")
                                bd.Status += "P";
                            else if (!bd.Status.Contains("D") && item.Type == "N")
                                bd.Status += "D";
                        }
                        item.BatchDictionaryRecord = bd;
                    }
                }
            } else if (linkedToType == "E" || batchlinked == "B") {
                // refund linked to initial transaction, needs the batchlink
                foreach (SummaryItem batchedResubmits in List) {
                    if (batchedResubmits.TransactId == batchlink) {
                        if (batchedResubmits.BatchDictionaryRecord != null) {
                            batchedResubmits.BatchDictionaryRecord.Balance -= amount;
                            item.BatchDictionaryRecord = batchedResubmits.BatchDictionaryRecord;
                        }
                    }
                }
            }
        }

        private void CalculateReversals() {
            // Two passes over reversal transactions (type V, status 0, within the date range)
            // patch rows that are already loaded, so this step must follow both load passes.
            // Processed flags, reset before each pass, stop a row from being counted twice when
            // several reversal rows reach it.
            ProgressBar.Show("Loading reversals");
            int rowCount = 0;
            // Both lookups are built once from the rows loaded so far and used by both passes.
            ILookup<int, SummaryItem> lookup = List.Cast<SummaryItem>().ToLookup(f => f.TransactId);
            // Keys rows by the transaction they link to, so the rows hanging off an original
            // transaction can be found from its TransactId.
            ILookup<int?, SummaryItem> linkLookup = List.Cast<SummaryItem>().ToLookup(f => f.Link);
            // Find reversals by processing reversal consultations
            SetItemProcessedTo(false);
            ("select [u_transact].[transactid], [u_transact].[fk_link_transactid] from [u_transact] where ([u_transact].[type] = 'V') and ([u_transact].[status] = 0) and " + DateWhereClause("u_transact")).with("", delegate (IDataReader r) {
                int transactId = r.to<int>("transactid");
                foreach (var item in lookup[transactId]) {
                    item.Processed = false;
                    int linkTransactId = r.to<int>("fk_link_transactid");
                    foreach (var linkItem in lookup[linkTransactId]) {
                        // Reversal and original rows are paired by item code. Both rows stop
                        // waiting, the reversal takes the original's subsidiser, and it takes the
                        // original's batch record when there is one.
                        if (linkItem.ItemCode == item.ItemCode) {
                            item.Subsidiser = linkItem.Subsidiser;
                            linkItem.Waiting = false;
                            item.Waiting = false;
                            if (linkItem.BatchDictionaryRecord != null) {
                                item.BatchDictionaryRecord = linkItem.BatchDictionaryRecord;
                            }
                        }
                    }
                    // A second walk over the same pairs applies handling by the original's type;
                    // the first walk has already copied the subsidiser and batch record.
                    foreach (var linkItem in lookup[linkTransactId].Where(f => f.ItemCode == item.ItemCode)) {
                        switch (linkItem.Type.toTransactionType()) {
                            case TransactionType.Consultation:
                                // Each consultation is handled once per pair. ReversalOfGST
                                // records whether it carried GST, which keeps the reversal row
                                // when ExcludeExempt drops GST-free rows. Same-code A, B or T
                                // credits linked to the consultation are moved onto the reversal
                                // row: it takes their GST, adds their RedirectedTo to Adjustments
                                // and subtracts it from RedirectedTo.
                                if (!item.Processed && !linkItem.Processed) {
                                    item.ReversalOfGST = linkItem.GST > 0;
                                    foreach (var subItem in linkLookup[linkItem.TransactId]) {
                                        if (!subItem.Processed) {
                                            // transfer out
                                            switch (subItem.Type.toTransactionType()) {
                                                case TransactionType.Credit:
                                                    if ("ABT".Contains(subItem.LinkType)) {
                                                        if (subItem.ItemCode == linkItem.ItemCode) {
                                                            item.GST = subItem.GST;
                                                            item.GSTProRata = CalculateGSTProRata(subItem.GST, subItem.RedirectedTo);
                                                            item.Adjustments += subItem.RedirectedTo;
                                                            item.RedirectedTo -= subItem.RedirectedTo;
                                                            subItem.Processed = true;
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                    item.Processed = true;
                                    linkItem.Processed = true;
                                }
                                break;

                            case TransactionType.Debit:
                                if (!item.Processed && !linkItem.Processed) {
                                    // For a debit whose linked type is I, the reversal row takes
                                    // its GST and subtracts its RedirectedFrom from both
                                    // Adjustments and RedirectedFrom on the reversal row.
                                    if (linkItem.LinkedToType == "I") {
                                        item.GST = linkItem.GST;
                                        item.GSTProRata = CalculateGSTProRata(linkItem.GST, linkItem.RedirectedFrom);
                                        item.Adjustments -= linkItem.RedirectedFrom;
                                        item.RedirectedFrom -= linkItem.RedirectedFrom;
                                    }
                                    item.Processed = true;
                                    linkItem.Processed = true;
                                }
                                break;
                        }
                        // Subsidy is folded out of the original's fee for every non-quote pair;
                        // for example, Fee 100 with Subsidy 30 becomes Fee 70 and Subsidy 0. A
                        // second visit to the same row changes nothing, because Subsidy is then 0.
                        if (linkItem.Type.toTransactionType() != TransactionType.Quote) {
                            linkItem.Fee -= linkItem.Subsidy;
                            linkItem.Subsidy = 0m;
                        }
                        // adjustments
                        foreach (var subItem in linkLookup[linkItem.TransactId]) {
                            // Among rows linked to the original, the first X credit found moves
                            // its Excess into RedirectedTo and ends the loop. A same-code
                            // discount, write-off or manual credit that is not quote-linked moves
                            // any Quote into Adjustments and also ends the loop. Same-code
                            // declines, once each, move their declined amount from the reversal
                            // row's BatchesDeclined into its Adjustments.
                            TransactionType subType = subItem.Type.toTransactionType();
                            if (subType == TransactionType.Credit && subItem.LinkType == "X") {
                                subItem.RedirectedTo += subItem.Excess;
                                subItem.Excess = 0m;
                                break;
                            }
                            if (subItem.ItemCode == linkItem.ItemCode) {
                                bool isAdjustment = subType == TransactionType.Discount || subType == TransactionType.Writeoff || subType == TransactionType.ManualCredit || subType == TransactionType.Credit && "OMW".Contains(subItem.LinkType);
                                if (isAdjustment && !IsLinkedToQuote(subItem) && subItem.Quote != 0) {
                                    subItem.Adjustments -= subItem.Quote;
                                    subItem.Quote = 0;
                                    break;
                                }
                                if (subType == TransactionType.Decline) {
                                    if (!subItem.Processed) {
                                        item.BatchesDeclined -= subItem.BatchesDeclined;
                                        item.Adjustments += subItem.BatchesDeclined;
                                        subItem.Processed = true;
                                    }
                                }
                            }
                        }
                    }
                }
                if (++rowCount % 1000 == 0) {
                    ProgressBar.Show("Loading reversals (" + rowCount + ")");
                }
            });

            // Find reversals by processing reversal debits
            SetItemProcessedTo(false);
            (@"select t1.[transactid], t1.[fk_link_transactid], t2.[type], t2.[bulk], d2.[code], d2.[fee], d2.[gsttotal], d2.[subsidy] from dbo.u_transact t1 join dbo.u_transact t2 on (t2.[transactid] = t1.[fk_link_transactid]) join dbo.u_debtitem d2 on (d2.[fk_transact_transactid] = t2.[transactid]) where (t1.[type] = 'V') and (t1.[status] = 0) and (t2.[status] = 0) and " + DateWhereClause("t1")).with("", delegate (IDataReader r) {
                // Each reader row pairs a reversal transaction with one debt item of the
                // transaction it reverses. Only originals with status 0 are returned.
                int transactId = r.to<int>("transactid");
                int linkTransactId = r.to<int>("fk_link_transactid");
                TransactionType linkDocumentType = r.to<string>("type").toTransactionType();
                bool linkBulkBilled = r.to<byte>("bulk") == 1;
                string linkItemCode = r.to<string>("code");
                decimal linkFee = r.to<decimal>("fee");
                decimal linkGstTotal = r.to<decimal>("gsttotal");
                decimal linkSubsidy = r.to<decimal>("subsidy");
                bool foundItem = false;
                foreach (var item in lookup[transactId]) {
                    // Once one row of this reversal has been handled, the rest are skipped for
                    // this reader row. Before that, every row whose code matches takes the
                    // original item's GST and fraction, even when the original is not a quote.
                    if (foundItem) continue;
                    if (linkItemCode == item.ItemCode) {
                        item.GST = linkGstTotal;
                        item.GSTProRata = CalculateGSTProRata(linkGstTotal, linkFee);
                    }
                    if (!(linkItemCode == item.ItemCode && linkDocumentType == TransactionType.Quote)) continue;
                    if (item.Processed) continue;
                    // Only quote originals get this far. Unless the reversal has link type V or T,
                    // the fee is shown as Reversed and negated in Quote. For bulk-billed originals
                    // the subsidy then applies: V or T rows get Quote of minus the subsidy, and
                    // other rows get Reversed of minus the subsidy.
                    if (!"VT".Contains(item.LinkType)) {
                        item.Reversed = linkFee;
                        item.Quote = -linkFee;
                    }
                    if ("VT".Contains(item.LinkType) && linkBulkBilled) item.Quote = -linkSubsidy; else if (linkBulkBilled) item.Reversed = -linkSubsidy;
                    // get adjustments from all credits associated with this debit
                    foreach (var linkItem in linkLookup[linkTransactId]) {
                        if (linkItem.ItemCode != linkItemCode || linkItem.Type.toTransactionType() != TransactionType.Credit) continue;
                        // Discount (O), manual credit (M) and write-off (W) amounts move from
                        // Quote to Adjustments for at most one credit per reversal row, tracked by
                        // the reversal row's own Processed flags. Each credit is moved at most
                        // once, tracked by its Processed flag. Discounts and write-offs skip
                        // quote-linked credits; manual credits skip credits whose linked type is
                        // Q.
                        if (!item.DiscountProcessed && !linkItem.Processed && linkItem.LinkType == "O" && !IsLinkedToQuote(linkItem)) {
                            linkItem.Adjustments -= linkItem.Quote;
                            linkItem.Quote = 0;
                            linkItem.Processed = true;
                            item.DiscountProcessed = true;
                        }
                        if (linkItem.LinkedToType != "Q" && !item.ManualCreditProcessed && !linkItem.Processed && linkItem.LinkType == "M") {
                            linkItem.Adjustments -= linkItem.Quote;
                            linkItem.Quote = 0;
                            linkItem.Processed = true;
                            item.ManualCreditProcessed = true;
                        }
                        if (!item.WriteoffProcessed && !linkItem.Processed && linkItem.LinkType == "W" && !IsLinkedToQuote(linkItem)) {
                            linkItem.Adjustments -= linkItem.Quote;
                            linkItem.Quote = 0;
                            linkItem.Processed = true;
                            item.WriteoffProcessed = true;
                        }
                    }
                    item.Processed = true;
                    foundItem = true;
                }
                if (++rowCount % 1000 == 0) {
                    ProgressBar.Show("Loading reversals (" + rowCount + ")");
                }
            });
        }

        private void CalculateRefunds() {
            // For refunds with link type Y, Z or D that trace back to a quote, the manual credit,
            // write-off or discount booked by the debit pass is subtracted from Quote and then
            // cleared. For example, ManualCredits of -20 raises Quote by 20. Other refunds keep
            // their loaded values.
            foreach (SummaryItem item in List.Cast<SummaryItem>()) {
                if (item.Type.toTransactionType() != TransactionType.Refund) continue;
                switch (item.LinkType) {
                    case "Y":
                        if (IsLinkedToQuote(item)) {
                            item.Quote -= item.ManualCredits;
                            item.ManualCredits = 0;
                        }
                        break;

                    case "Z":
                        if (IsLinkedToQuote(item)) {
                            item.Quote -= item.WriteOffs;
                            item.WriteOffs = 0;
                        }
                        break;

                    case "D":
                        if (IsLinkedToQuote(item)) {
                            item.Quote -= item.Discounts;
                            item.Discounts = 0;
                        }
                        break;
                }
            }
        }

        private bool IsLinkedToQuote(SummaryItem item) {
            switch (item.LinkedToType) {
                case "Q":
                    return true;
                case "I":
                    return false;
                default:
                    // Comparing a null int? with 0 yields false, so a row with no link leaves the
                    // loop at once.
                    for (int? link = item.Link; link > 0; ) {
                        var i = FindByTransactId(link.Value);
                        if (i == null) {
                            bool result;
                            if (!_linkedQuoteSet.TryGetValue(link.Value, out result)) {
                                result = IsTransactionLinkedToQuote(link.Value);
                                _linkedQuoteSet.Add(link.Value, result);
                            }
                            return result;
                        }
                        if (i.Type.toTransactionType() == TransactionType.Consultation || i.LinkedToType == "I") return false;
                        if (i.Type.toTransactionType() == TransactionType.Quote || i.LinkedToType == "Q") return true;
                        link = i.Link;
                    }
                    break;
            }
            return false;
        }

        private SummaryItem FindByTransactId(int transactId) {
            // Linear scan that returns the first row with this transaction id, or null when none
            // is loaded.
            foreach (SummaryItem item in List) {
                if (item.TransactId == transactId) {
                    return item;
                }
            }
            return null;
        }

        private void SetItemProcessedTo(bool processed) {
            // Called before each reversal pass so flags left by one pass do not block the next.
            foreach (SummaryItem item in List.Cast<SummaryItem>()) {
                item.Processed = processed;
            }
        }

        private void CalculateInvoiceNumbers() {
            ProgressBar.Show("Loading invoice numbers");
            // Only reorders the loaded rows by transaction id, then by row id; no invoice number
            // is computed. RemoveFilteredOutItems and AddGSTLines walk the rows in this order, and
            // Sort replaces it at the end of Run.
            _list.Sort((x, y) => { var x2 = (SummaryItem)x; var y2 = (SummaryItem)y; int result = x2.TransactId.CompareTo(y2.TransactId); if (result == 0) result = x2.Id.Value.CompareTo(y2.Id.Value); return result; });
        }

        public void RemoveFilteredOutItems() {
            // Walks backwards so RemoveAt does not shift rows that have not been visited yet. The
            // first test that matches removes the row: patients-only or organisations-only by
            // MasterType, the selected master, the subsidiser list, GST-free rows when
            // ExcludeExempt is on (unless they reverse a GST row), and, when grouping by batch,
            // rows outside the batch set for the chosen status.
            ProgressBar.Show("Filtering data");
            int rowCount = 0;
            HashSet<string> batchNumbers = null;
            for (int i = _list.Count - 1; i >= 0; i--) {
                SummaryItem item = (SummaryItem)_list[i];
                if (_filterBy == SummaryFilterBy.Patients && item.MasterType != "P") _list.RemoveAt(i);
                else if (_filterBy == SummaryFilterBy.Organisations && item.MasterType != "O") _list.RemoveAt(i);
                else if ((_filterBy == SummaryFilterBy.One || _filterBy == SummaryFilterBy.Current) && item.MasterId != _selectedMaster) _list.RemoveAt(i);
                else if (_subsidisersIDList != "" && !_subsidisersIDList.Contains("," + item.MasterId + ",")) _list.RemoveAt(i);
                else if (_excludeExempt && item.GST == 0 && !item.ReversalOfGST) _list.RemoveAt(i);
                else if (_groupBy == SummaryGroupBy.Batch) {
                    // InCompleteResubmitted keeps only rows whose own batch record has an R in its
                    // status.
                    if (_batchItemStatus == BatchStatus.InCompleteResubmitted) {
                        if (item.BatchDictionaryRecord == null || !item.BatchDictionaryRecord.Status.Contains("R")) _list.RemoveAt(i);

                    } else {
                        // Each other status builds its batch-number set once, when the first
                        // batch-grouped row is reached. The set comes from the list as it stands
                        // at that moment, after this loop has already removed rows further down.
                        // Every row whose record number is in the set stays; rows without a record
                        // are removed.
                        if (_batchItemStatus == BatchStatus.Owing) {
                            if (batchNumbers == null) batchNumbers = GetOwingBatchNumbers();
                        } else if (_batchItemStatus == BatchStatus.Declines) {
                            if (batchNumbers == null) batchNumbers = GetAllDecinedBatchNumbers();
                        } else if (_batchItemStatus == BatchStatus.UnprocessedDeclines) {
                            if (batchNumbers == null) batchNumbers = GetUnprocessedBatchNumbers();
                        } else if (_batchItemStatus == BatchStatus.Payments) {
                            if (batchNumbers == null) batchNumbers = GetPaymentBatchNumbers();
						} else if (_batchItemStatus == BatchStatus.Non_Transmitted) {
							if (batchNumbers == null) batchNumbers = GetNonTransmittedBatchNumbers();
						}

                        // For BatchStatus.All no set is built, and every row of a batch stays.
                        if (item.BatchDictionaryRecord == null || batchNumbers != null && !batchNumbers.Contains(item.BatchDictionaryRecord.Number)) _list.RemoveAt(i);
					}
                }
                if (++rowCount % 1000 == 0) {
                    ProgressBar.Show("Filtering data (" + rowCount + ")");
                }
            }
        }

		/// <summary>
		/// Collects numbers of batches with any record not flagged Transmitted. The debit pass sets
		/// that flag when a batch row has hicolsent 1.
		/// </summary>
		private HashSet<string> GetNonTransmittedBatchNumbers() {
			HashSet<string> batchNumbers = new HashSet<string>();
			for (int i = _list.Count - 1; i >= 0; i--) {
				SummaryItem item = (SummaryItem)_list[i];
				if (item.BatchDictionaryRecord != null) {
					if (!item.BatchDictionaryRecord.Transmitted) {
						batchNumbers.Add(item.BatchDictionaryRecord.Number);
					}
				}
			}
			return batchNumbers;
		}

		/// <summary>
		/// Collects numbers of batches with a record whose status includes P, which
		/// LinkTobatchIFApplied adds for type P rows on B masters.
		/// </summary>
		private HashSet<string> GetPaymentBatchNumbers() {
            HashSet<string> batchNumbers = new HashSet<string>();
            for (int i = _list.Count - 1; i >= 0; i--) {
                SummaryItem item = (SummaryItem)_list[i];
                if (item.BatchDictionaryRecord != null) {
                    if (item.BatchDictionaryRecord.Status.Contains("P")) {
                        batchNumbers.Add(item.BatchDictionaryRecord.Number);
                    }
                }
            }
            return batchNumbers;
        }

        /// <summary>
        /// Collects numbers of batches with a record whose Balance is above 0 after the load
        /// passes.
        /// </summary>
        private HashSet<string> GetOwingBatchNumbers() {
            HashSet<string> batchNumbers = new HashSet<string>();
            for (int i = _list.Count - 1; i >= 0; i--) {
                SummaryItem item = (SummaryItem)_list[i];
                if (item.BatchDictionaryRecord != null) {
                    if (item.BatchDictionaryRecord.Balance > 0) {
                        batchNumbers.Add(item.BatchDictionaryRecord.Number);
                    }
                }
            }
            return batchNumbers;
        }

        /// <summary>
        /// Collects numbers of batches with a record whose status includes D, which is set by
        /// declines and decline adjustments.
        /// </summary>
        private HashSet<string> GetAllDecinedBatchNumbers() {
            HashSet<string> batchNumbers = new HashSet<string>();
            for (int i = _list.Count - 1; i >= 0; i--) {
                SummaryItem item = (SummaryItem)_list[i];
                if (item.BatchDictionaryRecord != null) {
                    if (item.BatchDictionaryRecord.Status.Contains("D")) {
                        batchNumbers.Add(item.BatchDictionaryRecord.Number);
                    }
                }
            }
            return batchNumbers;
        }

        /// <summary>
        /// Works like the declined set, but leaves out records whose status also includes R.
        /// </summary>
        private HashSet<string> GetUnprocessedBatchNumbers() {
            HashSet<string> batchNumbers = new HashSet<string>();
            for (int i = _list.Count - 1; i >= 0; i--) {
                SummaryItem item = (SummaryItem)_list[i];
                if (item.BatchDictionaryRecord != null) {
                    if (item.BatchDictionaryRecord.Status.Contains("D") && !item.BatchDictionaryRecord.Status.Contains("R")) {
                        batchNumbers.Add(item.BatchDictionaryRecord.Number);
                    }
                }
            }
            return batchNumbers;
        }

        public void AddGSTLines() {
            // Copies the rows into itemSet first, because Add below grows the list being walked
            // and the new GST rows must not be processed themselves. In the two AndGST modes, each
            // row with GST gets a GST twin whose amounts are the row's amounts times GSTProRata,
            // rounded to 2 places. In the two Exclusive modes the same rounded shares are then
            // taken off the original row.
            var itemSet = new List<SummaryItem>();
            foreach (SummaryItem item in List) {
                itemSet.Add(item);
            }

            if (_showGST == SummaryGST.InclusiveAndGST || _showGST == SummaryGST.ExclusiveAndGST) {
                foreach (var item in itemSet) {
                    if (item.GST != 0) {
                        // The twin shares the source row's id, so Sort's id tie-break cannot
                        // separate them and its IsGST rule places the GST row second.
                        SummaryItem gstitem = Add<SummaryItem>(item.Id);
                        gstitem.NumTransactions = item.NumTransactions;
                        gstitem.InvoiceNumber = item.InvoiceNumber;
                        gstitem.Split1 = item.Split1;
                        gstitem.Split2 = item.Split2;
                        gstitem.LineType = SummaryLineType.Details;
                        gstitem.IsGST = true;
                        gstitem.TransactId = item.TransactId;
                        gstitem.MasterId = item.MasterId;
                        gstitem.MasterType = item.MasterType;
                        gstitem.Patient = item.Patient;
                        gstitem.Date = item.Date;
                        gstitem.Created = item.Created;
                        gstitem.ProviderId = item.ProviderId;
                        gstitem.RevenueId = item.RevenueId;
                        gstitem.PaymentType = item.PaymentType;
                        gstitem.ItemId = item.ItemId;
                        gstitem.ItemCode = item.ItemCode;
                        gstitem.Type = item.Type;
                        gstitem.LinkType = item.LinkType;
                        gstitem.IsQuote = item.IsQuote;

                        // Quantities are zeroed on the twin, since CalculateTotals adds every
                        // row's quantities and would otherwise count them twice.
                        gstitem.Quantity = 0;
                        gstitem.QuantityPayments = 0;
                        gstitem.Paid = Math.Round(item.Paid * item.GSTProRata, 2);
                        gstitem.Refunded = Math.Round(item.Refunded * item.GSTProRata, 2);
                        gstitem.RedirectedTo = Math.Round(item.RedirectedTo * item.GSTProRata, 2);
                        gstitem.RedirectedFrom = Math.Round(item.RedirectedFrom * item.GSTProRata, 2);
                        gstitem.RedirectedQuoteTo = Math.Round(item.RedirectedQuoteTo * item.GSTProRata, 2);
                        gstitem.RedirectedQuoteFrom = Math.Round(item.RedirectedQuoteFrom * item.GSTProRata, 2);
                        gstitem.BatchesDeclined = Math.Round(item.BatchesDeclined * item.GSTProRata, 2);
                        gstitem.BatchesOverpayment = Math.Round(item.BatchesOverpayment * item.GSTProRata, 2);
                        gstitem.WriteOffs = Math.Round(item.WriteOffs * item.GSTProRata, 2);
                        gstitem.Discounts = Math.Round(item.Discounts * item.GSTProRata, 2);
                        gstitem.ManualCredits = Math.Round(item.ManualCredits * item.GSTProRata, 2);
                        gstitem.Excess = Math.Round(item.Excess * item.GSTProRata, 2);
                        gstitem.Adjustments = Math.Round(item.Adjustments * item.GSTProRata, 2);
                        gstitem.Resubmitted = Math.Round(item.Resubmitted * item.GSTProRata, 2);
                        gstitem.Reversed = Math.Round(item.Reversed * item.GSTProRata, 2);
                        gstitem.Batched = Math.Round(item.Batched * item.GSTProRata, 2);
                        gstitem.Materials = Math.Round(item.Materials * item.GSTProRata, 2);
                        gstitem.Fee = Math.Round(item.Fee * item.GSTProRata, 2);
                        gstitem.Quote = Math.Round(item.Quote * item.GSTProRata, 2);
                        gstitem.Subsidy = Math.Round(item.Subsidy * item.GSTProRata, 2);
                    }
                }
            }
            // This runs after the twins are made, so they are computed from GST-inclusive amounts.
            // The subtraction uses the same rounding, so a row plus its twin equals the original:
            // Fee 110 at 10/110 gives a twin Fee of 10.00 and leaves 100.00.
            if (_showGST == SummaryGST.ExclusiveAndGST || _showGST == SummaryGST.ExclusiveOnly) {
                foreach (var item in itemSet) {
                    if (item.GST != 0) {
                        item.Paid -= Math.Round(item.Paid * item.GSTProRata, 2);
                        item.Refunded -= Math.Round(item.Refunded * item.GSTProRata, 2);
                        item.RedirectedTo -= Math.Round(item.RedirectedTo * item.GSTProRata, 2);
                        item.RedirectedFrom -= Math.Round(item.RedirectedFrom * item.GSTProRata, 2);
                        item.RedirectedQuoteTo -= Math.Round(item.RedirectedQuoteTo * item.GSTProRata, 2);
                        item.RedirectedQuoteFrom -= Math.Round(item.RedirectedQuoteFrom * item.GSTProRata, 2);
                        item.BatchesDeclined -= Math.Round(item.BatchesDeclined * item.GSTProRata, 2);
                        item.BatchesOverpayment -= Math.Round(item.BatchesOverpayment * item.GSTProRata, 2);
                        item.WriteOffs -= Math.Round(item.WriteOffs * item.GSTProRata, 2);
                        item.Discounts -= Math.Round(item.Discounts * item.GSTProRata, 2);
                        item.ManualCredits -= Math.Round(item.ManualCredits * item.GSTProRata, 2);
                        item.Excess -= Math.Round(item.Excess * item.GSTProRata, 2);
                        item.Adjustments -= Math.Round(item.Adjustments * item.GSTProRata, 2);
                        item.Resubmitted -= Math.Round(item.Resubmitted * item.GSTProRata, 2);
                        item.Reversed -= Math.Round(item.Reversed * item.GSTProRata, 2);
                        item.Batched -= Math.Round(item.Batched * item.GSTProRata, 2);
                        item.Materials -= Math.Round(item.Materials * item.GSTProRata, 2);
                        item.Fee -= Math.Round(item.Fee * item.GSTProRata, 2);
                        item.Quote -= Math.Round(item.Quote * item.GSTProRata, 2);
                        item.Subsidy -= Math.Round(item.Subsidy * item.GSTProRata, 2);
                    }
                }
            }
        }

        internal static bool IsTransactionLinkedToQuote(int transactionid) {

            // Asks the IsLinkedToQuote procedure about one transaction. The result is false if the
            // procedure returns no row; otherwise it is true only when the linked column is 1, and
            // if several rows come back the last one decides.
            bool returnValue = false;
            "exec dbo.IsLinkedToQuote".with("", delegate (IDataReader r) {
                returnValue = r.to<int>("linked") == 1;
            }, transactionid);
            return returnValue;
        }

        public void CalculateTotals() {
            // Appends summary rows to the list. For each distinct Split1 label, and within it each
            // Split2 label, it sums the matching rows into a SubTotals row (with patient and
            // organisation breakdowns) and a SubTotalsGST row, then copies both into Totals and
            // TotalsGST rows. Each pair always gets Headings and Spacer4 rows. Pair totals are
            // appended only when SplitBy2 is set, Split1 totals only when SplitBy1 is set, and
            // grand totals always.
            SummaryItem totals = new SummaryItem("", "", SummaryLineType.Totals, this);
            SummaryItem totalsGST = new SummaryItem("", "", SummaryLineType.TotalsGST, this);
            SummaryItem subTotals = new SummaryItem("", "", SummaryLineType.SubTotals, this);
            SummaryItem subTotalsGST = new SummaryItem("", "", SummaryLineType.SubTotalsGST, this);
            SummaryItem lastSpacer = new SummaryItem("", "", SummaryLineType.Spacer3, this);
            // Labels are gathered in first-seen order. With no splits every row has empty labels,
            // which gives a single section.
            List<string> split1 = new List<string>();
            foreach (SummaryItem item in _list) {
                if (!split1.Contains(item.Split1)) {
                    split1.Add(item.Split1);
                }
            }
            foreach (string s1 in split1) {
                SummaryItem newTotals1 = new SummaryItem(s1, "", SummaryLineType.Totals, this);
                SummaryItem newTotalsGST1 = new SummaryItem(s1, "", SummaryLineType.TotalsGST, this);
                SummaryItem newSubTotals1 = new SummaryItem(s1, "", SummaryLineType.SubTotals, this);
                SummaryItem newSubTotalsGST1 = new SummaryItem(s1, "", SummaryLineType.SubTotalsGST, this);
                SummaryItem newLastSpacer1 = new SummaryItem(s1, "", SummaryLineType.Spacer3, this);
                List<string> split2 = new List<string>();
                foreach (SummaryItem item in _list) {
                    if (item.Split1 == s1) {
                        if (!split2.Contains(item.Split2)) {
                            split2.Add(item.Split2);
                        }
                    }
                }
                foreach (string s2 in split2) {
                    SummaryItem newTotals2 = new SummaryItem(s1, s2, SummaryLineType.Totals, this);
                    SummaryItem newTotalsGST2 = new SummaryItem(s1, s2, SummaryLineType.TotalsGST, this);
                    SummaryItem newSubTotals2 = new SummaryItem(s1, s2, SummaryLineType.SubTotals, this);
                    SummaryItem newSubTotalsGST2 = new SummaryItem(s1, s2, SummaryLineType.SubTotalsGST, this);
                    SummaryItem newLastSpacer2 = new SummaryItem(s1, s2, SummaryLineType.Spacer3, this);
                    SummaryItem newColumnHeadings = new SummaryItem(s1, s2, SummaryLineType.Headings, this);
                    SummaryItem newBlankLine = new SummaryItem(s1, s2, SummaryLineType.Spacer4, this);

                    foreach (SummaryItem item in _list) {
                        // When deleted rows are included, rows with status 2 are left out of all
                        // sums.
                        if (_deleted == SummaryDeleted.Include && item.Status == 2) continue;
                        // Each row's billed and received GST are written here as a side effect and
                        // rewritten on every section pass. Billed GST is taken on charged plus
                        // adjustments; for example, 110 at 10/110 gives 10.00.
                        item.TotalBilledGST = CalculateGST(item.TotalCharged() + item.TotalAdjustments(), item.GSTProRata, item.IsGST);
                        item.TotalReceivedGST = CalculateGST(item.TotalPaid(), item.GSTProRata, item.IsGST);
                        if (item.Split1 == s1 && item.Split2 == s2) {
                            // GST rows are kept out of the Add sum but still feed the breakdowns
                            // and GST sums below, where CalculateGST returns their amounts
                            // unchanged.
                            if (!item.IsGST) newSubTotals2.Add(item);

                            // Rows with master type O feed the organisation breakdown; every other
                            // master type counts as a patient.
                            if (item.MasterType == "O") {
                                newSubTotals2.TotalOrganisationBilledGross += item.TotalCharged();
                                newSubTotals2.TotalOrganisationBilledAdjustments += item.TotalAdjustments();
                                newSubTotals2.TotalOrganisationBilledQuantity += item.Quantity;
                                newSubTotals2.TotalOrganisationBilledGST += item.TotalBilledGST;
                                newSubTotals2.TotalOrganisationPaidGross += item.Paid;
                                newSubTotals2.TotalOrganisationPaidRefunded += item.Refunded;
                                newSubTotals2.TotalOrganisationPaidQuantity += item.QuantityPayments;
                                newSubTotals2.TotalOrganisationPaidGST += item.TotalReceivedGST;
                            } else {
                                newSubTotals2.TotalPatientBilledGross += item.TotalCharged();
                                newSubTotals2.TotalPatientBilledAdjustments += item.TotalAdjustments();
                                newSubTotals2.TotalPatientBilledQuantity += item.Quantity;
                                newSubTotals2.TotalPatientBilledGST += item.TotalBilledGST;
                                newSubTotals2.TotalPatientPaidGross += item.Paid;
                                newSubTotals2.TotalPatientPaidRefunded += item.Refunded;
                                newSubTotals2.TotalPatientPaidQuantity += item.QuantityPayments;
                                newSubTotals2.TotalPatientPaidGST += item.TotalReceivedGST;
                            }
                            newSubTotalsGST2.Paid += CalculateGST(item.Paid, item.GSTProRata, item.IsGST);
                            newSubTotalsGST2.Refunded += CalculateGST(item.Refunded, item.GSTProRata, item.IsGST);
                            newSubTotalsGST2.RedirectedFrom += CalculateGST(item.RedirectedFrom, item.GSTProRata, item.IsGST);
                            newSubTotalsGST2.RedirectedTo += CalculateGST(item.RedirectedTo, item.GSTProRata, item.IsGST);
                            newSubTotalsGST2.RedirectedQuoteFrom += CalculateGST(item.RedirectedQuoteFrom, item.GSTProRata, item.IsGST);
                            newSubTotalsGST2.RedirectedQuoteTo += CalculateGST(item.RedirectedQuoteTo, item.GSTProRata, item.IsGST);
                            newSubTotalsGST2.BatchesDeclined += CalculateGST(item.BatchesDeclined, item.GSTProRata, item.IsGST);
                            newSubTotalsGST2.BatchesOverpayment += CalculateGST(item.BatchesOverpayment, item.GSTProRata, item.IsGST);
                            newSubTotalsGST2.WriteOffs += CalculateGST(item.WriteOffs, item.GSTProRata, item.IsGST);
                            newSubTotalsGST2.Discounts += CalculateGST(item.Discounts, item.GSTProRata, item.IsGST);
                            newSubTotalsGST2.ManualCredits += CalculateGST(item.ManualCredits, item.GSTProRata, item.IsGST);
                            newSubTotalsGST2.Excess += CalculateGST(item.Excess, item.GSTProRata, item.IsGST);
                            newSubTotalsGST2.Adjustments += CalculateGST(item.Adjustments, item.GSTProRata, item.IsGST);
                            newSubTotalsGST2.Resubmitted += CalculateGST(item.Resubmitted, item.GSTProRata, item.IsGST);
                            newSubTotalsGST2.Reversed += CalculateGST(item.Reversed, item.GSTProRata, item.IsGST);
                            newSubTotalsGST2.Batched += CalculateGST(item.Batched, item.GSTProRata, item.IsGST);
                            newSubTotalsGST2.Materials += CalculateGST(item.Materials, item.GSTProRata, item.IsGST);
                            newSubTotalsGST2.Fee += CalculateGST(item.Fee, item.GSTProRata, item.IsGST);
                            newSubTotalsGST2.Quote += CalculateGST(item.Quote, item.GSTProRata, item.IsGST);
                            newSubTotalsGST2.Subsidy += CalculateGST(item.Subsidy, item.GSTProRata, item.IsGST);
                            newSubTotalsGST2.NumTransactions += item.NumTransactions;
                        }
                    }
                    newTotals2.CopyAmounts(newSubTotals2);
                    newTotalsGST2.CopyAmounts(newSubTotalsGST2);
                    // Pair subtotals roll up into the Split1 subtotals, and those roll up into the
                    // grand subtotals, through the same Add used for rows.
                    newSubTotals1.Add(newSubTotals2);
                    newSubTotalsGST1.Add(newSubTotalsGST2);
                    // Rows are appended only after the pair's sums are complete. Later passes
                    // still see them in the list, but skip them when summing because their split
                    // labels belong to this pair.
                    _list.Add(newColumnHeadings);
                    _list.Add(newBlankLine);
                    if (_splitBy2 != SummarySplitBy.Nothing) {
                        _list.Add(newTotals2);
                        _list.Add(newTotalsGST2);
                        _list.Add(newSubTotals2);
                        _list.Add(newSubTotalsGST2);
                        _list.Add(newLastSpacer2);
                    }
                }
                newTotals1.CopyAmounts(newSubTotals1);
                newTotalsGST1.CopyAmounts(newSubTotalsGST1);
                subTotals.Add(newSubTotals1);
                subTotalsGST.Add(newSubTotalsGST1);
                if (_splitBy1 != SummarySplitBy.Nothing) {
                    _list.Add(newTotals1);
                    _list.Add(newTotalsGST1);
                    _list.Add(newSubTotals1);
                    _list.Add(newSubTotalsGST1);
                    _list.Add(newLastSpacer1);
                }
            }
            totals.CopyAmounts(subTotals);
            totalsGST.CopyAmounts(subTotalsGST);
            _list.Add(totals);
            _list.Add(totalsGST);
            _list.Add(subTotals);
            _list.Add(subTotalsGST);
            _list.Add(lastSpacer);
        }

        public void Group() {
            // Builds a text key for each row from the split labels, LineType, IsGST and the fields
            // of the chosen grouping, and blanks the fields that are not part of that grouping.
            // Rows with equal keys are then folded into the first of them with Add, marked
            // Expanded and removed. Because every key includes LineType and IsGST, totals,
            // headings and GST rows never merge with details.
            if (_groupBy == SummaryGroupBy.All) {
                foreach (SummaryItem item in _list) {
                    DateTime date = _useSystemDate ? item.Created : item.Date;
                    // The All key uses the year and day of year, so rows from the same day merge.
                    // It also uses only the invoice number part before the first hyphen, so
                    // "123-1" and "123-2" merge. No field is blanked in this mode.
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.IsGST + "|" + date.Year + "|" + date.DayOfYear + "|" + item.MasterId + "|" + item.InvoiceNumber.Split('-')[0] + "|" + item.ItemCode + "|" + item.ProviderId + "|" + (item.Feescaler == null ? "" : item.Feescaler.Id.ToString()) + "|" + (item.Insurer == null ? "" : item.Insurer.Id.ToString()) + "|" + item.ItemDetails + "|" + (item.BatchDictionaryRecord == null ? "" : item.BatchDictionaryRecord.Number) + "|" + item.BatchDictionaryRecord?.Status;
                }
            } else if (_groupBy == SummaryGroupBy.Date) {
                foreach (SummaryItem item in _list) {
                    DateTime date = _useSystemDate ? item.Created : item.Date;
                    // Date grouping keeps the date fields but clears patient, invoice, item and
                    // batch detail, so each day per section becomes one row.
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.IsGST + "|" + date.Year + "|" + date.DayOfYear;
                    item.IsQuote = false;
                    item.MasterId = 0;
                    item.Patient = "";
                    item.InvoiceNumber = "";
                    item.ItemId = 0;
                    item.ItemCode = "";
                    item.BatchDictionaryRecord = null;
                }
            } else if (_groupBy == SummaryGroupBy.Item) {
                foreach (SummaryItem item in _list) {
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.IsGST + "|" + item.ItemCode;
                    item.Created = new DateTime(0);
                    item.Date = new DateTime(0);
                    item.IsQuote = false;
                    item.MasterId = 0;
                    item.Patient = "";
                    item.InvoiceNumber = "";
                    item.BatchDictionaryRecord = null;
                }
            } else if (_groupBy == SummaryGroupBy.Category) {
                foreach (SummaryItem item in _list) {
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.IsGST + "|" + item.ItemCategory;
                    item.Created = new DateTime(0);
                    item.Date = new DateTime(0);
                    item.IsQuote = false;
                    item.MasterId = 0;
                    item.Patient = "";
                    item.InvoiceNumber = "";
                    item.BatchDictionaryRecord = null;
                }
            } else if (_groupBy == SummaryGroupBy.Patient) {
                foreach (SummaryItem item in _list) {
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.IsGST + "|" + item.MasterId + "|" + item.IsQuote;
                    item.Created = new DateTime(0);
                    item.Date = new DateTime(0);
                    item.InvoiceNumber = "";
                    item.ItemId = 0;
                    item.ItemCode = "";
                    item.BatchDictionaryRecord = null;
                }
            } else if (_groupBy == SummaryGroupBy.Provider) {
                foreach (SummaryItem item in _list) {
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.IsGST + "|" + item.ProviderId;
                    item.Created = new DateTime(0);
                    item.Date = new DateTime(0);
                    item.IsQuote = false;
                    item.MasterId = 0;
                    item.Patient = "";
                    item.InvoiceNumber = "";
                    item.ItemId = 0;
                    item.ItemCode = "";
                    item.BatchDictionaryRecord = null;
                }
            } else if (_groupBy == SummaryGroupBy.Location) {
                foreach (SummaryItem item in _list) {
                    string s = "";
                    Provider p = Providers.All.FindById(item.ProviderId);
                    // Locations are compared trimmed and upper-cased, so descriptions that differ
                    // only in case or padding merge.
                    if (p != null) s = p.LocationDescription.Trim().ToUpper();
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.IsGST + "|" + s;
                    item.Created = new DateTime(0);
                    item.Date = new DateTime(0);
                    item.IsQuote = false;
                    item.MasterId = 0;
                    item.Patient = "";
                    item.InvoiceNumber = "";
                    item.ItemId = 0;
                    item.ItemCode = "";
                    item.BatchDictionaryRecord = null;
                }
            } else if (_groupBy == SummaryGroupBy.Revenue) {
                foreach (SummaryItem item in _list) {
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.IsGST + "|" + item.RevenueId;
                    item.Created = new DateTime(0);
                    item.Date = new DateTime(0);
                    item.IsQuote = false;
                    item.MasterId = 0;
                    item.Patient = "";
                    item.InvoiceNumber = "";
                    item.ItemId = 0;
                    item.ItemCode = "";
                    item.BatchDictionaryRecord = null;
                }
            } else if (_groupBy == SummaryGroupBy.Feescaler) {
                foreach (SummaryItem item in _list) {
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.IsGST + "|" + (item.Feescaler == null ? "" : item.Feescaler.Id.ToString());
                    item.Created = new DateTime(0);
                    item.Date = new DateTime(0);
                    item.IsQuote = false;
                    item.MasterId = 0;
                    item.Patient = "";
                    item.InvoiceNumber = "";
                    item.ItemId = 0;
                    item.ItemCode = "";
                    item.BatchDictionaryRecord = null;
                }
            } else if (_groupBy == SummaryGroupBy.Subsidiser) {
                foreach (SummaryItem item in _list) {
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.IsGST + "|" + (item.Subsidiser == null ? "" : item.Subsidiser.Id.ToString());
                    item.Created = new DateTime(0);
                    item.Date = new DateTime(0);
                    item.IsQuote = false;
                    item.MasterId = 0;
                    item.Patient = "";
                    item.InvoiceNumber = "";
                    item.ItemId = 0;
                    item.ItemCode = "";
                    item.BatchDictionaryRecord = null;
                }
            } else if (_groupBy == SummaryGroupBy.PayType) {
                foreach (SummaryItem item in _list) {
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.IsGST + "|" + item.PaymentType;
                    item.Created = new DateTime(0);
                    item.Date = new DateTime(0);
                    item.IsQuote = false;
                    item.MasterId = 0;
                    item.Patient = "";
                    item.InvoiceNumber = "";
                    item.ItemId = 0;
                    item.ItemCode = "";
                    item.BatchDictionaryRecord = null;
                }
            } else if (_groupBy == SummaryGroupBy.Batch) {
                // Batch grouping keys on HicRefNo when it is not blank, and on the batch number
                // otherwise. It keeps MasterId, Patient, InvoiceNumber and the batch record on the
                // merged row.
                if (_batchItemStatus == BatchStatus.All || _batchItemStatus == BatchStatus.Declines || _batchItemStatus == BatchStatus.Owing || _batchItemStatus == BatchStatus.UnprocessedDeclines
                     || _batchItemStatus == BatchStatus.Payments || _batchItemStatus == BatchStatus.Non_Transmitted) {
                    foreach (SummaryItem item in _list) {
                        item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.IsGST + "|" + ((item.BatchDictionaryRecord == null) ? "" : (string.IsNullOrWhiteSpace(item.BatchDictionaryRecord.HicRefNo) ? item.BatchDictionaryRecord.Number : item.BatchDictionaryRecord.HicRefNo));
                        item.Created = new DateTime(0);
                        item.Date = new DateTime(0);
                        item.IsQuote = false;
                        item.ItemId = 0;
                        item.ItemCode = "";
                    }
                } else if (_batchItemStatus == BatchStatus.InCompleteResubmitted) {
                    foreach (SummaryItem item in _list) {
                        // For InCompleteResubmitted the key also includes MasterId, which gives
                        // one row per master per batch.
                        item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.IsGST + "|" + item.MasterId + "|" + ((item.BatchDictionaryRecord == null) ? "" : item.BatchDictionaryRecord.Number);
                        item.Created = new DateTime(0);
                        item.Date = new DateTime(0);
                        item.IsQuote = false;
                        item.ItemId = 0;
                        item.ItemCode = "";
                    }
                }
            } else if (_groupBy == SummaryGroupBy.DaystaySurgeon) {
                foreach (SummaryItem item in _list) {
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.IsGST + "|" + (!item.DSProviderId.HasValue ? "" : item.DSProviderId.ToString());
                    item.Created = new DateTime(0);
                    item.Date = new DateTime(0);
                    item.IsQuote = false;
                    item.MasterId = 0;
                    item.InvoiceNumber = "";
                    item.Patient = "";
                    item.ItemId = 0;
                    item.ItemCode = "";
                    item.BatchDictionaryRecord = null;
                }
            } else if (_groupBy == SummaryGroupBy.ProviderGroup) {
                foreach (SummaryItem item in _list) {
                    item.Key = item.Split1 + "|" + item.Split2 + "|" + item.LineType + "|" + item.IsGST + "|" + item.ProviderGroup;
                    item.Created = new DateTime(0);
                    item.Date = new DateTime(0);
                    item.IsQuote = false;
                    item.MasterId = 0;
                    item.Patient = "";
                    item.InvoiceNumber = "";
                    item.ItemId = 0;
                    item.ItemCode = "";
                    item.BatchDictionaryRecord = null;
                }
            }
            if (_groupBy != SummaryGroupBy.Nothing) {
                // GroupBy keeps first-seen order within each key, so the surviving row is the
                // earliest in the current list order. The Expanded flag serves as the removal
                // mark.
                _list.OfType<SummaryItem>().GroupBy(item => item.Key).ToList().ForEach(itemGroup => {
                    itemGroup.Skip(1).ToList().ForEach(item => {
                        itemGroup.First().Add(item);

                        item.Expanded = true;
                    });
                });

                _list.RemoveAll(item => item.Expanded);
            }

            // Recorded so that GroupedBy reports what the rows now reflect.
            _groupedBy = _groupBy;
        }

        public void RemoveZeroLines() {
            // The first pass reads each Totals row. It records that row's Split1/Split2 pair in
            // removedMasterLinesD when the row is not empty for the report type. Without grouping,
            // a row counts as empty when NumTransactions is zero; with grouping, when the report
            // type's amounts are all zero. Pairs whose totals are empty are therefore not
            // recorded.
            ProgressBar.Show("Removing zero lines");
            int rowCount = 0;
            List<string> removedMasterLinesD = new List<string>();
            for (int i = _list.Count - 1; i >= 0; i--) {
                SummaryItem item = (SummaryItem)_list[i];
                if (item.LineType == SummaryLineType.Totals) {
                    bool remove = true;
                    // Billed types test charges, adjustments, net quote (Quote +
                    // RedirectedQuoteFrom - RedirectedQuoteTo) and quantity. Payments types test
                    // paid, refunded and payment quantity. Condensed tests charges, adjustments,
                    // quantity, paid, refunded and payment quantity. Normal tests all of these
                    // plus subsidy, batched and redirected amounts.
                    if (_reportType == SummaryReportType.Billed || _reportType == SummaryReportType.ItemAnalysisBilled) {
                        if (_groupBy == SummaryGroupBy.Nothing) {
                            if (item.NumTransactions == 0) remove = false;
                        } else {
                            // For example, Quote 50 with RedirectedQuoteTo 50 nets to 0, so that
                            // term counts as empty.
                            if (item.TotalCharged() == 0M && item.TotalAdjustments() == 0M && item.Quote + item.RedirectedQuoteFrom - item.RedirectedQuoteTo == 0M && item.Quantity == 0M) remove = false;
                        }
                    } else if (_reportType == SummaryReportType.Payments || _reportType == SummaryReportType.ItemAnalysisPayments) {
                        if (item.Paid == 0M && item.Refunded == 0M && item.QuantityPayments == 0M) remove = false;
                    } else if (_reportType == SummaryReportType.Condensed) {
                        if (_groupBy == SummaryGroupBy.Nothing) {
                            if (item.NumTransactions == 0) remove = false;
                        } else {
                            if (item.TotalCharged() == 0M && item.TotalAdjustments() == 0M && item.Quantity == 0M && item.Paid == 0M && item.Refunded == 0M && item.QuantityPayments == 0M) remove = false;
                        }
                    } else if (_reportType == SummaryReportType.Normal) {
                        if (_groupBy == SummaryGroupBy.Nothing) {
                            if (item.NumTransactions == 0) remove = false;
                        } else {
                            if (item.TotalCharged() == 0M && item.TotalAdjustments() == 0M && item.Quantity == 0M && item.Quote + item.RedirectedQuoteFrom - item.RedirectedQuoteTo == 0M && item.Paid == 0M && item.Refunded == 0M && item.QuantityPayments == 0M &&
                                 item.Subsidy == 0M && item.Batched == 0M && item.RedirectedFrom == 0M && item.RedirectedTo == 0M) remove = false;
                        }
                    }
                    if (remove) {
                        removedMasterLinesD.Add(item.Split1 + "/" + item.Split2);
                    }
                }
                if (++rowCount % 1000 == 0) {
                    ProgressBar.Show("Removing zero lines (" + rowCount + ")");
                }
            }
            // The second pass keeps all total, subtotal and spacer rows and removes every other
            // row whose pair was not recorded. Within recorded pairs, headings stay and Details
            // rows whose amounts are all zero are removed. For Billed, Condensed and Normal this
            // removal applies only when there is grouping.
            for (int i = _list.Count - 1; i >= 0; i--) {
                SummaryItem item = (SummaryItem)_list[i];

                if (item.LineType == SummaryLineType.Spacer3) continue;
                if (item.LineType == SummaryLineType.Totals) continue;
                if (item.LineType == SummaryLineType.SubTotalsGST || item.LineType == SummaryLineType.SubTotals) continue;
                if (item.LineType == SummaryLineType.TotalsGST) continue;
                if (removedMasterLinesD.Contains(item.Split1 + "/" + item.Split2)) {
                    if (item.LineType != SummaryLineType.Headings) {
                        if (_reportType == SummaryReportType.Billed || _reportType == SummaryReportType.ItemAnalysisBilled) {
                            if (item.TotalCharged() == 0M && item.TotalAdjustments() == 0M && item.Quote + item.RedirectedQuoteFrom - item.RedirectedQuoteTo == 0M && item.Quantity == 0M && item.LineType == SummaryLineType.Details && _groupBy != SummaryGroupBy.Nothing) _list.RemoveAt(i);
                        } else if (_reportType == SummaryReportType.Payments || _reportType == SummaryReportType.ItemAnalysisPayments) {
                            if (item.Paid == 0M && item.Refunded == 0M && item.QuantityPayments == 0M && item.LineType == SummaryLineType.Details) _list.RemoveAt(i);
                        } else if (_reportType == SummaryReportType.Condensed) {
                            if (item.TotalCharged() == 0M && item.TotalAdjustments() == 0M && item.Quantity == 0M && item.Paid == 0M && item.Refunded == 0M && item.QuantityPayments == 0M && item.LineType == SummaryLineType.Details && _groupBy != SummaryGroupBy.Nothing) _list.RemoveAt(i);
                        } else if (_reportType == SummaryReportType.Normal) {
                            if (item.TotalCharged() == 0M && item.TotalAdjustments() == 0M && item.Quantity == 0M && item.Quote + item.RedirectedQuoteFrom - item.RedirectedQuoteTo == 0M &&
                                item.Paid == 0M && item.Refunded == 0M && item.QuantityPayments == 0M && item.Subsidy == 0M && item.Batched == 0M &&
                                item.RedirectedFrom == 0M && item.RedirectedTo == 0M && (item.LineType == SummaryLineType.Details) && _groupBy != SummaryGroupBy.Nothing) _list.RemoveAt(i);
                        }
                    }
                } else {
                    _list.RemoveAt(i);
                }
                if (++rowCount % 1000 == 0) {
                    ProgressBar.Show("Removing zero lines (" + rowCount + ")");
                }
            }
        }


        /// <summary>
        /// http://stackoverflow.com/questions/107925/is-there-a-way-to-pad-a-string-so-that-both-text-and-numbers-are-sorted-correctl
        /// always reserves 9 digits before the comma, 3 digits after the comma 
        /// and one char for sorting invoice numbers without suffix before invoice numbers wild ____A and _____B suffic
        /// </summary>
        /// <param name="invoiceNumber"></param>
        /// <returns></returns>
        private string PaddedInvoiceNumber(string invoiceNumber) {
            // Worked example: "123A-4" splits into "123A" and "4", and the A suffix is stripped,
            // giving "000000123" + "004" + "A" = "000000123004A". A plain "123" gives
            // "000000123000@". Only the text between the first and second hyphen is used, and
            // TrimEnd removes every trailing A or B, so "12AA" pads as "12".
            string s = invoiceNumber ?? "";
            string n = "";
            string t = "";
            string a = "";
            if (s.Contains("-")) {
                n = s.Split('-')[0];
                a = s.Split('-')[1];
            } else n = s;
            if (n.EndsWith("A")) {
                n = n.TrimEnd('A');
                t = "A";
            } else if (n.EndsWith("B")) {
                n = n.TrimEnd('B');
                t = "B";
            } else t = "@";

            return n.PadLeft(9, '0') + a.PadLeft(3, '0') + t;
        }

        public override void Sort() {
            // Orders rows by Split1, Split2 and LineType so each section stays together in
            // line-type order. Only Details rows are compared further: by the chosen key, then
            // timestamp, patient, padded invoice number, item code, type plus link type,
            // transaction id and row id. Descending negates that result. The IsGST rule is applied
            // only after that, so a GST twin follows its row in both directions.
            _list.Sort(delegate (model.DataItem x, model.DataItem y) {
                var x2 = (SummaryItem)x;
                var y2 = (SummaryItem)y;
                int result = x2.Split1.CompareTo(y2.Split1);
                if (result == 0) {
                    result = x2.Split2.CompareTo(y2.Split2);
                    if (result == 0) {
                        result = x2.LineType.CompareTo(y2.LineType);
                        if (result == 0) {
                            if (x2.LineType == SummaryLineType.Details) {
                                result = 0;
                                switch (_sortBy) {
                                    case SummarySortBy.Date:
                                        // The primary date key uses the date part only, so rows
                                        // from the same day tie here and are separated by the full
                                        // timestamp tie-break below.
                                        result = (_useSystemDate ? x2.Created.Date.Ticks : x2.Date.Date.Ticks).CompareTo(_useSystemDate ? y2.Created.Date.Ticks : y2.Date.Date.Ticks);
                                        break;
                                    case SummarySortBy.Patient:
                                        result = x2.Patient.CompareTo(y2.Patient);
                                        break;
                                    case SummarySortBy.InvoiceNumber:
                                        result = PaddedInvoiceNumber(x2.InvoiceNumber).CompareTo(PaddedInvoiceNumber(y2.InvoiceNumber));
                                        break;
                                    case SummarySortBy.Item:
                                        result = (x2.ItemCode ?? "").CompareTo(y2.ItemCode ?? "");
                                        break;
                                    case SummarySortBy.Category:
                                        result = (x2.ItemCategory ?? "").CompareTo(y2.ItemCategory ?? "");
                                        break;
                                    case SummarySortBy.Provider:
                                        // FindById returns null for an unknown id, which sorts as
                                        // an empty name.
                                        result = (Providers.All.FindById(x2.ProviderId)?.Name ?? "").CompareTo(Providers.All.FindById(y2.ProviderId)?.Name ?? "");
                                        break;
                                    case SummarySortBy.Location:
                                        result = (Providers.All.FindById(x2.ProviderId)?.LocationDescription ?? "").CompareTo(Providers.All.FindById(y2.ProviderId)?.LocationDescription ?? "");
                                        break;
                                    case SummarySortBy.Revenue:
                                        result = (RevenueAccounts.All.FindById(x2.RevenueId)?.Name ?? "").CompareTo(RevenueAccounts.All.FindById(y2.RevenueId)?.Name ?? "");
                                        break;
                                    case SummarySortBy.PayType:
                                        result = x2.PaymentType.CompareTo(y2.PaymentType);
                                        break;
                                    case SummarySortBy.HasGST:
                                        // These keys are negated, so in Ascending order rows with
                                        // GST, and rows with larger write-offs, discounts or
                                        // quotes, come first.
                                        result = -x2.HasGST().CompareTo(y2.HasGST());
                                        break;
                                    case SummarySortBy.Batch:
                                        string xs = (x2.BatchDictionaryRecord == null) ? "" : x2.BatchDictionaryRecord.Number;
                                        string ys = (y2.BatchDictionaryRecord == null) ? "" : y2.BatchDictionaryRecord.Number;
                                        result = xs.CompareTo(ys);

                                        break;
                                    case SummarySortBy.Type:
                                        result = (x2.Type + x2.LinkType).CompareTo(y2.Type + y2.LinkType);
                                        break;
                                    case SummarySortBy.DaystaySurgeon:
                                        // Rows whose day-stay provider is not found sort as an
                                        // empty name.
                                        Provider xp = Providers.All.FindById(x2.DSProviderId);
                                        Provider yp = Providers.All.FindById(y2.DSProviderId);
                                        result = (xp == null ? "" : xp.Name).CompareTo(yp == null ? "" : yp.Name);

                                        break;
                                    case SummarySortBy.Writeoffs:
                                        result = -x2.WriteOffs.CompareTo(y2.WriteOffs);
                                        break;
                                    case SummarySortBy.Discounts:
                                        result = -x2.Discounts.CompareTo(y2.Discounts);
                                        break;
                                    case SummarySortBy.Quotes:
                                        result = -x2.Quote.CompareTo(y2.Quote);
                                        break;
                                }
                                if (result == 0) {
                                    result = (_useSystemDate ? x2.Created : x2.Date).Ticks.CompareTo((_useSystemDate ? y2.Created : y2.Date).Ticks);
                                }
                                if (result == 0) {
                                    result = x2.Patient.CompareTo(y2.Patient);
                                }
                                if (result == 0) {
                                    result = PaddedInvoiceNumber(x2.InvoiceNumber).CompareTo(PaddedInvoiceNumber(y2.InvoiceNumber));
                                }
                                if (result == 0) result = (x2.ItemCode ?? "").CompareTo(y2.ItemCode ?? "");
                                if (result == 0) {
                                    result = (x2.Type + x2.LinkType).CompareTo(y2.Type + y2.LinkType);
                                }
                                if (result == 0) {
                                    result = x2.TransactId.CompareTo(y2.TransactId);
                                }
                                if (result == 0) {
                                    result = x2.Id.Value.CompareTo(y2.Id.Value);
                                }
                                if (_sortDirection == SummarySortDirection.Descending) {
                                    result = -result;
                                }
                                if (result == 0) {
                                    if (x2.IsGST && !y2.IsGST) {
                                        result = 1;
                                    } else if (!x2.IsGST && y2.IsGST) {
                                        result = -1;
                                    }
                                }
                            }
                        }
                    }
                }
                return result;
            });
        }

        public override string[] ColumnNames(int columnMode) {
            // Supplies 32 null entries, matching the 32 widths below; no names are set here.
            return new string[32];
        }

        public override int[] ColumnWidths(int columnMode) {
            // Base widths for the 32 columns are multiplied entry by entry with the report type's
            // column array, so a 0 there gives that column width 0. Report types without a case,
            // Normal among them, use COLS_NORM. Column 0 widens for day-stay surgeon grouping and
            // column 4 in day-stay mode.
            int[] w = new int[32];
            if (GroupBy == SummaryGroupBy.DaystaySurgeon) {
                w[0] = 200;
            } else w[0] = 95;
            w[1] = 125;
            w[2] = 80;
            w[3] = 100;
            if (_daystay) w[4] = 220; else w[4] = 125;
            w[5] = 80;
            w[6] = 50;
            w[7] = 100;
            w[8] = 80;
            w[9] = 100;
            w[10] = 90;
            w[11] = 90;
            w[12] = 90;
            w[13] = 90;
            w[14] = 90;
            w[15] = 100;
            w[16] = 100;
            w[17] = 100;
            w[18] = 100;
            w[19] = 55;
            w[20] = 90;
            w[21] = 110;
            w[22] = 90;
            w[23] = 90;
            w[24] = 90;
            w[25] = 90;
            w[26] = 60;
            w[27] = 90;
            w[28] = 90;
            w[29] = 100;
            w[30] = 100;
            w[31] = 100;
            int[] col = SummaryColumns.COLS_NORM;
            switch (_reportType) {
                case SummaryReportType.Payments: col = SummaryColumns.COLS_PAYM; break;
                case SummaryReportType.Condensed: col = SummaryColumns.COLS_COND; break;
                case SummaryReportType.Billed: col = SummaryColumns.COLS_BILL; break;
                case SummaryReportType.ItemAnalysisBilled: col = SummaryColumns.COLS_ITAB; break;
                case SummaryReportType.ItemAnalysisPayments: col = SummaryColumns.COLS_ITAP; break;
            }
            for (int i = 0; i < 32; i++) w[i] = w[i] * col[i];
            return w;
        }

        public override bool ColumnAlignRight(int colIndex) {
            // Columns 0 to 5, 21, 25, 26 and 31 are left-aligned; all others are right-aligned.
            return !(colIndex == 0 || colIndex == 1 || colIndex == 2 || colIndex == 3 || colIndex == 4 || colIndex == 5 || colIndex == 21 || colIndex == 25 || colIndex == 26 || colIndex == 31);
        }

        public override bool ColumnFrozen(int colIndex) {
            // The first 11 columns, 0 to 10, stay fixed while scrolling.
            return colIndex <= 10;
        }

        public override bool RowFrozen(int rowIndex) {
            // The first 6 rows stay fixed while scrolling.
            return rowIndex < 6;
        }

        public override model.Colour GetBackColour(int i, int j) {
            // Here i is the column and j the row, and even rows take the first shade of each pair.
            // Columns are coloured in bands: 10, 11 to 17, 18 to 24, 25 to 28 and 29 to 31. Column
            // 10 falls back to plain grey and white for the ItemAnalysisPayments report, as do all
            // columns outside the bands.
            bool alt = j % 2 == 0;
            if (i == 10) {
                if (_reportType == SummaryReportType.ItemAnalysisPayments) return alt ? model.Colour.FromArgb(240, 240, 240) : model.Colour.FromArgb(255, 255, 255);
                else {
                    return alt ? model.Colour.FromArgb(255, 192, 96) : model.Colour.FromArgb(255, 224, 112);
                }
            } else if (i >= 11 && i <= 17) {
                return alt ? model.Colour.FromArgb(255, 108, 108) : model.Colour.FromArgb(255, 128, 128);
            } else if (i >= 18 && i <= 24) {
                return alt ? model.Colour.FromArgb(96, 192, 255) : model.Colour.FromArgb(112, 224, 255);
            } else if (i >= 25 && i <= 28) {
                return alt ? model.Colour.FromArgb(192, 255, 192) : model.Colour.FromArgb(224, 255, 224);
            } else if (i >= 29 && i <= 31) {
                return alt ? model.Colour.FromArgb(255, 255, 192) : model.Colour.FromArgb(255, 255, 224);
            } else return alt ? model.Colour.FromArgb(240, 240, 240) : model.Colour.FromArgb(255, 255, 255);
        }

        #endregion
        #region Rule(3) - Object: Saved reports

        //// Object: Saved reports
        public void LoadSavedReportSettings(SelectionItem selectionItem) {
            // Reads the XML written by SaveSavedReport. A missing string element gives null for
            // most lists, while users and items fall back to "". A missing element read with the
            // (int) cast throws, because that conversion rejects null; batchstatus and
            // financialsummarysplitby2 are read as nullable and default to -1. A stored -1 leaves
            // the current value. Fields are set directly, so no notification is raised and
            // RunRequired is unchanged.
            XElement items = XElement.Parse(selectionItem.Items);
            _providersIDList = (string)items.Element("providers");
            _revenuesIDList = (string)items.Element("revenues");
            _locationsIDList = (string)items.Element("locations");
            _workstationsIDList = (string)items.Element("workstations");
            _usersIDList = (string)items.Element("users") ?? "";
            _paymentTypesIDList = (string)items.Element("paytypes");
            _feeScalersIDList = (string)items.Element("feescalers");
            // The insurers element holds the redirector list; SaveSavedReport writes the same
            // pairing.
            _redirectorsIDList = (string)items.Element("insurers");
            _subsidisersIDList = (string)items.Element("subsidisers");
            int batchStatus = (int?)items.Element("batchstatus") ?? -1;
            if (batchStatus > -1) _batchItemStatus = (BatchStatus)batchStatus;
            _claimsIDList = (string)items.Element("claims");
            // Booleans are stored as the text True or False. Anything else, including a missing
            // element, reads as false.
            _daystay = (string)items.Element("daystay") == "True";
            _excludeDaystay = (string)items.Element("excludeDaystay") == "True";
            int showGST = (int)items.Element("financialsummarygst");
            if (showGST > -1) _showGST = (SummaryGST)showGST;
            _excludeExempt = (string)items.Element("excludeExempt") == "True";
            int deleted = (int)items.Element("financialsummarydeleted");
            if (deleted > -1) _deleted = (SummaryDeleted)deleted;
            int filterBy = (int)items.Element("financialsummaryfilterby");
            if (filterBy > -1) _filterBy = (SummaryFilterBy)filterBy;
            // selectedMaster has no -1 guard, so a stored -1 is kept as-is and still means no
            // master.
            _selectedMaster = (int)items.Element("selectedMaster");
            int splitByItemsMode = (int)items.Element("financialsummarysplitby");
            if (splitByItemsMode > -1) _splitBy1 = (SummarySplitBy)splitByItemsMode;
            int splitByItemsMode2 = (int?)items.Element("financialsummarysplitby2") ?? -1;
            if (splitByItemsMode2 > -1) _splitBy2 = (SummarySplitBy)splitByItemsMode2;
            int groupBy = (int)items.Element("financialsummarygroupby");
            if (groupBy > -1) _groupBy = (SummaryGroupBy)groupBy;
            _itemsIDList = (string)items.Element("items") ?? "";
            _materialsIDList = (string)items.Element("materials");
            _categoriesIDList = (string)items.Element("categories");
            _matchItemCategories = (string)items.Element("matchitemcategories") == "True";
            int sortBy = (int)items.Element("financialsummarysortby");
            if (sortBy > -1) _sortBy = (SummarySortBy)sortBy;
            int sortDirection = (int)items.Element("financialsummarysortdirection");
            if (sortDirection > -1) _sortDirection = (SummarySortDirection)sortDirection;
            int reportType = (int)items.Element("financialsummaryreporttype");
            if (reportType > -1) _reportType = (SummaryReportType)reportType;
            // The quoted-code list is not saved. It is rebuilt here from the saved ids in the same
            // format FilterItems uses, and ids no longer found in ChargeItems.All are skipped.
            _itemCodesIDList = "";
            foreach (string t in _itemsIDList.Split(',')) {
                ChargeItem c = ChargeItems.All.FindById(t.asInt());
                if (c != null) {
                    if (_itemCodesIDList == "") {
                        _itemCodesIDList += ",";
                    }
                    _itemCodesIDList += "'" + (c.Code ?? "").Replace("'", "''") + "',";
                }
            }
        }

        public void SaveSavedReport(string name) {
            // Enums are written as their integer values, so changing the numbering of an enum
            // changes how existing saved reports load. Dates, the date-source flag and the
            // quoted-code list are not stored.
            XElement report = new XElement("finsumm",
                new XElement("providers", _providersIDList),
                new XElement("revenues", _revenuesIDList),
                new XElement("locations", _locationsIDList),
                new XElement("workstations", _workstationsIDList),
                new XElement("users", _usersIDList),
                new XElement("paytypes", _paymentTypesIDList),
                new XElement("feescalers", _feeScalersIDList),
                new XElement("insurers", _redirectorsIDList),
                new XElement("subsidisers", _subsidisersIDList),
                new XElement("batchstatus", (int)_batchItemStatus),
                new XElement("claims", _claimsIDList),
                new XElement("daystay", _daystay ? "True" : "False"),
                new XElement("excludeDaystay", _excludeDaystay ? "True" : "False"),
                new XElement("financialsummarygst", (int)_showGST),
                new XElement("excludeExempt", _excludeExempt ? "True" : "False"),
                new XElement("financialsummarydeleted", (int)_deleted),
                new XElement("financialsummaryfilterby", (int)_filterBy),
                new XElement("selectedMaster", _selectedMaster),
                new XElement("financialsummarysplitby", (int)_splitBy1),
                new XElement("financialsummarysplitby2", (int)_splitBy2),
                new XElement("financialsummarygroupby", (int)_groupBy),
                new XElement("items", _itemsIDList),
                new XElement("materials", _materialsIDList),
                new XElement("categories", _categoriesIDList),
                new XElement("matchitemcategories", _matchItemCategories ? "True" : "False"),
                new XElement("financialsummarysortby", (int)_sortBy),
                new XElement("financialsummarysortdirection", (int)_sortDirection),
                new XElement("financialsummaryreporttype", (int)_reportType)
            );
            _savedReports.Save(name, report.ToString());
            DoDataChanged();
        }

        public void RemoveSavedReport(string name) {
            _savedReports.Remove(name);
            DoDataChanged();
        }

        #endregion
    }
}
