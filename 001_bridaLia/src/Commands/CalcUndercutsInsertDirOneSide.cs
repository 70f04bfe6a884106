/*
 * Command that calculates undercuts for the insertion direction only. Its constructor sets the
 * inherited mode to OnlyInsertDir, so the shared Execute passes false to CalculateUndercuts. It is
 * offered only when exactly one free preparation line is selected.
 */
using fmInterfaceBase;
using System.Windows;
using fmInterfaceBase.Commands;
using fmWPFBase.Utilities;
using Sylenix.Utils;
using Sylenix.Dental;

namespace bridaLia.Commands
{
    public class CalcUndercutsInsertDirOneSide : CalcUndercutsInsertDir
    {
        /// <summary>
        /// Created once on the first label request and reused for every later lookup.
        /// </summary>
        private static LocString mLabel;

        public CalcUndercutsInsertDirOneSide() : base()
        {
            this.mUndercutMode = UndercutMode.OnlyInsertDir;
        }

        public static bool CanBeExecuted(CommandContext cc)
        {
            if (cc == null) return false;
            if (cc.IsExactlyOneFreeObjectSelected<PrepLine>())
            {
                return true;
            }
            return false;
        }

        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("Form_Operation_FeatureDetect_UndercutsExclOppositeDir", "Calculate undercuts excluding opposite direction");
            }
            return mLabel;
        }

        public static string GetIconName(CommandContext cc)
        {
            return "undercutsOneSide_32";
        }

    }

}
