namespace fmWPFBase.Utilities
{
    /// <summary>Culture dependent formatting.</summary>
    public static class CultureUtil
    {
        /// <summary>The number with the given count of decimal digits, in the current culture.</summary>
        public static string FormatDecimalNumber(double value, int digits) {
            return MultiLanguageUtil.FormatDecimalNumber(value, digits);
        }
    }
}
