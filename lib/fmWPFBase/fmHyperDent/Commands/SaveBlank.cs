using Sylenix.Dental;
using Sylenix.Utils;
using fmInterfaceBase.Commands;

namespace fmHyperDent.Commands {
    /// <summary>Saves the selected blank (with its parts) to a blank file chosen by the user that LoadBlankAt reads back.</summary>
    public class SaveBlank : Command {
        private static LocString mLabel;
        /// <summary>File filter of blank files.</summary>
        public const string BlankFileFilter = "Blank (*.hdblank)|*.hdblank|All files (*.*)|*.*";

        public SaveBlank() {
            mCanBeInterrupted = false;
            mCancelOnInterrupt = true;
        }

        public static new LocString GetLabel(CommandContext cc) {
            return mLabel ?? (mLabel = new LocString("Menu_File_SaveBlank", "Save blank"));
        }

        public static new bool CanBeExecuted(CommandContext cc) {
            return cc != null && cc.Model != null && cc.GetBlankModelFromContext(true) != null && !cc.IsSystemLockPresent();
        }

        public override bool Execute(CommandContext cc) {
            BlankModel bm = cc?.GetBlankModelFromContext(true);
            if (bm != null) {
                string file = SaveProject.ChooseFile(null, BlankFileFilter);
                if (!string.IsNullOrEmpty(file)) cc.Model.SaveBlankAt(file, bm.FixtureSlotIdx);
            }
            FireCommandEnded();
            return true;
        }
    }

    /// <summary>Saves a copy of the selected blank under a file name chosen by the user.</summary>
    public class SaveBlankCopy : SaveBlank {
        private static LocString mLabel;

        public static new LocString GetLabel(CommandContext cc) {
            return mLabel ?? (mLabel = new LocString("Menu_File_SaveBlankCopy", "Save blank copy..."));
        }
    }
}
