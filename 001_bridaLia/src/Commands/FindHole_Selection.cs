/*
 * Lets the user pick which hole-type screw channel of a part is being edited, on top of the
 * FindHole command's parameter editing. PreExecute installs this class's own mouse-move,
 * mouse-down and key-down handlers on the navigation stack and locks the scene selection, without
 * calling the base PreExecute. Clicks go through LMouseDown, which picks in the scene and either
 * switches to the clicked hole or, on a click away from any hole without Ctrl, clears the screw
 * channel selection and ends the command. MouseMove only changes the cursor to show where a click
 * would land on a hole.
 */
using System;
using System.Collections.Generic;
using Sylenix.Dental;
using Sylenix.Utils;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using fmWPFBase.Utilities;
using Sylenix.Geo;
using CommandHandler = fmInterfaceBase.Commands.CommandHandler;
using Sylenix.Graphics;
namespace bridaLia.Commands
{
    public class FindHole_Selection : FindHole
    {
        #region Data members
        /// <summary>
        /// Screw channel currently being edited; null when the command was started with a list of
        /// channels.
        /// </summary>
        private ScrewChannel mScrew = null;
        /// <summary>
        /// Label shared by all instances, created on the first GetLabel call.
        /// </summary>
        private static LocString mLabel;
        #endregion

        #region Properties
        public ScrewChannel Screw
        {
            get { return mScrew; }
            set
            {
                // Returns early only when both the current and the new value are non-null and the
                // same object; every other case, including setting null, is stored.
                if (!(mScrew == null || value == null) && mScrew == value)
                    return;
                mScrew = value;
            }
        }
        #endregion

        #region Ctor
        /// <summary>
        /// Edits a single channel, which is also handed to the base command.
        /// </summary>
        public FindHole_Selection(NestedPart part, ScrewChannel screw)
            : base(part, screw)
        {
            mScrew = screw;
            InitCommandMessages();
        }
        /// <summary>
        /// Starts with several selected channels and no current one. The base receives null, and
        /// the list goes into mCurrentSelectedScrewChannels, which LMouseDown reads to decide
        /// whether a click on the current channel must reselect.
        /// </summary>
        public FindHole_Selection(NestedPart part, List<ScrewChannel> screws)
            : base(part, null)
        {
            mScrew = null;
            mCurrentSelectedScrewChannels = screws;
            InitCommandMessages();
        }
        #endregion

        #region Private methods
        private void InitCommandMessages()
        {
            mShowObjectToolTipInformation = true;

            commandMessage.UserInteractionMessage = MultiLanguageUtil.TranslateStringID("Command_FindScrewChannel_Selection_MainMessage", "Edit parameters for selected Screw Channel");
        }
        #endregion

        #region Public methods
        /// <summary>
        /// The command context is not read; every call returns the same cached label.
        /// </summary>
        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
                mLabel = new LocString("Command_FindScrewChannel_Selection_MainMessage", "Edit parameters for selected ScrewChannel");
            return mLabel;
        }
        /// <summary>
        /// No precondition is checked, so the command is offered in every context.
        /// </summary>
        public static bool CanBeExecuted(CommandContext cc)
        {
            return true;
        }
        #endregion

        #region ICommand
        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            List<Type> commands = base.GetValidCommandsInContext(cc);
            // Adds view alignment to the insertion direction to the commands the base allows while
            // this one runs.
            commands.Add(typeof(fmHyperDent.Commands.SetViewToMarginLineInsertDirection));
            return commands;
        }
        public override bool PreExecute(CommandContext cc)
        {
            if (cc == null)
                return false;

            // Stored for the event handlers; LMouseDown returns early while it is null.
            mCc = cc;

            // Intercept mouse movements
            mMouseMoveHandler = new fmInterfaceBase.Interaction.Events.MouseEventHandler(MouseMove);
            mCc.NavigationStack.PushMouseMoveHandler(mMouseMoveHandler);

            // Intercept left mouse clicks
            mMouseLMouseDownHandler = new fmInterfaceBase.Interaction.Events.MouseButtonEventHandler(LMouseDown);
            mCc.NavigationStack.PushMouseDownHandler(mMouseLMouseDownHandler);

            mKeyDownHandler = new fmInterfaceBase.Interaction.Events.KeyEventHandler(KeyDown);
            mCc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);

            // Do not let the user select another object.
            mSelectionChangesDisabled = cc.Selection.DisableChanges;
            // Saves the previous lock state in mSelectionChangesDisabled, then mutes selection
            // change events and locks the selection while the command runs.
            mCc.Selection.EnableSelectionChangedEvent = false;
            mCc.Selection.DisableChanges = true;

            return true;
        }
        public override void PostExecute(CommandContext cc)
        {
            base.PostExecute(cc);
        }
        public override void LMouseDown(object sender, fmInterfaceBase.Interaction.Events.MouseButtonEventArgs e)
        {
            #region StandardImplementation
            // If command is interrupted forward mouse event to controller.
            if (mCc == null)
                return;
            // Any other button event is passed to the controller so the normal scene handling
            // still receives it.
            if (e.ChangedButton != MouseButtonStates.LEFT_MOUSEBUTTON_DOWN)
            {
                mCc?.Controller?.MouseDown(sender, e);
                return;
            }
            #endregion StandardImplementation

            // When Ctrl is held, a click on a hole always reselects it, and a click beside a hole
            // keeps the current selection.
            bool screwChannelMode = fmInterfaceBase.Interaction.WinForms.WinFormsMouseKeyBinding.IsKeyDown_Static(Keys.ControlKey);

            uint xx = (uint)e.Position.X;
            uint yy = (uint)e.Position.Y;

            // First find out if a screw channel has been hit and if so select it.
            Object o = ((Sylenix.Graphics.Scene)mCc.Scene).PickSelect(xx, yy, (uint)Sylenix.Graphics.Scene.Target.POINT);
            // A null result from PickSelect is treated as no hit.
            if (o != null)
            {
                ScrewChannel screw = o as ScrewChannel;
                if(screw != null && screw.Type == ScrewChannelType.HOLE)
                {
                    // Reselects when the hole differs from the current one, when more than one
                    // channel is currently selected, or when Ctrl is held. Clicking the current
                    // single channel does nothing. A hit on a hole always returns here, so it
                    // never ends the command.
                    if ((Screw != screw || mCurrentSelectedScrewChannels.Count > 1) || screwChannelMode)
                    {
                        SelectScrewChannel(screw);
                        Screw = screw;   
                    }
                    return;
                }
            }

            // CTRL pressed: Do not deselect the screw channel when user clicked on free space
            if (!screwChannelMode)
            {
                // Without Ctrl, a click on empty space or on anything other than a hole clears the
                // screw channel selection and ends the command. With Ctrl, such a click has no
                // effect.
                SelectScrewChannel(null);
                FireCommandEnded();
                return;
            }
        }
        public override void MouseMove(object sender, fmInterfaceBase.Interaction.Events.MouseEventArgs e)
        {
            // The cursor is only updated while the right button is released. ARROW_ADD marks a
            // hole-type screw channel. Because the type check is an exact match, objects of a type
            // derived from ScrewChannel get the plain arrow.
            if (e.RightButton == MouseButtonStates.RELEASED)
            {
                Object o = ((Sylenix.Graphics.Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y, (uint)Sylenix.Graphics.Scene.Target.POINT);
                if (o == null)
                    base.SetCursor(Cursors.ARROW, e);
                else if (o.GetType() == typeof(NestedPart))
                    base.SetCursor(Cursors.ARROW, e);
                else if (o.GetType() == typeof(ScrewChannel) && (o as ScrewChannel).Type == ScrewChannelType.HOLE)
                    base.SetCursor(Cursors.ARROW_ADD, e);
                else
                    base.SetCursor(Cursors.ARROW, e);
            }
        }
        #endregion
    }
}
