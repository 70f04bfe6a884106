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
    // This command selects corners of the implant interface that get additional milling by drill.
    public class FindInterfaceGeo_SelectCorner : FindInterfaceGeo_CreateCorner
    {
        #region member variable
        static LocString mLabel;
        #endregion member variable
        public FindInterfaceGeo_SelectCorner()
            : this(SelectedPart, SelectedScrewChannel, null)
        {
        }

        // This command is executed interactively. Thus the create command does not execute really, 
        // it only registers for the mouse event and starts to provide vision for the user (pre-view creating)
        public FindInterfaceGeo_SelectCorner(Sylenix.Dental.NestedPart part, ScrewChannel screw, ImplantInterfaceCorner selCorner)
            : base(part, screw, true, true, true, 1, 1, 0.1)
        {
            // The starting corner is only stored; SelectCorner is not called here.
            CurrentSelectedCorner = selCorner;

            InitCommandMessages();
        }

        private void InitCommandMessages()
        {
            mShowObjectToolTipInformation = true;
            commandMessage.UserInteractionMessage = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Command_FindScrewChannel_Corner_Create", "Click in corner to define additional milling by drill.");
        }

        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("Command_FindScrewChannel_Corner_Create", "Click in corner to define additional milling by drill.");
            }
            return mLabel;
        }

        /// <summary>
        /// Takes no context and always allows the command, so no channel selection is needed.
        /// </summary>
        public static bool CanBeExecuted()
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
            // A non-left click is passed to the controller; it returns early only if a controller
            // exists, and either way does nothing else.
            if (e.ChangedButton != fmInterfaceBase.Interaction.Events.MouseEventArgs.LEFT_MOUSE)
            {
                if (mCc.Controller != null)
                {
                    // Send Mouse down info to controller
                    mCc.Controller.MouseDown(sender, e);

                    return;
                }
            }
            else
            {
                // Sub-object picking is needed for corners to be hit on their own.
                Object pickObject = ((Sylenix.Graphics.Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y, (uint)(PickMode.PM_SUBOBJECT | PickMode.PM_PICKPRECISE));
                if (pickObject != null)
                {
                    ImplantInterfaceCorner corner = pickObject as ImplantInterfaceCorner;
                    if (corner != null)
                    {
                        // Clicking the corner that is already selected does nothing more.
                        if (CurrentSelectedCorner != corner)
                            SelectCorner(corner);

                        return;             // mouse event handling outside is enough 
                    }
                }

                // A click that hits no corner clears the corner selection and ends the command.
                SelectCorner(null);
                FireCommandEnded();
            }
        }

        /// <summary>
        /// Empty on purpose, so releasing the button does nothing in this command.
        /// </summary>
        public override void LMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        // mouse move events handling
        public void MouseMove(object sender, MouseEventArgs e)
        {
            if (mCc.Controller != null)
            {
                // Send Mouse move info to controller
                mCc.Controller.MouseMoveInfo(sender, e);
            }

            if (e.RightButton == MouseButtonStates.Released) // no button pressed (check if dragging)
            {
                // Hover uses surface picking, unlike the sub-object pick used on click, so a hover
                // result may not match what a click selects.
                Object pickObject = ((Sylenix.Graphics.Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y, (uint)(PickMode.PM_SURFACE | PickMode.PM_PICKPRECISE));
                if (pickObject == null)
                {
                    SetCursor(Cursors.Arrow, e);
                }
                else if (pickObject.GetType() == typeof(NestedPart))
                {
                    SetCursor(Cursors.SuspSelect, e);
                }
                else if (pickObject.GetType() == typeof(ScrewChannel) && ((pickObject as ScrewChannel).Type == mChannelType))
                {
                    SetCursor(Cursors.SuspSelect, e);
                }
                else if (pickObject.GetType() == typeof(ImplantInterfaceCorner))
                {
                    SetCursor(Cursors.Arrow, e);
                }
                else
                    SetCursor(Cursors.Arrow, e);

            }
        }

    }
}
