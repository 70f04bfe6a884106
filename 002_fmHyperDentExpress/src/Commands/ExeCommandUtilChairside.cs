using System;
using bridaLia.Commands;
using fmWPFApp.Commands;
using fmHyperDentExpress.Companion;

namespace fmHyperDentExpress.Commands
{
    /// <summary>
    /// Decides which application commands the Express workflow allows: while a part is being
    /// prepared, closing, settings, printing and project commands wait.
    /// </summary>
    public sealed class ExeCommandUtilChairside : ExeCommandUtil
    {
        private static readonly Type[] mBlockedWhilePreparing =
            { typeof(CloseApp), typeof(SettingsDialog), typeof(PrintProjectSettings), typeof(ProjectBase), typeof(ProjectSave) };

        public override void Destroy()
        {
        }

        public override bool CommandCanBeExecuted(Type cmdType)
        {
            string stepID = WizardStepManager.Instance?.WizardStep_CurrentInclusive?.StepID;
            if (cmdType == null || stepID == null)
                return true;
            bool preparing = stepID == WizardStep_Prepare.ID || stepID == WizardStep_PrepareInqueue.ID || stepID == WizardStep_PreparePartNested.ID;
            return !preparing || Array.TrueForAll(mBlockedWhilePreparing, t => !t.IsAssignableFrom(cmdType));
        }
    }
}
