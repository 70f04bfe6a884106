/*
 * Lets the user pick screw channels of one channel type on a single part, keeping its own list of
 * picked channels in step with the shared command-context selection. PreExecute pushes mouse and
 * key handlers onto the navigation stack and locks the selection against changes. PostExecute pops
 * those handlers, restores the lock flag and drops every subscriber of the selection-changed
 * event. In between, clicks, Delete, Escape, the arrow keys and the public Select methods unlock
 * the selection briefly, rewrite it, restore the flags and report the new channel list to
 * subscribers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sylenix.Dental;
using Sylenix.Graphics;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using fmInterfaceBase.Commands;
using bridaLia.AppLogic;

namespace bridaLia.Commands
{
    public class FindScrewChannel : Command
    {
        /// <summary>
        /// Subscribers receive the command's own list object, not a copy, or null after
        /// ResetPartSelection, so they see later changes to it.
        /// </summary>
        public delegate void ScrewChannelSelectionChangedEventHandler(List<ScrewChannel> screwChannels);
        public event ScrewChannelSelectionChangedEventHandler ScrewChannelSelectionChangedEvent;

        /// <summary>
        /// Channels picked through this command, in pick order; navigation anchors on element 0 and
        /// CurrentSelectedScrewChannel reads it only when the count is exactly one.
        /// </summary>
        protected List<ScrewChannel> mCurrentSelectedScrewChannels = new List<ScrewChannel>();
        /// <summary>
        /// Each handler reference is kept so PostExecute pops only what was pushed; null means not
        /// pushed or already popped.
        /// </summary>
        protected KeyEventHandler mKeyDownHandler;
        protected KeyEventHandler mKeyUpHandler;
        protected MouseEventHandler mMouseMoveHandler;
        protected MouseButtonEventHandler mMouseLMouseDownHandler;
        protected MouseButtonEventHandler mMouseLMouseUpHandler;
        protected bool mAllowExplicitDetectFunctionality = true;
        protected ScrewChannelType mChannelType;
        /// <summary>
        /// Value of Selection.DisableChanges before PreExecute locked it, restored in PostExecute.
        /// </summary>
        protected bool mSelectionChangesDisabled;
        /// <summary>
        /// Part whose channels are listed and selected; it is put back into the selection whenever
        /// no channel stays selected.
        /// </summary>
        protected NestedPart mPart;

        /// <summary>
        /// Nullable so that null means not yet evaluated; being static, the first read by any
        /// instance fixes the value for all later ones.
        /// </summary>
        private static bool? mIsFeatureDetectionAllowed;
        public ScrewChannelType ChannelType { get { return mChannelType; } }

        /// <summary>
        /// A null screwChannel is allowed and leaves the pick list empty.
        /// </summary>
        public FindScrewChannel(NestedPart part, ScrewChannel screwChannel, ScrewChannelType channelType)
        {
            if (screwChannel != null) mCurrentSelectedScrewChannels.Add(screwChannel);
            mPart = part;
            mChannelType = channelType;

            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
            mShowObjectToolTipInformation = true;
        }

        /// <summary>
        /// The part and the screw channel of a command started from a toolbar: the part to prepare
        /// or of the selection, and the selected channel.
        /// </summary>
        protected static NestedPart SelectedPart => PrepareObjectGlobals.Instance.PartToPrepareOrSelected;
        /// <summary>
        /// Yields null when there is no command context or when not exactly one ScrewChannel is
        /// selected.
        /// </summary>
        protected static ScrewChannel SelectedScrewChannel => fmInterfaceBase.Globals.GetCommandContext()?.ExactlyOneObjectSelected<ScrewChannel>();

        /// <summary>
        /// Evaluates the cl check for the feature key only on first access and then serves the
        /// cached result.
        /// </summary>
        private static bool IsFeatureDetectionAllowed
        {
            get
            {
                if (mIsFeatureDetectionAllowed == null)
                {
                    bool isAllowed = hyperDENT.cl("featuredetect");
                    mIsFeatureDetectionAllowed = isAllowed;
                }
                return (bool)mIsFeatureDetectionAllowed;
            }
        }

        /// <summary>
        /// Adds the follow-up commands that may run while this one is active; DeleteScrewChannel is
        /// offered only when feature detection is allowed.
        /// </summary>
        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            List<Type> list = base.GetValidCommandsInContext(cc);
            if (IsFeatureDetectionAllowed) list.Add(typeof(DeleteScrewChannel));
            list.Add(typeof(fmHyperDent.Commands.MoveScrewChannel));
            list.Add(typeof(fmHyperDent.Commands.MoveScrewChannelBoundary));
            list.Add(typeof(fmHyperDent.Commands.MoveScrewChannelCylinder));
            list.Add(typeof(fmHyperDent.Commands.MergeScrewChannels));
            list.Add(typeof(fmHyperDent.Commands.SeparateScrewChannel));
            list.Add(typeof(fmHyperDent.Commands.StraightScrewChannel));
            list.Add(typeof(fmHyperDent.Commands.ResetScrewChannel));
            list.Add(typeof(fmHyperDent.Commands.AdjustExtGeoToInterface));
            list.Add(typeof(fmHyperDent.Commands.InvertScrewChannelDirection));
            list.Add(typeof(fmHyperDent.Commands.SetViewToScrewChannelAxis));
            return list;
        }

        /// <summary>
        /// Fails when the cl check for the screw-channel key fails. The part comes from
        /// PartToPrepare, or else from exactly one free selected NestedPart. When no part is found
        /// at all, the result is still true. A found part passes only if its type derives from one
        /// of the six abutment base types: a part typed as AbutmentCrown fails the first test and
        /// passes the second, so the method returns true.
        /// </summary>
        public static bool CanBeExecuted(CommandContext cc)
        {
            if (!hyperDENT.cl("screwchannels")) return false;

            NestedPart foundPart = PrepareObjectGlobals.Instance.PartToPrepare;
            if (foundPart == null) foundPart = cc.ExactlyOneFreeObjectSelected<NestedPart>();
            if (foundPart != null)
            {
                if (!foundPart.Part.Type.IsFromBaseType(PartType.Abutment()) &&
                    !foundPart.Part.Type.IsFromBaseType(PartType.AbutmentCrown()) &&
                    !foundPart.Part.Type.IsFromBaseType(PartType.AbutmentBridge()) &&
                    !foundPart.Part.Type.IsFromBaseType(PartType.AbutmentCrownBridge()) &&
                    !foundPart.Part.Type.IsFromBaseType(PartType.ReducedAbutmentCrown()) &&
                    !foundPart.Part.Type.IsFromBaseType(PartType.ReducedAbutmentCrownBridge())) return false;
            }
            return true;
        }

        /// <summary>
        /// CanBeExecuted runs first so nothing is pushed on failure, and mCc is stored before the
        /// handlers go on the stack because every handler reads it.
        /// </summary>
        public override bool PreExecute(CommandContext cc)
        {
            if (!CanBeExecuted(cc)) return false;
            mCc = cc;

            mMouseMoveHandler = MouseMove;
            cc.NavigationStack.PushMouseMoveHandler(mMouseMoveHandler);

            mMouseLMouseDownHandler = LMouseDown;
            cc.NavigationStack.PushMouseDownHandler(mMouseLMouseDownHandler);

            mKeyDownHandler = KeyDown;
            cc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);

            // The old lock flag must be read before it is overwritten with true, or PostExecute
            // could not restore it.
            mSelectionChangesDisabled = cc.Selection.DisableChanges;
            mCc.Selection.EnableSelectionChangedEvent = false;
            mCc.Selection.DisableChanges = true;

            return true;
        }

        /// <summary>
        /// Subscribers are removed first so no event fires during teardown; each handler field is
        /// cleared after popping, so a second call pops nothing.
        /// </summary>
        public override void PostExecute(CommandContext cc)
        {
            DisposeScrewChannelSelectionChangedEvent();

            if (mMouseMoveHandler != null) cc.NavigationStack.PopMouseMoveHandler();
            mMouseMoveHandler = null;

            if (mMouseLMouseDownHandler != null) cc.NavigationStack.PopMouseDownHandler();
            mMouseLMouseDownHandler = null;

            if (mMouseLMouseUpHandler != null) cc.NavigationStack.PopMouseUpHandler();
            mMouseLMouseUpHandler = null;

            // A non-null key-down handler marks a completed PreExecute, so the selection flags are
            // restored only in that case.
            if (mKeyDownHandler != null)
            {
                cc.NavigationStack.PopKeyDownHandler();
                cc.Selection.DisableChanges = mSelectionChangesDisabled;
                cc.Selection.EnableSelectionChangedEvent = true;
            }
            mKeyDownHandler = null;

            if (mKeyUpHandler != null) cc.NavigationStack.PopKeyUpHandler();
            mKeyUpHandler = null;
        }

        /// <summary>
        /// Returns false because all work happens in the pushed input handlers.
        /// </summary>
        public override bool Execute(CommandContext cc)
        {
            return false;
        }

        public virtual void KeyDown(object sender, KeyEventArgs e)
        {
            if (mCc.Controller != null) mCc.Controller.KeyDown(sender, e);
        }

        /// <summary>
        /// Delete is always consumed, even with nothing selected. Escape is consumed only when
        /// ResetPartSelection acted, and the arrows only when navigation found channels. Any other
        /// key returns false so it is handled elsewhere.
        /// </summary>
        public override bool KeyStroke(Keys key, ModifierKeys modifiers)
        {
            if (key == Keys.Delete)
            {
                if (mCurrentSelectedScrewChannels.Count > 0)
                {
                    if (DeleteSelectedScrewChannel()) ResetPartSelection(true);
                }
                return true;
            }
            else if (key == Keys.Escape)
            {
                if (ResetPartSelection(false)) return true;
            }
            else if (key == Keys.Left || key == Keys.Right)
            {
                if (NavigateScrewChannelSelection(key == Keys.Right)) return true;
            }
            return false;
        }

        /// <summary>
        /// The cursor is updated only while the right button is up, so a right-button drag keeps
        /// whatever cursor is set. Only a hit on a NestedPart gets the hatch cursor; every other
        /// outcome gets the default.
        /// </summary>
        public virtual void MouseMove(object sender, MouseEventArgs e)
        {
            if (mCc.Controller != null) mCc.Controller.MouseMoveInfo(sender, e);

            if (e.RightButton == MouseButtonStates.Up)
            {
                object foundEntity = ((Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y, 2u);
                if (foundEntity == null) SetCursor(Cursors.Default, e);
                else if (foundEntity.GetType() == typeof(NestedPart)) SetCursor(Cursors.MoveSchraffur, e);
                else if (foundEntity.GetType() == typeof(ScrewChannel) && (foundEntity as ScrewChannel).Type == mChannelType) SetCursor(Cursors.Default, e);
                else SetCursor(Cursors.Default, e);
            }
        }

        /// <summary>
        /// Buttons other than the left go to the controller. A left click compares exact runtime
        /// types, so it selects a channel only of this command's type, and a hit on a NestedPart
        /// goes to SelectPart.
        /// </summary>
        public virtual void LMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButtons.Left)
            {
                if (mCc.Controller != null) mCc.Controller.MouseDown(sender, e);
                return;
            }
            object foundObject = ((Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y, 2u);
            if (foundObject == null) return;

            if (foundObject.GetType() == typeof(ScrewChannel) && (foundObject as ScrewChannel).Type == mChannelType)
            {
                SelectScrewChannel((ScrewChannel)foundObject);
            }
            else if (foundObject.GetType() == typeof(NestedPart))
            {
                SelectPart((NestedPart)foundObject);
            }
        }

        public virtual void ClearCache()
        {
        }
        /// <summary>
        /// Without force, it acts only when at least one free ScrewChannel is selected in the
        /// context, and returns false otherwise. It replaces the selection with mPart, empties the
        /// pick list and raises the event with null. The finally block leaves changes disabled and
        /// the changed event enabled even if a step throws.
        /// </summary>
        public bool ResetPartSelection(bool force = false)
        {
            if (!mCc.IsAtLeastOneFreeObjectSelected<ScrewChannel>() && !force) return false;
            try
            {
                mCc.Selection.DisableChanges = false;
                mCc.Selection.EnableSelectionChangedEvent = false;
                mCc.Selection.Clear();
                mCc.Selection.Add(mPart);
                mCurrentSelectedScrewChannels.Clear();
                if (ScrewChannelSelectionChangedEvent != null) ScrewChannelSelectionChangedEvent(null);
            }
            finally
            {
                mCc.Selection.DisableChanges = true;
                mCc.Selection.EnableSelectionChangedEvent = true;
            }
            return true;
        }
        /// <summary>
        /// Returns null for zero or for several picked channels.
        /// </summary>
        public ScrewChannel CurrentSelectedScrewChannel
        {
            get
            {
                if (mCurrentSelectedScrewChannels.Count != 1) return null;
                return mCurrentSelectedScrewChannels[0];
            }
        }
        /// <summary>
        /// The static Ctrl key state is read here, not the event modifiers, so arrow navigation
        /// with Ctrl held also toggles. With Ctrl down, a channel is toggled in both the selection
        /// and the list, and null changes nothing. Without Ctrl, the list and the selection are
        /// replaced by the channel, or by mPart when it is null.
        /// </summary>
        public void SelectScrewChannel(ScrewChannel channel)
        {
            bool currentDisableChanges = mCc.Selection.DisableChanges;
            bool currentEnableSelChangedEvent = mCc.Selection.EnableSelectionChangedEvent;
            try
            {
                mCc.Selection.DisableChanges = false;
                mCc.Selection.EnableSelectionChangedEvent = false;
                if (fmInterfaceBase.Interaction.WinForms.WinFormsMouseKeyBinding.IsKeyDown_Static(Keys.ControlKey))
                {
                    if (channel != null)
                    {
                        if (mCc.Selection.IsSelected(channel))
                        {
                            mCc.Selection.Remove(channel);
                            mCurrentSelectedScrewChannels.Remove(channel);
                        }
                        else
                        {
                            mCc.Selection.Add(channel);
                            mCurrentSelectedScrewChannels.Add(channel);
                        }
                    }
                }
                else
                {
                    mCurrentSelectedScrewChannels.Clear();
                    if (channel != null) mCurrentSelectedScrewChannels.Add(channel);
                    mCc.Selection.Clear();
                    if (channel != null) mCc.Selection.Add(channel);
                    else mCc.Selection.Add(mPart);
                }
            }
            finally
            {
                // The event fires from the finally block after the flags are restored, so
                // subscribers are told even when a selection call throws.
                mCc.Selection.EnableSelectionChangedEvent = true;
                mCc.Selection.DisableChanges = currentDisableChanges;
                mCc.Selection.EnableSelectionChangedEvent = currentEnableSelChangedEvent;
                if (ScrewChannelSelectionChangedEvent != null) ScrewChannelSelectionChangedEvent(mCurrentSelectedScrewChannels);
            }
        }
        /// <summary>
        /// Selects the prep line alone, or mPart when it is null; it neither touches the pick list
        /// nor raises the event.
        /// </summary>
        public void SelectAbutmentBase(PrepLine prepLine)
        {
            bool currentDisableChanges = mCc.Selection.DisableChanges;
            bool currentEnableSelChangedEvent = mCc.Selection.EnableSelectionChangedEvent;
            try
            {
                mCc.Selection.DisableChanges = false;
                mCc.Selection.EnableSelectionChangedEvent = false;
                mCc.Selection.Clear();
                if (prepLine != null) mCc.Selection.Add(prepLine);
                else mCc.Selection.Add(mPart);
            }
            finally
            {
                mCc.Selection.EnableSelectionChangedEvent = true;
                mCc.Selection.DisableChanges = currentDisableChanges;
                mCc.Selection.EnableSelectionChangedEvent = currentEnableSelChangedEvent;
            }
        }

        /// <summary>
        /// The argument only gates the call, and it is mPart that gets selected. The event fires
        /// only if the pick list was non-empty, after the flags are restored.
        /// </summary>
        public void SelectPart(NestedPart nPart)
        {
            if (nPart == null) return;
            bool currentDisableChanges = mCc.Selection.DisableChanges;
            bool currentEnableSelChangedEvent = mCc.Selection.EnableSelectionChangedEvent;
            try
            {
                mCc.Selection.DisableChanges = false;
                mCc.Selection.EnableSelectionChangedEvent = false;
                mCc.Selection.Clear();
                if (mPart != null) mCc.Selection.Add(mPart);
            }
            finally
            {
                mCc.Selection.EnableSelectionChangedEvent = true;
                mCc.Selection.DisableChanges = currentDisableChanges;
                mCc.Selection.EnableSelectionChangedEvent = currentEnableSelChangedEvent;
            }
            if (mCurrentSelectedScrewChannels.Count > 0)
            {
                mCurrentSelectedScrewChannels.Clear();
                if (ScrewChannelSelectionChangedEvent != null) ScrewChannelSelectionChangedEvent(mCurrentSelectedScrewChannels);
            }
        }

        /// <summary>
        /// Implant-type commands walk the implant interfaces and the others walk GetAnyHoles. The
        /// anchor is the first picked channel, matched by ID. Stepping past either end selects none
        /// (the part). With no anchor found, forward starts at the first channel and backward at
        /// the last. Example with three channels and index 2 selected: Right selects null, and the
        /// next Right selects channels[0]. The method returns false only when there is no part or
        /// no channel.
        /// </summary>
        public bool NavigateScrewChannelSelection(bool navigateForward)
        {
            if (mPart != null && mPart.Part != null)
            {
                ScrewChannel[] channels;
                if (mChannelType == ScrewChannelType.SCREW_CHANNEL_IMPLANT) channels = mPart.Part.GetImplantInterfaces();
                else channels = mPart.Part.GetAnyHoles();
                if (channels != null && channels.Length > 0)
                {
                    ScrewChannel nextScrewChannel = null;
                    if (mCurrentSelectedScrewChannels.Count > 0)
                    {
                        for (int k = 0; k < channels.Length; k++)
                        {
                            if (channels[k].ID == mCurrentSelectedScrewChannels[0].ID)
                            {
                                if (navigateForward)
                                {
                                    if (k == (channels.Length - 1))
                                    {
                                        SelectScrewChannel(null);
                                        return true;
                                    }
                                    else
                                    {
                                        nextScrewChannel = channels[k + 1];
                                        break;
                                    }
                                }
                                else
                                {
                                    if (k == 0)
                                    {
                                        SelectScrewChannel(null);
                                        return true;
                                    }
                                    else
                                    {
                                        nextScrewChannel = channels[k - 1];
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if (nextScrewChannel != null)
                    {
                        SelectScrewChannel(nextScrewChannel);
                        return true;
                    }
                    else
                    {
                        if (navigateForward) SelectScrewChannel(channels[0]);
                        else SelectScrewChannel(channels[channels.Length - 1]);
                        return true;
                    }
                }
            }
            return false;
        }

        public void SelectAllScrewChannels(string cadInfo)
        {
            // A null or empty cadInfo falls back to selecting every channel.
            if (string.IsNullOrEmpty(cadInfo)) { SelectAllScrewChannels(); return; }
            if (mPart != null && mPart.Part != null)
            {
                ScrewChannel[] channels;
                if (mChannelType == ScrewChannelType.SCREW_CHANNEL_IMPLANT) channels = mPart.Part.GetImplantInterfaces();
                else channels = mPart.Part.GetAnyHoles();
                if (channels != null && channels.Length > 0)
                {
                    mCurrentSelectedScrewChannels.Clear();
                    bool currentDisableChanges = mCc.Selection.DisableChanges;
                    bool currentEnableSelChangedEvent = mCc.Selection.EnableSelectionChangedEvent;
                    try
                    {
                        mCc.Selection.DisableChanges = false;
                        mCc.Selection.EnableSelectionChangedEvent = false;
                        // mPart is taken out of the selection so that only channels stay selected.
                        if (mPart != null && mCc.Selection.IsSelected(mPart)) mCc.Selection.Remove(mPart);
                        foreach (ScrewChannel channel in channels)
                        {
                            // build a valid String for matching
                            StringBuilder sb = new StringBuilder();
                            // The key is NameHint followed by each non-empty additional hint, with
                            // a newline between entries only once text exists. NameHint "A" with
                            // hints {"", "B"} gives "A\nB"; an empty NameHint with {"B"} gives
                            // "B".
                            sb.Append(channel.NameHint);
                            string[] addNameHints = channel.AdditionalNameHints;
                            if (addNameHints != null)
                            {
                                foreach (string addNameHint in addNameHints)
                                {
                                    if (!String.IsNullOrEmpty(addNameHint))
                                    {
                                        if (sb.Length > 0) sb.Append("\n");
                                        sb.Append(addNameHint);
                                    }
                                }
                            }
                            // compare only cad infos have to be the same
                            if (sb.ToString() != cadInfo)
                            {
                                if (mCc.Selection.IsSelected(channel)) mCc.Selection.Remove(channel);
                            }
                            else
                            {
                                if (!mCc.Selection.IsSelected(channel)) mCc.Selection.Add(channel);
                                mCurrentSelectedScrewChannels.Add(channel);
                            }
                        }
                    }
                    finally
                    {
                        mCc.Selection.EnableSelectionChangedEvent = true;
                        mCc.Selection.DisableChanges = currentDisableChanges;
                        mCc.Selection.EnableSelectionChangedEvent = currentEnableSelChangedEvent;
                        if (ScrewChannelSelectionChangedEvent != null) ScrewChannelSelectionChangedEvent(mCurrentSelectedScrewChannels);
                    }
                }
            }
        }
        /// <summary>
        /// Puts every channel of this type into both the selection and the list, in part order, and
        /// removes mPart; with no channels nothing changes and no event fires.
        /// </summary>
        public void SelectAllScrewChannels()
        {
            if (mPart != null && mPart.Part != null)
            {
                ScrewChannel[] channels;
                if (mChannelType == ScrewChannelType.SCREW_CHANNEL_IMPLANT) channels = mPart.Part.GetImplantInterfaces();
                else channels = mPart.Part.GetAnyHoles();
                if (channels != null && channels.Length > 0)
                {
                    mCurrentSelectedScrewChannels.Clear();
                    bool currentDisableChanges = mCc.Selection.DisableChanges;
                    bool currentEnableSelChangedEvent = mCc.Selection.EnableSelectionChangedEvent;
                    try
                    {
                        mCc.Selection.DisableChanges = false;
                        mCc.Selection.EnableSelectionChangedEvent = false;
                        if (mPart != null && mCc.Selection.IsSelected(mPart)) mCc.Selection.Remove(mPart);
                        foreach (ScrewChannel channel in channels)
                        {
                            if (!mCc.Selection.IsSelected(channel)) mCc.Selection.Add(channel);
                            mCurrentSelectedScrewChannels.Add(channel);
                        }
                    }
                    finally
                    {
                        mCc.Selection.EnableSelectionChangedEvent = true;
                        mCc.Selection.DisableChanges = currentDisableChanges;
                        mCc.Selection.EnableSelectionChangedEvent = currentEnableSelChangedEvent;
                        if (ScrewChannelSelectionChangedEvent != null) ScrewChannelSelectionChangedEvent(mCurrentSelectedScrewChannels);
                    }
                }
            }
        }

        /// <summary>
        /// Zooms to the scene selection, but only when the pick list is non-empty.
        /// </summary>
        public void ZoomSelectedScrewChannel()
        {
            if (mCc != null && mCurrentSelectedScrewChannels.Count > 0) ((Scene)mCc.Scene).ZoomSelected();
        }

        protected bool DeleteSelectedScrewChannel()
        {
            // The cl check is re-run here instead of using the cached IsFeatureDetectionAllowed
            // value.
            if (!hyperDENT.cl("featuredetect")) return false;
            if (mCurrentSelectedScrewChannels.Count > 0 &&
                mPart != null && mPart.Part != null && DeleteObject<ScrewChannel>.CanBeExecuted(mCc))
            {
                // The delete runs through CommandHandler with force. If Ctrl is held, the
                // following SelectScrewChannel(null) leaves the selection as it is, but the
                // KeyStroke callers then call ResetPartSelection(true).
                if (CommandHandler.GetInstance().CommandExeForce(new DeleteScrewChannel()))
                {
                    SelectScrewChannel(null);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Removes each subscriber from the invocation list one by one, leaving the event null so
        /// no outside handler stays attached after the command ends.
        /// </summary>
        protected void DisposeScrewChannelSelectionChangedEvent()
        {
            if (ScrewChannelSelectionChangedEvent != null)
            {
                foreach (ScrewChannelSelectionChangedEventHandler handler in this.ScrewChannelSelectionChangedEvent.GetInvocationList())
                {
                    this.ScrewChannelSelectionChangedEvent -= handler;
                }
            }
        }
    }
}
