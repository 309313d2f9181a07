/*
 * Registers two console commands. "fee" builds one fee scaler from its rule arguments, prices a
 * single charge item under it for today and prints the result. "report" turns its arguments into
 * dates, runs one of four report classes and prints the rows. Three of those reports print through
 * PrintRows, which shows only the columns with a positive width. Both commands return 0 on
 * success; "report" returns 2 when the report is not enabled or the database call throws
 * SqlException.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using quariria.fin;
using quariria.fin.ageddebtors;
using quariria.fin.orgs;
using quariria.model;
using quariria.setup;

namespace Example
{
    // Part 006, fin: the fee of a charge item under a fee scaler built in memory; the financial
    // reports, run on the configured SQL Server.
    internal static partial class Program
    {
        private static void AddQuaririaFin()
        {
            Add("fee", "<item-fee> <rule> [<rule> ...] [gender=M|F] [born=yyyy-mm-dd] [norounding]  (rule: scaler=None|NoChange|Percent|Adjust|FixedFee|Combination[,percent=n][,adjust=n][,fee=n][,round=ToNearestRoundsUp|ToNearestRoundsDown|UpToNearest|DownToNearest|None][,roundto=Cents1..Cents250|Dollars5..Dollars100][,vfp=V1~age(0|1)~from~to~gender(0|1 male|2 female)]; the first rule is the scaler's default, later ones replace it when their condition holds)", a =>
            {
                // The scaler is built here rather than loaded. Its DefaultRule is filled from the
                // first rule argument, and every later rule goes into its
                // FinancialOrganisationRules list.
                var feeScaler = new FeeScalers(null).Add(1, "Fee scaler", 0m);
                string gender = null;
                DateTime? born = null;
                bool noRounding = false;
                bool first = true;
                // a[0] is the item fee, which is parsed only after the loop. The gender=, born=
                // and norounding options may stand anywhere among the rules, and they never take
                // the first-rule slot.
                foreach (string arg in a.Skip(1))
                {
                    if (arg.StartsWith("gender=")) { gender = arg.Substring(7); continue; }
                    // A date in any other format throws FormatException. Without this option, born
                    // stays null.
                    if (arg.StartsWith("born=")) { born = DateTime.ParseExact(arg.Substring(5), "yyyy-MM-dd", CultureInfo.InvariantCulture); continue; }
                    if (arg == "norounding") { noRounding = true; continue; }
                    // As FeeScalers.Load fills the default rule and ChargeItems.LoadItemRules the others.
                    Rule rule = first ? feeScaler.DefaultRule : feeScaler.FinancialOrganisationRules.New();
                    string vfp = "";
                    // Each part is split at its first '=' only, so "scaler=Percent,percent=10"
                    // yields (scaler, Percent) and (percent, 10). A part without '=' gets an empty
                    // value, which every key except vfp fails to parse.
                    foreach (string[] pair in arg.Split(',').Select(p => p.Split(new[] { '=' }, 2)))
                    {
                        string value = pair.Length > 1 ? pair[1] : "";
                        switch (pair[0])
                        {
                            // Names are matched ignoring case, so "percent" works. An unknown name
                            // throws ArgumentException.
                            case "scaler": rule.Scaler = (Scaler)Enum.Parse(typeof(Scaler), value, true); break;
                            case "percent": rule.Percent = decimal.Parse(value, CultureInfo.InvariantCulture); break;
                            case "adjust": rule.Adjust = decimal.Parse(value, CultureInfo.InvariantCulture); break;
                            case "fee": rule.Fee = decimal.Parse(value, CultureInfo.InvariantCulture); break;
                            case "round": rule.Round = (Round)Enum.Parse(typeof(Round), value, true); break;
                            case "roundto": rule.RoundTo = (RoundTo)Enum.Parse(typeof(RoundTo), value, true); break;
                            case "vfp": vfp = value; break;
                            // An unknown key throws the same exception type that a missing a[0]
                            // raises.
                            default: throw new IndexOutOfRangeException();
                        }
                    }
                    // Only later rules have a vfp condition decoded and are added to the list. A
                    // vfp part on the first rule is read but not used.
                    if (!first)
                    {
                        ((FinancialOrganisationRule)rule).DecodeVFPRule(vfp);
                        feeScaler.FinancialOrganisationRules.List.Add((FinancialOrganisationRule)rule);
                    }
                    Console.WriteLine((first ? "default rule: " : "rule: ") + rule.ToString().Trim());
                    first = false;
                }
                // If first is still true, no rule argument was given, because the options do not
                // clear it.
                if (first) throw new IndexOutOfRangeException();
                ChargeItem item = new ChargeItems(null).Add();
                item.Fee = decimal.Parse(a[0], CultureInfo.InvariantCulture);
                decimal fee = item.GetFeeScalerFee(feeScaler, DateTime.Today, born, gender, (Provider)null, noRounding);
                // The "0.00##" format shows two to four decimals: 12.5 prints as "12.50" and
                // 12.34567 as "12.3457".
                Console.WriteLine("item fee " + item.Fee.ToString("0.00##", CultureInfo.InvariantCulture) + " -> " + fee.ToString("0.00##", CultureInfo.InvariantCulture));
                return 0;
            });
            Add("report", "<bad-debts|summary|transactions|aged> [yyyy-mm-dd [yyyy-mm-dd]]  (the ageing date, or the first and last day; runs on the SQL Server of connectionStrings \"quariria\" in Example.exe.config)", a =>
            {
                // Every argument after the report name must be a valid date, even ones the chosen
                // report does not read. A bad date throws here, before the try, so the
                // SqlException handler does not catch it.
                DateTime[] dates = a.Skip(1).Select(d => DateTime.ParseExact(d, "yyyy-MM-dd", CultureInfo.InvariantCulture)).ToArray();
                try
                {
                    switch (a[0])
                    {
                        case "bad-debts":
                            // With no date given, bad-debts ages to today. It prints its own
                            // columns rather than going through PrintRows.
                            var badDebts = new BadDebts(dates.Length > 0 ? dates[0] : DateTime.Today, "", "", null, true);
                            foreach (BadDebtor d in badDebts.List)
                                Console.WriteLine(string.Join("\t", d.Name, d.Details, d.Third, d.Second, d.First, d.Current, d.Total));
                            Console.WriteLine(badDebts.List.Count + " row(s)");
                            return 0;
                        case "aged":
                            var aged = new AgedDebtorList(null, false);
                            if (dates.Length > 0) aged.AgingDate = dates[0];
                            aged.Run();
                            return PrintRows(aged);
                        case "summary":
                            var summary = new quariria.fin.summary.SummaryList(false, false, "AU");
                            if (dates.Length > 0) summary.StartDate = dates[0];
                            // The end is the next day minus one second, so a last day D becomes D
                            // 23:59:59 and that whole day is included.
                            if (dates.Length > 1) summary.EndDate = dates[1].AddDays(1).AddSeconds(-1);
                            summary.Run();
                            return PrintRows(summary);
                        case "transactions":
                            // The practice's option for this report (u_aoption.intermed) is asked first, as the host does.
                            if (!quariria.fin.transactionsummary.SummaryList.AllowAccess())
                            {
                                Console.WriteLine("The transaction summary is not enabled for this practice.");
                                // This uses the same exit code as a failed database connection.
                                return 2;
                            }
                            var transactions = new quariria.fin.transactionsummary.SummaryList("AU");
                            if (dates.Length > 0) transactions.StartDate = dates[0];
                            if (dates.Length > 1) transactions.EndDate = dates[1].AddDays(1).AddSeconds(-1);
                            transactions.Run();
                            return PrintRows(transactions);
                        default:
                            throw new IndexOutOfRangeException();
                    }
                }
                catch (SqlException e)
                {
                    // Only SqlException is turned into exit code 2. Any other exception from a
                    // report leaves the command.
                    Console.WriteLine("Cannot connect to the database (connectionStrings \"quariria\" in Example.exe.config): " + e.Message);
                    return 2;
                }
            });
        }

        /// <summary>
        /// The report's rows as the grid shows them: the cells of its visible columns.
        /// </summary>
        private static int PrintRows(DataList report)
        {
            // A column whose width is zero or less is left out. The same 0 argument is passed to
            // ToCell for each kept column.
            int[] widths = report.ColumnWidths(0);
            foreach (DataItem row in report.List)
                Console.WriteLine(string.Join("\t", Enumerable.Range(0, widths.Length).Where(c => widths[c] > 0).Select(c => row.ToCell(0, c))));
            Console.WriteLine(report.List.Count + " row(s)");
            return 0;
        }
    }
}
