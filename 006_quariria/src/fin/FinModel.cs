/*
 * Builds cached in-memory lists of finance reference data: charge items reduced to one entry per
 * code under different date rules, electronic batch settings, EFTPOS terminals, MBS value periods
 * and payment types. Each list class has a lazily created shared instance behind All. All loads it
 * on first read, reloads it in place when the base class reports it expired, and Refresh also
 * reloads it. The charge-item lists all read ChargeItems.All and collapse same-code rows by
 * comparing each candidate only with the last entry added. The other lists read table rows through
 * DatabaseExtensions and copy columns onto items found or added by id. DerivedItem maps three
 * charge codes to a tilde-separated list of other codes and a percentage.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using quariria.model;
using lanvevel;

namespace quariria.fin
{
    /// <summary>
    /// Both the static test and the constructor take UserCode when it is non-empty and Code
    /// otherwise, so IsDerivedItem is true exactly when the constructor fills in a non-empty List.
    /// </summary>
    public class DerivedItem
    {
        public string Code = "";
        public string List = "";
        /// <summary>
        /// The value 0.1 stays when the constructor gets null or a code other than the three
        /// handled below; in those cases List also stays empty.
        /// </summary>
        public decimal Percent = 0.1m;

        /// <summary>
        /// Example: UserCode "" with Code "99" tests "99" and returns true, while a non-empty
        /// UserCode such as "5" hides any Code and returns false.
        /// </summary>
        public static bool IsDerivedItem(ChargeItem chargeItem)
        {
            string code = chargeItem.UserCode != "" ? chargeItem.UserCode : chargeItem.Code;
            return (code == "99" || code == "112" || code == "31340");
        }

        public DerivedItem(ChargeItem? chargeItem)
        {
            // A null item leaves all three fields at their initial values: empty Code, empty List
            // and Percent 0.1.
            if(chargeItem == null)
            {
                // No charge item
                return;
            }

            Code = chargeItem.UserCode != "" ? chargeItem.UserCode : chargeItem.Code;

            // Example: Code "112" sets List to five tilde-separated codes and Percent to 0.5,
            // while an unhandled code such as "7" keeps Code "7" but leaves List empty and Percent
            // 0.1.
            if(Code == "99")
            {
                List = "104~105";
                Percent = 0.5m;
            }
            else if(Code == "112")
            {
                List = "110~116~119~132~133";
                Percent = 0.5m;
            }
            else if(Code == "31340")
            {
                // The second literal begins with its own '~', so the joined text has exactly one
                // separator where the two halves meet.
                List = "31000~31001~31002~31003~31004~31005" +
                       "~31356~31358~31359~31361~31363~31365~31367~31369~31371~31372~31373~31374~31375~31376";
                Percent = 0.75m;
            }
        }
    }

    /// <summary>
    /// A plain pair of a code and a date with no behaviour of its own.
    /// </summary>
    public class CodeDate
    {
        public string Code;
        public DateTime Date;
        public CodeDate(string code, DateTime date)
        {
            Code = code;
            Date = date;
        }
    }

    // One charge item per code - eliminates cross-referencing quickly.
    public class CodeGroupChargeItems : DataList
    {
        /// <summary>
        /// Shared instance behind All; it stays null until All is first read.
        /// </summary>
        private static CodeGroupChargeItems? _all;
        /// <summary>
        /// All returns the same instance on every read, and reloads happen in place, so a caller
        /// holding the reference sees the new contents after a reload.
        /// </summary>
        public static CodeGroupChargeItems All
        {
            get
            {
                if (_all is null)
                {
                    // The shared list is created with no owner, as are the lists returned by
                    // Filter.
                    _all = new CodeGroupChargeItems(null);
                    _all.Load();
                }
                else if (_all.Expired)
                {
                    // A reload re-runs Load on the existing object rather than replacing it.
                    _all.Load();
                }

                return _all;
            }
        }

        public CodeGroupChargeItems(DataItem? owner)
            : base(owner)
        {
        }

        /// <summary>
        /// Refresh runs the base refresh first and then rebuilds the contents from ChargeItems.All.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            Load();
        }

        /// <summary>
        /// Load rebuilds the list from ChargeItems.All, applying the skip tests below in order and
        /// then collapsing rows that share a code. LastLoaded is stamped first, and DoBeginUpdate
        /// and DoEndUpdate bracket the clear and refill. Rows are written straight into List and
        /// IdHash rather than through Add.
        /// </summary>
        public void Load()
        {
            LastLoaded = DateTime.Now;
            DoBeginUpdate();
            Clear();

            foreach (ChargeItem l in ChargeItems.All)
            {
                // Items with Status above 1 are dropped here, so the Status filter later only ever
                // sees values of 1 or less in this list.
                if (l.Status > 1)
                {
                    continue;
                }
                // Only the three listed item types pass; every other type is skipped before any
                // code test.
                if (l.Type != (int)ItemType.Item
                    && l.Type != (int)ItemType.AdditionalCharge
                    && l.Type != (int)ItemType.DispensedProducts)
                {
                    // just billable items
                    continue;
                }
                if(!string.IsNullOrEmpty(l.CodeGroup))
                {
                    // ignore those with code groups
                    continue;
                }
                // The five bracketed markers are removed and the rest trimmed, so a code made only
                // of markers and spaces, such as " (AC) ", comes out empty and the row is skipped.
                if (l.Code.Replace("(AC)", "").Replace("(MA)", "").Replace("(PS)", "").Replace("(DR)", "").Replace("(CB)", "").Trim() == "")
                {
                    // Ignore section separators
                    continue;
                }
                // The test uses DateTime.Now, so which items pass depends on the moment Load runs.
                if (! l.HadStartedBy(DateTime.Now))
                {
                    continue;
                }

                // Take the last / most recent by code
                if (Count > 0)
                {
                    // Only the most recently added entry is compared. Same-code rows therefore
                    // collapse only when ChargeItems.All yields them one after another, and a
                    // same-code row arriving after a different code becomes a separate entry.
                    ChargeItem last = (ChargeItem)List[Count-1];
                    if(last.Code == l.Code)
                    {
                        // An undated kept row always gives way to the next same-code row. A dated
                        // row gives way only to one with a strictly later StartDate, and an
                        // undated newcomer never replaces a dated row. Examples: [none, X] keeps
                        // X, [X, none] keeps X, [X, later Y] keeps Y, and [X, X] keeps the first.
                        if(!last.StartDate.HasValue)
                        {
                            // The replacement goes into both List and IdHash, so IdHash holds the
                            // Id of the row now in the list.
                            List.RemoveAt(List.Count - 1);
                            IdHash.Remove(last.Id);
                            List.Add(l);
                            IdHash.Add(l.Id, l);
                        }
                        else if(l.StartDate is not null)
                        {
                            if(l.StartDate.Value.Ticks > last.StartDate.Value.Ticks)
                            {
                                List.RemoveAt(List.Count - 1);
                                IdHash.Remove(last.Id);
                                List.Add(l);
                                IdHash.Add(l.Id, l);
                            }
                        }
                    }
                    else
                    {
                        // A new code starts a new entry, which then becomes the row that following
                        // candidates are compared with.
                        List.Add(l);
                        IdHash.Add(l.Id, l);
                    }
                }
                else
                {
                    List.Add(l);
                    IdHash.Add(l.Id, l);
                }
            }

            DoEndUpdate();
        }

        /// <summary>
        /// Typed wrapper over the base lookup by Id, returning the result as a ChargeItem.
        /// </summary>
        public ChargeItem? FindById(int? id)
        {
            return FindById<ChargeItem>(id);
        }

        /// <summary>
        /// The type name comes before the colon and its allowed values follow, separated by commas
        /// and ended by a semicolon; Filter accepts exactly these two values for Status.
        /// </summary>
        public override string AvailableFilterTypes()
        {
            return "Status:Active,Inactive;";
        }

        /// <summary>
        /// The text filter types offered; each one has its own branch in Filter.
        /// </summary>
        public override string AvailableTextFilterTypes()
        {
            return "Code,Name";
        }

        /// <summary>
        /// Filter returns a new ownerless list holding the matching items and leaves this list
        /// unchanged. Matches are written straight into the result's List and IdHash, and Load is
        /// never run on the result. An unknown type, or a Status match other than Active or
        /// Inactive, gives an empty list. The regex is built even for Status and Name, which do not
        /// use it.
        /// </summary>
        public override DataList Filter(string type, string match)
        {
            Regex matchRegex = MatchesRegex(match);
            CodeGroupChargeItems l = new CodeGroupChargeItems(null);
            foreach (ChargeItem i in List)
            {
                bool inRange = false;
                if (type == "Status")
                {
                    if (match == "Active")
                    {
                        // Active means Status exactly 0; Inactive is any other value.
                        inRange = i.Status == 0;
                    }
                    else if (match == "Inactive")
                    {
                        inRange = i.Status != 0;
                    }
                }
                else if (type == "Code")
                {
                    // Code matching uses the regex that MatchesRegex builds from match, so match
                    // follows that method's pattern rules rather than being plain text.
                    inRange = matchRegex.IsMatch(i.Code);
                }
                else if (type == "Name")
                {
                    // Name matching is a case-insensitive substring test done by upper-casing both
                    // sides, so an empty match keeps every item.
                    inRange = i.Name.ToUpper().Contains(match.ToUpper());
                }
                if (inRange)
                {
                    l.List.Add(i);
                    l.IdHash.Add(i.Id, i);
                }
            }

            return l;
        }

        public override string[] ColumnNames(int columnMode)
        {
            // This array and the one in ColumnWidths are parallel, with each name paired to the
            // width at the same index; columnMode is ignored.
            string[] returnValue = { "Code", "Name" };
            return returnValue;
        }

        public override int[] ColumnWidths(int columnMode)
        {
            int[] returnValue = { 200, 500 };
            return returnValue;
        }
    }

    // Fee guide as of consultation date.
    public class ConsultationDateChargeItems : DataList
    {
        /// <summary>
        /// Shared instance; the ActiveDate setter also creates it if the date is set before All is
        /// ever read.
        /// </summary>
        private static ConsultationDateChargeItems? _all;
        /// <summary>
        /// Initialised once, when the type is first used. Until it is set, it holds that moment and
        /// not the current time of each later load.
        /// </summary>
        private static DateTime _activeDate = DateTime.Now;
        /// <summary>
        /// The setter stores the new date before reloading, because the parameterless Load reads
        /// ActiveDate. Assigning the current value does nothing. A change reloads the one shared
        /// instance in place, so it affects every holder of All.
        /// </summary>
        public static DateTime ActiveDate
        {
            get
            {
                return _activeDate;
            }
            set
            {
                if (value != _activeDate)
                {
                    _activeDate = value;
                    if (_all is null)
                    {
                        _all = new ConsultationDateChargeItems(null);
                    }
                    _all.Load();
                }
            }
        }

        public static ConsultationDateChargeItems All
        {
            get
            {
                if (_all is null)
                {
                    _all = new ConsultationDateChargeItems(null);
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
        /// Builds a separate list, never the shared one, that tests HadStartedOnOrBefore instead of
        /// HadStartedBy; a null date means now. Each call loads afresh from ChargeItems.All.
        /// </summary>
        internal static ConsultationDateChargeItems AllStartedBy(DateTime? startedBy = null)
        {
            ConsultationDateChargeItems l = new ConsultationDateChargeItems(null);
            l.Load(startedBy.HasValue ? startedBy.Value : DateTime.Now);
            return l;
        }

        /// <summary>
        /// Builds a separate list holding the items whose Code is one of derivedItems. No
        /// start-date test is applied, so among consecutive same-code rows the one with the latest
        /// StartDate is kept, whatever that date is.
        /// </summary>
        public static ConsultationDateChargeItems AllDerived(string[] derivedItems)
        {
            ConsultationDateChargeItems l = new ConsultationDateChargeItems(null);
            l.Load(derivedItems);
            return l;
        }

        /// <summary>
        /// The constructor is private, so instances come only from All, AllStartedBy and
        /// AllDerived.
        /// </summary>
        private ConsultationDateChargeItems(DataItem? owner)
            : base(owner)
        {
        }

        public override void Refresh()
        {
            base.Refresh();
            Load();
        }

        /// <summary>
        /// Keeps items whose type passes ValidType and that had started by ActiveDate. Unlike
        /// CodeGroupChargeItems, there is no status, code-group or separator test.
        /// </summary>
        public void Load()
        {
            InitialiseList();

            foreach (ChargeItem l in ChargeItems.All)
            {
                if (ValidType(l))
                {
                    if (l.HadStartedBy(ActiveDate))
                    {
                        AddToList(l);
                    }
                }
            }

            DoEndUpdate();
        }

        /// <summary>
        /// Same flow as Load but tests HadStartedOnOrBefore against the given date. The shared
        /// instance changes only if this is called on it.
        /// </summary>
        public void Load(DateTime startedBy)
        {
            InitialiseList();

            foreach (ChargeItem l in ChargeItems.All)
            {
                if (ValidType(l))
                {
                    if (l.HadStartedOnOrBefore(startedBy))
                    {
                        AddToList(l);
                    }
                }
            }

            DoEndUpdate();
        }

        /// <summary>
        /// Matches on Code only, never UserCode, using the array's default case-sensitive string
        /// equality; an empty array yields an empty list.
        /// </summary>
        public void Load(string[] derivedItem)
        {
            InitialiseList();

            foreach (ChargeItem l in ChargeItems.All)
            {
                if (ValidType(l))
                {
                    if (derivedItem.Contains(l.Code))
                    {
                        AddToList(l);
                    }
                }
            }

            DoEndUpdate();
        }

        /// <summary>
        /// Shared prologue of the three Load overloads. It stamps LastLoaded, opens the update that
        /// each overload closes with DoEndUpdate, and empties the list, so every use must be paired
        /// with DoEndUpdate.
        /// </summary>
        private void InitialiseList()
        {
            LastLoaded = DateTime.Now;
            DoBeginUpdate();
            Clear();
        }

        /// <summary>
        /// TypeFilter is read from the shared ChargeItems.All, so changing that filter changes what
        /// the next load of any of these lists includes.
        /// </summary>
        private bool ValidType(ChargeItem chargeItem)
        {
            // A type passes when it equals the filter's numeric value, when the filter is All, or
            // when the filter is Chargeable and the type's decimal text occurs inside the fixed
            // digit string. The last check is a substring test on text, not a comparison against
            // separate numbers.
            bool validType = chargeItem.Type == (int)ChargeItems.All.TypeFilter
                            || ChargeItems.All.TypeFilter == ItemTypeFilter.All
                            || (ChargeItems.All.TypeFilter == ItemTypeFilter.Chargeable && "145691011".Contains(chargeItem.Type.ToString()));
            return validType;
        }

        /// <summary>
        /// Applies the same one-entry-per-code rule as CodeGroupChargeItems.Load. Only the last
        /// entry is compared, an undated kept row always gives way, and a dated one gives way only
        /// to a strictly later StartDate, so same-code rows must arrive consecutively to collapse.
        /// </summary>
        private void AddToList(ChargeItem chargeItem)
        {
            if (Count > 0)
            {
                ChargeItem last = (ChargeItem)List[Count - 1];
                if (last.Code == chargeItem.Code)
                {
                    if (!last.StartDate.HasValue)
                    {
                        List.RemoveAt(List.Count - 1);
                        IdHash.Remove(last.Id);
                        List.Add(chargeItem);
                        IdHash.Add(chargeItem.Id, chargeItem);
                    }
                    else if (chargeItem.StartDate is not null)
                    {
                        if (chargeItem.StartDate.Value.Ticks > last.StartDate.Value.Ticks)
                        {
                            List.RemoveAt(List.Count - 1);
                            IdHash.Remove(last.Id);
                            List.Add(chargeItem);
                            IdHash.Add(chargeItem.Id, chargeItem);
                        }
                    }
                }
                else
                {
                    List.Add(chargeItem);
                    IdHash.Add(chargeItem.Id, chargeItem);
                }
            }
            else
            {
                List.Add(chargeItem);
                IdHash.Add(chargeItem.Id, chargeItem);
            }
        }

        public ChargeItem? FindById(int? id)
        {
            return FindById<ChargeItem>(id);
        }

        public override string AvailableFilterTypes()
        {
            return "Status:Active,Inactive;";
        }

        public override string AvailableTextFilterTypes()
        {
            return "Code,Name";
        }

        /// <summary>
        /// Uses the same matching rules as the other filters here, but collects results into a new
        /// ownerless CurrentChargeItems rather than this class.
        /// </summary>
        public override DataList Filter(string type, string match)
        {
            Regex matchRegex = MatchesRegex(match);
            CurrentChargeItems l = new CurrentChargeItems(null);
            foreach (ChargeItem i in List)
            {
                bool inRange = false;
                if (type == "Status")
                {
                    if (match == "Active")
                    {
                        inRange = i.Status == 0;
                    }
                    else if (match == "Inactive")
                    {
                        inRange = i.Status != 0;
                    }
                }
                else if (type == "Code")
                {
                    inRange = matchRegex.IsMatch(i.Code);
                }
                else if (type == "Name")
                {
                    inRange = i.Name.ToUpper().Contains(match.ToUpper());
                }
                if (inRange)
                {
                    l.List.Add(i);
                    l.IdHash.Add(i.Id, i);
                }
            }

            return l;
        }

        public override string[] ColumnNames(int columnMode)
        {
            string[] returnValue = { "Code", "Name" };
            return returnValue;
        }

        public override int[] ColumnWidths(int columnMode)
        {
            int[] returnValue = { 200, 500 };
            return returnValue;
        }
    }

    // With just the latest date prices.
    public class CurrentChargeItems : DataList
    {
        /// <summary>
        /// Shared instance behind All, created and reloaded on the same pattern as the other lists.
        /// </summary>
        private static CurrentChargeItems? _all;
        public static CurrentChargeItems All
        {
            get
            {
                if (_all is null)
                {
                    _all = new CurrentChargeItems(null);
                    _all.Load();
                }
                else if (_all.Expired)
                {
                    _all.Load();
                }

                return _all;
            }
        }

        public CurrentChargeItems(DataItem? owner)
            : base(owner)
        {
        }

        public override void Refresh()
        {
            base.Refresh();
            Load();
        }

        /// <summary>
        /// Keeps every item from ChargeItems.All that had started by now, with no type, status or
        /// code-group test. Consecutive same-code rows collapse to the latest StartDate. Example:
        /// rows for one code dated A, then a later B, then undated: B replaces A, and the undated
        /// row does not replace B.
        /// </summary>
        public void Load()
        {
            LastLoaded = DateTime.Now;
            DoBeginUpdate();
            Clear();

            foreach (ChargeItem l in ChargeItems.All)
            {
                if (l.HadStartedBy(DateTime.Now))
                {
                    if (Count > 0)
                    {
                        ChargeItem last = (ChargeItem)List[Count - 1];
                        if (last.Code == l.Code)
                        {
                            if (!last.StartDate.HasValue)
                            {
                                List.RemoveAt(List.Count - 1);
                                IdHash.Remove(last.Id);
                                List.Add(l);
                                IdHash.Add(l.Id, l);
                            }
                            else if (l.StartDate is not null)
                            {
                                if (l.StartDate.Value.Ticks > last.StartDate.Value.Ticks)
                                {
                                    List.RemoveAt(List.Count - 1);
                                    IdHash.Remove(last.Id);
                                    List.Add(l);
                                    IdHash.Add(l.Id, l);
                                }
                            }
                        }
                        else
                        {
                            List.Add(l);
                            IdHash.Add(l.Id, l);
                        }
                    }
                    else
                    {
                        List.Add(l);
                        IdHash.Add(l.Id, l);
                    }
                }
            }

            DoEndUpdate();
        }

        public ChargeItem? FindById(int? id)
        {
            return FindById<ChargeItem>(id);
        }

        public override string AvailableFilterTypes()
        {
            return "Status:Active,Inactive;";
        }

        public override string AvailableTextFilterTypes()
        {
            return "Code,Name";
        }

        /// <summary>
        /// Because Load here does not drop statuses above 1, Inactive can return items with any
        /// nonzero Status.
        /// </summary>
        public override DataList Filter(string type, string match)
        {
            Regex matchRegex = MatchesRegex(match);
            CurrentChargeItems l = new CurrentChargeItems(null);
            foreach (ChargeItem i in List)
            {
                bool inRange = false;
                if (type == "Status")
                {
                    if (match == "Active")
                    {
                        inRange = i.Status == 0;
                    }
                    else if (match == "Inactive")
                    {
                        inRange = i.Status != 0;
                    }
                }
                else if (type == "Code")
                {
                    inRange = matchRegex.IsMatch(i.Code);
                }
                else if (type == "Name")
                {
                    inRange = i.Name.ToUpper().Contains(match.ToUpper());
                }
                if (inRange)
                {
                    l.List.Add(i);
                    l.IdHash.Add(i.Id, i);
                }
            }

            return l;
        }

        public override string[] ColumnNames(int columnMode)
        {
            string[] returnValue = { "Code", "Name" };
            return returnValue;
        }

        public override int[] ColumnWidths(int columnMode)
        {
            int[] returnValue = { 200, 500 };
            return returnValue;
        }
    }

    /// <summary>
    /// Batch settings read from r_ebatch, reloaded through All or Refresh like the other lists.
    /// </summary>
    public class EBatches : DataList
    {
        private static EBatches? _all;
        public static EBatches All
        {
            get
            {
                if (_all is null)
                {
                    _all = new EBatches(null);
                    _all.Load();
                }
                else if (_all.Expired)
                {
                    _all.Load();
                }

                return _all;
            }
        }

        public EBatches(DataItem? owner)
            : base(owner)
        {
        }

        public override void Refresh()
        {
            base.Refresh();
            Load();
        }

        /// <summary>
        /// Only r_ebatch rows with role 'fin' are read, and only for countries whose abbreviation
        /// belongs to a country id referenced in u_aoption. After reading, the base Sort sets the
        /// final order.
        /// </summary>
        public void Load()
        {
            LastLoaded = DateTime.Now;
            DoBeginUpdate();
            Clear();

            DatabaseExtensions.@with("select * from dbo.r_ebatch where [role] = 'fin' and [country] in (select [abbrev] from u_country where [countryid] in (select [fk_country_countryid] from u_aoption))",
                "",
                (IDataReader r) =>
                {
                    // Each row is looked up by id first, so a repeated id updates one item instead
                    // of adding a second.
                    EBatch? l = FindById(DatabaseExtensions.to<int>("ebatchid", r));
                    if (l is null)
                    {
                        // A null name becomes an empty string. Dirty is cleared right after Add
                        // and again after all fields are copied, so a freshly loaded batch is left
                        // not dirty.
                        l = Add(DatabaseExtensions.to<int>("ebatchid", r), DatabaseExtensions.to<string>("name", r) ?? "");
                        l.Dirty = false;
                    }

                    // Only a stored value of 1 counts as electronic; any other value gives false.
                    l.Electronic = DatabaseExtensions.to<short>("electronic", r) == 1;
                    // Null text columns become empty strings, so after a load none of these
                    // properties is null.
                    l.FRXPreview = DatabaseExtensions.to<string>("frxpreview", r) ?? "";
                    l.FRXPrint = DatabaseExtensions.to<string>("frxprint", r) ?? "";
                    l.GridPreview = DatabaseExtensions.to<string>("gridprevw", r) ?? "";
                    l.GridReview = DatabaseExtensions.to<string>("gridreview", r) ?? "";
                    l.Country = DatabaseExtensions.to<string>("country", r) ?? "";
                    l.Flavour = DatabaseExtensions.to<string>("flavour", r) ?? "";
                    l.Dirty = false;
                }
            );

            Sort();
            DoEndUpdate();
        }

        /// <summary>
        /// Typed wrapper over the base Add, creating an EBatch with the given id and name.
        /// </summary>
        public EBatch Add(int? id, string name)
        {
            return Add<EBatch>(id, name);
        }

        public EBatch? FindById(int? id)
        {
            return FindById<EBatch>(id);
        }
    }

    /// <summary>
    /// Each setter ignores a value equal to the current one and otherwise just stores it, with no
    /// other side effect shown here.
    /// </summary>
    public class EBatch: DataItem
    {
        protected bool _electronic = false;
        /// <summary>
        /// These string fields start null and become non-null only once assigned, as EBatches.Load
        /// does.
        /// </summary>
        protected string _frxPreview;
        protected string _frxPrint;
        protected string _gridPreview;
        protected string _gridReview;
        protected string _country;
        protected string _flavour;

        public bool Electronic
        {
            get
            {
                return _electronic;
            }

            set
            {
                if (value == _electronic)
                {
                    return;
                }

                _electronic = value;
            }
        }

        public string FRXPreview
        {
            get
            {
                return _frxPreview;
            }

            set
            {
                if (value == _frxPreview)
                {
                    return;
                }

                _frxPreview = value;
            }
        }

        public string FRXPrint
        {
            get
            {
                return _frxPrint;
            }

            set
            {
                if (value == _frxPrint)
                {
                    return;
                }

                _frxPrint = value;
            }
        }

        public string GridPreview
        {
            get
            {
                return _gridPreview;
            }

            set
            {
                if (value == _gridPreview)
                {
                    return;
                }

                _gridPreview = value;
            }
        }

        public string GridReview
        {
            get
            {
                return _gridReview;
            }

            set
            {
                if (value == _gridReview)
                {
                    return;
                }

                _gridReview = value;
            }
        }

        public string Country
        {
            get
            {
                return _country;
            }

            set
            {
                if (value == _country)
                {
                    return;
                }

                _country = value;
            }
        }

        public string Flavour
        {
            get
            {
                return _flavour;
            }

            set
            {
                if (value == _flavour)
                {
                    return;
                }

                _flavour = value;
            }
        }

        public EBatch()
        {
        }
    }

    public class EftposTerminals : DataList
    {
        private static EftposTerminals? _all;
        public static EftposTerminals All
        {
            get
            {
                if (_all is null)
                {
                    _all = new EftposTerminals(null);
                    _all.Load();
                }
                else if (_all.Expired)
                {
                    _all.Load();
                }

                return _all;
            }
        }

        public EftposTerminals(DataItem? owner) : base(owner)
        {
        }

        public override void Refresh()
        {
            base.Refresh();
            Load();
        }

        /// <summary>
        /// Clear is not called here, so terminals already in the list stay, and rows are matched to
        /// them by id. A matched terminal only gets its trimmed name refreshed.
        /// </summary>
        public void Load()
        {
            LastLoaded = DateTime.Now;
            DoBeginUpdate();

            DatabaseExtensions.@with(@"
	            select
                    [name],
		            [created],
		            [updated],
		            [modifier],
		            [status],
		            [creator],
		            [eftposterminalid] 
	            from
                    dbo.u_eftposterminal
            ",
                "",
                (IDataReader r) =>
                {
                    // The id is read as int?, so a null id column reaches FindById and Add as null
                    // rather than as a default number.
                    EftposTerminal? terminal = FindById(DatabaseExtensions.to<int?>("eftposterminalid", r));

                    if (terminal == null)
                    {
                        terminal = Add(DatabaseExtensions.to<int?>("eftposterminalid", r), (DatabaseExtensions.to<string>("name", r)??"").Trim());
                    }

                    // The name is set again so an existing terminal picks up a renamed row; for a
                    // new terminal this repeats the value already given to Add.
                    terminal.Name = (DatabaseExtensions.to<string>("name", r) ?? "").Trim();
                    terminal.Dirty = false;
                }
            );
            Sort();
            // The first item is selected after every load, including reloads triggered through
            // All.
            SelectedIndex = 0;
            DoEndUpdate();
        }

        public EftposTerminal Add(int? id, string name)
        {
            EftposTerminal e = Add<EftposTerminal>(id, name);
            return e;
        }

        public EftposTerminal? FindById(int? id)
        {
            return FindById<EftposTerminal>(id);
        }
    }

    /// <summary>
    /// Adds nothing to DataItem; a terminal's name is kept in the inherited Name.
    /// </summary>
    public class EftposTerminal : DataItem
    {
        public EftposTerminal()
        {
        }
    }

    public class MBSValues : DataList
    {
        private static MBSValues? _all;
        public static MBSValues All
        {
            get
            {
                if (_all is null)
                {
                    _all = new MBSValues(null);
                    _all.Load();
                }
                else if (_all.Expired)
                {
                    _all.Load();
                }

                return _all;
            }
        }

        public MBSValues(DataItem? owner)
            : base(owner)
        {
        }

        public override void Refresh()
        {
            base.Refresh();
            Load();
        }

        /// <summary>
        /// Clear is not called: existing entries are matched by mbsvalueid and overwritten field by
        /// field. The query orders rows by startdate, but the base Sort runs afterwards and sets
        /// the order that FindByDate walks.
        /// </summary>
        public void Load()
        {
            LastLoaded = DateTime.Now;
            DoBeginUpdate();

            DatabaseExtensions.@with(@"SELECT * FROM dbo.c_mbsvalue ORDER BY dbo.c_mbsvalue.startdate",
                "",
                (IDataReader r) =>
                {
                    MBSValue? mbsvalue = FindById(DatabaseExtensions.to<int>("mbsvalueid", r));

                    if (mbsvalue is null)
                    {
                        // Values are added with an empty name; ShortCode and the dates identify
                        // them rather than Name.
                        mbsvalue = Add(DatabaseExtensions.to<int>("mbsvalueid", r), "");
                        mbsvalue.Dirty = false;
                    }

                    // Null text columns become empty strings. Dates stay nullable, and the numeric
                    // columns are read as plain decimal and int.
                    mbsvalue.ShortCode = DatabaseExtensions.to<string>("shortcode", r) ?? "";
                    mbsvalue.StartDate = DatabaseExtensions.to<DateTime?>("startdate", r);
                    mbsvalue.EndDate = DatabaseExtensions.to<DateTime?>("enddate", r);
                    mbsvalue.MaxGap = DatabaseExtensions.to<decimal>("maxgap", r);
                    mbsvalue.AssistanceLimit = DatabaseExtensions.to<decimal>("asslimit", r);
                    mbsvalue.PathMin = DatabaseExtensions.to<int>("pathmin", r);
                    mbsvalue.PathMax = DatabaseExtensions.to<int>("pathmax", r);
                    mbsvalue.DiagMin = DatabaseExtensions.to<int>("diagmin", r);
                    mbsvalue.DiagMax = DatabaseExtensions.to<int>("diagmax", r);
                    mbsvalue.DiagMin2 = DatabaseExtensions.to<int>("diagmin2", r);
                    mbsvalue.DiagMax2 = DatabaseExtensions.to<int>("diagmax2", r);
                    mbsvalue.DVACharacterCodes = DatabaseExtensions.to<string>("dvacharcod", r) ?? "";
                    mbsvalue.FullySubsidisedCodes = DatabaseExtensions.to<string>("fullsub", r) ?? "";
                    mbsvalue.Item51315Codes = DatabaseExtensions.to<string>("itm51315", r) ?? "";
                    mbsvalue.Service51315Codes = DatabaseExtensions.to<string>("srv51315", r) ?? "";
                    mbsvalue.PlainEchoItems = DatabaseExtensions.to<string>("plainechoitems", r) ?? "";
                    mbsvalue.StressEchoItems = DatabaseExtensions.to<string>("stressEchoItems", r) ?? "";
                    mbsvalue.Dirty = false;
                }
            );

            Sort();
            DoEndUpdate();
        }

        public MBSValue Add(int? id, string name)
        {
            return Add<MBSValue>(id, name);
        }

        public MBSValue FindById(int? id)
        {
            return FindById<MBSValue>(id);
        }

        /// <summary>
        /// Walks the list in its current order and returns the first entry whose period covers
        /// date: StartDate on or before date, and EndDate absent or strictly after it. Entries
        /// without a StartDate never match, and no match returns null. Example: a period starting
        /// on day D and ending on day E matches D and the day before E, but not E itself.
        /// </summary>
        public MBSValue? FindByDate(DateTime date)
        {
            MBSValue? value = null;

            foreach (MBSValue l in _list)
            {
                if (l.StartDate.HasValue)
                {
                    if (l.StartDate.Value.Ticks <= date.Ticks)
                    {
                        if (!l.EndDate.HasValue)
                        {
                            // No end date (yet) so current
                            value = l;
                            // An open-ended entry is taken at once, so it wins over any later
                            // entry in the list that also covers the date.
                            break;
                        }
                        else if (l.EndDate.Value.Ticks > date.Ticks)
                        {
                            // Ends after date
                            value = l;
                            break;
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Creates a value with the field defaults (zero limits, empty ShortCode, no dates, null
        /// code strings and echo lists) and adds it to this list only; nothing is written to the
        /// database here.
        /// </summary>
        public MBSValue CreateWithDefaultValues()
        {
            MBSValue mbsValue = new MBSValue();
            Add<MBSValue>(mbsValue);
            return mbsValue;
        }
    }

    /// <summary>
    /// One dated row of c_mbsvalue. Each wrapped property stores a new value only when it differs
    /// from the current one.
    /// </summary>
    public class MBSValue : DataItem
    {
        public string ShortCode
        {
            get
            {
                return _shortCode;
            }

            set
            {
                if (value == _shortCode)
                {
                    return;
                }

                _shortCode = value;
            }
        }

        public DateTime? StartDate
        {
            get { return _startDate; }
            set
            {
                if (value != _startDate)
                {
                    _startDate = value;
                }
            }
        }

        public DateTime? EndDate
        {
            get { return _endDate; }
            set
            {
                if (value != _endDate)
                {
                    _endDate = value;
                }
            }
        }

        public decimal MaxGap
        {
            get
            {
                return _maxGap;
            }

            set
            {
                if (value == _maxGap)
                {
                    return;
                }

                _maxGap = value;
            }
        }

        public decimal AssistanceLimit
        {
            get
            {
                return _assistanceLimit;
            }

            set
            {
                if (value == _assistanceLimit)
                {
                    return;
                }

                _assistanceLimit = value;
            }
        }

        public int PathMin
        {
            get
            {
                return _pathMin;
            }

            set
            {
                if (value == _pathMin)
                {
                    return;
                }

                _pathMin = value;
            }
        }

        public int PathMax
        {
            get
            {
                return _pathMax;
            }

            set
            {
                if (value == _pathMax)
                {
                    return;
                }

                _pathMax = value;
            }
        }

        public int DiagMin
        {
            get
            {
                return _diagMin;
            }

            set
            {
                if (value == _diagMin)
                {
                    return;
                }

                _diagMin = value;
            }
        }

        public int DiagMax
        {
            get
            {
                return _diagMax;
            }

            set
            {
                if (value == _diagMax)
                {
                    return;
                }

                _diagMax = value;
            }
        }

        public int DiagMin2
        {
            get
            {
                return _diagMin2;
            }

            set
            {
                if (value == _diagMin2)
                {
                    return;
                }

                _diagMin2 = value;
            }
        }

        public int DiagMax2
        {
            get
            {
                return _diagMax2;
            }

            set
            {
                if (value == _diagMax2)
                {
                    return;
                }

                _diagMax2 = value;
            }
        }

        public string DVACharacterCodes
        {
            get
            {
                return _dvaCharacterCodes;
            }

            set
            {
                if (value == _dvaCharacterCodes)
                {
                    return;
                }

                _dvaCharacterCodes = value;
            }
        }

        public string FullySubsidisedCodes
        {
            get
            {
                return _fullySubsidisedCodes;
            }

            set
            {
                if (value == _fullySubsidisedCodes)
                {
                    return;
                }

                _fullySubsidisedCodes = value;
            }
        }

        public string Item51315Codes
        {
            get
            {
                return _item51315Codes;
            }

            set
            {
                if (value == _item51315Codes)
                {
                    return;
                }

                _item51315Codes = value;
            }
        }

        public string Service51315Codes
        {
            get
            {
                return _service51315Codes;
            }

            set
            {
                if (value == _service51315Codes)
                {
                    return;
                }

                _service51315Codes = value;
            }
        }
        /// <summary>
        /// Plain auto-properties that stay null until Load assigns them.
        /// </summary>
        public string PlainEchoItems { get; set; }
        public string StressEchoItems { get; set; }
        /// <summary>
        /// Writes the current _endDate, which may be null, to the c_mbsvalue row with this item's
        /// id. EndDate must be set first, since only that column is written. Values are passed in
        /// the order of the declarations in the second argument.
        /// </summary>
        public void SetEnddate()
        {
            DatabaseExtensions.@with("UPDATE c_mbsvalue SET [enddate] = @enddate WHERE mbsvalueid = @id", "@enddate datetime, @id int", _endDate, _id);
        }

        private string _shortCode = "";
        private DateTime? _startDate = null;
        private DateTime? _endDate = null;
        private decimal _maxGap = 0m;
        private decimal _assistanceLimit = 0m;
        private int _pathMin = 0;
        private int _pathMax = 0;
        private int _diagMin = 0;
        private int _diagMax = 0;
        private int _diagMin2 = 0;
        private int _diagMax2 = 0;
        /// <summary>
        /// These code strings start null, unlike _shortCode; only Load or an explicit set makes
        /// them non-null.
        /// </summary>
        private string _dvaCharacterCodes;
        private string _fullySubsidisedCodes;
        private string _item51315Codes;
        private string _service51315Codes;
        public MBSValue()
        {
        }
    }

    public class PaymentTypes: DataList
    {
        private static PaymentTypes? _all;
        public static PaymentTypes All
        {
            get
            {
                if (_all is null)
                {
                    _all = new PaymentTypes(null);
                    _all.Load();
                }
                else if (_all.Expired)
                {
                    _all.Load();
                }

                return _all;
            }
        }

        public PaymentTypes(DataItem? owner)
            : base(owner)
        {
        }

        public override void Refresh()
        {
            base.Refresh();
            Load();
        }

        /// <summary>
        /// Clears the list and reads every u_paytype row; each flag column counts as true only when
        /// it holds 1. Sort here is the override below, so after loading the list is in ascending
        /// Order and DoDataChanged has fired before DoEndUpdate.
        /// </summary>
        public void Load()
        {
            LastLoaded = DateTime.Now;
            DoBeginUpdate();
            Clear();

            DatabaseExtensions.@with(@"select * from dbo.u_paytype",
                "",
                (IDataReader r) =>
                {
                    PaymentType? paymentType = FindById(DatabaseExtensions.to<int>("paytypeid", r));

                    if (paymentType is null)
                    {
                        paymentType = Add(DatabaseExtensions.to<int>("paytypeid", r), DatabaseExtensions.to<string>("name", r) ?? "");
                        paymentType.Dirty = false;
                    }

                    paymentType.Bankable = DatabaseExtensions.to<byte>("bankable", r) == 1;
                    paymentType.Refundable = DatabaseExtensions.to<byte>("refundable", r) == 1;
                    // ShowRefundOnBanking and BankRefund both read the bankrefund column, so they
                    // always load with the same value.
                    paymentType.ShowRefundOnBanking = DatabaseExtensions.to<byte>("bankrefund", r) == 1;
                    paymentType.Order = DatabaseExtensions.to<short>("order", r);
                    paymentType.DefaultReference = DatabaseExtensions.to<string>("defref", r) ?? "";
                    paymentType.DefaultPayor = DatabaseExtensions.to<string>("defpayor", r) ?? "";
                    paymentType.Cashout = DatabaseExtensions.to<byte>("cashout", r) == 1;
                    paymentType.BankRefund = DatabaseExtensions.to<byte>("bankrefund", r) == 1;
                    paymentType.CreditCard = DatabaseExtensions.to<byte>("creditcard", r) == 1;
                    // Preset and Status keep the raw byte. Status 0 is what both filters below
                    // treat as active.
                    paymentType.Preset = DatabaseExtensions.to<byte>("preset", r);
                    paymentType.Status = DatabaseExtensions.to<byte>("status", r);
                    paymentType.Dirty = false;
                }
            );


            Sort();
            DoEndUpdate();
        }

        public PaymentType Add(int? id, string name)
        {
            return Add<PaymentType>(id, name);
        }

        public PaymentType FindById(int? id)
        {
            return FindById<PaymentType>(id);
        }

        /// <summary>
        /// Typed wrapper over the base lookup by name, returning null when no name matches.
        /// </summary>
        public PaymentType? FindByName(string name)
        {
            return FindByName<PaymentType>(name);
        }

        /// <summary>
        /// Keeps types with Status 0 except any named "adjustments" after lower-casing and
        /// trimming, so " Adjustments " is excluded too. Matches go straight into a new ownerless
        /// list's List and IdHash, in the current Order sequence.
        /// </summary>
        public PaymentTypes FilterForActualPayments()
        {
            PaymentTypes l = new PaymentTypes(null);
            foreach (PaymentType i in List)
            {
                if (i.Status == 0)
                {
                    if (i.Name.ToLower().Trim() != "adjustments")
                    {
                        l.List.Add(i);
                        l.IdHash.Add(i.Id, i);
                    }
                }
            }

            return l;
        }

        /// <summary>
        /// Applies the same Status 0 test without the name exclusion, adding the items through
        /// AddItems rather than writing List and IdHash directly.
        /// </summary>
        public PaymentTypes GetAllActive()
        {
            PaymentTypes result = new PaymentTypes(null);
            result.AddItems(List.Cast<PaymentType>().Where(l => l.Status == 0));
            return result;
        }

        /// <summary>
        /// Replaces the base ordering with ascending Order, so Load and any later Sort call arrange
        /// payment types by that column rather than by name.
        /// </summary>
        public override void Sort()
        {
            _list.Sort(delegate (DataItem x, DataItem y)
            {
                PaymentType p1 = (PaymentType)x;
                PaymentType p2 = (PaymentType)y;
                return p1.Order.CompareTo(p2.Order);
            }
            );
            // Notify grid.
            DoDataChanged();
        }
    }
}
