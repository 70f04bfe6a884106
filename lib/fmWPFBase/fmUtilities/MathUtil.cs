using System;

namespace fmUtilities
{
    /// <summary>Rounding to a count of decimal digits.</summary>
    public static class MathUtil
    {
        /// <summary>The value rounded down to the given count of decimal digits.</summary>
        public static double Floor(double value, int digits) {
            double f = Math.Pow(10, Math.Max(0, digits));
            return Math.Floor(Math.Round(value * f, 9)) / f;
        }

        /// <summary>The value rounded up to the given count of decimal digits.</summary>
        public static double Ceiling(double value, int digits) {
            double f = Math.Pow(10, Math.Max(0, digits));
            return Math.Ceiling(Math.Round(value * f, 9)) / f;
        }
    }
}
