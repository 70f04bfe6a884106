/*
 * Lets the user choose a fixture slot in one of two ways: by picking a blank model in the scene
 * through a BlankModelSelect command started in the constructor, or from the SlotStepControl list
 * shown as content. Both paths end in Close, which stops the select command, stores NewSlotIdx,
 * looks up the blank model in that slot and raises CloseStepEvent. OnClosing sets mClosed, after
 * which late picks are ignored.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Sylenix.Dental;
using bridaLia.Commands;
using fmInterfaceBase.Commands;
using fmWPFBase.Interfaces;

namespace bridaLia.Controls
{
    /// <summary>
    /// Step for choosing a fixture slot: a blank model picked in the scene (BlankModelSelect runs
    /// while the step is shown) or a slot chosen in the slot list (SlotStepControl).
    /// </summary>
    public class SlotStep3DControl : UserControl, IDestroyable
    {
        public delegate void CloseStepHandler(bool success, int blankModelIdx, BlankModel blankModel, fmInterfaceBase.Interaction.Point cursorPos);

        public event CloseStepHandler CloseStepEvent;

        private readonly DomainModel mModel;
        private readonly SlotStepControl mSlotStep = new SlotStepControl();
        private BlankModelSelect mSelect;
        private bool mClosed;

        public SlotStep3DControl(CommandContext cc, BlankModelChooseMode mode, List<Part> parts, uint nrOfParts)
        {
            mModel = cc?.Model;
            mSlotStep.CloseStepEvent += OnSlotStepClosed;
            Content = mSlotStep;
            // Without a command context, no scene pick runs and only the list works; BlankModelAt
            // then finds nothing because mModel is null.
            if (cc == null)
                return;
            mSelect = new BlankModelSelect(false, mode, parts ?? new List<Part>(), nrOfParts);
            mSelect.CommandEnded += OnSelectEnded;
            CommandHandler.GetInstance()?.CommandExe(mSelect);
        }

        /// <summary>The chosen slot, -1 before one is chosen.</summary>
        public int NewSlotIdx { get; private set; } = -1;

        private BlankModel BlankModelAt(int slotIdx)
        {
            // This is a linear scan that returns the first blank model whose FixtureSlotIdx
            // matches. For example, for slot 2 with blank models in slots 0 and 2, the second is
            // returned; it returns null if no blank model matches.
            for (uint i = 0; mModel != null && i < mModel.CountBlankmodels(); i++)
            {
                BlankModel blankModel = mModel.GetBlankmodelAt(i);
                if (blankModel != null && blankModel.FixtureSlotIdx == slotIdx)
                    return blankModel;
            }
            return null;
        }

        private void OnSlotStepClosed(bool success, SlotStepControl control)
        {
            // A failed list step reports slot -1 and a default cursor position.
            Close(success, success ? control.NewSlotIdx : -1, default(fmInterfaceBase.Interaction.Point));
        }

        /// <summary>A blank model clicked in the scene closes the step with its slot; Escape leaves the list.</summary>
        private void OnSelectEnded(Command cmd)
        {
            // HotModelIdx and CursorPos are read before StopSelect clears mSelect; -1 means no
            // blank model was hot.
            int slotIdx = mSelect?.HotModelIdx ?? -1;
            fmInterfaceBase.Interaction.Point cursorPos = mSelect != null ? mSelect.CursorPos : default(fmInterfaceBase.Interaction.Point);
            StopSelect();
            // A negative index leaves the step open. Close is posted through the Dispatcher, so it
            // runs after this command-ended callback has returned.
            if (slotIdx >= 0)
                Dispatcher.BeginInvoke(new Action(() => Close(true, slotIdx, cursorPos)));
        }

        private void StopSelect()
        {
            // Clearing the field before cancelling makes a second call a no-op. Removing the
            // handler first keeps CancelCommand from running OnSelectEnded.
            BlankModelSelect select = mSelect;
            mSelect = null;
            if (select == null)
                return;
            select.CommandEnded -= OnSelectEnded;
            if (!select.HasEnded)
                select.CancelCommand();
        }

        private void Close(bool success, int slotIdx, fmInterfaceBase.Interaction.Point cursorPos)
        {
            // A pick that arrives after the step was taken down is dropped.
            if (mClosed)
                return;
            StopSelect();
            NewSlotIdx = success ? slotIdx : -1;
            // A success with a negative slot is turned into a failure. For example, (true, -1) is
            // reported as (false, -1, null, cursorPos).
            success = success && NewSlotIdx >= 0;
            // The blank model can still be null when no blank model sits in the chosen slot.
            CloseStepEvent?.Invoke(success, NewSlotIdx, success ? BlankModelAt(NewSlotIdx) : null, cursorPos);
        }

        public void OnClosing()
        {
            // The flag is set first, so a Close that was posted through BeginInvoke and runs later
            // is dropped.
            mClosed = true;
            StopSelect();
            // The list's event is unhooked before the list itself is closed.
            mSlotStep.CloseStepEvent -= OnSlotStepClosed;
            mSlotStep.OnClosing();
        }

        public void OnRelease()
        {
            mSlotStep.OnRelease();
        }

        public void Destroy()
        {
            // OnClosing runs before OnRelease, so the select command is stopped before the list is
            // released.
            OnClosing();
            OnRelease();
        }
    }
}
