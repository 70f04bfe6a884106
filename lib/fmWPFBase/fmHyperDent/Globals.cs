namespace fmHyperDent {
    /// <summary>Application-wide constants of the dental CAM logic.</summary>
    public static class Globals {
        /// <summary>Largest blank size (mm) assumed when a blank has no type.</summary>
        public const double DEFAULT_MAX_BLANK_SIZE = 98.5;

        private static int mNrDecimalDigits = 2;

        /// <summary>Number of decimal digits shown for lengths.</summary>
        public static int NrDecimalDigits() {
            return mNrDecimalDigits;
        }

        /// <summary>Sets the number of decimal digits shown for lengths.</summary>
        public static void SetNrDecimalDigits(int digits) {
            mNrDecimalDigits = digits < 0 ? 0 : digits;
        }
    }
}
