/*
 * Interactive command for editing the parameters of CSMillingPath screw channels on a nested part,
 * built on FindScrewChannel. It starts with either one channel or a list of channels held in
 * mCurrentSelectedScrewChannels. PreExecute installs its own mouse and key handlers and locks the
 * selection. Left clicks on milling-path channels pass them to SelectScrewChannel, with the Ctrl
 * key marking an extended selection. A plain left click elsewhere clears the channel and ends the
 * command.
 */
using fmInterfaceBase;
using System;
using System.Collections.Generic;
using Sylenix.Utils;
using Sylenix.Dental;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction;
using fmInterfaceBase.Interaction.Events;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.WinForms;
using fmWPFBase.Utilities;

namespace bridaLia.Commands
{
    public class FindScrewChannel_Selection : FindScrewChannel
    {
        // private data
        private ScrewChannel mScrew;
        static LocString mLabel;
        // 
        // public properties
        public ScrewChannel Screw
        {
            get
            {
                return this.mScrew;
            }
            set
            {
                // Reassigning the same non-null channel returns early; any other value, including
                // null, is stored.
                if ((this.mScrew != null) && (value != null))
                    if (this.mScrew == value)
                        return;
                this.mScrew = value;
            }
        }
        // 
        // ctor
        public FindScrewChannel_Selection(NestedPart part, ScrewChannel Screw) : base(part, Screw, ScrewChannelType.CSMillingPath)
        {
            // Both constructors fix the base channel type to CSMillingPath. This one stores the
            // single channel directly in the field, without going through the setter.
            this.mScrew = Screw;
            this.InitCommandMessages();
        }
        public FindScrewChannel_Selection(NestedPart part, List<ScrewChannel> screws) : base(part, null, ScrewChannelType.CSMillingPath)
        {
            // The list constructor starts with no single Screw and hands the whole list to the
            // inherited mCurrentSelectedScrewChannels.
            this.mScrew = null;
            this.mCurrentSelectedScrewChannels = screws;
            this.InitCommandMessages();
        }
        private void InitCommandMessages()
        {
            this.mShowObjectToolTipInformation = true;
            base.commandMessage.UserInteractionMessage = MultiLanguageUtil.TranslateStringID("Command_FindScrewChannel_Selection_MainMessage", "Edit parameters for selected Screw Channel");
        }
        //
        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                // Uses the same string ID as the interaction message in InitCommandMessages, with
                // slightly different fallback text.
                mLabel = new LocString("Command_FindScrewChannel_Selection_MainMessage", "Edit parameters for selected ScrewChannel");
            }
            return mLabel;
        }
        public static bool CanBeExecuted(CommandContext cc)
        {
            return true;
        }
        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            var validcmds = base.GetValidCommandsInContext(cc);
            validcmds.Add(typeof(fmHyperDent.Commands.SetViewToMarginLineInsertDirection));
            return validcmds;
        }
        //
        // methods
        public override bool PreExecute(CommandContext cc)
        {
            // A null context fails the start. Otherwise the three handlers are pushed before the
            // selection is locked, with mouse-down routed to LMouseDown. The previous
            // DisableChanges value is kept in mSelectionChangesDisabled.
            if (cc == null) return false;
            this.mCc = cc;
            this.mMouseMoveHandler = new MouseEventHandler(this.MouseMove);
            base.mCc.NavigationStack.PushMouseMoveHandler(this.mMouseMoveHandler);
            this.mMouseLMouseDownHandler = new MouseButtonEventHandler(this.LMouseDown);
            base.mCc.NavigationStack.PushMouseDownHandler(this.mMouseLMouseDownHandler);
            this.mKeyDownHandler = new KeyEventHandler(this.KeyDown);
            base.mCc.NavigationStack.PushKeyDownHandler(this.mKeyDownHandler);
            this.mSelectionChangesDisabled = this.mCc.Selection.DisableChanges;
            this.mCc.Selection.EnableSelectionChangedEvent = false;
            this.mCc.Selection.DisableChanges = true;
            return true;
        }
        public override void PostExecute(CommandContext cc)
        {
            base.PostExecute(cc);
        }

        public override void LMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.mCc == null) return;

            // special button handling (expand/collapse)
            if (e.ChangedButton != MouseButtonStates.LeftButton)
            {
                if (this.mCc != null) this.mCc.Controller?.MouseDown(sender, e);
                return;
            }
            // The Ctrl state is read from the static key binding at the moment of the click.
            Boolean extendSelection = WinFormsMouseKeyBinding.IsKeyDown_Static(Keys.ControlKey);
            Object filter = this.mCc.Scene.PickSelect(((MouseEventArgs)e).Position.X, ((MouseEventArgs)e).Position.Y, (UInt32)PickGroup.FreeObjects);
            if (filter != null)
            {
                ScrewChannel s = filter as ScrewChannel;
                if (s != null)
                {
                    // Channels of other types are treated like empty space and fall through to the
                    // code below.
                    if (s.Type == ScrewChannelType.CSMillingPath)
                    {
                        // SelectScrewChannel is called when the click hits a different channel,
                        // when more than one channel is currently selected, or when Ctrl is held.
                        // For example, clicking the single selected channel again without Ctrl
                        // changes nothing. The same click with two channels selected calls it
                        // again.
                        if ((Screw != s) || mCurrentSelectedScrewChannels.Count > 1 || extendSelection)
                        {
                            SelectScrewChannel(s);
                            Screw = s;
                        }
                        return;
                    }
                }
            }
            // With Ctrl held, a miss keeps the command running and leaves the channels as they
            // were. Without Ctrl, the channel is cleared and the command ends.
            if (extendSelection == false)
            {
                SelectScrewChannel(null);
                this.FireCommandEnded();
                return;
            }

        }

        public override void MouseMove(object sender, MouseEventArgs e)
        {
            // The cursor is set only while the right button is released. The handle cursor appears
            // only over an object whose runtime type is exactly ScrewChannel and whose channel
            // type is CSMillingPath; everything else shows the arrow.
            if (e.RightButton == MouseButtonStates.ReleasedRightButton)
            {
                Object filter = this.mCc.Scene.PickSelect(e.Position.X, e.Position.Y, (UInt32)PickGroup.FreeObjects);
                if (filter == null)
                {
                    base.SetCursor(Cursors.ArrowCursor, e);
                    return;
                }
                if (filter.GetType() == typeof(NestedPart))
                {
                    base.SetCursor(Cursors.ArrowCursor, e);
                    return;
                }
                if (filter.GetType() == typeof (ScrewChannel) && (filter as ScrewChannel).Type == ScrewChannelType.CSMillingPath)
                {
                    base.SetCursor(fmInterfaceBase.Interaction.Base.Cursors.HandleCursor, e);
                    return;
                }
                base.SetCursor(Cursors.ArrowCursor, e);
            }
        }


    }
}
