using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Sylenix.Dental;
using fmInterfaceBase.Commands;

namespace bridaLia.Controls
{
    /// <summary>
    /// Step panel for choosing a fixture slot of the model (in Empty mode only the free ones).
    /// </summary>
    public class SlotStep3DControl : EnvironmentStepControl
    {
        public delegate void CloseStepHandler(bool success, int blankModelIdx, BlankModel blankModel, fmInterfaceBase.Interaction.Point cursorPos);

        public event CloseStepHandler CloseStepEvent;

        private readonly DomainModel mModel;
        private readonly ComboBox mSlots;

        public SlotStep3DControl(CommandContext cc, BlankModelChooseMode mode, List<Part> parts, uint nrOfParts)
        {
            mModel = cc?.Model;
            mSlots = AddChoice("Form_SlotSelection_Slot", "Slot");
            int nrOfSlots = mModel?.GetFixture()?.NrOfSlots ?? 0;
            mSlots.ItemsSource = Enumerable.Range(0, nrOfSlots).Where(i => mode != BlankModelChooseMode.Empty || BlankModelAt(i)?.GetBlank() == null).ToList();
            mSlots.SelectedIndex = mSlots.Items.Count > 0 ? 0 : -1;
        }

        /// <summary>The chosen slot, -1 before one is chosen.</summary>
        public int NewSlotIdx { get; private set; } = -1;

        private BlankModel BlankModelAt(int slotIdx)
        {
            for (uint i = 0; mModel != null && i < mModel.CountBlankmodels(); i++)
            {
                BlankModel blankModel = mModel.GetBlankmodelAt(i);
                if (blankModel != null && blankModel.FixtureSlotIdx == slotIdx)
                    return blankModel;
            }
            return null;
        }

        protected override bool Apply()
        {
            if (!(mSlots.SelectedItem is int slotIdx))
                return false;
            NewSlotIdx = slotIdx;
            return true;
        }

        protected override void CloseStep(bool success)
        {
            CloseStepEvent?.Invoke(success, NewSlotIdx, success ? BlankModelAt(NewSlotIdx) : null, default(fmInterfaceBase.Interaction.Point));
        }
    }
}
