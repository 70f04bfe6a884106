/*
 * Commands that turn the view along the main milling direction or against it. The abstract base
 * finds the milling direction control in the main window and calls the view model rotation that
 * matches mRotateDirection. Each subclass only sets that field in its constructor and supplies its
 * own label and icon.
 */
using System.Windows;
using fmInterfaceBase.Commands;
using Sylenix.Utils;

namespace bridaLia.Commands
{
    public abstract class RotateViewToMillDir : Command
    {
        protected enum RotateDirection
        {
            MainMillDir = 0,
            MainMillDirOpposite = 1
        };
        /// <summary>
        /// Set once by the subclass constructor. Any value other than MainMillDir leads to the
        /// opposite rotation.
        /// </summary>
        protected RotateDirection mRotateDirection;


        public RotateViewToMillDir()
            : base()
        {

        }

        public static bool CanBeExecuted(CommandContext cc)
        {
            return true;
        }

        public override bool Execute(CommandContext cc)
        {
            Window mainWindow = ((fmWPFBase.Globals)Globals.GetInstance()).GetMainAppWindow();
            bridaLia.Controls.MillingDirectionControl rotToPosMillDirControl = fmWPFBase.Utilities.VisualUtil.FindChild<bridaLia.Controls.MillingDirectionControl>(mainWindow, string.Empty);
            // If the control or its view model is missing, no rotation happens and false is
            // returned; the command ends in both cases.
            if (rotToPosMillDirControl != null && rotToPosMillDirControl.ViewModel != null)
            {
                if (this.mRotateDirection == RotateDirection.MainMillDir)
                    rotToPosMillDirControl.ViewModel.RotateToMillDir();
                else
                    rotToPosMillDirControl.ViewModel.RotateToOppositeMillDir();
                FireCommandEnded();
                return true;
            }
            FireCommandEnded();
            return false;
        }

    }

    public class RotateViewToMillDirPos : RotateViewToMillDir
    {
        private static LocString mLabel;
        public RotateViewToMillDirPos()
            : base()
        {
            // Rotating along the main milling direction is labelled as the view onto the cavity
            // side.
            this.mRotateDirection = RotateDirection.MainMillDir;
        }

        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("Menu_Part_SetViewToCavSide", "Rotate view to cavity side");
            }
            return mLabel;
        }

        public static string GetIconName(CommandContext cc)
        {
            return "SetViewToMillingDirection_32";
        }

    }

    public class RotateViewToMillDirNeg : RotateViewToMillDir
    {
        private static LocString mLabel;
        public RotateViewToMillDirNeg()
            : base()
        {
            // The opposite milling direction is labelled as the view onto the occlusal side.
            this.mRotateDirection = RotateDirection.MainMillDirOpposite;
        }

        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("Menu_Part_SetViewToOccSide", "Rotate view to occlusal side");
            }
            return mLabel;
        }

        public static string GetIconName(CommandContext cc)
        {
            return "SetViewToOppositeMillingDirection_32";
        }

    }

}
