using Sylenix.Utils;
using bridaLia.AppLogic;
using fmInterfaceBase.Commands;
using fmHyperDentExpress.Companion;

namespace fmHyperDentExpress.Commands
{
    // The compact program shows this too: the globals are those of the running program.
    using Globals = bridaLia.Globals;

    /// <summary>Starts the workflow step that loads part files.</summary>
    public sealed class StepCmd_PartLoad : Command
    {
        private static LocString mLabel;

        public static LocString GetLabel(CommandContext cc)
        {
            return mLabel ?? (mLabel = new LocString("Form_Workflow_LoadParts", "Load parts"));
        }

        public static bool CanBeExecuted(CommandContext cc)
        {
            return Globals.GetInstance()?.IsLoadPartsValidForProjectType ?? false;
        }

        public override bool Execute(CommandContext cc)
        {
            WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadParts.ID);
            FireCommandEnded();
            return true;
        }
    }

    /// <summary>Starts the workflow step that loads a blank (saved project or new blank).</summary>
    public sealed class StepCmd_BlankLoad : Command
    {
        private static LocString mLabel;

        public static LocString GetLabel(CommandContext cc)
        {
            return mLabel ?? (mLabel = new LocString("Form_Workflow_LoadBlank", "Load blank"));
        }

        public static bool CanBeExecuted(CommandContext cc)
        {
            return LoadObjectHandler.Instance?.CanLoadMoreBlanks ?? false;
        }

        public override bool Execute(CommandContext cc)
        {
            WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadBlank.ID);
            FireCommandEnded();
            return true;
        }
    }
}
