/*
 * Abstract base for the two insert-direction undercut commands. Execute looks up the preparation
 * line control in the main window and asks its view model to calculate undercuts. It passes true
 * only when the subclass constructor set mUndercutMode to IncludeOppDir.
 */
using fmInterfaceBase;
using System.Windows;
using fmInterfaceBase.Commands;
using Sylenix.Utils;

namespace bridaLia.Commands
{
    public abstract class CalcUndercutsInsertDir : Command
    {
        protected enum UndercutMode
        {
            IncludeOppDir = 0, OnlyInsertDir = 1
        };
        protected UndercutMode mUndercutMode;

        public CalcUndercutsInsertDir():base()
        {

        }

        public override bool Execute(CommandContext cc)
        {
            Window mainWindow = ((fmWPFBase.Globals)Globals.GetInstance()).GetMainAppWindow();
            bridaLia.Controls.PreparationLineControl plc = fmWPFBase.Utilities.VisualUtil.FindChild<bridaLia.Controls.PreparationLineControl>(mainWindow, string.Empty);
            // Without a control or view model nothing is calculated, but the command still ends
            // and reports false.
            if (plc != null && plc.ViewModel != null)
            {
                plc.ViewModel.CalculateUndercuts(this.mUndercutMode == UndercutMode.IncludeOppDir);
                FireCommandEnded();
                return true;
            }
            FireCommandEnded();
            return false;
        }

    }

}
