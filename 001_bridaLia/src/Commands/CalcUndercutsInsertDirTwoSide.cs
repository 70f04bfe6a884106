/*
 * Command that calculates undercuts in the insertion direction and its opposite. The constructor
 * sets IncludeOppDir, so the shared Execute passes true to CalculateUndercuts. Availability, label
 * caching and icon work as in the one-sided command, with their own key and icon name.
 */
using fmInterfaceBase;
using System.Windows;
using fmInterfaceBase.Commands;
using Sylenix.Utils;
using Sylenix.Dental;

namespace bridaLia.Commands
{
    public class CalcUndercutsInsertDirTwoSide : CalcUndercutsInsertDir
    {
        private static LocString mLabel;

        public CalcUndercutsInsertDirTwoSide() : base()
        {
            this.mUndercutMode = UndercutMode.IncludeOppDir;
        }

        public static bool CanBeExecuted(CommandContext cc)
        {
            // A null context disables the command; otherwise exactly one free preparation line
            // must be selected.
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
                mLabel = new LocString("Form_Operation_FeatureDetect_UndercutsInclOppositeDir", "Calculate undercuts including opposite direction");
            }
            return mLabel;
        }

        public static string GetIconName(CommandContext cc)
        {
            return "undercutsBothSides_32";
        }

    }

}
