/*
 * Maps the base handler's load steps onto wizard steps: prepare variants give the
 * queue-preparation OK step a target step ID, then open queue preparation; direct variants open
 * the load step at once.
 */
using fmHyperDentExpress.Companion;

namespace bridaLia.AppLogic {
	public sealed class CompactLoadObjectHandler : LoadObjectHandler {
		public CompactLoadObjectHandler() : base() { }

		public static LoadObjectHandler CreateHandler() {
			return new CompactLoadObjectHandler();
		}

		protected override void CancelCurrentStep() {
			// Only the LoadBlank step is cancelled; with no instance, nothing happens.
			WizardStep_LoadBlank.Instance?.CancelStep();
		}

		protected override void SetStep_Prepare_LoadBlank() {
			// Set before switching, so the OK step already holds the LoadBlank ID.
			WizardStep_PreparePartInqueue_OK.Instance.SetPartsLoadIntoBlank(true, WizardStep_LoadBlank.ID);
			WizardStepManager.Instance.SetToWizardStep(WizardStep_PrepareInqueue.ID);
		}

		protected override void SetStep_Prepare_LoadPartsIntoBlank() {
			WizardStep_PreparePartInqueue_OK.Instance.SetPartsLoadIntoBlank(true, WizardStep_LoadPartsIntoBlank.ID);
			WizardStepManager.Instance.SetToWizardStep(WizardStep_PrepareInqueue.ID);
		}

		protected override void SetStep_LoadBlank() {
			WizardStepManager.Instance?.SetToWizardStep(WizardStep_LoadBlank.ID);
		}

		protected override void SetStep_LoadPartsIntoBlank() {
			WizardStepManager.Instance.SetToWizardStep(WizardStep_LoadPartsIntoBlank.ID);
		}
	}
}
