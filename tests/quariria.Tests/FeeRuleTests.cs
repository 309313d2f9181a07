/*
 * Checks how an insurer turns a fee into a charge. Its default rule scales the fee and then rounds
 * it. An extra rule, when it matches, replaces the default. The status filter sorts insurers into
 * current and closed. The en-AU culture is set for every test.
 */
using System.Globalization;
using quariria.fin;
using quariria.fin.orgs;
using Xunit;

namespace quariria.Tests
{
    // The fee-scaling rules of the financial organisations (FinancialOrganisation.ApplyRules over
    // fin.orgs.Rule) and their status filter.
    public class FeeRuleTests
    {
        public FeeRuleTests()
        {
            CultureInfo.CurrentCulture = new CultureInfo("en-AU");
        }

        /// <summary>
        /// 85% of 123.45 is 104.9325. Rounding it up to 5c gives 104.95, down gives 104.90, to the
        /// nearest 50c gives 105.00, and no rounding leaves 104.9325. Combination subtracts 10 from
        /// that: 94.9325, or 94.93 to the cent. Adjust gives 123.45 - 10 = 113.45, which rounds to
        /// the nearest $5 as 115. FixedFee gives 59.5, rounded up to a dollar as 60. NoChange keeps
        /// 123.45 and is not rounded.
        /// </summary>
        [Theory]
        [InlineData(Scaler.Percent, Round.UpToNearest, RoundTo.Cents5, "104.95")]
        [InlineData(Scaler.Percent, Round.DownToNearest, RoundTo.Cents5, "104.90")]
        [InlineData(Scaler.Percent, Round.ToNearestRoundsUp, RoundTo.Cents50, "105.00")]
        [InlineData(Scaler.Percent, Round.None, RoundTo.Cents5, "104.9325")]
        [InlineData(Scaler.Combination, Round.ToNearestRoundsUp, RoundTo.Cents1, "94.93")]
        [InlineData(Scaler.Adjust, Round.ToNearestRoundsUp, RoundTo.Dollars5, "115")]
        [InlineData(Scaler.FixedFee, Round.UpToNearest, RoundTo.Cents100, "60")]
        [InlineData(Scaler.NoChange, Round.DownToNearest, RoundTo.Dollars10, "123.45")]
        public void DefaultRuleScalesThenRounds(Scaler scaler, Round round, RoundTo roundTo, string expected)
        {
            // Every scaler reads the same settings, and each row picks the one its scaler uses.
            var insurer = new Insurers(null).Add(1, "Fund", 0m);
            insurer.DefaultRule.Scaler = scaler;
            insurer.DefaultRule.Percent = 85;
            insurer.DefaultRule.Adjust = -10;
            insurer.DefaultRule.Fee = 59.5m;
            insurer.DefaultRule.Round = round;
            insurer.DefaultRule.RoundTo = roundTo;

            Assert.Equal(decimal.Parse(expected, CultureInfo.InvariantCulture), insurer.ApplyRules(123.45m, null, "M", false));
        }

        [Fact]
        public void ExtraRuleForOneGenderReplacesTheDefault()
        {
            var insurer = new Insurers(null).Add(1, "Fund", 0m);
            FinancialOrganisationRule rule = insurer.FinancialOrganisationRules.New();
            // The rule's fields come from the tilde-separated form; the test expects it to match
            // "F" only.
            rule.DecodeVFPRule("V1~0~0~0~2");
            rule.Scaler = Scaler.FixedFee;
            rule.Fee = 50;
            // The rule applies only once it is in the list; New() alone does not add it.
            insurer.FinancialOrganisationRules.List.Add(rule);

            // The female fee gets the fixed 50. Male fees fall back to the default rule and stay
            // 80, whichever flag is given.
            Assert.Equal(50m, insurer.ApplyRules(80m, null, "F", false));
            Assert.Equal(80m, insurer.ApplyRules(80m, null, "M", false));
            Assert.Equal(80m, insurer.ApplyRules(80m, null, "M", true));
        }

        [Fact]
        public void StatusFilterTellsCurrentFromInactive()
        {
            var insurers = new Insurers(null);
            // The test expects status 0 to filter as Active and status 1 as Inactive.
            insurers.Add(1, "Current fund").Status = (UNIT_STATUS)(byte)0;
            insurers.Add(2, "Closed fund").Status = (UNIT_STATUS)(byte)1;

            Assert.Equal(1, insurers.Filter("Status", "Active")[0].Id);
            Assert.Equal(2, insurers.Filter("Status", "Inactive")[0].Id);
        }
    }
}
