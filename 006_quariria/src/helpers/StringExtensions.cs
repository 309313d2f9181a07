using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace quariria.helpers {
    public static class StringExtensions {
        public static bool isNumber(this string text) {
            return Regex.IsMatch(text, @"^[0-9]+$");
        }

        public static string left(this string text, int length) {
            if (length == 0 || text.Length == 0) {
                return "";
            }

            if (length > 0 && length < text.Length) {
                return text.Substring(0, length);
            }

            return text;
        }

        public static string format(this string s, params object[] args) {
            return string.Format(s, args);
        }

        public static int asInt(this string text, int defaultValue) {
            int parsed;

            return int.TryParse(text, out parsed) ? parsed : defaultValue;
        }

        public static string ProperCase(string s)
        {
            var result = String.IsNullOrWhiteSpace(s) ? "" : CultureInfo.InvariantCulture.TextInfo.ToTitleCase(s.ToLower());
            if (result.Contains("Mac") && result.IndexOf("Mac") + 3 < result.Length)
                result = result.Replace("Mac" + result[result.IndexOf("Mac") + 3], "Mac" + result[result.IndexOf("Mac") + 3].ToString().ToUpper());
            if (result.Contains("Mc") && result.IndexOf("Mc") + 2 < result.Length)
                result = result.Replace("Mc" + result[result.IndexOf("Mc") + 2], "Mc" + result[result.IndexOf("Mc") + 2].ToString().ToUpper());
            return result;
        }
    }
}
