/*
 * Turns the base loading handler's step hooks into wizard step switches. Each hook moves the
 * wizard to one step. The two prepare hooks first tell the in-queue prepare OK step which step
 * should follow, and only then open the prepare step. Cancelling ends the load-blank step, if one
 * exists.
 */
using bridaLia.AppLogic;
using fmHyperDentExpress.Companion;

namespace fmHyperDentExpress
{
    /// <summary>
    /// Loading of parts and blanks in the Express workflow: each loading step is a wizard step.
    /// </summary>
    public sealed class ExpressLoadObjectHandler : LoadObjectHandler
    {
        public static LoadObjectHandler CreateHandler()
        {
            return new ExpressLoadObjectHandler();
        }

        protected override void CancelCurrentStep()
        {
            WizardStep_LoadBlank.Instance?.CancelStep();
        }

        protected override void SetStep_Prepare_LoadBlank()
        {
            WizardStep_PreparePartInqueue_OK.Instance.SetPartsLoadIntoBlank(true, WizardStep_LoadBlank.ID);
            WizardStepManager.Instance.SetToWizardStep(WizardStep_PrepareInqueue.ID);
        }

        protected override void SetStep_Prepare_LoadPartsIntoBlank()
        {
            WizardStep_PreparePartInqueue_OK.Instance.SetPartsLoadIntoBlank(true, WizardStep_LoadPartsIntoBlank.ID);
            WizardStepManager.Instance.SetToWizardStep(WizardStep_PrepareInqueue.ID);
        }

        protected override void SetStep_LoadBlank()
        {
            WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadBlank.ID);
        }

        protected override void SetStep_LoadPartsIntoBlank()
        {
            WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadPartsIntoBlank.ID);
        }
    }
}
