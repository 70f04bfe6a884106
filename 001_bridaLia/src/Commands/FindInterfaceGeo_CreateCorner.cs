/*
 * Command that adds drill-milled corners to the selected screw channel and lets the user select
 * them. PreExecute pushes mouse-move, mouse-down and key-down handlers and locks the selection.
 * PostExecute restores the saved lock state, removes the event subscribers and pops the handlers
 * that were pushed. While explicit detection is allowed and a channel is selected, a click on the
 * part feeds an ImplantInterfaceCornerDrawControl; once its marker is defined, that point becomes
 * a new corner of the channel. Clicking a corner or channel selects it, and the Left and Right
 * arrows cycle through the channel's corners before falling back to channel navigation.
 */
using System;
using System.Collections.Generic;
using fmWPFBase.Utilities;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Components;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using Sylenix.Dental;
using Sylenix.Graphics;
using Sylenix.Utils;

namespace bridaLia.Commands
{
    public class FindInterfaceGeo_CreateCorner : FindScrewChannel
    {
        /// <summary>
        /// Collects the clicked corner position. It is recreated after each defined marker and is
        /// null while no corner is being placed.
        /// </summary>
        private ImplantInterfaceCornerDrawControl mCornerDrawControl;
        /// <summary>
        /// Corner created by the last placement, kept so Backspace can delete it and Enter can
        /// accept it.
        /// </summary>
        private ImplantInterfaceCorner mCurrentDrawnCorner;
        /// <summary>
        /// Corner chosen by a click or by arrow navigation; NavigateCornerSelection starts from it.
        /// </summary>
        private ImplantInterfaceCorner mCurrentSelectedCorner;

        public delegate void CornerSelectionChangedEventHandler(ImplantInterfaceCorner corner);

        /// <summary>
        /// Raised with the newly selected corner, or with null when the corner selection is
        /// cleared. PostExecute removes every subscriber.
        /// </summary>
        public event CornerSelectionChangedEventHandler CornerSelectionChangedEvent;
        private bool mHasBeenDisposed;

        /// <summary>
        /// Uses the statically selected part and screw channel, with explicit detection turned on.
        /// </summary>
        public FindInterfaceGeo_CreateCorner()
            : this(SelectedPart, SelectedScrewChannel, false, true, true, 1, 1, 0.4)
        {
        }

        /// <summary>
        /// Only allowExplicitDetectFunctionality is stored here. The base always receives
        /// ScrewChannelType.ScrewChannel as the channel type.
        /// </summary>
        public FindInterfaceGeo_CreateCorner(NestedPart part, ScrewChannel screwChannel,
            bool findScrewPlateau, bool allowExplicitDetectFunctionality,
            bool subSelectModePlane, int planeCategory, int findScrewChannelAngleTolerance, double minCylinderLength)
            : base(part, screwChannel, ScrewChannelType.ScrewChannel)
        {
            mAllowExplicitDetectFunctionality = allowExplicitDetectFunctionality;
            InitializeCommandMessages();
        }
        
        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            return base.GetValidCommandsInContext(cc);
        }

        private void InitializeCommandMessages()
        {
            commandMessage.UpdateImmediately = true;
            commandMessage.UserInteractionMessage = MultiLanguageUtil.TranslateStringID("Command_FindScrewChannel_Corner_Create", "Click in corner to define additional milling by drill.");
            commandMessage.MessageType = CommandMessage.MessageTypeEnum.Status;
        }
        
        public ImplantInterfaceCorner CurrentSelectedCorner
        {
            get { return mCurrentSelectedCorner; }
            set { mCurrentSelectedCorner = value; }
        }
        
        /// <summary>
        /// Requires the static check called with "screwchannels" to pass and exactly one free
        /// selected ScrewChannel. Zero or two selected channels both fail.
        /// </summary>
        public static bool CanBeExecuted(CommandContext cc)
        {
            if (!hyperDENT.cl("screwchannels"))
                return false;
            
            return ((cc.AtLeastOneFreeObjectSelected<ScrewChannel>().Count == 1));
        }

        /// <summary>
        /// The DisableChanges value in force before the command is saved, so PostExecute can
        /// restore it instead of forcing a fixed value.
        /// </summary>
        public override bool PreExecute(CommandContext cc)
        {
            if (!CanBeExecuted(cc))
                return false;

            mCc = cc;
            
            mMouseMoveHandler = MouseMove;
            cc.NavigationStack.PushMouseMoveHandler(mMouseMoveHandler);
            mMouseLMouseDownHandler = LMouseDown;
            cc.NavigationStack.PushMouseDownHandler(mMouseLMouseDownHandler);
            mKeyDownHandler = KeyDown;
            cc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);
            mSelectionChangesDisabled = cc.Selection.DisableChanges;;
            // The selection stays locked for the command's lifetime. In this class,
            // ResetCornerSelection and SelectCorner unlock it only briefly.
            mCc.Selection.EnableSelectionChangedEvent = false;
            mCc.Selection.DisableChanges = true;
            return true;
        }

        private void InitializeScrewChannelDraw()
        {
            if (mPart == null)
                return;
        }

        /// <summary>
        /// Returns without creating a control when there is no part. Otherwise it clears the last
        /// drawn corner, so Backspace and Enter only act on corners from the new placement.
        /// </summary>
        private void InitializeCornerDraw()
        {
            if (mPart == null)
                return;
            mCurrentDrawnCorner = null;
            mCornerDrawControl = new ImplantInterfaceCornerDrawControl(mPart, (Scene)mCc.Scene);
            mCornerDrawControl.AttachToScene();
        }

        /// <summary>
        /// Detaches and then disposes the control. The null field tells LMouseUp and the key
        /// handlers that no placement is active.
        /// </summary>
        private void DisposeCornerDraw()
        {
            if (mCornerDrawControl != null)
            {
                mCornerDrawControl.DetachFromScene();
                mCornerDrawControl.Dispose();
                mCornerDrawControl = null;
            }
        }

        /// <summary>
        /// Drops both corner references after the base cache is cleared.
        /// </summary>
        public override void ClearCache()
        {
            base.ClearCache();            
            if (mCurrentSelectedCorner != null)
                mCurrentSelectedCorner = null;
            if (mCurrentDrawnCorner != null)
                mCurrentDrawnCorner = null;
        }

        /// <summary>
        /// Removes only corner objects from the selection; the channel and other objects stay
        /// selected. The selection's own change event is off during the removal, and
        /// CornerSelectionChangedEvent is raised once with null.
        /// </summary>
        public void ResetCornerSelection()
        {
            try
            {
                mCc.Selection.DisableChanges = false;
                mCc.Selection.EnableSelectionChangedEvent = false;
                object[] objs = mCc.Selection.GetObjects();
                foreach (object o in objs)
                {
                    if (o != null)
                    {
                        ImplantInterfaceCorner sc = o as ImplantInterfaceCorner;
                        if (sc != null)
                            mCc.Selection.Remove(sc);
                    }
                }
                if (CornerSelectionChangedEvent != null)
                    CornerSelectionChangedEvent(null);
                mCurrentSelectedCorner = null;
            }
            finally
            {
                // Relocks the selection even if the removal throws. From here on the selection
                // change event is enabled, not disabled as PreExecute left it.
                mCc.Selection.DisableChanges = true;
                mCc.Selection.EnableSelectionChangedEvent = true;
            }
        }

        /// <summary>
        /// Corners are deselected while the handlers are still in place. The saved lock state is
        /// then restored, and each handler is popped only if its field shows it was pushed.
        /// </summary>
        public override void PostExecute(CommandContext cc)
        {
            ResetCornerSelection();
            cc.Selection.DisableChanges = mSelectionChangesDisabled;
            DisposeScrewChannelSelectionChangedEvent();
            if (CornerSelectionChangedEvent != null)
            {
                // Walks the invocation list and removes each delegate, so no subscriber outlives
                // the command.
                foreach (CornerSelectionChangedEventHandler handler in CornerSelectionChangedEvent.GetInvocationList())
                {
                    CornerSelectionChangedEvent -= handler;
                }
            }
            if (mMouseMoveHandler != null)
                cc.NavigationStack.PopMouseMoveHandler();
            mMouseMoveHandler = null;
            if (mMouseLMouseDownHandler != null)
                cc.NavigationStack.PopMouseDownHandler();
            mMouseLMouseDownHandler = null;
            if (mMouseLMouseUpHandler != null)
                cc.NavigationStack.PopMouseUpHandler();
            mMouseLMouseUpHandler = null;
            if (mKeyDownHandler != null)
                cc.NavigationStack.PopKeyDownHandler();
            mKeyDownHandler = null;
            if (mKeyUpHandler != null)
                cc.NavigationStack.PopKeyUpHandler();
            mKeyUpHandler = null;
            DisposeCornerDraw();
        }

        public override bool Execute(CommandContext cc)
        {
            return false;
        }

        /// <summary>
        /// Does nothing without a selected channel. Example: SelectCorner(c) leaves the selection
        /// as {channel, c}, and SelectCorner(null) leaves {channel}. The event fires after the
        /// selection is relocked, and any open draw control is discarded, which ends a pending
        /// placement.
        /// </summary>
        public void SelectCorner(ImplantInterfaceCorner corner)
        {
            if (CurrentSelectedScrewChannel == null)
                return;
            mCurrentSelectedCorner = corner;
            mCurrentDrawnCorner = null;
            try
            {
                mCc.Selection.DisableChanges = false;
                mCc.Selection.EnableSelectionChangedEvent = false;
                mCc.Selection.Clear();            
                mCc.Selection.Add(CurrentSelectedScrewChannel);
                if (mCurrentSelectedCorner != null)
                    mCc.Selection.Add(mCurrentSelectedCorner);
            }
            finally
            {
                mCc.Selection.DisableChanges = true;
                mCc.Selection.EnableSelectionChangedEvent = true;
            }
            if (CornerSelectionChangedEvent != null)
                CornerSelectionChangedEvent(mCurrentSelectedCorner);
            if (mCornerDrawControl != null)
                DisposeCornerDraw();
        }

        /// <summary>
        /// Not an override; PreExecute pushes this method directly. The part and channels of the
        /// matching type get the Part cursor; corners and everything else get the default.
        /// </summary>
        public void MouseMove(object sender, MouseEventArgs e)
        {
            if (mCc.Controller != null)
                mCc.Controller.MouseMoveInfo(sender, e);
            if (e.RightButton == MouseButtonStates.Up)
            {
                object co = ((Scene)mCc.Scene).PickSelect((UInt32)e.Position.X, (UInt32)e.Position.Y, 2);
                if (co == null)
                {  // Nothing found
					SetCursor(Cursors.Default, e);
                }
                else if (co.GetType() == typeof(NestedPart))
                {
					SetCursor(Cursors.Part, e);
                }
                else if ((co.GetType() == typeof(ScrewChannel)) && ((co as ScrewChannel).Type == mChannelType))
                {
                    SetCursor(Cursors.Part, e);
                }
                else if (co.GetType() == typeof(ImplantInterfaceCorner))
                {
                    SetCursor(Cursors.Default, e);
                }
                else
                {
                    SetCursor(Cursors.Default, e);
                }
            }
        }

        public override void LMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButtonStates.Left)
            {
                if (mCc.Controller != null)
                    mCc.Controller.MouseDown(sender, e);
                return;
            }

            Object co = ((Scene)mCc.Scene).PickSelect((UInt32)e.Position.X, (UInt32)e.Position.Y, 2);
            if (co == null)
                return;

            // Corners and channels can only be picked with explicit detection on and a channel
            // selected. Otherwise such clicks fall through, and only a click on the part arms
            // LMouseUp.
            if (mAllowExplicitDetectFunctionality && (CurrentSelectedScrewChannel != null))
            {
                if (co.GetType() == typeof(ImplantInterfaceCorner))
                {
                    // A clicked corner is selected only if its ID belongs to the selected channel.
                    // Corners of other channels are ignored, but the click is consumed either way.
                    ImplantInterfaceCorner[] possibleCorners = CurrentSelectedScrewChannel.GetAllCorners();
                    if ((possibleCorners != null) && (possibleCorners.Length > 0))
                    {
                        foreach (ImplantInterfaceCorner corner in possibleCorners)
                        {
                            if (corner.ID == (co as ImplantInterfaceCorner).ID)
                            {
                                SelectCorner(co as ImplantInterfaceCorner);
                            }
                        }
                    }
                    return;
                }
                else if ((co.GetType() == typeof(ScrewChannel)) && ((co as ScrewChannel).Type == mChannelType))
                {
                    SelectScrewChannel(co as ScrewChannel);
                    return;
                }
            }
            
            // Placement starts on release, when LMouseUp adds the point and pops this handler.
            if (co.GetType() == typeof(NestedPart))
            {
                mMouseLMouseUpHandler = LMouseUp;
                mCc.NavigationStack.PushMouseUpHandler(mMouseLMouseUpHandler);
            }
        }

        public virtual void LMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButtonStates.Left)
            {
                if (mCc.Controller != null)
                    mCc.Controller.MouseUp(sender, e);
                return;
            }

            if (mMouseLMouseUpHandler != null)
                mCc.NavigationStack.PopMouseUpHandler();
            mMouseLMouseUpHandler = null;

            // Without explicit detection or a selected channel, the release only pops the handler.
            if (mAllowExplicitDetectFunctionality && (CurrentSelectedScrewChannel != null))
            {
                // A defined marker means the previous placement is finished, so the next click
                // restarts with a fresh control instead of extending the old one.
                if (mCornerDrawControl == null)
                    InitializeCornerDraw();
                else if (mCornerDrawControl.MarkerDefined)
                {
                    DisposeCornerDraw();
                    InitializeCornerDraw();
                }
                mCornerDrawControl.AddPoint((uint)e.Position.X, (uint)e.Position.Y, (uint)ImplantInterfaceCornerDrawControl.ImplantInterfaceCornerDrawControlPositioningType.FaceLocal);
            
                if (mCornerDrawControl.MarkerDefined)
                {
                    // AddCorner failures are swallowed. That click then adds no corner, and the
                    // draw control stays open with its marker.
                    try
                    {
                        mCurrentDrawnCorner = CurrentSelectedScrewChannel.AddCorner(mCornerDrawControl.PointPart);
                    }
                    catch
                    {
                    }
                }
            }
        }

        public override void KeyDown(object sender, KeyEventArgs e)
        {
	  		if (mCc.Controller != null)
			  	mCc.Controller.KeyDown(sender, e);
        }

        /// <summary>
        /// Returns false while a marker is still being placed (a control exists without a defined
        /// marker), without explicit detection, or when the channel has no corners. In those cases
        /// NavigateSelection falls back to channel navigation.
        /// </summary>
        public bool NavigateCornerSelection(bool navigateForward)
        {
            if ((mCornerDrawControl == null) || (mCornerDrawControl.MarkerDefined))
            {
                if ((CurrentSelectedScrewChannel != null) && (mAllowExplicitDetectFunctionality))
                {
                    ImplantInterfaceCorner[] corners = null;
                    if (CurrentSelectedScrewChannel != null)
                        corners = CurrentSelectedScrewChannel.GetAllCorners();
                    else if (mCurrentSelectedCorner != null)
                    {
                        ScrewChannel screwChannel = mCc.Model.FindScrewChannelOf(mCurrentSelectedCorner);
                        if (screwChannel != null)
                            corners = screwChannel.GetAllCorners();
                    }
                    // The cycle includes a state with no corner selected. Example with corners [a,
                    // b, c]: forward from b selects c, forward from c selects null, and the next
                    // forward selects a. Backward from a selects null, and the next backward
                    // selects c.
                    if ((mCurrentSelectedCorner != null) && (corners != null) && (corners.Length > 0))
                    {
                        ImplantInterfaceCorner nextCorner = null;
                        for (int i = 0; i < corners.Length; i++)
                        {
                            if (corners[i].ID == mCurrentSelectedCorner.ID)
                            {
                                if (navigateForward)
                                {
                                    if (i == corners.Length - 1)
                                    {
                                        SelectCorner(null);
                                        return true;
                                    }
                                    nextCorner = corners[i + 1];
                                    break;
                                }
                                else
                                {
                                    if (i == 0)
                                    {
                                        SelectCorner(null);
                                        return true;
                                    }
                                    nextCorner = corners[i - 1];
                                    break;
                                }
                            }
                        }
                        if (nextCorner != null)
                        {
                            SelectCorner(nextCorner);
                            return true;
                        }
                    }
                    // With no current corner, or with its ID not in the list, navigation starts at
                    // the first corner going forward or the last corner going backward.
                    if ((corners != null) && (corners.Length > 0))
                    {
                        if (navigateForward)
                            SelectCorner(corners[0]);
                        else
                            SelectCorner(corners[corners.Length - 1]);
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Corner navigation takes priority; channel navigation runs only when corner navigation
        /// returns false.
        /// </summary>
        private bool NavigateSelection(bool navigateForward)
        {
            return NavigateCornerSelection(navigateForward) || NavigateScrewChannelSelection(navigateForward);
        }
        
        public override bool KeyStroke(fmInterfaceBase.Interaction.Base.Keys key, ModifierKeys modifiers)
        {
            // Delete is always consumed, even when nothing is deleted.
            if (key == fmInterfaceBase.Interaction.Base.Keys.Delete)
            {
                if ((CommandHandler.GetInstance() != null) && mAllowExplicitDetectFunctionality)
                {
                    if (mCornerDrawControl != null)
                    {
                        // During a placement, a drawn corner or a deletable selection is removed
                        // through the DeleteObject command; otherwise the selected channel is
                        // deleted. The placement ends in either case.
                        if ((mCurrentDrawnCorner != null) || DeleteObject<ImplantInterfaceCorner>.CanBeExecuted(mCc))
                        {
                            if (CommandHandler.GetInstance().CommandExeForce(new DeleteObject<ImplantInterfaceCorner>()) == true)
                                mCurrentDrawnCorner = null;
                        }
                        else
                            DeleteSelectedScrewChannel();
                        DisposeCornerDraw();
                    }
                    else if ((mCurrentSelectedCorner != null) || DeleteObject<ImplantInterfaceCorner>.CanBeExecuted(mCc))
                    {
                        // When the corner is deleted, the current channel is selected again.
                        if (CommandHandler.GetInstance().CommandExeForce(new DeleteObject<ImplantInterfaceCorner>()) == true)
                            SelectScrewChannel(CurrentSelectedScrewChannel);
                    }
                    else
                        DeleteSelectedScrewChannel();
                }
                return true;
            }
            if (key == fmInterfaceBase.Interaction.Base.Keys.Escape)
            {
                // Escape clears a corner first. Only when there is no corner does it reset the
                // part selection, and it returns false if that reset reports nothing done.
                if ((mCurrentSelectedCorner != null) || (mCurrentDrawnCorner != null))
                {
                    SelectCorner(null);
                    return true;
                }
                else if (ResetPartSelection(false) == true)
                    return true;
            }
            else if (key == fmInterfaceBase.Interaction.Base.Keys.Back)
            {
                // Backspace removes the corner just added; a second Backspace, with no drawn
                // corner left, closes the draw control. The key is always consumed.
                if (mAllowExplicitDetectFunctionality && (mCornerDrawControl != null))
                {
                    if (mCurrentDrawnCorner != null)
                    {
                        CurrentSelectedScrewChannel.DeleteCorner(mCurrentDrawnCorner);
                        mCurrentDrawnCorner = null;
                    }
                    else
                        DisposeCornerDraw();
                }
                return true;
            }
            else if (key == fmInterfaceBase.Interaction.Base.Keys.Enter)
            {
                // Enter accepts a placed corner by closing the control; the corner stays on the
                // channel.
                if ((mCornerDrawControl != null) && (mCornerDrawControl.MarkerDefined) && (mCurrentDrawnCorner != null))
                {
                    DisposeCornerDraw();
                    return true;
                }
            }
            else if ((key == fmInterfaceBase.Interaction.Base.Keys.Left) || (key == fmInterfaceBase.Interaction.Base.Keys.Right))
            {
                // Right navigates forward and Left navigates backward.
                if (NavigateSelection(key == fmInterfaceBase.Interaction.Base.Keys.Right))
                    return true;
            }
            return false;
        }
        
        ~FindInterfaceGeo_CreateCorner()
        {
            Dispose(false);
        }

        public new void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeated calls return at once. The draw control is released only when disposing is true,
        /// and base.Dispose then runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (mHasBeenDisposed)
                return;
            if (disposing)
            {
                if (mCornerDrawControl != null)
                {
                    mCornerDrawControl.Dispose();
                    mCornerDrawControl = null;
                }
            }
            mHasBeenDisposed = true;
            base.Dispose(disposing);
        }
    }
}
