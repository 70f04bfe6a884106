using System;
using System.Globalization;
using System.Linq;

namespace fmUtilities
{
    /// <summary>String helpers.</summary>
    public static class StringUtil
    {
        public static bool EqualsNonCaseSensitive(this string a, string b) {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The number with exactly the given count of decimal digits.</summary>
        public static string GetFormattedText(decimal value, int digits) {
            return Math.Round(value, Clamp(digits)).ToString("F" + Clamp(digits), CultureInfo.CurrentCulture);
        }

        public static string GetFormattedText(double value, int digits) {
            return GetFormattedText((decimal)value, digits);
        }

        /// <summary>The number with at most the given count of decimal digits (no trailing zeros).</summary>
        public static string GetFormattedMinText(decimal value, int digits) {
            string format = Clamp(digits) == 0 ? "0" : "0." + new string('#', Clamp(digits));
            return Math.Round(value, Clamp(digits)).ToString(format, CultureInfo.CurrentCulture);
        }

        /// <summary>The parts of the text between the separators, trimmed, without empty parts.</summary>
        public static string[] SeperateString(this string text, char separator) {
            if (string.IsNullOrEmpty(text))
                return new string[0];
            return text.Split(separator).Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
        }

        private static int Clamp(int digits) {
            return Math.Max(0, Math.Min(20, digits));
        }
    }
}
