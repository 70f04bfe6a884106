/*
 * Command that rotates the view to the occlusal direction. It finds the occlusal direction control
 * in the main window and calls RotateToOccDir on its view model. It is always enabled, and Execute
 * returns false when the control or its view model cannot be found. The command ends either way.
 */
using System.Windows;
using fmInterfaceBase.Commands;
using Sylenix.Utils;

namespace bridaLia.Commands
{
    public class RotateViewToOccDir : Command
    {
        /// <summary>
        /// Built on the first label request and shared by all instances.
        /// </summary>
        private static LocString mLabel;

        public RotateViewToOccDir() : base()
	    {

	    }

        public static bool CanBeExecuted(CommandContext cc)
        {
            return true;
        }

        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("Menu_Part_SetViewToOccDir", "Rotate view to occlusal direction");
            }
            return mLabel;
        }

        public static string GetIconName(CommandContext cc)
        {
            return "RotateViewToOccDir_32";
        }

        public override bool Execute(CommandContext cc)
        {
            Window mainWindow = ((fmWPFBase.Globals)Globals.GetInstance()).GetMainAppWindow();
            bridaLia.Controls.OcclusalDirectionControl rotOccControl = fmWPFBase.Utilities.VisualUtil.FindChild<bridaLia.Controls.OcclusalDirectionControl>(mainWindow, string.Empty);
            if (rotOccControl != null && rotOccControl.ViewModel != null)
            {
                rotOccControl.ViewModel.RotateToOccDir();
                FireCommandEnded();
                return true;
            }
            FireCommandEnded();
            return false;
        }

    }

}
