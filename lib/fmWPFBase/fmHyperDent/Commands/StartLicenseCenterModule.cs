using System.Windows.Forms;
using fmInterfaceBase.Commands;

namespace fmHyperDent.Commands {
    /// <summary>Why the licence centre is opened.</summary>
    public enum StartLicenseCenterMode { Default, LicenseExpired, MaintenanceExpired }

    /// <summary>Would open the licence centre to renew a licence; no licence centre is available, so it tells the user and refuses.</summary>
    public class StartLicenseCenterModule : Command {
        private readonly StartLicenseCenterMode mMode;

        public StartLicenseCenterModule(StartLicenseCenterMode mode) {
            mMode = mode;
            mDirectExec = true;
        }

        public override bool Execute(CommandContext cc) {
            string reason = mMode == StartLicenseCenterMode.MaintenanceExpired ? "The maintenance has expired." :
                mMode == StartLicenseCenterMode.LicenseExpired ? "The licence has expired." : string.Empty;
            MessageBox.Show((reason + " The licence centre is not available.").Trim(), "Licence", MessageBoxButtons.OK, MessageBoxIcon.Information);
            FireCommandEnded();
            return false;
        }
    }
}
