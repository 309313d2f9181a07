using System;

namespace quariria.fin.orgs
{
    /// <summary>
    /// How an organisation turns an item's fee into its own fee or subsidy: the Scaler picks the
    /// arithmetic (Percent of the fee, an Adjust in dollars, a FixedFee, or both percent and
    /// adjust), then the amount is rounded to the RoundTo step in the Round direction.
    /// </summary>
    public class Rule
    {
        public Scaler Scaler { get; set; }
        public decimal Fee { get; set; }
        public decimal Percent { get; set; }
        public decimal Adjust { get; set; }
        public Round Round { get; set; }
        public RoundTo RoundTo { get; set; }
        public Scale Scale { get; set; }
        public ItemSortOrderBy ItemSortOrderBy { get; set; }

        public Rule()
        {
        }

        /// <summary>
        /// Makes the rule a fixed fee of the given amount.
        /// </summary>
        public void SetRule(decimal amount)
        {
            Scaler = Scaler.FixedFee;
            Fee = amount;
        }

        /// <summary>
        /// The scaled fee rounded; a fee the rule leaves unchanged (None, NoChange) is not rounded.
        /// </summary>
        public decimal ApplyRule(decimal fee)
        {
            if (Scaler == Scaler.None || Scaler == Scaler.NoChange) return fee;
            return RoundAmount(ApplyRuleWithNoRounding(fee));
        }

        public decimal ApplyRuleWithNoRounding(decimal fee)
        {
            switch (Scaler)
            {
                case Scaler.Percent:
                    return fee * Percent / 100;
                case Scaler.Adjust:
                    return fee + Adjust;
                case Scaler.FixedFee:
                    return Fee;
                case Scaler.Combination:
                    return fee * Percent / 100 + Adjust;
                default:
                    return fee;
            }
        }

        /// <summary>
        /// X and Y are the multiples of the step below and above the amount (see fin.Round).
        /// </summary>
        private decimal RoundAmount(decimal amount)
        {
            if (Round == Round.None) return amount;
            decimal step = Step(RoundTo);
            decimal x = Math.Floor(amount / step) * step;
            decimal y = x == amount ? amount : x + step;
            switch (Round)
            {
                case Round.UpToNearest:
                    return y;
                case Round.DownToNearest:
                    return x;
                case Round.ToNearestRoundsDown:
                    return amount - x <= y - amount ? x : y;
                default:
                    return amount - x < y - amount ? x : y;
            }
        }

        private static decimal Step(RoundTo roundTo)
        {
            switch (roundTo)
            {
                case RoundTo.Cents2: return 0.02M;
                case RoundTo.Cents5: return 0.05M;
                case RoundTo.Cents10: return 0.10M;
                case RoundTo.Cents20: return 0.20M;
                case RoundTo.Cents25: return 0.25M;
                case RoundTo.Cents50: return 0.50M;
                case RoundTo.Cents100: return 1M;
                case RoundTo.Cents200: return 2M;
                case RoundTo.Cents250: return 2.50M;
                case RoundTo.Dollars5: return 5M;
                case RoundTo.Dollars10: return 10M;
                case RoundTo.Dollars20: return 20M;
                case RoundTo.Dollars25: return 25M;
                case RoundTo.Dollars50: return 50M;
                case RoundTo.Dollars100: return 100M;
                default: return 0.01M;
            }
        }

        /// <summary>
        /// What the rule does to the fee, e.g. "85% of fee" or "Fee + $5.00".
        /// </summary>
        public override string ToString()
        {
            switch (Scaler)
            {
                case Scaler.Percent:
                    return Percent.ToString("0.##") + "% of fee";
                case Scaler.Adjust:
                    return "Fee " + (Adjust < 0 ? "- " : "+ ") + Math.Abs(Adjust).ToString("C");
                case Scaler.FixedFee:
                    return Fee.ToString("C");
                case Scaler.Combination:
                    return Percent.ToString("0.##") + "% of fee " + (Adjust < 0 ? "- " : "+ ") + Math.Abs(Adjust).ToString("C");
                default:
                    return "Fee unchanged";
            }
        }
    }
}
