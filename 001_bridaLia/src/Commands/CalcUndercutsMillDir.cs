/*
 * Command that asks the view model of the milling direction control in the main window to
 * calculate undercuts in the check direction. It is always enabled, so whether anything happens
 * depends on finding the control at run time. Execute returns false when the control or its view
 * model is missing.
 */
using fmInterfaceBase;
using System.Windows;
using fmInterfaceBase.Commands;
using fmWPFBase.Utilities;
using Sylenix.Utils;

namespace bridaLia.Commands
{
    public class CalcUndercutsMillDir : Command
    {

        private static LocString mLabel;
        public CalcUndercutsMillDir()
		:base()
	    {

	    }

        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("Form_Operation_SetMillingDir_CalculateUndercutsInChkDir", "Calculate undercuts in check direction");
            }
            return mLabel;
        }

        public static string GetIconName(CommandContext cc)
        {
            return "undercutsOneSide_32";
        }

        public static bool CanBeExecuted(CommandContext cc)
        {
            return true;
        }

        public override bool Execute(CommandContext cc)
        {
            Window mainWindow = ((fmWPFBase.Globals)Globals.GetInstance()).GetMainAppWindow();
            bridaLia.Controls.MillingDirectionControl mdc = VisualUtil.FindChild<bridaLia.Controls.MillingDirectionControl>(mainWindow, string.Empty);
            if (mdc != null && mdc.ViewModel != null)
            {
                mdc.ViewModel.CalculateUndercuts();
                FireCommandEnded();
                return true;
            }
            // FireCommandEnded is raised on both paths, so the command finishes whether or not a
            // calculation ran.
            FireCommandEnded();
            return false;
        }

    }
}
