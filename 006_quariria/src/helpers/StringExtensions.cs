/*
 * String extension helpers for digit checks, truncation, formatting, lenient number and date
 * parsing, and name capitalization.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace quariria.helpers {
    public static class StringExtensions {
        public static bool isNumber(this string text) {
            // Needs one or more ASCII digits and nothing else, so "", "-5" and "1.5" fail; null
            // text throws.
            return Regex.IsMatch(text, @"^[0-9]+$");
        }

        public static string left(this string text, int length) {
            // "abcdef".left(3) gives "abc"; a negative length, or one at least as long as the
            // text, returns the whole text, and null text throws.
            if (length == 0 || text.Length == 0) {
                return "";
            }

            if (length > 0 && length < text.Length) {
                return text.Substring(0, length);
            }

            return text;
        }

        public static string format(this string s, params object[] args) {
            // A thin wrapper over string.Format, so a placeholder without a matching argument
            // throws FormatException.
            return string.Format(s, args);
        }

        public static int asInt(this string text, int defaultValue) {
            int parsed;

            // Parses with the current culture; null or unparsable text returns defaultValue.
            return int.TryParse(text, out parsed) ? parsed : defaultValue;
        }

        // The parsing family below reads values written with the invariant culture (settings
        // exports); text that does not parse gives the default, or null for the nullable forms.
        public static int asInt(this string text) {
            return asInt(text, 0);
        }

        public static int? asIntorNull(this string text) {
            int parsed;

            // "42" gives 42, while "4.2", "" and null give null.
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) ? parsed : (int?)null;
        }

        public static byte asByte(this string text, byte defaultValue = 0) {
            byte parsed;

            // Values outside 0-255, such as "300", fail to parse and give defaultValue.
            return byte.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) ? parsed : defaultValue;
        }

        public static short asShort(this string text, short defaultValue = 0) {
            short parsed;

            return short.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) ? parsed : defaultValue;
        }

        public static decimal asDecimal(this string text, decimal defaultValue = 0) {
            decimal parsed;

            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out parsed) ? parsed : defaultValue;
        }

        public static DateTime? asDateTime(this string text) {
            DateTime parsed;

            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed) ? parsed : (DateTime?)null;
        }

        public static string ProperCase(this string s)
        {
            // Lowercases first because ToTitleCase leaves all-capital words as they are, so "JOHN
            // SMITH" becomes "John Smith"; null or blank input returns "".
            var result = String.IsNullOrWhiteSpace(s) ? "" : CultureInfo.InvariantCulture.TextInfo.ToTitleCase(s.ToLower());
            // Capitalizes the letter after the first "Mac" or "Mc", so "mcdonald" becomes
            // "McDonald"; Replace then changes every occurrence of that same letter sequence.
            if (result.Contains("Mac") && result.IndexOf("Mac") + 3 < result.Length)
                result = result.Replace("Mac" + result[result.IndexOf("Mac") + 3], "Mac" + result[result.IndexOf("Mac") + 3].ToString().ToUpper());
            if (result.Contains("Mc") && result.IndexOf("Mc") + 2 < result.Length)
                result = result.Replace("Mc" + result[result.IndexOf("Mc") + 2], "Mc" + result[result.IndexOf("Mc") + 2].ToString().ToUpper());
            return result;
        }
    }
}
