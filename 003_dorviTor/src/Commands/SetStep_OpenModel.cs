using Sylenix.Utils;
using fmInterfaceBase.Commands;
using fmHyperDentExpress.Companion;

namespace fmHyperDent.Commands
{
    /// <summary>
    /// The workflow step "open model": its wizard step lets the user choose a project file, opens it in the main
    /// window and returns to the check-up.
    /// </summary>
    public class SetStep_OpenModel : ProjectOpenWorkflow
    {
        private static LocString mLabel;

        public static LocString GetLabel(CommandContext cc)
        {
            return mLabel ?? (mLabel = new LocString("Menu_File_Open", "Open project"));
        }

        public override bool Execute(CommandContext cc)
        {
            WizardStepManager.Instance.SetToWizardStep(WizardStep_OpenModel.ID);
            FireCommandEnded();
            return true;
        }
    }
}
