/*
 * Interactive command for editing the parameters of one preparation line, built on FindPrepLine.
 * It starts with the line selected in the current context, or with a line passed in. PreExecute
 * installs its own mouse-move, mouse-down and key-down handlers on the navigation stack and locks
 * the selection for the duration of the command. A left click on another preparation line switches
 * to it through SelectPrepLine. A left click on anything else, or on empty space, clears the line
 * and ends the command.
 */
using System;
using System.Collections.Generic;
using Sylenix.Utils;
using Sylenix.Dental;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction;
using fmInterfaceBase.Interaction.Events;
using fmWPFBase.Utilities;

namespace bridaLia.Commands
{
    public class FindPrepLine_Selection : FindPrepLine
    {
        // private data
        private PrepLine mPrep;
        static LocString mLabel;
        // 
        // public properties
        public PrepLine Prep
        {
            get
            {
                return this.mPrep;
            }
            set
            {
                // Reassigning the same non-null line returns early; any other value, including
                // null, is stored.
                if ((this.mPrep != null) && (value != null))
                    if (this.mPrep == value)
                        return;
                this.mPrep = value;
            }
        }
        // 
        // ctor
        /// <summary>
        /// Started from a toolbar: edits the selected preparation line.
        /// </summary>
        public FindPrepLine_Selection()
            : this(fmInterfaceBase.Globals.GetCommandContext()?.ExactlyOneObjectSelected<PrepLine>())
        {
        }

        /// <summary>
        /// The line is stored through the Prep setter, so a null line is accepted and the command
        /// starts without one.
        /// </summary>
        public FindPrepLine_Selection(PrepLine prep)
        {
            this.Prep = prep;
            this.InitCommandMessages();
        }
        private void InitCommandMessages()
        {
            this.mShowObjectToolTipInformation = true;
            base.commandMessage.UserInteractionMessage = MultiLanguageUtil.TranslateStringID("Command_FindPrepLine_InsertDir_MainMessage", "Edit parameters for selected preparation line.");
        }
        //
        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("Command_FindPrepLine_InsertDir_Label", "Edit parameters for selected preparation line");
            }
            return mLabel;
        }
        public static bool CanBeExecuted(CommandContext cc)
        {
            // Always available; with no selected line the default constructor leaves Prep null.
            return true;
        }
        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            var validcmds = base.GetValidCommandsInContext(cc);
            // Adds SetViewToMarginLineInsertDirection to the command types the base returns for
            // this context.
            validcmds.Add(typeof(fmHyperDent.Commands.SetViewToMarginLineInsertDirection));
            return validcmds;
        }
        //
        // methods
        public override bool PreExecute(CommandContext cc)
        {
            // A null context fails the start before any handler is pushed.
            if (cc == null) return false;
            this.mCc = cc;
            this.mMouseMoveHandler = new fmInterfaceBase.Interaction.Events.MouseEventHandler(this.MouseMove);
            this.mCc.NavigationStack.PushMouseMoveHandler(this.mMouseMoveHandler);
            this.mMouseMouseDownHandler = new fmInterfaceBase.Interaction.Events.MouseButtonEventHandler(this.MouseDown);
            this.mCc.NavigationStack.PushMouseDownHandler(this.mMouseMouseDownHandler);
            this.mKeyDownHandler = new fmInterfaceBase.Interaction.Events.KeyEventHandler(this.KeyDown);
            mCc.NavigationStack.PushKeyDownHandler(this.mKeyDownHandler);
            // The current DisableChanges value is saved in mSelectionChangesDisabled before
            // selection events are switched off and changes are locked.
            this.mSelectionChangesDisabled = this.mCc.Selection.DisableChanges;
            this.mCc.Selection.EnableSelectionChangedEvent = false;
            this.mCc.Selection.DisableChanges = true;
            return true;
        }
        public override void PostExecute(CommandContext cc)
        {
            base.PostExecute(cc);
        }
        public override void MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.mCc == null) return;
            // Buttons other than the left one are passed to the context's controller when there is
            // one, and the command keeps running.
            if (e.ChangedButton != fmInterfaceBase.Interaction.Base.MouseButtonStates.LeftButton)
            {
                if (this.mCc.Controller != null) this.mCc.Controller.MouseDown(sender, e);
                return;
            }
            // Picking is limited to the free-object group, and the picked object decides between
            // switching lines and ending the command.
            Object filter = this.mCc.Scene.PickSelect(e.Position.X, e.Position.Y, (UInt32)PickGroup.FreeObjects);
            if (filter != null)
            {
                PrepLine p = filter as PrepLine;

                if (p != null)
                {
                    // Clicking the line already being edited does nothing. SelectPrepLine runs
                    // before Prep is updated, so during that call Prep still holds the previous
                    // line.
                    if (Prep != p)
                    {
                        SelectPrepLine(p);
                        Prep = p;
                    }
                    
                    return;
                }
            }

            // Reached for empty space and for any picked object that is not a preparation line.
            SelectPrepLine(null);
            this.FireCommandEnded();
        }
        public override void MouseUp(object sender, MouseButtonEventArgs e)
        {
            base.MouseUp(sender, e);
        }
        public override void MouseMove(object sender, MouseEventArgs e)
        {
            // Cursor feedback is updated only while the right button is released. The checks
            // compare exact runtime types, so only an object whose type is PrepLine gets the
            // handle cursor. Nested parts, other objects and empty space all show the arrow.
            if (e.RightButton == fmInterfaceBase.Interaction.Base.MouseButtonStates.ReleasedRightButton)
            {
                Object filter = this.mCc.Scene.PickSelect(e.Position.X, e.Position.Y, (UInt32)PickGroup.FreeObjects);
                if (filter == null)
                {
                    base.SetCursor(fmInterfaceBase.Interaction.Base.Cursors.ArrowCursor, e);
                    return;
                }
                if (filter.GetType() == typeof(NestedPart))
                {
                    base.SetCursor(fmInterfaceBase.Interaction.Base.Cursors.ArrowCursor, e);
                    return;
                }
                if (filter.GetType() == typeof(PrepLine))
                {
                    base.SetCursor(fmInterfaceBase.Interaction.Base.Cursors.HandleCursor, e);
                    return;
                }
                base.SetCursor(fmInterfaceBase.Interaction.Base.Cursors.ArrowCursor, e);
            }
        }
    }
}
