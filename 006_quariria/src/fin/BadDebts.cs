/*
 * Builds an aged list of outstanding debtor and creditor balances from the transaction tables.
 * Rows are grouped per master record, and optionally per provider and revenue account, and a
 * listener is told when results or parameters change. Parameter setters store values and call
 * ParametersChanged, which marks a rerun as required and raises OnDataChanged. LoadData queries
 * debt items and then allocated credit items; LoadDeclineData queries N and L transactions. Each
 * row is folded into summary rows, and for Debtors or Audit grouping also detail rows, through a
 * string-keyed dictionary. Each load then offsets negative buckets, drops zero and out-of-scope
 * rows, applies the age filter and sorts.
 */
using System;
using System.Collections.Generic;
using System.Data;

using quariria.model;
using quariria.viewinterfaces;
using quariria.setup;
using lanvevel;

namespace quariria.fin
{
  /// <summary>
  /// Keeps a single result list that every load clears and refills in place. Code holding the
  /// BadDebtors or List reference sees new rows after each load, until Reset swaps in new list
  /// objects.
  /// </summary>
  public class BadDebts
  {
    #region fields

    /// <summary>
    /// Starts true, so a new instance reports that no load has run yet.
    /// </summary>
    private bool _runRequired = true;
    private DateTime _agingDate;
    private bool _useSystemDate;
    private BadDebtorsDebtAgeFilters _debtAgeFilters;
    private BadDebtorsRunUsing _runUsing;
    private BadDebtorsFilterBy _filterBy;
    private BadDebtorsItemSelection _itemSelection;
    private bool _itemIsNot;
    /// <summary>
    /// Comma-separated category ids, read only when ItemSelection is Category; SqlIdList reduces it
    /// to plain integers before it enters the query.
    /// </summary>
    private string _categoriesIDList;
    private string _startCode;
    private string _endCode;
    /// <summary>
    /// Comma-separated item codes; each code is also used as a LIKE pattern in which '*' becomes
    /// '%'.
    /// </summary>
    private string _matchCode;
    private BadDebtorsGroupBy _groupBy;
    /// <summary>
    /// Holds -1 when no master is chosen; the One and Current filters compare against it both in
    /// SQL and in the row handlers.
    /// </summary>
    private int _selectedMaster;
    private BadDebtorsSortOption _sort;
    private BadDebtorsSortDirection _sortDirection;
    /// <summary>
    /// Empty means no provider filter. Otherwise rows are matched with ",id,", so the list needs
    /// commas on both ends, e.g. ",4,9,".
    /// </summary>
    private string _providersIDList;
    private string _revenuesIDList;
    /// <summary>
    /// Holds summary and detail rows together, in insertion order until DoSort runs.
    /// </summary>
    private List<BadDebtor> _badDebtors;
    /// <summary>
    /// Maps each grouping key to a row already in _badDebtors, so later rows with the same key add
    /// into that row instead of creating another.
    /// </summary>
    private Dictionary<string, BadDebtor> _badDebtorDictionary;
    /// <summary>
    /// Overdue cut-offs, recomputed at the start of each load from the aging date and the financial
    /// options; only their ticks are passed to BadDebtor.Add.
    /// </summary>
    private DateTime _overdueDate1;
    private DateTime _overdueDate2;
    private DateTime _overdueDate3;
    /// <summary>
    /// Spliced into the queries as "(0" + list + "0)", so entries need commas on both sides; for
    /// example ",3,5," gives (0,3,5,0).
    /// </summary>
    private string _providerSecurityIDList;

    /// <summary>
    /// Invoked with no arguments after each parameter change and after each completed load; it may
    /// be left null.
    /// </summary>
    public DataChangedDelegate OnDataChanged;

    #endregion

    #region properties

    /// <summary>
    /// True from construction, or after any ParametersChanged call, until a load finishes its whole
    /// pipeline.
    /// </summary>
    public bool RunRequired
    {
      get { return (_runRequired); }
    }

    /// <summary>
    /// When not blank, names the date column used for filtering and ageing; it overrides the
    /// UseSystemDate choice.
    /// </summary>
    public string DateWhich { get; set; } = "";

    /// <summary>
    /// A new aging date only marks a rerun; the overdue cut-offs are recalculated at the next load.
    /// </summary>
    public DateTime AgingDate
    {
      get { return (_agingDate); }
      set
      {
        if (value.Ticks != _agingDate.Ticks)
        {
          _agingDate = value;
          ParametersChanged();
        }
      }
    }

    /// <summary>
    /// Chooses the "created" column over "date", unless DateWhich is set.
    /// </summary>
    public bool UseSystemDate
    {
      get { return (_useSystemDate); }
      set
      {
        if (value != _useSystemDate)
        {
          _useSystemDate = value;
          ParametersChanged();
        }
      }
    }

    /// <summary>
    /// Affects the bucket filtering after every load. In decline loads it also sets how far back
    /// the query window starts.
    /// </summary>
    public BadDebtorsDebtAgeFilters DebtAgeFilters
    {
      get { return (_debtAgeFilters); }
      set
      {
        if (value != _debtAgeFilters)
        {
          _debtAgeFilters = value;
          ParametersChanged();
        }
      }
    }

    public BadDebtorsRunUsing RunUsing
    {
      get { return (_runUsing); }
      set
      {
        if (value != _runUsing)
        {
          _runUsing = value;
          ParametersChanged();
        }
      }
    }

    public BadDebtorsFilterBy FilterBy
    {
      get { return (_filterBy); }
      set
      {
        if (value != _filterBy)
        {
          _filterBy = value;
          ParametersChanged();
        }
      }
    }

    public BadDebtorsItemSelection ItemSelection
    {
      get { return (_itemSelection); }
      set
      {
        if (value != _itemSelection)
        {
          _itemSelection = value;
          ParametersChanged();
        }
      }
    }

    /// <summary>
    /// Inverts whichever item selection is active: match, range or category.
    /// </summary>
    public bool ItemIsNot
    {
      get { return (_itemIsNot); }
      set
      {
        if (value != _itemIsNot)
        {
          _itemIsNot = value;
          ParametersChanged();
        }
      }
    }

    public string CategoriesIDList
    {
      get { return (_categoriesIDList); }
      set
      {
        if (value != _categoriesIDList)
        {
          _categoriesIDList = value;
          ParametersChanged();
        }
      }
    }

    public string StartCode
    {
      get { return (_startCode); }
      set
      {
        if (value != _startCode)
        {
          _startCode = value;
          ParametersChanged();
        }
      }
    }

    public string EndCode
    {
      get { return (_endCode); }
      set
      {
        if (value != _endCode)
        {
          _endCode = value;
          ParametersChanged();
        }
      }
    }

    public string MatchCode
    {
      get { return (_matchCode); }
      set
      {
        if (value != _matchCode)
        {
          _matchCode = value;
          ParametersChanged();
        }
      }
    }

    public BadDebtorsGroupBy GroupBy
    {
      get { return (_groupBy); }
      set
      {
        if (value != _groupBy)
        {
          _groupBy = value;
          ParametersChanged();
        }
      }
    }

    /// <summary>
    /// Unlike most parameters, setting this neither marks a rerun nor raises the change callback.
    /// </summary>
    public int SelectedMaster
    {
      get { return (_selectedMaster); }
      set { _selectedMaster = value; }
    }

    /// <summary>
    /// Reorders the current rows at once through DoSort, then still marks a rerun, because the
    /// parameters have changed.
    /// </summary>
    public BadDebtorsSortOption Sort
    {
      get { return (_sort); }
      set
      {
        if (value != _sort)
        {
          _sort = value;
          DoSort();
          ParametersChanged();
        }
      }
    }

    public BadDebtorsSortDirection SortDirection
    {
      get { return (_sortDirection); }
      set
      {
        if (value != _sortDirection)
        {
          _sortDirection = value;
          DoSort();
          ParametersChanged();
        }
      }
    }

    /// <summary>
    /// Stores the list without calling ParametersChanged; FilterProviders does both.
    /// </summary>
    public string ProvidersIDList
    {
      get { return (_providersIDList); }
      set
      {
        if (value != _providersIDList)
        {
          _providersIDList = value;
        }
      }
    }

    public string RevenuesIDList
    {
      get { return (_revenuesIDList); }
      set
      {
        if (value != _revenuesIDList)
        {
          _revenuesIDList = value;
        }
      }
    }

    /// <summary>
    /// Returns the live list object, not a copy.
    /// </summary>
    public List<BadDebtor> BadDebtors
    {
      get { return (_badDebtors); }
    }

    #endregion

    /// <summary>
    /// Initializes a new instance of the <see cref="BadDebts"/> class.
    /// </summary>
    public BadDebts()
    {
      // Uses today as the aging date, with no provider or revenue filter and no master; no data is
      // loaded.
      Initialise(DateTime.Today, "", "", null);
    }

    /// <summary>
    /// A null masterId covers all masters, while a value selects FilterBy.One for that master. With
    /// runAutomatically set, the constructor loads at once.
    /// </summary>
    public BadDebts(DateTime agingDate, string providers, string revenues, int? masterId, bool runAutomatically)
    {
      Initialise(agingDate, providers, revenues, masterId);

      if (runAutomatically)
      {
        LoadData();
      }
    }

    #region Private methods

    /// <summary>
    /// Initialises the report parameters.
    /// </summary>
    private void Initialise(DateTime agingDate, string providers, string revenues, int? masterId)
    {
      _agingDate = agingDate;
      _useSystemDate = true;
      _debtAgeFilters = BadDebtorsDebtAgeFilters.All;
      _runUsing = BadDebtorsRunUsing.DebtorsAndCreditors;
      // The presence of masterId decides the report scope: all masters with -1 as the selection,
      // or a single master.
      if (!masterId.HasValue)
      {
        _filterBy = BadDebtorsFilterBy.All;
        _selectedMaster = -1;
      }
      else
      {
        _filterBy = BadDebtorsFilterBy.One;
        _selectedMaster = masterId.Value;
      }
      _groupBy = BadDebtorsGroupBy.Providers;
      _sort = BadDebtorsSortOption.OwingBy;
      _sortDirection = BadDebtorsSortDirection.Ascending;
      _providersIDList = providers;
      _revenuesIDList = revenues;
      _categoriesIDList = "";
      _badDebtors = new List<BadDebtor>();
      _badDebtorDictionary = new Dictionary<string, BadDebtor>();

      // Starts from the providers allowed for the user's group. Ids of providers found under two
      // opening-balance names are appended, each followed by a comma so the list keeps a trailing
      // separator.
      _providerSecurityIDList = Providers.All.FilterForGroupSecurity().IDList;
      var ob = Providers.All.FindByName("Balance, Openning");
      if (ob != null)
        _providerSecurityIDList += ob.Id.ToString() + ",";
      var obs = Providers.All.FindByName("Balance, Opening");
      if (obs != null)
        _providerSecurityIDList += obs.Id.ToString() + ",";


      // This runs inside a constructor, before any handler can be attached, so in effect it only
      // sets _runRequired.
      ParametersChanged();
    }

    /// <summary>
    /// Doubles single quotes so the text can sit inside a '...' literal, e.g. it's becomes it''s;
    /// null becomes an empty string.
    /// </summary>
    private static string SqlText(string value)
    {
      return (value ?? "").Replace("'", "''");
    }

    /// <summary>
    /// Doubles closing brackets so the text can sit inside a [...] identifier.
    /// </summary>
    private static string SqlName(string value)
    {
      return (value ?? "").Replace("]", "]]");
    }

    /// <summary>
    /// Keeps only the pieces that parse as integers, rewritten in canonical form; for example ",3,
    /// x,12," gives "3,12". If nothing parses, the result is an empty string.
    /// </summary>
    private static string SqlIdList(string value)
    {
      var ids = new List<string>();
      foreach (string part in (value ?? "").Split(new char[] { ',' }))
      {
        int id;
        if (int.TryParse(part.Trim(), out id))
          ids.Add(id.ToString());
      }
      return string.Join(",", ids);
    }

    #endregion

    /// <summary>
    /// Do Data Changed
    /// </summary>
    public void DoDataChanged()
    {
      if (OnDataChanged != null)
        OnDataChanged();
    }

    /// <summary>
    /// Only flags and notifies; it never reloads. A caller must still call LoadData or
    /// LoadDeclineData.
    /// </summary>
    public void ParametersChanged()
    {
      _runRequired = true;
      DoDataChanged();
    }

    /// <summary>
    /// A thingType of 1 shifts by months and any other value shifts by days. A null date starts
    /// from DateTime's default. For example, -30 with type 0 gives 30 days before the date, and -2
    /// with type 1 gives two months before.
    /// </summary>
    public DateTime FromDate(DateTime? date, int thingsFromToday, int thingType)
    {
      if (thingType == 1)
        return date.GetValueOrDefault().AddMonths(thingsFromToday);
      else
        return date.GetValueOrDefault().AddDays(thingsFromToday);
    }

    /// <summary>
    /// The steps run in a fixed order. Rows are loaded, then negative buckets are netted within
    /// each row, then zero or unwanted totals are dropped, then the age filter is applied, and last
    /// the rows are sorted.
    /// </summary>
    public void LoadData()
    {
      Statics.ProgressBar.Show("Loading Debtors...");
      FinancialOptions fo = new quariria.setup.FinancialOptions();
      // The option values are negated, so each cut-off lies before the aging date; they stay fixed
      // for the whole run.
      _overdueDate1 = FromDate(_agingDate, -(fo.Stat1odue), fo.StatOdtype);
      _overdueDate2 = FromDate(_agingDate, -(fo.Stat2odue), fo.StatOdtype);
      _overdueDate3 = FromDate(_agingDate, -(fo.Stat3odue), fo.StatOdtype);

      // Both are cleared together. Otherwise new amounts could merge into row objects that are no
      // longer in the list.
      _badDebtors.Clear();
      _badDebtorDictionary.Clear();

      // Debt items add positive amounts and LoadPayments adds negated credits to the same keys, so
      // a row's buckets hold the net balance.
      LoadDebtors();

      Statics.ProgressBar.Show("Loading Payments...");
      LoadPayments();

      Statics.ProgressBar.Show("Filtering...");
      // Netting comes before RemoveZeroes so the zero checks see offset values.
      // ApplyDebtAgeFilters comes after both, so it filters the netted buckets.
      RemoveNegatives();
      RemoveZeroes();

      ApplyDebtAgeFilters();

      Statics.ProgressBar.Show("Sorting...");
      DoSort();

      // Cleared only once the whole pipeline has completed.
      _runRequired = false;
      DoDataChanged();

      Statics.ProgressBar.Stop();
    }

    /// <summary>
    /// Follows the same pipeline as LoadData, but its rows come only from LoadDeclines and there is
    /// no payments pass.
    /// </summary>
    public void LoadDeclineData()
    {
      Statics.ProgressBar.Show("Loading Decline...");
      FinancialOptions fo = new quariria.setup.FinancialOptions();
      _overdueDate1 = FromDate(_agingDate, -(fo.Stat1odue), fo.StatOdtype);
      _overdueDate2 = FromDate(_agingDate, -(fo.Stat2odue), fo.StatOdtype);
      _overdueDate3 = FromDate(_agingDate, -(fo.Stat3odue), fo.StatOdtype);

      _badDebtors.Clear();
      _badDebtorDictionary.Clear();

      LoadDeclines();

      Statics.ProgressBar.Show("Filtering...");
      RemoveNegatives();
      RemoveZeroes();

      ApplyDebtAgeFilters();

      Statics.ProgressBar.Show("Sorting...");
      DoSort();

      _runRequired = false;
      DoDataChanged();

      Statics.ProgressBar.Stop();
    }

    /// <summary>
    /// Selects N and L transactions within a dated window, using outer joins to credit items, debt
    /// items and linked transactions. The patient is taken from the first transaction linked to the
    /// linked or batched transaction. The query excludes rows whose linked claim has a non-empty
    /// translog transno, rows with an active V reversal on a resubmitted item, and reversed items.
    /// </summary>
    private void LoadDeclines()
    {
      // Starts with the category filter. The match and range branches replace it, and no master
      // clause is added, because the master filter is applied per row against orgId.
      string itemCatWhere = ItemCatWhere();
      string itemCatJoin = ItemCatJoin();

      if (_itemSelection == BadDebtorsItemSelection.Match)
      {
        if (!string.IsNullOrEmpty(_matchCode))
        {
          // Builds an IN list from the escaped codes, e.g. "A1,B2" gives 'A1','B2'. The whole
          // text, with '*' turned into '%', is also used as one LIKE pattern.
          string mcIn = "'" + string.Join("','", SqlText(_matchCode).Split(new char[] { ',' })) + "'";

          if (_itemIsNot)
            itemCatWhere = "and (("
              + "di.[code]" + " not like '" + SqlText(_matchCode).Replace("*", "%") + "')"
              + " and ("
              + "di.[code]" + " not in (" + mcIn + "))"
              + ")";
          else
            itemCatWhere = "and (("
              + "di.[code]" + " like '" + SqlText(_matchCode).Replace("*", "%") + "')"
              + " or ("
              + "di.[code]" + " in (" + mcIn + "))"
              + ")";
        }
      }
      else if (_itemSelection == BadDebtorsItemSelection.Range)
      {
        // Codes are compared as strings. The Not form keeps codes outside the inclusive range from
        // StartCode to EndCode.
        if (_itemIsNot)
          itemCatWhere = "and (('" + SqlText(_startCode) + "'" + " > " + "di.[code]" + ")"
              + " or ("
              + "di.[code]" + " > " + "'" + SqlText(_endCode) + "'))";
        else
          itemCatWhere = "and (('" + SqlText(_startCode) + "'" + " <= " + "di.[code]" + ")"
              + " and ("
              + "di.[code]" + " <= " + "'" + SqlText(_endCode) + "'))";
      }

      // The raw name is used to read the column from each row, while the escaped name goes into
      // the SQL text.
      string dateFieldName = GetDateFilterColumn();
      string dateColumn = SqlName(dateFieldName);
      var endDate = GetEndDateForSql();

      // The window starts 6 months back for All, then 1, 2, 3 or 4 months back for Current, First,
      // Second and Third. It ends at the day after the aging date.
      var startDate = "";
      switch (_debtAgeFilters)
      {
        case BadDebtorsDebtAgeFilters.All:
          startDate = _agingDate.AddMonths(-6).sql();
          break;
        case BadDebtorsDebtAgeFilters.Current:
          startDate = _agingDate.AddMonths(-1).sql();
          break;
        case BadDebtorsDebtAgeFilters.First:
          startDate = _agingDate.AddMonths(-2).sql();
          break;
        case BadDebtorsDebtAgeFilters.Second:
          startDate = _agingDate.AddMonths(-3).sql();
          break;
        case BadDebtorsDebtAgeFilters.Third:
          startDate = _agingDate.AddMonths(-4).sql();
          break;
      }

      // NOTE: select statement has been revised to fill the following gaps,
      //  1. Empty Claims that come with Additional invoice lines but due to Unallocated Payment Error the transactions are still remaining as Debtors' balance. 
      //  2. changed the INNER JOIN to OUTER JOIN with linked table to show the debtors record where transaction is linked with Decline or Slip for trans type Negetive (N) or Payment (L). This is because if transaction is linked with Decline than it have no linking table record.   
      // Now Decline transaction is visible in both Debtor Summary & Details

      ("select dt.[transactID],dt.[type],dt.[linktype],dt.[fk_link_transactid],dt.[master],dt.[note],dt.[number],dt.[FK_PROVIDER_PROVIDERID],di.[fee],dt.[FK_REVENUE_REVENUEID],dt.[" + dateColumn + "], "
        + "di.[debtitemID], "
        + "morg.[masterID] as [OrgId], morg.[name] as [name],morg.[type] as [mastertype], "
        + "mpat.[masterid] as [PatId] ,mpat.[surname] as [surname],mpat.[firstnames] as [firstnames],mpat.[filenumber] as [filenumber], "
        + "mpat.[ahstd], mpat.[ahphone], mpat.[stdphone], mpat.[phone], mpat.[mobilestd], mpat.[mobile], mpat.[warning],ct.[creditemID], ct.[amount] "
        + "from u_transact dt "
		    + "left outer join u_creditem ct ON dt.transactID = ct.FK_TRANSACT_TRANSACTID "
        + "left outer join u_debtitem as di ON di.debtitemID = ct.FK_DEBTITEM_DEBTITEMID or di.FK_TRANSACT_TRANSACTID = dt.transactID "
        + "left outer join u_transact AS linked ON linked.transactID = dt.fk_link_transactid "
        + "left outer join u_translog ON (linked.hicolrefno = u_translog.vipclaim OR linked.hicolrefno = u_translog.hicclaim) "
        + "inner join u_master as morg ON (morg.masterID = dt.FK_MASTER_MASTERID) "
        + "left outer join u_master as mpat ON (mpat.masterID = (select TOP 1 FK_MASTER_MASTERID from u_transact where u_transact.transactID = linked.fk_link_transactid or  u_transact.transactID = di.FK_BATCHED_TRANSACTID or u_transact.transactID = linked.transactid)) "
        + itemCatJoin
        + "WHERE (dt.type = 'N' or dt.type = 'L') AND (dt.[" + dateColumn + "] <= " + endDate + ") AND (dt.[" + dateColumn + "] >= " + startDate + ") "
        + "AND dt.status = 0 "
        + "AND (u_translog.transno IS NULL OR u_translog.transno = '')"
        + "and (di.resub is null or (di.resub = 0) or (di.resub > 0 and not exists (select * from"
        + " u_transact t2 where t2.FK_LINK_TRANSACTID = di.FK_TRANSACT_TRANSACTID "
        + " and t2.type = 'V' and t2.status = 0)))"
        + "and (di.resub is null or (di.resub = 0) or (di.resub > 0 and not exists (select * from"
        + " u_transact t2 where t2.FK_LINK_TRANSACTID = di.FK_BATCHED_TRANSACTID "
        + " and t2.type = 'V' and t2.status = 0))) and (di.reversed is null or (di.reversed = 0))"
        + itemCatWhere).with("",
        r =>
        {
          // A null provider id formats as ",,", so such rows pass only if the list contains an
          // empty entry.
          if (_providersIDList != "")
          {
            int? pID = r.to<int?>("fk_provider_providerid");
            if (!_providersIDList.Contains("," + pID.ToString() + ","))
              return;
          }
          if (_revenuesIDList != "")
          {
            int? rID = r.to<int?>("fk_revenue_revenueid");
            if (!_revenuesIDList.Contains("," + rID.ToString() + ","))
              return;
          }

          int transactId = r.to<int>("transactid");

          int orgId = r.to<int>("OrgId");
          int patId = r.to<int>("PatId");
          string masterType = r.to<string>("mastertype");
          string orgName = r.to<string>("name");
          string patname = r.to<string>("surname") + ", " + r.to<string>("firstnames");
          string home = r.to<string>("ahstd") + " " + r.to<string>("ahphone");
          string work = r.to<string>("stdphone") + " " + r.to<string>("phone");
          string mobile = r.to<string>("mobilestd") + " " + r.to<string>("mobile");
          string warning = r.to<string>("warning");

          int? providerId = r.to<int?>("fk_provider_providerid");
          int? revenueId = r.to<int?>("fk_revenue_revenueid");

          DateTime date = r.to<DateTime>(dateFieldName);
          string type = r.to<string>("type");
          string linkType = r.to<string>("linktype");
          string parentType = r.to<string>("master");

          int transactionItemId = r.to<int>("debtitemid");
          decimal debit = r.to<decimal>("fee");

          string note = r.to<string>("note");
          string number = r.to<string>("number");

          int cID = r.to<int>("creditemid");
          decimal credit = r.to<decimal>("amount");

          // FilterBy.All leaves every row accepted. One and Current compare against the
          // organisation master, not the patient.
          var accept = true;
          if (_filterBy == BadDebtorsFilterBy.Patients)
          {
            if (masterType != "P")
              accept = false;
          }
          else if (_filterBy == BadDebtorsFilterBy.Organisations)
          {
            if (masterType != "O")
              accept = false;
          }
          else if (_filterBy == BadDebtorsFilterBy.One || _filterBy == BadDebtorsFilterBy.Current)
          {
            if (orgId != _selectedMaster)
              accept = false;
          }

          if (accept)
          {
            // N rows add the negated credit amount and L rows add the debt item fee; the WHERE
            // clause admits no other types.
            if (type == "N")
              AddDeclineBadDebtor(transactId, orgId, patId, masterType, orgName, patname, home, work, mobile, warning, providerId, revenueId,
                   type, linkType, parentType, date, transactionItemId, (-credit), note, number);
            else if (type == "L")
            {
              AddDeclineBadDebtor(transactId, orgId, patId, masterType, orgName, patname, home, work, mobile, warning, providerId, revenueId,
                     type, linkType, parentType, date, transactionItemId, debit, note, number);
            }
          }
        }
      );
    }
    private void AddDeclineBadDebtor(
        int transactId, int orgmasterId, int patmasterId, string masterType, string orgname, string patname, string home, string work, string mobile, string warning, int? providerId, int? revenueId,
        string type, string linkType, string parentType, DateTime date, int transactionItemId, decimal debit, string note, string number)
    {
      // Uses the organisation's master and name, or the patient's when the master type is P; for
      // example, patient 42 gives the key "42".
      string badDebtorKey = orgmasterId.ToString();
      string dName = orgname;

      if (masterType == "P")
      {
        badDebtorKey = patmasterId.ToString();
        dName = patname;
      }

      // Provider grouping appends provider and revenue ids, e.g. "42|7|3". A missing provider
      // gives "42||3".
      if (_groupBy == BadDebtorsGroupBy.Providers)
        badDebtorKey += "|" + providerId.ToString() + "|" + revenueId.ToString();

      if (_badDebtorDictionary.ContainsKey(badDebtorKey))
        _badDebtorDictionary[badDebtorKey].Add(date, debit, _overdueDate1.Ticks, _overdueDate2.Ticks, _overdueDate3.Ticks);
      else
      {
        BadDebtor badDebtor = new BadDebtor();
        badDebtor.MasterId = masterType == "P" ? patmasterId : orgmasterId;
        badDebtor.TransactId = transactId;
        // Provider and revenue lookups happen once, when the summary row is first created.
        if (_groupBy == BadDebtorsGroupBy.Providers)
        {
          if (providerId.HasValue)
            badDebtor.Provider = Providers.All.FindById(providerId);
          if (revenueId.HasValue)
            badDebtor.RevenueAccount = RevenueAccounts.All.FindById(revenueId);
        }
        badDebtor.Type = masterType;
        badDebtor.Name = dName;
        badDebtor.Details = "";
        badDebtor.PhoneHome = home;
        badDebtor.PhoneWork = work;
        badDebtor.PhoneMobile = mobile;
        badDebtor.Warning = warning;

        // Marks summary rows with a background color so that they stand apart from their detail
        // lines in Debtors and Audit views.
        if (_groupBy == BadDebtorsGroupBy.Debtors || _groupBy == BadDebtorsGroupBy.Audit)
          badDebtor.BackgroundColor = "#CCCCCC";

        badDebtor.Add(date, debit, _overdueDate1.Ticks, _overdueDate2.Ticks, _overdueDate3.Ticks);
        _badDebtors.Add(badDebtor);
        _badDebtorDictionary.Add(badDebtorKey, badDebtor);
      }

      // Every amount added to a summary row in these modes is also added to one detail row.
      if (_groupBy == BadDebtorsGroupBy.Debtors || _groupBy == BadDebtorsGroupBy.Audit)
      {
        string detail = "";
        home = "";
        work = "";

        // For organisations, a B parent gives the batch number or the note, and a D parent gives
        // the patient name and the date. Any other parent leaves both blank. Non-organisation rows
        // show only the date.
        if (masterType == "O")
        {
          if (parentType == "B")
          {
            detail = (string.IsNullOrEmpty(number)) ? note ?? "" : "Batch " + number;
          }
          else if (parentType == "D")
          {
            detail = patname;
            home = date.ToShortDateString();
          }
        }
        else
          home = date.ToShortDateString();

        // For example, type C, link B, parent D, transaction 100 and item 55 give "CB->D:100:55",
        // so each transaction item gets its own line.
        if (_groupBy == BadDebtorsGroupBy.Audit)
          work = type + linkType + "->" + parentType + ":" + transactId.ToString() + ":" + transactionItemId.ToString();

        // Detail keys always contain separators, while summary keys in these modes are bare ids,
        // so the two never collide in the dictionary.
        var detailKey = badDebtorKey + "|" + detail + "|" + home + "|" + work;
        if (_badDebtorDictionary.ContainsKey(detailKey))
          _badDebtorDictionary[detailKey].Add(date, debit, _overdueDate1.Ticks, _overdueDate2.Ticks, _overdueDate3.Ticks);
        else
        {
          BadDebtor badDebtor = new BadDebtor();
          badDebtor.MasterId = masterType == "P" ? patmasterId : orgmasterId;
          badDebtor.TransactId = transactId;
          badDebtor.Type = masterType;
          badDebtor.Name = dName;
          badDebtor.IsDetailLine = true;
          badDebtor.Details = detail;
          badDebtor.PhoneHome = home;
          badDebtor.PhoneWork = work;
          badDebtor.PhoneMobile = "";
          badDebtor.Warning = "";
          badDebtor.Add(date, debit, _overdueDate1.Ticks, _overdueDate2.Ticks, _overdueDate3.Ticks);
          _badDebtors.Add(badDebtor);
          _badDebtorDictionary.Add(detailKey, badDebtor);
        }
      }
    }
    /// <summary>
    /// Each result row is one debt item up to the end date, restricted to security-permitted
    /// providers. Rows are kept when their transaction has status 0, or when it is R/J with a
    /// linked P/S transaction. The invoice number comes through OUTER APPLY, so rows with no
    /// invoice stay in with a null number.
    /// </summary>
    private void LoadDebtors()
    {
      string dateFieldName = GetDateFilterColumn();
      string dateColumn = SqlName(dateFieldName);
      var endDate = GetEndDateForSql();
      // NOTE: select statement has been revised to fill the following gaps,
      //  1. Empty Claims that come with Additional invoice lines but due to Unallocated Payment Error the transactions are still remaining as Debtors' balance.
      // 
      // Now Empty claims without invoice lines would be visible in both Debtor Summary & Details
      // keep in mind: created is a DB reserved word so [created] is required
      ("select dt.[transactid], dt.[type], dt.[linktype], dt.[fk_link_transactid], dt.[master], dt.[note], inv.[number], dt.[fk_provider_providerid], "
       // surcharge is required for Ahp8 & 9 type transactions.  these are stored as negatives so no adjustment is required
       // yes, this is a fairly dodgy hack.
        + "case when dt.[type] not in ('I', 'Q') then di.[fee] when di.[subaccount] = 1 then di.[surcharge] + di.[subsidy] else di.[surcharge] end as [fee], dt.[fk_revenue_revenueid], dt.[" + dateColumn + "],"
        + " di.[debtitemid], m.[masterid], m.[type] as [mastertype], m.[surname], m.[firstnames], m.[name], m.[filenumber], m.[ahstd], m.[ahphone], m.[stdphone], m.[phone], m.[mobilestd], m.[mobile], m.[warning], "
        + "case when exists (select * from u_transact tv where (tv.[type] = 'V') and (tv.[fk_link_transactid] = dt.[transactid]) and (tv.[status] = 0) and (tv.[" + dateColumn + "] <= " + endDate + ") and (tv.[fk_provider_providerid] in (0" + _providerSecurityIDList + "0)) ) then 1 else 0 end as [hasreversals] "
        + "from u_debtitem as di "
        + "inner join u_transact as dt on (dt.[transactid] = di.[fk_transact_transactid]) "
        + "inner join u_master as m on (m.[masterid] = dt.[fk_master_masterid]) "
        + "OUTER APPLY(select * from[dbo].[GetInvoiceNo](dt.[transactid]))inv "
        + ItemCatJoin()
        + "where (dt.[" + dateColumn + "] <= " + endDate + ") and (dt.[fk_provider_providerid] in (0" + _providerSecurityIDList + "0)) and "
        + "((dt.[status] = 0) "
        + "or ((dt.[type] = 'R') and (dt.[linktype] = 'J') and exists (select * from u_transact tps where tps.[fk_link_transactid] = dt.[transactid] and tps.[type] = 'P' and tps.[linktype] = 'S')) "
        + ")"
        + GetWhereCondition()).with(
        "",
      r =>
      {
        // Provider, revenue and master filters are checked before any field is read.
        if (MatchesFilters(r))
        {
          int? providerId = r.to<int?>("fk_provider_providerid");
          int? revenueId = r.to<int?>("fk_revenue_revenueid");
          int transactId = r.to<int>("transactid");
          int masterId = r.to<int>("masterid");
          string masterType = r.to<string>("mastertype");
          // Organisations use their name; other masters show "surname, firstnames (filenumber)".
          string name = masterType == "O" ? r.to<string>("name") : r.to<string>("surname") + ", " + r.to<string>("firstnames") + " (" + r.to<string>("filenumber") + ")";
          string home = r.to<string>("ahstd") + " " + r.to<string>("ahphone");
          string work = r.to<string>("stdphone") + " " + r.to<string>("phone");
          string mobile = r.to<string>("mobilestd") + " " + r.to<string>("mobile");
          string warning = r.to<string>("warning");

          DateTime date = r.to<DateTime>(dateFieldName);
          string type = r.to<string>("type");
          string linkType = r.to<string>("linktype");
          string parentType = r.to<string>("master");

          int transactionItemId = r.to<int>("debtitemid");
          decimal debit = r.to<decimal>("fee");

          string note = r.to<string>("note");
          string number = r.to<string>("number");
          // Quote amounts, from type Q or type D under a Q master, count as zero unless a reversal
          // exists. The row is still added, so an all-zero row can appear and is dropped later by
          // RemoveZeroes.
          if (r.to<int>("hasreversals") != 1 && (type == "Q" || (type == "D" && parentType == "Q")))
            debit = 0.0M;

          AddBadDebtor(transactId, masterId, masterType, name, home, work, mobile, warning, providerId, revenueId,
                       type, linkType, parentType, date, transactionItemId, debit, note, number);
        }
      }
      );
    }

    /// <summary>
    /// Each result row is one credit item joined to its debt item, its credit transaction and its
    /// debt transaction. Filtering uses the credit transaction's date, status and provider. A P
    /// transaction is also kept when an R/J transaction links to it.
    /// </summary>
    private void LoadPayments()
    {
      string dateFieldName = GetDateFilterColumn();
      string dateColumn = SqlName(dateFieldName);
      // The only date column selected is the debt transaction's, so that date is the one read back
      // for ageing each row.
      var endDate = GetEndDateForSql();

      ("select ct.[transactid], ct.[fk_provider_providerid], ct.[fk_revenue_revenueid], dt.[" + dateColumn + "],dt.[note], inv.[number], dt.[type] as [dtype], dt.[linktype] as [dlinktype], dt.[master] as [dmaster], di.[subsidy], ci.[creditemid], ci.[amount], ct.[type], ct.[linktype], "
                        + "m.[masterid], m.[type] as [mastertype], m.[surname], m.[firstnames], m.[name], m.[filenumber], m.[ahstd], m.[ahphone], m.[stdphone], m.[phone], m.[mobilestd], m.[mobile], m.[warning], "
                        + "case when exists (select * from u_transact tv where (tv.[type] = 'V') and (tv.[fk_link_transactid] = dt.[transactid]) and (tv.[status] = 0) and (tv.[" + dateColumn + "] <= " + endDate + ") and (tv.[fk_provider_providerid] in (0" + _providerSecurityIDList + "0)) ) then 1 else 0 end as [hasreversals] "
                        + "from u_creditem as ci "
                        + "inner join [u_debtitem] as di on (di.[debtitemid] = ci.[fk_debtitem_debtitemid]) "
                        + "inner join u_transact as ct on (ct.[transactid] = ci.[fk_transact_transactid]) "
                        + "inner join u_transact as dt on (dt.[transactid] = di.[fk_transact_transactid]) "
                        + "inner join u_master as m on (m.[masterid] = dt.[fk_master_masterid]) "
                        + "OUTER APPLY(select * from[dbo].[GetInvoiceNo](dt.[transactid]))inv "
                        + ItemCatJoin()
                        + "where (ct.[" + dateColumn + "] <= " + endDate + ") and (ct.[fk_provider_providerid] in (0" + _providerSecurityIDList + "0)) and "
                        + "((ct.[status] = 0) "
                        + "or ((ct.[type] = 'P') and exists (select * from u_transact trj where trj.[fk_link_transactid] = ct.[transactid] and trj.[type] = 'R' and trj.[linktype] = 'J')) "
                        + ")"
                        + GetWhereCondition()).with(
      "",
      r =>
      {
        if (MatchesFilters(r))
        {
          int? providerId = r.to<int?>("fk_provider_providerid");
          int? revenueId = r.to<int?>("fk_revenue_revenueid");
          int transactId = r.to<int>("transactid");
          int masterId = r.to<int>("masterid");
          string masterType = r.to<string>("mastertype");
          string name = masterType == "O" ? r.to<string>("name") : r.to<string>("surname") + ", " + r.to<string>("firstnames") + " (" + r.to<string>("filenumber") + ")";
          string home = r.to<string>("ahstd") + " " + r.to<string>("ahphone");
          string work = r.to<string>("stdphone") + " " + r.to<string>("phone");
          string mobile = r.to<string>("mobilestd") + " " + r.to<string>("mobile");
          string warning = r.to<string>("warning");

          DateTime date = r.to<DateTime>(dateFieldName);
          string type = r.to<string>("type");
          string linkType = r.to<string>("linktype");
          // The parent type here is the debt transaction's type, which is used later for batch
          // detection and the audit text.
          string parentType = r.to<string>("dtype");

          int transactionItemId = r.to<int>("creditemid");
          decimal credit = r.to<decimal>("amount");

          string note = r.to<string>("note");
          string number = r.to<string>("number");
          bool hasReversal = r.to<int>("hasreversals") == 1;
          bool include = true;

          // Quote-linked credits are dropped only when the debt transaction has no reversal.
          if (!hasReversal)
          {
            var typ = type.toTransactionType();
            if (typ == TransactionType.Credit)
            {
              // string.Contains returns true for an empty string, so an empty linkType also counts
              // as a match here.
              if ("ABMOTWX".Contains(linkType) && LinkedtoQuote(r))
                include = false;
            }
            else if (typ == TransactionType.Payment || typ == TransactionType.Refund || typ == TransactionType.BatchOverpayment)
            {
              if (LinkedtoQuote(r))
                include = false;
            }
          }

          // The credit is negated, so it reduces the balance of the row it merges into.
          if (include)
            AddBadDebtor(transactId, masterId, masterType, name, home, work, mobile, warning, providerId, revenueId,
                         type, linkType, parentType, date, transactionItemId, (-credit), note, number);
        }
      }
      );
    }

    /// <summary>
    /// Reads the dmaster and dtype columns, which only the LoadPayments query provides; it is
    /// called only from that handler.
    /// </summary>
    bool LinkedtoQuote(IDataReader r)
    {
      return r.to<string>("dmaster").toTransactionType() == TransactionType.Quote ||
                r.to<string>("dtype").toTransactionType() == TransactionType.Quote;
    }

    /// <summary>
    /// Returns true for FilterBy.All. For One and Current it compares masterid, which
    /// GetWhereCondition also restricts in the SQL.
    /// </summary>
    private bool MatchesFilters(IDataReader r)
    {
      if (_providersIDList != "")
      {
        int? pID = r.to<int?>("fk_provider_providerid");
        // string.Format prints a null id as an empty string, giving ",,".
        if (!_providersIDList.Contains(string.Format(",{0},", pID)))
          return false;
      }

      if (_revenuesIDList != "")
      {
        int? rID = r.to<int?>("fk_revenue_revenueid");
        if (!_revenuesIDList.Contains(string.Format(",{0},", rID)))
          return false;
      }

      string masterType = r.to<string>("mastertype");
      switch (_filterBy)
      {
        case BadDebtorsFilterBy.Patients:
          return (masterType == "P");
        case BadDebtorsFilterBy.Organisations:
          return (masterType == "O");
        case BadDebtorsFilterBy.One:
        case BadDebtorsFilterBy.Current:
          return (r.to<int>("masterid") == _selectedMaster);
      }

      return true;
    }

    private void AddBadDebtor(
      int transactId, int masterId, string masterType, string name, string home, string work, string mobile, string warning, int? providerId, int? revenueId,
      string type, string linkType, string parentType, DateTime date, int transactionItemId, decimal debit, string note, string number)
    {
      // Keys use the master id alone, or "id|provider|revenue" under Providers grouping, e.g.
      // "42|7|3".
      string badDebtorKey = masterId.ToString();

      if (_groupBy == BadDebtorsGroupBy.Providers)
        badDebtorKey += "|" + providerId.ToString() + "|" + revenueId.ToString();

      if (_badDebtorDictionary.ContainsKey(badDebtorKey))
      {
        _badDebtorDictionary[badDebtorKey].Add(date, debit, _overdueDate1.Ticks, _overdueDate2.Ticks, _overdueDate3.Ticks);
      }
      else
      {
        BadDebtor badDebtor = new BadDebtor();
        badDebtor.MasterId = masterId;
        badDebtor.TransactId = transactId;
        if (_groupBy == BadDebtorsGroupBy.Providers)
        {
          if (providerId.HasValue)
            badDebtor.Provider = Providers.All.FindById(providerId);
          if (revenueId.HasValue)
            badDebtor.RevenueAccount = RevenueAccounts.All.FindById(revenueId);
        }
        badDebtor.Type = masterType;
        badDebtor.Name = name;
        badDebtor.Details = "";
        badDebtor.PhoneHome = home;
        badDebtor.PhoneWork = work;
        badDebtor.PhoneMobile = mobile;
        badDebtor.Warning = warning;

        if (_groupBy == BadDebtorsGroupBy.Debtors || _groupBy == BadDebtorsGroupBy.Audit)
          badDebtor.BackgroundColor = "#CCCCCC";

        badDebtor.Add(date, debit, _overdueDate1.Ticks, _overdueDate2.Ticks, _overdueDate3.Ticks);
        _badDebtors.Add(badDebtor);
        _badDebtorDictionary.Add(badDebtorKey, badDebtor);
      }

      // Detail lines reuse the home and work parameters to carry the date and the audit text,
      // which end up in PhoneHome and PhoneWork.
      if (_groupBy == BadDebtorsGroupBy.Debtors || _groupBy == BadDebtorsGroupBy.Audit)
      {
        string detail = "";
        home = "";
        work = "";

        if (masterType == "O")
        {
          // Batch-like rows show "Batch n" or the note. Other organisation rows show the note
          // without its "Transferred from " prefix, e.g. "Transferred from ledger" becomes
          // "ledger".
          if (type == "B" || type == "Y" || type == "E" || parentType == "B" || parentType == "E")
          {
            detail = (string.IsNullOrEmpty(number)) ? note ?? "" : "Batch " + number;
            // The yyyy/MM/dd format lets the string comparison on PhoneHome in DoSort order lines
            // by date.
            home = date.ToString("yyyy/MM/dd");
          }
          else
          {
            detail = (note ?? "").Replace("Transferred from ", "").Trim();
            home = date.ToString("yyyy/MM/dd");
          }
        }
        else
          home = date.ToString("yyyy/MM/dd");

        if (_groupBy == BadDebtorsGroupBy.Audit)
          work = type + linkType + "->" + parentType + ":" + transactId.ToString() + ":" + transactionItemId.ToString();

        // for Hospital Cover, providerId is added to the key to split the Debtors by their Provider code
        var detailKey = "";
        // When the country is AU, batch-like organisation rows also carry the provider id in the
        // key, so one batch splits into a line per provider.
        if (Statics.Property.Get("{CURRENTCOUNTRY}") == "AU" && masterType == "O" &&
             (type == "B" || type == "Y" || type == "E" || parentType == "B" || parentType == "E"))
          detailKey = masterId.ToString() + "|" + detail + " | " + home + " | " + providerId + "|" + work;
        else
          detailKey = masterId.ToString() + "|" + detail + " | " + home + "|" + work;

        if (_badDebtorDictionary.ContainsKey(detailKey))
          _badDebtorDictionary[detailKey].Add(date, debit, _overdueDate1.Ticks, _overdueDate2.Ticks, _overdueDate3.Ticks);
        else
        {
          BadDebtor badDebtor = new BadDebtor();
          badDebtor.MasterId = masterId;
          badDebtor.TransactId = transactId;
          badDebtor.Type = masterType;
          badDebtor.Name = name;
          badDebtor.IsDetailLine = true;
          badDebtor.Details = detail;
          badDebtor.PhoneHome = home;
          badDebtor.PhoneWork = work;
          badDebtor.PhoneMobile = "";
          badDebtor.Warning = "";
          badDebtor.Add(date, debit, _overdueDate1.Ticks, _overdueDate2.Ticks, _overdueDate3.Ticks);
          // These AU detail lines get their Provider only when the detail text contains "Batch".
          if (Statics.Property.Get("{CURRENTCOUNTRY}") == "AU" && providerId.HasValue && detail.IndexOf("Batch") > -1)
            badDebtor.Provider = Providers.All.FindById(providerId);
          _badDebtors.Add(badDebtor);
          _badDebtorDictionary.Add(detailKey, badDebtor);
        }
      }
    }

    /// <summary>
    /// In each row, a negative Third is offset against Second, then First, then Current. A negative
    /// Second is then offset against First and then Current, and a negative First against Current.
    /// Each step moves the same amount out of one bucket and into another, so the sum of the four
    /// is unchanged. Example: Third -50, Second 30, First 40 gives Second 0, Third -20, then First
    /// 20, Third 0.
    /// </summary>
    private void RemoveNegatives()
    {
      for (int i = _badDebtors.Count - 1; i >= 0; i--)
      {
        BadDebtor bd = _badDebtors[i];

        if ((bd.Third < 0) && (bd.Second > 0))
        {
          decimal remainder = Math.Min(bd.Second, -(bd.Third));
          bd.Second -= remainder;
          bd.Third += remainder;
        }
        if ((bd.Third < 0) && (bd.First > 0))
        {
          decimal remainder = Math.Min(bd.First, -(bd.Third));
          bd.First -= remainder;
          bd.Third += remainder;
        }
        if ((bd.Third < 0) && (bd.Current > 0))
        {
          decimal remainder = Math.Min(bd.Current, -(bd.Third));
          bd.Current -= remainder;
          bd.Third += remainder;
        }
        if ((bd.Second < 0) && (bd.First > 0))
        {
          decimal remainder = Math.Min(bd.First, -(bd.Second));
          bd.First -= remainder;
          bd.Second += remainder;
        }
        if ((bd.Second < 0) && (bd.Current > 0))
        {
          decimal remainder = Math.Min(bd.Current, -(bd.Second));
          bd.Current -= remainder;
          bd.Second += remainder;
        }
        if ((bd.First < 0) && (bd.Current > 0))
        {
          decimal remainder = Math.Min(bd.Current, -(bd.First));
          bd.Current -= remainder;
          bd.First += remainder;
        }
      }
    }

    /// <summary>
    /// Drops every row of any master whose rows sum to zero. Then it drops zero-total rows, and
    /// rows on the side excluded by RunUsing.
    /// </summary>
    private void RemoveZeroes()
    {
      Dictionary<int, decimal> masterTotals = new Dictionary<int, decimal>();

      // A master's sum includes all of its rows, summary and detail alike, and all of its
      // provider/revenue rows.
      for (int i = 0; i < _badDebtors.Count; i++)
      {
        BadDebtor bd = _badDebtors[i];
        if (masterTotals.ContainsKey(bd.MasterId))
          masterTotals[bd.MasterId] += bd.Total;
        else
          masterTotals.Add(bd.MasterId, bd.Total);
      }

      // Example: a summary row of 0 with detail rows of 40 and -40 sums to 0, so all three rows
      // go.
      foreach (KeyValuePair<int, decimal> kv in masterTotals)
      {
        if (kv.Value == 0)
        {
          for (int i = _badDebtors.Count - 1; i >= 0; i--)
          {
            BadDebtor bd = _badDebtors[i];
            if (bd.MasterId == kv.Key)
              _badDebtors.RemoveAt(i);
          }
        }
      }

      // The loop runs backwards so RemoveAt never shifts rows that are still to be visited. bd is
      // read before removal, and a zero total can't also be below or above zero, so no index is
      // removed twice.
      for (int i = _badDebtors.Count - 1; i >= 0; i--)
      {
        BadDebtor bd = _badDebtors[i];
        if (bd.Total == 0)
        {
          _badDebtors.RemoveAt(i);
        }

        // DebtorsOnly drops rows owing a negative total, and CreditorsOnly drops rows with a
        // positive total.
        if (_runUsing == BadDebtorsRunUsing.DebtorsOnly)
        {
          if (bd.Total < 0)
            _badDebtors.RemoveAt(i);
        }
        else if (_runUsing == BadDebtorsRunUsing.CreditorsOnly)
        {
          if (bd.Total > 0)
            _badDebtors.RemoveAt(i);
        }
      }
    }

    /// <summary>
    /// Except for All, every bucket other than the chosen one is cleared, and rows whose chosen
    /// bucket is then zero are removed. Example: with Second chosen, a row of Current 10 and Second
    /// 0 is cleared and dropped.
    /// </summary>
    private void ApplyDebtAgeFilters()
    {
      for (int i = _badDebtors.Count - 1; i >= 0; i--)
      {
        BadDebtor bd = _badDebtors[i];

        if (_debtAgeFilters != BadDebtorsDebtAgeFilters.All)
        {
          if (_debtAgeFilters != BadDebtorsDebtAgeFilters.Current)
            bd.Current = 0;
          if (_debtAgeFilters != BadDebtorsDebtAgeFilters.First)
            bd.First = 0;
          if (_debtAgeFilters != BadDebtorsDebtAgeFilters.Second)
            bd.Second = 0;
          if (_debtAgeFilters != BadDebtorsDebtAgeFilters.Third)
            bd.Third = 0;
        }

        if ((_debtAgeFilters == BadDebtorsDebtAgeFilters.Current && bd.Current == 0) ||
            (_debtAgeFilters == BadDebtorsDebtAgeFilters.First && bd.First == 0) ||
            (_debtAgeFilters == BadDebtorsDebtAgeFilters.Second && bd.Second == 0) ||
            (_debtAgeFilters == BadDebtorsDebtAgeFilters.Third && bd.Third == 0))
        {
          _badDebtors.RemoveAt(i);
        }
      }
    }

    /// <summary>
    /// Returns the same list object as BadDebtors.
    /// </summary>
    public List<BadDebtor> List
    {
      get { return _badDebtors; }
    }

    /// <summary>
    /// Do Sort
    /// </summary>
    public void DoSort()
    {
      _badDebtors.Sort((x, y) =>
      {
        // Master type is compared first. Because Descending negates the final result, the type
        // order is reversed as well.
        int compare = x.Type.CompareTo(y.Type);

        if (compare == 0)
        {
          // Options not listed, such as OwingBy, leave compare at 0, so the name and the later
          // tie-breakers decide. With an amount sort, a master's detail lines need not sit beside
          // its summary row.
          switch (_sort)
          {
            case BadDebtorsSortOption.Provider:
              string xp = "";
              if (x.Provider != null)
                xp = x.Provider.ToString();
              string yp = "";
              if (y.Provider != null)
                yp = y.Provider.ToString();
              compare = xp.CompareTo(yp);
              break;
            case BadDebtorsSortOption.RevenueAccount:
              string xr = "";
              if (x.RevenueAccount != null)
                xr = x.RevenueAccount.ToString();
              string yr = "";
              if (y.RevenueAccount != null)
                yr = y.RevenueAccount.ToString();
              compare = xr.CompareTo(yr);
              break;
            case BadDebtorsSortOption.Current:
              compare = x.Current.CompareTo(y.Current);
              break;
            case BadDebtorsSortOption.First:
              compare = x.First.CompareTo(y.First);
              break;
            case BadDebtorsSortOption.Second:
              compare = x.Second.CompareTo(y.Second);
              break;
            case BadDebtorsSortOption.Third:
              compare = x.Third.CompareTo(y.Third);
              break;
            case BadDebtorsSortOption.Total:
              compare = x.Total.CompareTo(y.Total);
              break;
            default:
              compare = 0;
              break;
          }

          // Ties are broken by name, then details, then summary before detail line, then home and
          // work text.
          if (compare == 0)
          {
            string xn = (x.Name ?? "");
            string yn = (y.Name ?? "");
            compare = xn.CompareTo(yn);
            if (compare == 0)
            {
              string xd = (x.Details ?? "");
              string yd = (y.Details ?? "");
              compare = xd.CompareTo(yd);
              if (compare == 0)
              {
                // False sorts before true, so when name and details are equal the summary row
                // comes before its detail lines.
                compare = x.IsDetailLine.CompareTo(y.IsDetailLine);
                if (compare == 0)
                {
                  string xph = (x.PhoneHome ?? "");
                  string yph = (y.PhoneHome ?? "");
                  compare = xph.CompareTo(yph);
                  if (compare == 0)
                  {
                    string xpw = (x.PhoneWork ?? "");
                    string ypw = (y.PhoneWork ?? "");
                    compare = x.PhoneWork.CompareTo(y.PhoneWork);
                  }
                }
              }
            }
          }
        }

        if (_sortDirection == BadDebtorsSortDirection.Descending)
        {
          compare = -compare;
        }

        return compare;
      });
    }

    /// <summary>
    /// Opens the selector with the current list and only security-permitted providers. On
    /// confirmation it replaces the list and marks a rerun.
    /// </summary>
    public void FilterProviders()
    {
      if (Statics.SelectDataItems.Show("Select Providers", "PROVIDERS",
        Providers.All.FilterForGroupSecurity(), _providersIDList, null))
      {
        _providersIDList = Statics.SelectDataItems.SelectedIDList();
        ParametersChanged();
      }
    }

    public void FilterRevenues()
    {
      if (Statics.SelectDataItems.Show("Select Revenue Accounts", "REVENUES",
        RevenueAccounts.All, _revenuesIDList, null))
      {
        _revenuesIDList = Statics.SelectDataItems.SelectedIDList();
        ParametersChanged();
      }
    }

    public void FilterCategories()
    {
      if (Statics.SelectDataItems.Show("Select Categories", "ITEMCATEGORIES",
        ChargeCategories.All, _categoriesIDList, null))
      {
        _categoriesIDList = Statics.SelectDataItems.SelectedIDList();
        ParametersChanged();
      }
    }

    /// <summary>
    /// Restores defaults like Initialise, with no master and empty filters. It leaves DateWhich,
    /// the match, range and item selection settings, ItemIsNot and the provider security list
    /// unchanged, and it allocates new list and dictionary objects.
    /// </summary>
    public void Reset()
    {
      _agingDate = DateTime.Today;
      _useSystemDate = true;
      _debtAgeFilters = BadDebtorsDebtAgeFilters.All;
      _runUsing = BadDebtorsRunUsing.DebtorsAndCreditors;
      _filterBy = BadDebtorsFilterBy.All;
      _groupBy = BadDebtorsGroupBy.Providers;
      _selectedMaster = -1;
      _sort = BadDebtorsSortOption.OwingBy;
      _sortDirection = BadDebtorsSortDirection.Ascending;
      _providersIDList = "";
      _revenuesIDList = "";
      _categoriesIDList = "";
      _badDebtors = new List<BadDebtor>();
      _badDebtorDictionary = new Dictionary<string, BadDebtor>();

      ParametersChanged();
    }


    /// <summary>
    /// DateWhich wins when it is not blank. Otherwise "created" is used when UseSystemDate is set,
    /// and "date" when it is not.
    /// </summary>
    string GetDateFilterColumn() => string.IsNullOrWhiteSpace(DateWhich) ? _useSystemDate ? "created" : "date" : DateWhich;
    /// <summary>
    /// The upper bound for every query is the day after the aging date, compared with &lt;=.
    /// </summary>
    private string GetEndDateForSql() => _agingDate.AddDays(1).sql();


    /// <summary>
    /// For category selection, joins each debt item code to the category of its newest item,
    /// ordered by start date and then item id with row 1 kept, so each code maps to exactly one
    /// category.
    /// </summary>
    private string ItemCatJoin()
    {
      if (_itemSelection == BadDebtorsItemSelection.Category && _categoriesIDList != "")
      {
        return @"
                    LEFT OUTER JOIN (
                    select
                      cat.[ITEMCATID],
	                  u_i.[code] c
	                  ,ROW_NUMBER() over(partition by u_i.[code] order by u_i.[startdate] DESC,u_i.[itemid] desc) [row]
                    from
                      dbo.u_item u_i
                      INNER join dbo.[u_itemcat] cat on cat.[ITEMCATID] = u_i.[FK_ITEMCAT_ITEMCATID]
                  ) [u_itemcat] on [u_itemcat].[c] = di.code and [u_itemcat].[row] = 1
                " + "\n";
      }
      return "";
    }

    /// <summary>
    /// Example: categories ",2,5," with ItemIsNot give " and ([u_itemcat].[ITEMCATID] not in
    /// (2,5))". It relies on ItemCatJoin adding the [u_itemcat] alias under the same condition.
    /// </summary>
    private string ItemCatWhere()
    {
      if (_itemSelection == BadDebtorsItemSelection.Category && _categoriesIDList != "")
        return " and ([u_itemcat].[ITEMCATID]" + (_itemIsNot ? " not" : "")
          + " in ("
          + SqlIdList(_categoriesIDList)
          + "))";

      return "";
    }

    /// <summary>
    /// Shared by LoadDebtors and LoadPayments, whose queries both alias the master table as m. The
    /// match and range filters replace the category clause, and the master clause is appended last.
    /// </summary>
    private string GetWhereCondition()
    {
      string itemCatWhere = ItemCatWhere();

      if (_itemSelection == BadDebtorsItemSelection.Match)
      {
        if (!string.IsNullOrEmpty(_matchCode))
        {
          string mcIn = "'" + string.Join("','", SqlText(_matchCode).Split(new char[] { ',' })) + "'";

          if (_itemIsNot)
            itemCatWhere = "and (("
              + "di.[code]" + " not like '" + SqlText(_matchCode).Replace("*", "%") + "')"
              + " and ("
              + "di.[code]" + " not in (" + mcIn + "))"
              + ")";
          else
            itemCatWhere = "and (("
              + "di.[code]" + " like '" + SqlText(_matchCode).Replace("*", "%") + "')"
              + " or ("
              + "di.[code]" + " in (" + mcIn + "))"
              + ")";
        }
      }
      else if (_itemSelection == BadDebtorsItemSelection.Range)
      {
        if (_itemIsNot)
          itemCatWhere = "and (('" + SqlText(_startCode) + "'" + " > " + "di.[code]" + ")"
              + " or ("
              + "di.[code]" + " > " + "'" + SqlText(_endCode) + "'))";
        else
          itemCatWhere = "and (('" + SqlText(_startCode) + "'" + " <= " + "di.[code]" + ")"
              + " and ("
              + "di.[code]" + " <= " + "'" + SqlText(_endCode) + "'))";
      }

      if (_filterBy == BadDebtorsFilterBy.One || _filterBy == BadDebtorsFilterBy.Current)
      {
        itemCatWhere += " AND (m.masterID = " + _selectedMaster + ")";
      }

      return itemCatWhere;
    }

  }
}
