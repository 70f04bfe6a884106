using System;
using System.Collections.Generic;
using System.Timers;
using System.Linq;
using fmInterfaceBase;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Events;
using fmInterfaceBase.AppLogic;
using fmInterfaceBase.Interaction.Base;
using fmHyperDent.Commands;
using Sylenix.Graphics;
using Sylenix.Geo;
using Sylenix.Dental;
using Sylenix.Utils;
using fmWPFBase.Utilities;

namespace bridaLia.Commands
{
    // This command selects milling plane boundaries of a screw channel to edit their parameters.
    internal class FindInterfaceGeo_SelectPlane : FindInterfaceGeo_CreatePlane
    {
        #region member variable
        static LocString mLabel;
        #endregion member variable
        public FindInterfaceGeo_SelectPlane()
            : this(SelectedPart, SelectedScrewChannel, null)
        {
        }

        // This command is executed interactively. Thus the create command does not execute really, 
        // it only registers for the mouse event and starts to provide vision for the user (pre-view creating)
        public FindInterfaceGeo_SelectPlane(Sylenix.Dental.NestedPart part, ScrewChannel screw, MillBoundary selectedPlane)
            : base(part, screw, true, true, true, 1, 1, 0.1)
        {
            // The starting boundary is only stored; the selection and listeners are not updated
            // until the next SelectPlaneBoundary call.
            CurrentSelectedPlaneBoundary = selectedPlane;

            InitCommandMessages();
        }

        private void InitCommandMessages()
        {
            mShowObjectToolTipInformation = true;
            commandMessage.UserInteractionMessage = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Command_FindScrewChannel_PlaneBoundary_Select", "Edit plane parameter of selected milling boundary.");
        }

        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("Command_FindScrewChannel_PlaneBoundary_Select", "Edit plane parameter of selected milling boundary.");
            }
            return mLabel;
        }

        public static bool CanBeExecuted(CommandContext cc)
        {
            return true;
        }

        public override System.Collections.Generic.List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            System.Collections.Generic.List<Type> validKeyboardCommands = base.GetValidCommandsInContext(cc);
            validKeyboardCommands.Add(typeof(SetViewToMarginLineInsertDirection));
            return validKeyboardCommands;
        }

        public override bool PreExecute(CommandContext cc)
        {
            // Unlike the base command, this does not need exactly one selected screw channel; only
            // a null context is refused.
            if (cc == null)
                return false;
            mCc = cc;

            // Create an Event Handler that delegates member function calls of our command-class.
            mMouseMoveHandler = new MouseEventHandler(this.MouseMove);
            // Push event handle to command stack
            mCc.NavigationStack.PushMouseMoveHandler(mMouseMoveHandler);
            mMouseLMouseDownHandler = new MouseButtonEventHandler(LMouseDown);
            mCc.NavigationStack.PushMouseDownHandler(mMouseLMouseDownHandler);
            mKeyDownHandler = new KeyEventHandler(KeyDown);
            mCc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);
            // Remember if selection changes are disabled in the caller context already
            // we want to undo only changes done in the command context, i.e. when respective command handler is active
            // in the top of the navigation stack.
            mSelectionChangesDisabled = cc.Selection.DisableChanges;
            mCc.Selection.EnableSelectionChangedEvent = false;    // will enable it again, when finish command
            mCc.Selection.DisableChanges = true;   // disable changes from now on, until this handler gets popped from the navigation stack
            return true;
        }

        public override void PostExecute(CommandContext cc)
        {
            base.PostExecute(cc);
        }

        public override void LMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (mCc == null)
                return;
            if (e.ChangedButton != fmInterfaceBase.Interaction.Events.MouseEventArgs.LEFT_MOUSE)
            {
                if (mCc.Controller != null)
                {
                    // Send Mouse down info to controller
                    mCc.Controller.MouseDown(sender, e);
                }
            }
            else
            {
                // Sub-object picking lets a boundary be hit on its own instead of as part of its
                // channel.
                Object pickObject = ((Sylenix.Graphics.Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y, (uint)(PickMode.PM_SUBOBJECT | PickMode.PM_PICKPRECISE));
                if (pickObject != null)
                {
                    // query for planeboundary selection
                    MillBoundary mb = pickObject as MillBoundary;
                    if (mb != null)
                    {
                        // Clicking the boundary that is already selected does not fire selection
                        // events again.
                        if (CurrentSelectedPlaneBoundary != mb)
                            SelectPlaneBoundary(mb);

                        return;             // mouse event handling outside is enough 
                    }
                }

                // A click that hits no boundary clears the selection and ends the command.
                SelectPlaneBoundary(null);
                FireCommandEnded();
            }
        }

        /// <summary>
        /// Empty on purpose, so no mouse-up handler is pushed and no plane points are drawn.
        /// </summary>
        public override void LMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Mouse moves are not passed to the controller, unlike in the base command.
        /// </summary>
        public override void MouseMove(object sender, MouseEventArgs e)
        {
            if (e.RightButton == MouseButtonStates.Released) // no button pressed (check if dragging)
            {
                Object pickObject = ((Sylenix.Graphics.Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y, (uint)(PickMode.PM_SUBOBJECT | PickMode.PM_PICKPRECISE));
                if (pickObject == null)
                {
                    SetCursor(Cursors.Arrow, e);
                }
                else if (pickObject.GetType() == typeof(NestedPart))
                {
                    SetCursor(Cursors.Arrow, e);
                }
                else if (pickObject.GetType() == typeof(MillBoundary))
                {
                    SetCursor(Cursors.SuspSelect, e);
                }
                else
                    SetCursor(Cursors.Arrow, e);
            }
        }
    }
}
