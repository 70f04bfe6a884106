using fmInterfaceBase.Windows.Dialogs;

namespace fmInterfaceBase.Commands {
    /// <summary>Base of the commands that open a settings dialog; other commands may interrupt them without closing the dialog.</summary>
    public class ShowSettingDialog : Command {
        public ShowSettingDialog() {
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
        }
    }

    /// <summary>Opens the command trigger dialog without blocking.</summary>
    public class ShowCommandTriggerDialog : ShowSettingDialog {
        public override bool Execute(CommandContext cc) {
            var dlg = new CommandTriggerDialog();
            DialogUtil.ShowNonModalDialog(dlg, Globals.GetApplicationForm());
            FireCommandEnded();
            return true;
        }
    }
}
