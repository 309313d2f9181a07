/*
 * Exercises the fin classes on lists filled in memory rather than loaded from the database: charge
 * item fees and subsidies, business rules, stock entries, and the grouping and totals of the bad
 * debts, aged debtors, financial summary and transaction summary reports. Reflection helpers reach
 * private fields and methods, so each report can be built without its constructor's database
 * reads. Each report is filled row by row as its loaders would fill it, then taken through the
 * same in-memory steps its run uses. The FeeScalers and MBSValues caches are static and shared, so
 * tests that fill them depend on Dispose emptying them before the next test.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using quariria.fin;
using quariria.fin.ageddebtors;
using quariria.fin.orgs;
using quariria.fin.reportbase;
using quariria.model;
using quariria.setup;
using Xunit;
using Summary = quariria.fin.summary;
using Transactions = quariria.fin.transactionsummary;

namespace quariria.Tests
{
    // The fin folder's jobs on lists filled in memory the way their loaders fill them: fees and
    // subsidies of charge items, business rules, stock entries, and the reports' grouping and
    // totals (whose loaders read SQL Server, and whose constructors load the practice options).
    public class FinTests : IDisposable
    {
        /// <summary>
        /// A fixed service and aging date, so fees and debt ages come out the same whenever the
        /// tests run.
        /// </summary>
        private static readonly DateTime Today = new DateTime(2024, 6, 30);

        public FinTests()
        {
            // xUnit builds a new instance for each test, so the culture is set before every test
            // and culture-dependent text and parsing in the code under test match on every
            // machine.
            CultureInfo.CurrentCulture = new CultureInfo("en-AU");
        }

        public void Dispose()
        {
            // Runs after every test, so a list put in a static cache by one test cannot leak into
            // another, whatever order xUnit picks.
            SetCache(typeof(FeeScalers), null);
            SetCache(typeof(MBSValues), null);
        }

        #region helpers

        /// <summary>
        /// Puts a loaded list in place of a cached list's static All, as if it had just loaded.
        /// </summary>
        private static void SetCache(Type type, DataList list)
        {
            // A null list skips the stamp and only clears the cached field.
            if (list != null) list.LastLoaded = DateTime.Now;
            // Writes the private static _all field directly; a type without that field gives null
            // from GetField, and the SetValue call then throws.
            type.GetField("_all", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, list);
        }

        private static object Call(object o, string name, params object[] args)
        {
            // The name must match one method only, because GetMethod throws
            // AmbiguousMatchException on overloads; an exception thrown inside comes back wrapped
            // in TargetInvocationException.
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }

        private static void Set(object o, string name, object value)
        {
            Type t = o.GetType();
            while (t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance) == null) t = t.BaseType;
            t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
        }

        /// <summary>
        /// A report without the database reads of its constructor: the base constructor runs, the
        /// rest is set by the test.
        /// </summary>
        private static T NewReport<T>(Type baseType, params object[] args)
        {
            // Allocates the report with every field zero or null and runs none of its
            // constructors, so the derived constructor's option and database loads never happen.
            object o = FormatterServices.GetUninitializedObject(typeof(T));
            // The chosen base constructor is run on that same object, picked by parameter count
            // alone; Single throws when no constructor, or more than one, has that count.
            baseType.GetConstructors().Single(c => c.GetParameters().Length == args.Length).Invoke(o, args);
            return (T)o;
        }

        /// <summary>
        /// A fee scaler as FeeScalers.Load fills it.
        /// </summary>
        private static FeeScaler Scaler(FeeScalers list, int id, Scaler scaler, decimal percent, decimal adjust, Round round, RoundTo roundTo)
        {
            // The scaler goes into the list passed in, so a list later handed to SetCache lets one
            // scaler find another by id.
            FeeScaler feeScaler = list.Add(id, "Scaler " + id, 0);
            feeScaler.ShortCode = "S" + id;
            feeScaler.DefaultRule.Scaler = scaler;
            feeScaler.DefaultRule.Percent = percent;
            feeScaler.DefaultRule.Adjust = adjust;
            feeScaler.DefaultRule.Round = round;
            feeScaler.DefaultRule.RoundTo = roundTo;
            // Cleared last, after all the rule setters, so the scaler starts out unchanged, like a
            // freshly loaded one.
            feeScaler.Dirty = false;
            return feeScaler;
        }

        /// <summary>
        /// An extra rule as ChargeItems.LoadItemRules fills it.
        /// </summary>
        private static void AddRule(FinancialOrganisation org, Scaler scaler, decimal amount, string vfpRule)
        {
            FinancialOrganisationRule rule = org.FinancialOrganisationRules.New();
            rule.Scaler = scaler;
            rule.Fee = amount;
            // The amount goes into both Fee and Percent, so one helper serves both the fixed-fee
            // and the percent rules used below; the rule's conditions come from the encoded
            // string.
            rule.Percent = amount;
            rule.Round = Round.None;
            rule.DecodeVFPRule(vfpRule);
            // The rule takes part in fee working only once it is in the list; New on its own does
            // not add it.
            org.FinancialOrganisationRules.List.Add(rule);
        }

        private static ChargeItem Item(ChargeItems items, int id, string code, decimal fee)
        {
            ChargeItem item = items.Add();
            item.Id = id;
            item.Code = code;
            item.Fee = fee;
            item.StartDate = new DateTime(2020, 1, 1);
            // Called after Id and Code are set, so the list's hash is built from the item's final
            // values.
            items.RefreshHash();
            return item;
        }

        #endregion

        #region fees and subsidies

        [Fact]
        public void ItemFeeUsesItsOwnScalerRowOrElseTheScalersRules()
        {
            var items = new ChargeItems(null);
            ChargeItem consult = Item(items, 1, "23", 80m);
            FeeScaler scaler = Scaler(new FeeScalers(null), 5, quariria.fin.Scaler.Percent, 85, 0, Round.UpToNearest, RoundTo.Cents5);

            // 80 at 85% is 68.00, already a multiple of 5 cents, so rounding up leaves it
            // unchanged.
            Assert.Equal(68m, consult.GetFeeScalerFee(scaler, Today, null, null));

            // The item's own row for the scaler (ChargeItems.LoadItemOrgs), in force from its start date.
            FeeScaler own = consult.ItemFeeScalers.Add(scaler.Id, scaler.Name, 0);
            // The item's own row begins later than the item, so a service date before it falls
            // back to the scaler's 68.
            own.StartDate = new DateTime(2024, 1, 1);
            own.DefaultRule.Scaler = quariria.fin.Scaler.FixedFee;
            own.DefaultRule.Fee = 72.5m;
            own.DefaultRule.Round = Round.UpToNearest;
            own.DefaultRule.RoundTo = RoundTo.Cents100;
            // The fixed fee of 72.5 rounded up to a whole dollar is 73; the trailing true returns
            // the unrounded 72.5.
            Assert.Equal(73m, consult.GetFeeScalerFee(scaler, Today, null, null));
            Assert.Equal(72.5m, consult.GetFeeScalerFee(scaler, Today, null, null, true));
            Assert.Equal(68m, consult.GetFeeScalerFee(scaler, new DateTime(2023, 12, 31), null, null));

            // The charging provider's own row (ItemFeeScalersProviders) comes before the item's.
            var provider = new Provider { Id = 9 };
            FeeScaler providers = consult.ItemFeeScalersProviders.Add(provider, scaler.Id, scaler.Name, 0);
            providers.DefaultRule.SetRule(60m);
            // The provider's row of 60 wins over the item's row; the next call shows that a
            // provider with no row of its own gets the item's 73.
            Assert.Equal(60m, consult.GetFeeScalerFee(scaler, Today, null, null, provider));
            Assert.Equal(73m, consult.GetFeeScalerFee(scaler, Today, null, null, new Provider { Id = 10 }));

            // A row that changes nothing and has no rules leaves the scaler's rules in force.
            own.DefaultRule.Scaler = quariria.fin.Scaler.NoChange;
            // Clearing the item's row back to NoChange makes it ineffective, so the default 85%
            // result of 68 returns.
            Assert.Equal(68m, consult.GetFeeScalerFee(scaler, Today, null, null));
        }

        [Fact]
        public void ExtraRulesReplaceTheDefaultInOrderFromTheItemFee()
        {
            ChargeItem item = Item(new ChargeItems(null), 1, "23", 100m);
            // The default rule adds 7.333 and rounds down to 5 cents, so 100 becomes 107.333 and
            // then 107.30, as the first asserts show.
            FeeScaler scaler = Scaler(new FeeScalers(null), 5, quariria.fin.Scaler.Adjust, 0, 7.333m, Round.DownToNearest, RoundTo.Cents5);
            AddRule(scaler, quariria.fin.Scaler.Percent, 50, "V1~1~0~15~0");
            AddRule(scaler, quariria.fin.Scaler.FixedFee, 40, "V1~0~0~0~2");

            // An adult and a child measured back from the fixed day, used to meet or miss the age
            // conditions of the two extra rules.
            DateTime adult = Today.AddYears(-30), child = Today.AddYears(-10);
            Assert.Equal(107.30m, item.GetFeeScalerFee(scaler, Today, adult, "M"));
            Assert.Equal(107.333m, item.GetFeeScalerFee(scaler, Today, adult, "M", true));
            // Without a birth date the age condition is skipped.
            Assert.Equal(50m, item.GetFeeScalerFee(scaler, Today, null, "M"));
            // Both rules apply to a girl: the last one wins, worked out from the fee, not chained.
            Assert.Equal(50m, item.GetFeeScalerFee(scaler, Today, child, "M"));
            // With the child and either sex the fixed-fee rule, added last, gives 40, not a value
            // worked from the earlier 50.
            Assert.Equal(40m, item.GetFeeScalerFee(scaler, Today, child, "F"));
            Assert.Equal(40m, item.GetFeeScalerFee(scaler, Today, adult, "F"));
            // The end age is inclusive, and a year past it the rule stops (ages count to the real today).
            Assert.Equal(50m, item.GetFeeScalerFee(scaler, Today, DateTime.Today.AddYears(-15).AddDays(-30), "M"));
            // One year past the inclusive end age, the percent rule no longer applies and the
            // default 107.30 returns.
            Assert.Equal(107.30m, item.GetFeeScalerFee(scaler, Today, DateTime.Today.AddYears(-16).AddDays(-30), "M"));
        }

        [Fact]
        public void ScalerBasedOnAnotherScalesThatScalersFee()
        {
            var all = new FeeScalers(null);
            FeeScaler basic = Scaler(all, 1, quariria.fin.Scaler.Percent, 110, 0, Round.None, RoundTo.Cents1);
            FeeScaler derived = Scaler(all, 2, quariria.fin.Scaler.Adjust, 0, -5, Round.None, RoundTo.Cents1);
            derived.BasedOnFeeScalerId = 1;
            // The derived scaler finds its base by id through the cache, so the list must be
            // cached before the fee is asked for.
            SetCache(typeof(FeeScalers), all);

            // The base scaler makes 80 into 88 at 110%, then the derived one adjusts by -5, giving
            // 83.
            Assert.Equal(83m, Item(new ChargeItems(null), 1, "23", 80m).GetFeeScalerFee(derived, Today, null, null));
        }

        [Fact]
        public void CatalogueForAScalerKeepsTheLatestVersionOfEachCodeWithAFee()
        {
            var items = new ChargeItems(null);
            Item(items, 1, "23", 80m);
            Item(items, 2, "23", 90m).StartDate = new DateTime(2024, 1, 1);
            Item(items, 3, "36", 0m);
            Item(items, 4, "44", 150m).StartDate = new DateTime(2024, 7, 1);
            Item(items, 5, "52", 40m).Status = 1;
            // The scaler is only the selected organisation here; at 100% with no rounding it
            // leaves fees unchanged.
            items.SelectedFinancialOrganisation = Scaler(new FeeScalers(null), 5, quariria.fin.Scaler.Percent, 100, 0, Round.None, RoundTo.Cents1);

            // Item 1 gives way to the newer version of code 23 (item 2), item 3 has a zero fee,
            // item 4 starts after the day and item 5 has a non-zero Status, so only item 2
            // remains.
            Assert.Equal(new int?[] { 2 }, items.CurrentItemsForFinancialOrganisation(Today).List.Select(i => i.Id));
        }

        [Fact]
        public void SubsidyFollowsTheSubsidiserRulesAndTheMutualGapLimit()
        {
            ChargeItem item = Item(new ChargeItems(null), 1, "23", 100m);
            var subsidisers = new Subsidisers(null);
            Subsidiser medicare = subsidisers.Add(7, "Medicare", 0);
            medicare.ShortCode = "MSTD";
            medicare.DefaultRule.Scaler = quariria.fin.Scaler.Percent;
            medicare.DefaultRule.Percent = 75;
            medicare.DefaultRule.Round = Round.ToNearestRoundsUp;
            medicare.DefaultRule.RoundTo = RoundTo.Cents5;
            var values = new MBSValues(null);
            MBSValue value = values.Add(1, "");
            value.StartDate = new DateTime(2024, 1, 1);
            value.MaxGap = 20m;
            // A tilde-separated list of codes; the item's code 23 is one of them.
            value.FullySubsidisedCodes = "~10990~23";
            // The subsidy looks up the MBS value in force through this cache, so the cache is
            // filled before any subsidy is asked for.
            SetCache(typeof(MBSValues), values);

            // Fully subsidised code: the whole fee.
            Assert.Equal(100m, item.GetSubsidiserSubsidy(100m, medicare, Today, null, null, null));
            // Otherwise 75%, with the patient's gap held to the limit.
            item.Code = "24";
            // 75% of 100 is 75, which leaves a gap of 25 over the 20 limit, so the subsidy rises
            // to 80; with a limit of 40 the plain 75 stands.
            Assert.Equal(80m, item.GetSubsidiserSubsidy(100m, medicare, Today, null, null, null));
            value.MaxGap = 40m;
            Assert.Equal(75m, item.GetSubsidiserSubsidy(100m, medicare, Today, null, null, null));

            // A bulk-billed imaging item gets 95% of its fee, rounded up to 5 cents.
            ChargeItem scan = Item(new ChargeItems(null), 2, "63001", 100.03m);
            scan.Category = "5";
            medicare.ShortCode = "BULK";
            // 95% of 100.03 is 95.0285, which rounds up to 95.05; with the last flag false the
            // default 75% rule gives 75.0225, rounded to the nearest 5 cents as 75.00.
            Assert.Equal(95.05m, scan.GetSubsidiserSubsidy(100.03m, medicare, Today, null, null, null, false, true));
            Assert.Equal(75.00m, scan.GetSubsidiserSubsidy(100.03m, medicare, Today, null, null, null, false, false));
        }

        #endregion

        #region business rules

        [Fact]
        public void BusinessRulesOfTheItemAndItsScalerAreFound()
        {
            // As BusRules.Load fills the list from financialbusrulesget.
            var busRules = new BusRules(null);
            // Filled as the loader fills them; the Class text is left in the mixed case it has
            // here.
            foreach (var (id, name, cls) in new[] { (1, "Claim", "BusRuleGetClaim"), (2, "Assistants", "BUSRULEASSISTANTS"), (3, "Injury", "busruleshouldinjury") })
            {
                BusRule rule = busRules.Add(id, name);
                rule.Description = name + " rule";
                rule.Class = cls;
                rule.Flavour = "";
                rule.Dirty = false;
            }
            ChargeItem item = Item(new ChargeItems(null), 1, "51300", 300m);
            // Only the assistants rule is attached to the item; the claim rule is later attached
            // to the scaler, and the injury rule to neither.
            item.BusRules.List.Add(busRules.FindById(2));
            FeeScaler scaler = Scaler(new FeeScalers(null), 5, quariria.fin.Scaler.NoChange, 0, 0, Round.None, RoundTo.Cents1);

            Assert.True(item.CheckForAssistantsRule());
            Assert.False(item.HasClaimBusinessRule(scaler));
            FinancialOrganisationRule withBusRule = scaler.FinancialOrganisationRules.New();
            withBusRule.BusRule = busRules.FindById(1);
            scaler.FinancialOrganisationRules.List.Add(withBusRule);
            // The claim rule is found through a rule of the scaler passed in, not through the
            // item's own business rules.
            Assert.True(item.HasClaimBusinessRule(scaler));
            Assert.False(item.HasShouldHaveAnInjury(scaler));
            // Filter matches the text inside Description, so the partial text finds only the third
            // rule.
            Assert.Equal(new int?[] { 3 }, busRules.Filter("Description", "inj").List.Select(r => r.Id));
        }

        [Fact]
        public void ItemTypeForClaimsFollowsTheScheduleRanges()
        {
            var values = new MBSValues(null);
            MBSValue value = values.Add(1, "");
            value.StartDate = new DateTime(2024, 1, 1);
            value.PathMin = 65000;
            value.PathMax = 74999;
            value.DiagMin = 55000;
            value.DiagMax = 64999;
            // The item type reads the pathology and diagnostic imaging ranges from the cached MBS
            // value in force on the date.
            SetCache(typeof(MBSValues), values);
            var dva = new Subsidisers(null).Add(8, "DVA", 0);
            dva.ShortCode = "DVA";
            var items = new ChargeItems(null);

            Assert.Equal("P", Item(items, 1, "66500", 20m).GetItemType(Today, dva, null));
            Assert.Equal("D", Item(items, 2, "55028", 20m).GetItemType(Today, dva, null));
            // The same diagnostic code with no subsidiser gives S instead of D, so the subsidiser
            // takes part in the choice.
            Assert.Equal("S", Item(items, 3, "55028", 20m).GetItemType(Today, null, null));
            Assert.Equal("R", Item(items, 4, "15000", 20m).GetItemType(Today, dva, null));
            Assert.Equal("", Item(items, 5, "23", 20m).GetItemType(Today, dva, null));
            ChargeItem userCoded = Item(items, 6, "X1", 20m);
            // The user code is used to type the item in place of its own code.
            userCoded.UserCode = "10905";
            Assert.Equal("E", userCoded.GetItemType(Today, dva, null));
            Assert.Equal("5000,43.25,3.10", Item(items, 7, "5010", 20m).CheckForMultipleAttendanceRules());
        }

        #endregion

        [Fact]
        public void StockEntriesFilterAdjustmentsWithReturnsAndByDate()
        {
            var entries = new StockEntries(null);
            foreach (var (id, type, day) in new[] { (1, StockType.Purchase, 1), (2, StockType.Adjustment, 5), (3, StockType.Return, 9), (4, StockType.Sale, 12) })
            {
                StockEntry entry = entries.Add(id, "");
                entry.Type = type;
                entry.TranDate = new DateTime(2024, 6, day);
            }
            // Sorted before filtering, and the filter results below are asserted in this order.
            entries.Sort();

            // Filtering by Return also keeps the adjustment; filtering by Purchase keeps only the
            // purchase.
            Assert.Equal(new int?[] { 2, 3 }, entries.Filter("StockType", "Return").List.Select(e => e.Id));
            Assert.Equal(new int?[] { 1 }, entries.Filter("StockType", "Purchase").List.Select(e => e.Id));
            // The entry on the start day is kept, and the sale on the end day is not.
            Assert.Equal(new int?[] { 2, 3 }, entries.FilterByDate(new DateTime(2024, 6, 5), new DateTime(2024, 6, 12)).List.Select(e => e.Id));
            Assert.Equal(110m, entries.FindById(1).DerivedFee(10, 100m, false));
        }

        [Fact]
        public void EveryTransactionTypeReadsBackFromItsCode()
        {
            // Round-trips each enum value through its text code, so a new TransactionType without
            // a matching code fails here.
            foreach (TransactionType t in Enum.GetValues(typeof(TransactionType)))
                Assert.Equal(t, t.toString().toTransactionType());
        }

        #region reports

        private static void AddDebt(BadDebts report, int masterId, string type, string name, DateTime date, decimal amount)
        {
            // As LoadDebtors (charges) and LoadPayments (credits, negated) hand each row on.
            Call(report, "AddBadDebtor", 100 + masterId, masterId, type, name, "", "", "", "", null, null,
                amount > 0 ? "I" : "P", "", "I", date, 1, amount, "", "");
        }

        private static BadDebts BadDebtsOn(DateTime agingDate)
        {
            var report = (BadDebts)FormatterServices.GetUninitializedObject(typeof(BadDebts));
            // Reset runs on the bare object before any field is set on it, since no constructor
            // has run.
            report.Reset();
            report.AgingDate = agingDate;
            report.GroupBy = BadDebtorsGroupBy.Debtors;
            // Overdue periods of 30, 60 and 90 days (FinancialOptions).
            Set(report, "_overdueDate1", report.FromDate(agingDate, -30, 0));
            Set(report, "_overdueDate2", report.FromDate(agingDate, -60, 0));
            Set(report, "_overdueDate3", report.FromDate(agingDate, -90, 0));
            return report;
        }

        private static void Filter(object report)
        {
            // The same three private passes, in this order, finish both debtor reports.
            Call(report, "RemoveNegatives");
            Call(report, "RemoveZeroes");
            Call(report, "ApplyDebtAgeFilters");
        }

        [Fact]
        public void BadDebtsAgeEachDebtorAndOffsetOlderCredit()
        {
            BadDebts report = BadDebtsOn(Today);
            AddDebt(report, 1, "P", "Smith, Jan", Today.AddDays(-100), 100m);
            AddDebt(report, 1, "P", "Smith, Jan", Today, -30m);
            AddDebt(report, 2, "P", "Brown, Alex", Today.AddDays(-10), 50m);
            AddDebt(report, 2, "P", "Brown, Alex", Today.AddDays(-5), -50m);
            AddDebt(report, 3, "O", "Fund", Today.AddDays(-45), 200m);
            // The organisation's credit is older than its debt, while the first patient's credit
            // is newer, so only the organisation's is set against the debt.
            AddDebt(report, 3, "O", "Fund", Today.AddDays(-95), -80m);
            Filter(report);
            // The debtor whose charge and payment cancel to zero is gone after the filters, so six
            // rows remain for two debtors.
            report.DoSort();

            // One summary row per debtor, then a line per date; organisations sort first.
            Assert.Equal(new[] { "Fund", "Fund", "Fund", "Smith, Jan", "Smith, Jan", "Smith, Jan" }, report.List.Select(d => d.Name));
            BadDebtor fund = report.List[0];
            Assert.False(fund.IsDetailLine);
            // 200 in the 30-day column less the 80 credit from the 90-day column leaves 120 in
            // First and nothing in Third.
            Assert.Equal((0m, 0m, 120m, 0m, 120m), (fund.Third, fund.Second, fund.First, fund.Current, fund.Total));
            BadDebtor smith = report.List[3];
            // The newer 30 credit stays in Current, leaving a total of 70 beside the 100 in Third.
            Assert.Equal((100m, -30m, 70m), (smith.Third, smith.Current, smith.Total));
            // The detail lines carry the row's date, written as text, in PhoneHome.
            Assert.Equal(new[] { "2024/03/22", "2024/06/30" }, report.List.Skip(4).Select(d => d.PhoneHome));

            report.DebtAgeFilters = BadDebtorsDebtAgeFilters.Third;
            Call(report, "ApplyDebtAgeFilters");
            // With the Third filter only three rows remain, each keeping its Third amount, and
            // every Current is 0.
            Assert.Equal(new[] { -80m, 100m, 100m }, report.List.Select(d => d.Third));
            Assert.All(report.List, d => Assert.Equal(0m, d.Current));
        }

        [Fact]
        public void AgedDebtorsGroupByDebtorWithSubtotalsPerDebtorType()
        {
            // ReportList's parameterless constructor is the only one run; the overdue dates below
            // are the ones it would not set.
            var report = NewReport<AgedDebtorList>(typeof(ReportList));
            Set(report, "_overdueDate1", Today.AddDays(-30));
            Set(report, "_overdueDate2", Today.AddDays(-60));
            Set(report, "_overdueDate3", Today.AddDays(-90));
            report.GroupBy = AgedDebtorsGroupBy.Debtor;
            report.SplitBy1 = AgedDebtorsSplitBy.DebtorType;
            int id = 0;
            foreach (var (master, type, name, days, amount) in new[] {
                (1, "P", "Smith, Jan", 100, 100m), (1, "P", "Smith, Jan", 0, -30m), (2, "P", "Brown, Alex", 10, 50m),
                (2, "P", "Brown, Alex", 5, -50m), (3, "O", "Fund", 45, 200m), (3, "O", "Fund", 95, -80m), (4, "P", "Young, Kim", 40, 25m) })
            {
                // As LoadDebtors and LoadPayments fill a row.
                AgedDebtorItem item = report.Add<AgedDebtorItem>(++id, "");
                item.MasterId = master;
                item.MasterType = type;
                item.ProviderId = 9;
                item.Debtor = name;
                item.Date = Today.AddDays(-days);
                // Each amount goes into one period column by age: 90 days or more is Third, 60 is
                // Second, 30 is First, anything newer is Current, so 45 days goes to First.
                if (days >= 90) item.Third += amount; else if (days >= 60) item.Second += amount; else if (days >= 30) item.First += amount; else item.Current += amount;
                item.Total += amount;
                // The split text is worked out per row through the report's own private method, as
                // the loader does.
                item.Split1 = (string)Call(report, "CalculateSplitBy", item, AgedDebtorsSplitBy.DebtorType);
            }
            // Totals, then grouping, then the debt filters, then sorting: grouping merges each
            // debtor's rows before zero and negative debtors are removed.
            report.CalculateTotals();
            report.Group();
            Filter(report);
            report.Sort();

            var rows = report.List.Cast<AgedDebtorItem>().ToList();
            // The two rows with an empty split lead the list, then each debtor type's rows follow
            // in name order.
            Assert.Equal(new[] { "", "", "Organisations", "Organisations", "Organisations", "Organisations", "Organisations", "Patients", "Patients", "Patients", "Patients", "Patients", "Patients" }, rows.Select(r => r.Split1));
            AgedDebtorItem fund = rows.Single(r => r.LineType == AgedDebtorsLineType.Details && r.MasterId == 3);
            Assert.Equal((0m, 0m, 120m, 120m), (fund.Third, fund.Second, fund.First, fund.Total));
            Assert.Equal(new[] { "Smith, Jan", "Young, Kim" }, rows.Where(r => r.LineType == AgedDebtorsLineType.Details && r.Split1 == "Patients").Select(r => r.Debtor));
            // The zero-balance patient is gone, so the patients subtotal is 70 plus 25, which is
            // 95.
            Assert.Equal(95m, rows.Single(r => r.LineType == AgedDebtorsLineType.SubTotals && r.Split1 == "Patients").Total);
            // The empty-split subtotal adds the organisations' 120 to the patients' 95, giving
            // 215.
            Assert.Equal(215m, rows.Single(r => r.LineType == AgedDebtorsLineType.SubTotals && r.Split1 == "").Total);
        }

        private static Summary.SummaryItem Billed(Summary.SummaryList report, int id, int masterId, string patient, string code, decimal fee, decimal gst, int day)
        {
            // As CalculateConsultations fills a consultation line.
            Summary.SummaryItem item = report.Add<Summary.SummaryItem>(id);
            item.NumTransactions = 1;
            item.TransactId = id;
            item.MasterId = masterId;
            item.MasterType = "P";
            item.Patient = patient;
            item.Type = TransactionType.Consultation.toString();
            item.ItemCode = code;
            item.Date = item.Created = new DateTime(2024, 6, day, 10, 0, 0);
            item.InvoiceNumber = id.ToString();
            item.Fee = fee;
            item.GST = gst;
            // The GST share of the fee, as a fraction; a zero fee gets zero so no division by zero
            // happens.
            item.GSTProRata = fee == 0 ? 0 : gst / fee;
            item.Quantity = 1;
            return item;
        }

        private static Summary.SummaryList NewSummary()
        {
            // Only DataList's one-argument constructor runs, here given a null DataItem.
            var report = NewReport<Summary.SummaryList>(typeof(DataList), (DataItem)null);
            // The bare object leaves this field null, so an empty dictionary is put there before
            // SetDefaults and Clear run.
            Set(report, "_linkedQuoteSet", new Dictionary<int, bool>());
            report.SetDefaults();
            report.Clear();
            return report;
        }

        private static void RunInMemory(Summary.SummaryList report)
        {
            // Run's steps after the loads.
            report.RemoveFilteredOutItems();
            report.AddGSTLines();
            report.CalculateTotals();
            report.Group();
            report.RemoveZeroLines();
            report.Sort();
        }

        [Fact]
        public void FinancialSummaryGroupsByPatientWithGSTLinesAndTotals()
        {
            Summary.SummaryList report = NewSummary();
            report.GroupBy = Summary.SummaryGroupBy.Patient;
            report.ShowGST = Summary.SummaryGST.InclusiveAndGST;
            Billed(report, 1, 10, "Smith, Jan", "23", 110m, 10m, 3);
            Billed(report, 2, 10, "Smith, Jan", "MAT", 55m, 5m, 4);
            Billed(report, 3, 20, "Brown, Alex", "23", 80m, 0m, 4);
            // A zero fee and a zero quantity make this a zero line, which does not survive
            // RemoveZeroLines.
            Billed(report, 4, 30, "Young, Kim", "23", 0m, 0m, 5).Quantity = 0;
            // As CalculatePayments fills a payment on the first line.
            Summary.SummaryItem paid = report.Add<Summary.SummaryItem>(1);
            paid.NumTransactions = 1;
            paid.TransactId = 5;
            paid.MasterId = 10;
            paid.MasterType = "P";
            paid.Patient = "Smith, Jan";
            paid.Type = TransactionType.Payment.toString();
            paid.ItemCode = "23";
            paid.Date = paid.Created = new DateTime(2024, 6, 6);
            paid.Paid = 55m;
            paid.QuantityPayments = 1;
            paid.PaymentType = "Cash";
            paid.GSTProRata = 10m / 110m;
            // 10/110 of the 55 paid is 5.00 GST.
            paid.GST = Math.Round(paid.GSTProRata * 55m, 2);

            RunInMemory(report);

            var details = report.List.Cast<Summary.SummaryItem>().Where(i => i.LineType == Summary.SummaryLineType.Details).ToList();
            Assert.Equal(new[] { "Brown, Alex", "Smith, Jan", "Smith, Jan" }, details.Select(i => i.Patient));
            Summary.SummaryItem smith = details[1];
            // Two consultations merge into 165 with the payment: 110 plus 55 in fees, GST of 10
            // plus 5 plus the payment's 5, and three transactions.
            Assert.Equal((165m, 55m, 20m, 3), (smith.Fee, smith.Paid, smith.GST, smith.NumTransactions));
            Summary.SummaryItem smithGST = details[2];
            Assert.True(smithGST.IsGST);
            // The GST line holds only the GST parts: 15 of the fees and 5 of the payment.
            Assert.Equal((15m, 5m), (smithGST.Fee, smithGST.Paid));
            var totals = report.List.Cast<Summary.SummaryItem>().Single(i => i.LineType == Summary.SummaryLineType.Totals);
            // 165 plus 80 in fees is 245; less the 55 paid, 190 is owing.
            Assert.Equal((245m, 55m, 190m), (totals.Fee, totals.Paid, totals.Owing()));
            var totalsGST = report.List.Cast<Summary.SummaryItem>().Single(i => i.LineType == Summary.SummaryLineType.TotalsGST);
            Assert.Equal((15m, 5m), (totalsGST.Fee, totalsGST.Paid));
            // After sorting, the totals row comes first in the list.
            Assert.Equal(Summary.SummaryLineType.Totals, ((Summary.SummaryItem)report.List[0]).LineType);
        }

        [Theory]
        [InlineData(Summary.BatchStatus.Declines, new[] { 150 })]
        [InlineData(Summary.BatchStatus.All, new[] { 150, 70 })]
        public void FinancialSummaryByBatchKeepsTheBatchesOfTheChosenStatus(Summary.BatchStatus status, int[] fees)
        {
            Summary.SummaryList report = NewSummary();
            report.GroupBy = Summary.SummaryGroupBy.Batch;
            report.BatchItemStatus = status;
            report.SortBy = Summary.SummarySortBy.Batch;
            var declined = new BatchDictionaryRecord { Number = "1001", Status = "BD" };
            var sent = new BatchDictionaryRecord { Number = "1002", Status = "B" };
            // Two lines share a batch whose status is BD and one is in a batch with status B; the
            // last line has no batch.
            Billed(report, 1, 10, "Smith, Jan", "23", 100m, 0m, 3).BatchDictionaryRecord = declined;
            Billed(report, 2, 20, "Brown, Alex", "23", 50m, 0m, 3).BatchDictionaryRecord = declined;
            Billed(report, 3, 30, "Young, Kim", "23", 70m, 0m, 4).BatchDictionaryRecord = sent;
            Billed(report, 4, 40, "Lee, Sam", "23", 30m, 0m, 4);
            RunInMemory(report);

            // Declines keeps only the BD batch, 100 plus 50 giving 150; All adds the B batch's 70;
            // in both cases the line with no batch does not appear.
            Assert.Equal(fees.Select(f => (decimal)f), report.List.Cast<Summary.SummaryItem>().Where(i => i.LineType == Summary.SummaryLineType.Details).Select(i => i.Fee));
        }

        private static Transactions.SummaryList TransactionsWith(Transactions.SummaryGroupBy groupBy)
        {
            var report = NewReport<Transactions.SummaryList>(typeof(ReportList));
            report.SetDefaults();
            report.GroupBy = groupBy;
            int id = 0;
            foreach (var (master, payee, code, debit, credit, day) in new[] {
                (1, "Smith, Jan", "23", 80m, 0m, 3), (1, "Smith, Jan", "23", 80m, 0m, 3), (1, "Smith, Jan", "23", 0m, 60m, 4), (2, "Brown, Alex", "36", 120m, 0m, 3), (3, "Young, Kim", "23", 0m, 0m, 5) })
            {
                // As CalculateConsultations (debits) and CalculatePayments (credits) fill a row.
                Transactions.SummaryItem item = report.Add<Transactions.SummaryItem>(++id);
                item.TransactId = 100 + id;
                item.MasterId = master;
                item.MasterType = "P";
                item.Payee = payee;
                item.ItemId = code == "23" ? 7 : 8;
                item.ItemCode = code;
                item.Type = debit > 0 ? "I" : "P";
                // The minute is the row's id, so rows on the same day still have distinct times
                // for ordering.
                item.Date = item.Created = new DateTime(2024, 6, day, 9, id, 0);
                item.DebitQty = debit > 0 ? 1 : 0;
                item.Debit = debit;
                // The debit's GST is 1/11 of it.
                item.DebitGST = debit / 11;
                item.Credit = credit;
                item.PaymentType = credit > 0 ? "EFT" : "";
            }
            report.CalculateTotals();
            report.Group();
            // Runs after grouping, so the zero row of the fifth entry is dropped only when nothing
            // merges it into a non-zero row.
            report.RemoveZeroItems();
            report.Sort();
            return report;
        }

        [Fact]
        public void TransactionSummaryMergesOnlyWhatItsGroupingShares()
        {
            Transactions.SummaryList byItem = TransactionsWith(Transactions.SummaryGroupBy.Item);
            var items = byItem.List.Cast<Transactions.SummaryItem>().Where(i => i.LineType == Transactions.SummaryLineType.Details).ToList();
            Assert.Equal(new[] { "23", "36" }, items.Select(i => i.ItemCode));
            // Both code 23 debits of 80 merge with the 60 payment into one line for the item: 160
            // debit, 60 credit and a count of 2.
            Assert.Equal((160m, 60m, 2m), (items[0].Debit, items[0].Credit, items[0].DebitQty));
            var total = byItem.List.Cast<Transactions.SummaryItem>().Single(i => i.LineType == Transactions.SummaryLineType.SubTotals);
            // 160 plus 120 in debits, the one credit of 60, and three debit rows.
            Assert.Equal((280m, 60m, 3m), (total.Debit, total.Credit, total.DebitQty));

            // All merges rows alike down to the day; Audit keeps every row.
            Assert.Equal(new[] { 120m, 160m, 0m }, TransactionsWith(Transactions.SummaryGroupBy.All).List.Cast<Transactions.SummaryItem>()
                .Where(i => i.LineType == Transactions.SummaryLineType.Details).Select(i => i.Debit));
            Transactions.SummaryList audit = TransactionsWith(Transactions.SummaryGroupBy.Audit);
            // Audit keeps the two 80 debits apart, yet its subtotal is the same 280.
            Assert.Equal(new[] { 120m, 80m, 80m, 0m }, audit.List.Cast<Transactions.SummaryItem>()
                .Where(i => i.LineType == Transactions.SummaryLineType.Details).Select(i => i.Debit));
            Assert.Equal(280m, audit.List.Cast<Transactions.SummaryItem>().Single(i => i.LineType == Transactions.SummaryLineType.SubTotals).Debit);
        }

        #endregion
    }
}
