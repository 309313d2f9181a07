/*
 * Formatting and division helpers for decimal amounts.
 */
using System;

namespace quariria.helpers {
    public static class DecimalExtensions {
        public static string toString2BZ(this decimal d) {
            // Math.Round on a decimal rounds halves to even; a zero result shows as blank, and
            // -1234.5 shows as "(1,234.50)".
            var rounded = Math.Round(d, 2);

            if (rounded == 0) {
                return "";
            }
            else if (rounded < 0) {
                return "(" + (-rounded).ToString("#,##0.00") + ")";
            }
            return rounded.ToString("#,##0.00");
        }

        public static decimal safeDivideBy(this decimal x, decimal y) {
            // Returns 0 instead of throwing DivideByZeroException.
            return y == 0 ? 0 : x / y;
        }

    }
}
