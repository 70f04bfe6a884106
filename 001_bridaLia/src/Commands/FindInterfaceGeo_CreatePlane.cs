/*
 * Lets the user, once a screw channel is selected on a part, click two points on the part surface
 * to derive a planar milling boundary, and select, step through, delete or cancel boundaries from
 * the keyboard. PreExecute pushes mouse-move, mouse-down and key-down handlers onto the navigation
 * stack and locks the selection. A left press on the part pushes a one-shot mouse-up handler,
 * whose release adds a point to a MillBoundaryDrawControl and, at two points, asks the screw
 * channel for a boundary. SelectPlaneBoundary and ResetPlaneSelection briefly unlock the selection
 * to rewrite it and notify PlaneBoundarySelectionChangedEvent listeners. PostExecute pops the
 * handlers, restores the caller's selection lock, drops listeners and disposes the draw control.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Linq;
using fmInterfaceBase;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Events;
using fmWPFBase.Utilities;
using fmInterfaceBase.Interaction.Base;
using fmHyperDent.Commands;
using Sylenix.Graphics;
using Sylenix.Geo;
using Sylenix.Dental;

namespace bridaLia.Commands
{
    // This command lets the user define milling plane boundaries of the selected screw channel
    // by setting two points on the part.
    public class FindInterfaceGeo_CreatePlane : FindScrewChannel
    {
        #region event
        /// <summary>
        /// Listeners receive the newly selected boundary, or null when the boundary selection is
        /// cleared.
        /// </summary>
        public delegate void PlaneBoundarySelectionChangedEventHandler(MillBoundary millBoundary);

        /// <summary>
        /// Raised by SelectPlaneBoundary and ResetPlaneSelection; every subscriber is removed in
        /// PostExecute, so listeners only live as long as one run of the command.
        /// </summary>
        public event PlaneBoundarySelectionChangedEventHandler PlaneBoundarySelectionChangedEvent;
        #endregion event

        #region member variable

        /// <summary>
        /// Non-null only while a two-point drawing is in progress or its result is still shown;
        /// KeyStroke and NavigatePlaneBoundarySelection branch on whether it is null and how many
        /// points it holds.
        /// </summary>
        private MillBoundaryDrawControl mPlaneBoundaryDrawControl;

        /// <summary>
        /// Result of FindPlanarSurfaceNear for the latest two-point drawing; stays null if that
        /// lookup throws, and is cleared on selection, Backspace and successful deletion.
        /// </summary>
        private MillBoundary mCurrentDrawnPlaneBoundary;

        /// <summary>
        /// Boundary picked or navigated to by the user; SelectPlaneBoundary keeps it in step with
        /// the MillBoundary held in the scene selection.
        /// </summary>
        private MillBoundary mCurrentSelectedPlaneBoundary;

        /// <summary>
        /// Passed unchanged as the last argument of FindPlanarSurfaceNear; the default of 1 is
        /// overwritten by the constructor.
        /// </summary>
        private int mPlaneCategory = 1;

        /// <summary>
        /// Makes Dispose(bool) run its body once, whether reached from Dispose() or from the
        /// finalizer.
        /// </summary>
        private bool mHasBeenDisposed = false; 
        #endregion member variable

        #region constructor
        /// <summary>
        /// Uses the currently selected part and screw channel, with explicit detection enabled and
        /// plane category 1.
        /// </summary>
        public FindInterfaceGeo_CreatePlane()
            : this(SelectedPart, SelectedScrewChannel, false, true, true, 1, 1, 0.4)
        {
        }

        public FindInterfaceGeo_CreatePlane( NestedPart part, ScrewChannel screwChannel, bool findScrewPlateau, bool allowExplicitDetectFunctionality, bool subSelectModePlane, int planeCategory, int findScrewChannelAngleTolerance, double minCylinderLength  )
            : base( part, screwChannel, ScrewChannelType.SCQC_SecureChannel  )
        {
            // Inherited flag that gates boundary picking, drawing, Delete, Backspace and
            // navigation throughout this class.
            mAllowExplicitDetectFunctionality = allowExplicitDetectFunctionality;
            mPlaneCategory = planeCategory;

            // Must run after the base constructor so the inherited commandMessage exists.
            InitializeCommandMessages();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Returns the base list unchanged; derived commands extend this list.
        /// </summary>
        public override System.Collections.Generic.List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            return base.GetValidCommandsInContext(cc);
        }

        /// <summary>
        /// UserInteractionMessage is shown while drawing or when no boundary is selected;
        /// SupportMessage replaces it once a boundary is selected in SelectPlaneBoundary.
        /// </summary>
        private void InitializeCommandMessages()
        {
            commandMessage.UpdateImmediately = true;
            commandMessage.UserInteractionMessage = MultiLanguageUtil.TranslateStringID("Command_FindScrewChannel_PlaneBoundary_Create", "Set two points by clicking on begin and end of orthogonal planes to create milling boundary.");
            commandMessage.SupportMessage = MultiLanguageUtil.TranslateStringID("Command_FindScrewChannel_PlaneBoundary_Select", "Edit plane parameter of selected milling boundary.");
            commandMessage.MessageType = CommandMessage.MessageTypeEnum.OBJECT_INFORMATION_MESSAGE;
        }

        /// <summary>
        /// The setter only stores the field; unlike SelectPlaneBoundary it neither changes the
        /// scene selection nor raises PlaneBoundarySelectionChangedEvent.
        /// </summary>
        public MillBoundary CurrentSelectedPlaneBoundary
        {
            get { return mCurrentSelectedPlaneBoundary; }
            set
            {
                mCurrentSelectedPlaneBoundary = value;
            }
        }

        public MillBoundary CurrentDrawnPlaneBoundary
        {
            get { return mCurrentDrawnPlaneBoundary; }
        }

        public int PlaneCategory
        {
            get { return mPlaneCategory; }
            set { mPlaneCategory = value; }
        }


        /// <summary>
        /// Both checks must pass: the hyperDENT check and exactly one ScrewChannel in the list
        /// returned by AtLeastOneFreeObjectSelected; zero or two channels reject the command.
        /// </summary>
        public static bool CanBeExecuted(CommandContext cc)
        {
            if (!hyperDENT.cl("screwchannels"))
                return false;
            return cc.AtLeastOneFreeObjectSelected<ScrewChannel>().Count == 1;
        }

        // This command is executed interactively. Thus the create command does not execute really, 
        // it only registers for the mouse event and starts to provide vision for the user (pre-view creating)
        public override bool PreExecute(CommandContext cc)
        {
            // Returning here pushes no handlers, so the null checks in PostExecute then pop
            // nothing.
            if (!CanBeExecuted(cc))
                return false;
            // Stored so the mouse and key handlers, which receive no context, can reach the scene,
            // selection and navigation stack.
            mCc = cc;

            // Create an Event Handler that delegates member function calls of our command-class.
            mMouseMoveHandler = new MouseEventHandler(this.MouseMove);
            // Push event handle to command stack
            cc.NavigationStack.PushMouseMoveHandler(mMouseMoveHandler);

            // Only the press is registered here; the matching mouse-up handler is pushed per click
            // in LMouseDown.
            mMouseLMouseDownHandler = new MouseButtonEventHandler(LMouseDown);
            cc.NavigationStack.PushMouseDownHandler(mMouseLMouseDownHandler);

            // Key presses are only forwarded to the controller in KeyDown; command keys are
            // handled in KeyStroke.
            mKeyDownHandler = new KeyEventHandler(KeyDown);
            cc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);

            // Remember if selection changes are disabled in the caller context already
            // we want to undo only changes done in the command context, i.e. when respective command handler is active
            // in the top of the navigation stack.
            mSelectionChangesDisabled = cc.Selection.DisableChanges;
            // The previous DisableChanges value is captured first so PostExecute can restore the
            // caller's state instead of a hard-coded one.
            mCc.Selection.EnableSelectionChangedEvent = false;       // will enable it again, when finish command
            mCc.Selection.DisableChanges = true;      // disable changes from now on, until this handler gets popped from the navigation stack

            return true;
        }


        /// <summary>
        /// Drops both boundary references after the base cache is cleared; the draw control and the
        /// scene selection are left as they are.
        /// </summary>
        public override void ClearCache()
        {
            base.ClearCache();

            if (mCurrentSelectedPlaneBoundary != null)
            {
                mCurrentSelectedPlaneBoundary = null;
            }

            if (mCurrentDrawnPlaneBoundary != null)
            {
                mCurrentDrawnPlaneBoundary = null;
            }
        }


        /// <summary>
        /// Starts a fresh drawing: forgets the previously drawn boundary and attaches a new, empty
        /// draw control to the scene, then shows the drawing hint.
        /// </summary>
        private void InitializePlaneBoundaryDraw()
        {
            if (mPart == null)
                return;

            mCurrentDrawnPlaneBoundary = null;

            mPlaneBoundaryDrawControl = new MillBoundaryDrawControl(this.mPart, (Sylenix.Graphics.Scene)this.mCc.Scene);
            mPlaneBoundaryDrawControl.AttachToScene();

            InsertInformation(commandMessage.UserInteractionMessage);
        }

        /// <summary>
        /// Detaches before disposing so the scene holds no disposed drawable; setting the field to
        /// null is what the rest of the class reads as "no drawing".
        /// </summary>
        private void DisposePlaneBoundaryDraw()
        {
            if (mPlaneBoundaryDrawControl != null)
            {
                mPlaneBoundaryDrawControl.DetachFromScene();
                mPlaneBoundaryDrawControl.Dispose();
                mPlaneBoundaryDrawControl = null;
            }
        }

        /// <summary>
        /// Unlocks the selection only long enough to remove every MillBoundary, with
        /// selection-changed events suppressed; the finally block relocks it and turns those events
        /// back on even if a removal throws.
        /// </summary>
        public void ResetPlaneSelection()
        {
            try
            {
                mCc.Selection.DisableChanges = false;
                mCc.Selection.EnableSelectionChangedEvent = false;

                foreach (var obj in mCc.Selection.GetObjects())
                {
                    if (obj != null)
                    {
                        MillBoundary boundary = obj as MillBoundary;
                        if (boundary != null)
                        {
                            mCc.Selection.Remove(boundary);
                        }
                    }
                }

                // inform instances listening to this event about reseted plane boundary selection
                if (PlaneBoundarySelectionChangedEvent != null)
                {
                    // Listeners get null to signal that no boundary is selected any more.
                    PlaneBoundarySelectionChangedEvent(null);
                }

                mCurrentSelectedPlaneBoundary = null;
            }
            finally
            {
                mCc.Selection.DisableChanges = true;
                mCc.Selection.EnableSelectionChangedEvent = true;
            }
        }

        /// <summary>
        /// Order matters: the boundary selection is cleared while the selection is still under this
        /// command's control, then the caller's DisableChanges saved in PreExecute is restored,
        /// then listeners and input handlers are removed and the drawing is discarded.
        /// </summary>
        public override void PostExecute(CommandContext cc)
        {
            ResetPlaneSelection();
            cc.Selection.DisableChanges = mSelectionChangesDisabled;

            DisposeScrewChannelSelectionChangedEvent();

            if (PlaneBoundarySelectionChangedEvent != null)
            {
                // GetInvocationList returns a snapshot array, so handlers can be removed from the
                // event inside this loop.
                foreach (PlaneBoundarySelectionChangedEventHandler handler in PlaneBoundarySelectionChangedEvent.GetInvocationList())
                {
                    PlaneBoundarySelectionChangedEvent -= handler;
                }
            }

            // Each pop is guarded by its handler field so that only handlers this command pushed
            // are popped.
            if (mMouseMoveHandler != null)
                cc.NavigationStack.PopMouseMoveHandler();
            mMouseMoveHandler = null;

            if (mMouseLMouseDownHandler != null)
                cc.NavigationStack.PopMouseDownHandler();
            mMouseLMouseDownHandler = null;

            // A mouse-up handler is still present only when a left press on the part was not
            // followed by a release.
            if (mMouseLMouseUpHandler != null)
                cc.NavigationStack.PopMouseUpHandler();
            mMouseLMouseUpHandler = null;

            if (mKeyDownHandler != null)
                cc.NavigationStack.PopKeyDownHandler();
            mKeyDownHandler = null;

            if (mKeyUpHandler != null)
                cc.NavigationStack.PopKeyUpHandler();
            mKeyUpHandler = null;

            DisposePlaneBoundaryDraw();
        }

        /// <summary>
        /// Returns false because all work happens in the interactive handlers between PreExecute
        /// and PostExecute.
        /// </summary>
        public override bool Execute(CommandContext cc)
        {
            return false;
        }


        /// <summary>
        /// Does nothing without a selected screw channel. Otherwise the scene selection becomes the
        /// channel plus the given boundary, or the channel alone for null, the hint message
        /// switches accordingly, listeners are told after the selection is relocked, and any
        /// drawing in progress is discarded.
        /// </summary>
        public void SelectPlaneBoundary(MillBoundary boundary)
        {
            if (CurrentSelectedScrewChannel == null)
                return;

            mCurrentSelectedPlaneBoundary = boundary;
            mCurrentDrawnPlaneBoundary = null;

            try
            {
                mCc.Selection.DisableChanges = false;
                mCc.Selection.EnableSelectionChangedEvent = false;

                // Clearing and re-adding the channel keeps the channel selected while replacing
                // whatever boundary was selected before.
                mCc.Selection.Clear();
                mCc.Selection.Add(CurrentSelectedScrewChannel);

                if (mCurrentSelectedPlaneBoundary != null)
                {
                    mCc.Selection.Add(mCurrentSelectedPlaneBoundary);
                    InsertInformation(commandMessage.SupportMessage);
                }
                else
                    InsertInformation(commandMessage.UserInteractionMessage);
            }
            finally
            {
                mCc.Selection.DisableChanges = true;
                mCc.Selection.EnableSelectionChangedEvent = true;
            }

            if (PlaneBoundarySelectionChangedEvent != null)
            {
                PlaneBoundarySelectionChangedEvent(mCurrentSelectedPlaneBoundary);
            }

            // Discarding the drawing makes the next click on the part start a new two-point
            // drawing.
            if (mPlaneBoundaryDrawControl != null)
            {
                DisposePlaneBoundaryDraw();
            }
        }

        // mouse move events handling
        public override void MouseMove(object sender, MouseEventArgs e)
        {
            if (mCc.Controller != null)
            {
                // Send Mouse move info to controller
                mCc.Controller.MouseMoveInfo(sender, e);
            }

            if (e.RightButton == MouseButtonStates.Released) // no button pressed (check if dragging)
            {
                // Picks the precise surface object under the pixel; the position is cast to uint
                // as PickSelect expects.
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
                else if (pickObject.GetType() == typeof(MillBoundary))
                {
                    SetCursor(Cursors.Arrow, e);
                }
                else if (pickObject.GetType() == typeof(Drawable))
                {
                    SetCursor(Cursors.Arrow, e);
                }
                else
                    SetCursor(Cursors.Arrow, e);
            }
        }

        /// <summary>
        /// Non-left buttons go to the controller. A left press on a boundary of the selected
        /// channel or on a matching screw channel selects it and stops there; a left press on the
        /// part pushes a one-shot mouse-up handler, so the point is added on release.
        /// </summary>
        public override void LMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != fmInterfaceBase.Interaction.Events.MouseEventArgs.LEFT_MOUSE) // only overwrite the left button 
            {
                if (mCc.Controller != null)
                {
                    // Send Mouse down info to controller
                    mCc.Controller.MouseDown(sender, e);
                }
                return;                     // handle right mouse click as default real time orbit
            }

            Object pickObject = ((Sylenix.Graphics.Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y, (uint)(PickMode.PM_SURFACE | PickMode.PM_PICKPRECISE));
            if (pickObject != null)
            {
                if (mAllowExplicitDetectFunctionality && CurrentSelectedScrewChannel != null)
                {
                    // query for planeboundary selection
                    if (pickObject.GetType() == typeof(MillBoundary))
                    {
                        // Membership is checked by ID against the selected channel's boundaries; a
                        // boundary of another channel is ignored, but the event still ends at the
                        // return below.
                        MillBoundary [] boundaries = CurrentSelectedScrewChannel.GetAllPlaneBoundaries();
                        if (boundaries != null && boundaries.Length > 0)
                        {
                            foreach (MillBoundary boundary in boundaries)
                            {
                                if (boundary.ID == (pickObject as MillBoundary).ID)
                                {
                                    SelectPlaneBoundary(pickObject as MillBoundary);
                                }
                            }
                        }

                        return;             // mouse event handling outside is enough 
                    }
                    else if (pickObject.GetType() == typeof(ScrewChannel) && ((pickObject as ScrewChannel).Type == mChannelType))
                    {
                        SelectScrewChannel(pickObject as ScrewChannel);
                        return;             // mouse event handling outside is enough 
                    }
                }

                // Without explicit detection, every left press on a picked object resets the part
                // selection before the part check below.
                if (!mAllowExplicitDetectFunctionality)
                    ResetPartSelection(true);

                // a click on the part adds a boundary point when the button is released
                if (pickObject.GetType() == typeof(NestedPart))
                {
                    // Popped again at the start of LMouseUp, so each press on the part yields at
                    // most one point.
                    mMouseLMouseUpHandler = new MouseButtonEventHandler(LMouseUp);
                    mCc.NavigationStack.PushMouseUpHandler(mMouseLMouseUpHandler);
                }


            }
        }

        /// <summary>
        /// Each left release adds one point. The third release disposes the finished drawing and
        /// starts a new one, so clicks 1 and 2 produce a boundary and click 3 becomes the first
        /// point of the next one. Non-left buttons go to the controller.
        /// </summary>
        public virtual void LMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != fmInterfaceBase.Interaction.Events.MouseEventArgs.LEFT_MOUSE) // only overwrite the left button 
            {
                if (mCc.Controller != null)
                {
                    // Send Mouse up info to controller
                    mCc.Controller.MouseUp(sender, e);
                }
                return;                     // handle right mouse click as default real time orbit
            }

            // Removing the one-shot handler first keeps later releases from adding points without
            // a preceding press on the part.
            if (mMouseLMouseUpHandler != null)
                mCc.NavigationStack.PopMouseUpHandler();
            mMouseLMouseUpHandler = null;

            // Points are only collected with explicit detection enabled and a screw channel
            // selected; otherwise the release only pops the handler.
            if (mAllowExplicitDetectFunctionality && CurrentSelectedScrewChannel != null)
            {
                if (mPlaneBoundaryDrawControl == null)
                {
                    InitializePlaneBoundaryDraw();
                }
                else
                {
                    // start a new drawing if two points are available
                    if (mPlaneBoundaryDrawControl.NrOfPoints() == 2)
                    {
                        DisposePlaneBoundaryDraw();
                        InitializePlaneBoundaryDraw();
                    }
                }

                mPlaneBoundaryDrawControl.AddPoint((uint)e.Position.X, (uint)e.Position.Y, 8u);

                // user interaction message
                InsertInformation(commandMessage.UserInteractionMessage);

                // Only a complete pair of points triggers the search for a planar surface.
                if (mPlaneBoundaryDrawControl.NrOfPoints() == 2)
                {
                    // create plane boundary in scew channel
                    Vector3d dir = null;
                    Point3d origin = null;

                    // The view ray is queried at pixel (0, 0); only its direction is used below,
                    // the origin is discarded.
                    mCc.Scene.GetObjectViewRayAt(this.mPart, 0, 0, out origin, out dir);

                    // The inverse of the part-to-world matrix maps world-space vectors into part
                    // coordinates, where the screw channel works.
                    Matrix3d worldToPart = this.mPart.PartToWorldTransformation.Inverse();

                    // Negating the ray points the vector back toward the viewer; a ray of (0, 0,
                    // -1) becomes (0, 0, 1) before the part transform.
                    Vector3d viewDir = new Vector3d(-dir.X, -dir.Y, -dir.Z);
                    viewDir = worldToPart * viewDir;

                    try
                    {
                        // If FindPlanarSurfaceNear throws, the field stays null as set by
                        // InitializePlaneBoundaryDraw, so Enter will not finish the drawing and
                        // Backspace removes points instead of a boundary.
                        mCurrentDrawnPlaneBoundary = CurrentSelectedScrewChannel.FindPlanarSurfaceNear(mPlaneBoundaryDrawControl.PointPlane, viewDir, mPlaneBoundaryDrawControl.PointHeight, mPlaneCategory);

                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Only forwards to the controller; Delete, Escape, Backspace, Enter and arrow keys are
        /// handled in KeyStroke.
        /// </summary>
        public override void KeyDown(object sender, KeyEventArgs e)
        {
            if (mCc.Controller != null)
            {
                // Send key down info to controller
                mCc.Controller.KeyDown(sender, e);
            }
        }

        /// <summary>
        /// Works only with no drawing or a finished one. It moves from the selected boundary to its
        /// neighbour; stepping past either end clears the selection, and with none selected it
        /// picks the first (forward) or last (back) boundary. With boundaries [A, B, C]: C forward
        /// gives null, then A. Returns false when there is nothing to navigate.
        /// </summary>
        public bool NavigatePlaneBoundarySelection(bool navigateForward)
        {
            if (mPlaneBoundaryDrawControl == null || mPlaneBoundaryDrawControl.NrOfPoints() == 2)
            {
                // navigate throug bounadries if allowed
                if (CurrentSelectedScrewChannel != null && mAllowExplicitDetectFunctionality)
                {
                    MillBoundary[] boundaries = null;

                    if (CurrentSelectedScrewChannel != null)
                        boundaries = CurrentSelectedScrewChannel.GetAllPlaneBoundaries();
                    else if (mCurrentSelectedPlaneBoundary != null)     // planeboundary is directly selected (without channel)
                    {
                        ScrewChannel parentCh = mCc.Model.FindScrewChannelOf(mCurrentSelectedPlaneBoundary);

                        if (parentCh != null)
                            boundaries = parentCh.GetAllPlaneBoundaries();
                    }

                    // Neighbour lookup needs both a current boundary and a non-empty list;
                    // otherwise the code falls through to picking the first or last boundary.
                    if (mCurrentSelectedPlaneBoundary != null && boundaries != null && boundaries.Length > 0)
                    {
                        MillBoundary nextBoundary = null;

                        for (int i = 0; i < boundaries.Length; i++)
                        {
                            // Matches by ID; if the current boundary is not in the list,
                            // nextBoundary stays null and the first/last selection below applies.
                            if (boundaries[i].ID == mCurrentSelectedPlaneBoundary.ID)
                            {
                                if (navigateForward)
                                {
                                    if (i == (boundaries.Length - 1))
                                    {
                                        this.SelectPlaneBoundary(null);
                                        return true;
                                    }
                                    else
                                    {
                                        nextBoundary = boundaries[i + 1];
                                        break;
                                    }
                                }
                                else
                                {
                                    if (i == 0)
                                    {
                                        this.SelectPlaneBoundary(null);
                                        return true;
                                    }
                                    else
                                    {
                                        nextBoundary = boundaries[i - 1];
                                        break;
                                    }
                                }
                            }
                        }

                        if (nextBoundary != null)
                        {
                            SelectPlaneBoundary(nextBoundary);
                            return true;
                        }
                    }

                    // Reached with no boundary selected or when the selected one was not found in
                    // the list.
                    if (boundaries != null && boundaries.Length > 0)
                    {
                        if (navigateForward)
                            SelectPlaneBoundary(boundaries[0]);
                        else
                            SelectPlaneBoundary(boundaries[boundaries.Length - 1]);

                        return true;
                    }

                }
            }

            return false;
        }

        /// <summary>
        /// Short-circuits, so screw channel navigation only runs when boundary navigation returns
        /// false.
        /// </summary>
        private bool NavigateSelection(bool navigateForward)
        {
            return NavigatePlaneBoundarySelection(navigateForward) || NavigateScrewChannelSelection(navigateForward);
        }

        /// <summary>
        /// Returns true when the key was consumed by this command and false to let it pass on.
        /// </summary>
        public override bool KeyStroke(Keys key, ModifierKeys modifiers)
        {
            // Delete is always consumed, even when nothing is deleted. With a drawing, a boundary
            // is deleted through DeleteObject<MillBoundary> if one was drawn or that command can
            // run, otherwise the selected screw channel is deleted, and the drawing is discarded
            // either way.
            if (key == Keys.Delete)
            {
                if (CommandHandler.GetInstance() != null && mAllowExplicitDetectFunctionality)
                {
                    if (mPlaneBoundaryDrawControl != null)
                    {
                        if (mCurrentDrawnPlaneBoundary != null || DeleteObject<MillBoundary>.CanBeExecuted(mCc))
                        {
                            if (CommandHandler.GetInstance().CommandExeForce(new DeleteObject<MillBoundary>()))
                            {
                                mCurrentDrawnPlaneBoundary = null;
                            }
                        }
                        else
                        {
                            DeleteSelectedScrewChannel();
                        }

                        DisposePlaneBoundaryDraw();
                    }
                    else
                    {
                        if (mCurrentSelectedPlaneBoundary != null || DeleteObject<MillBoundary>.CanBeExecuted(mCc))
                        {
                            if (CommandHandler.GetInstance().CommandExeForce(new DeleteObject<MillBoundary>()))
                            {
                                // Reselecting the channel clears the boundary part of the
                                // selection after the boundary is gone.
                                this.SelectScrewChannel(this.CurrentSelectedScrewChannel);
                            }
                        }
                        else
                        {
                            DeleteSelectedScrewChannel();
                        }

                    }
                }

                return true;
            }
            else if (key == Keys.Escape)
            {
                // Escape first clears a selected or drawn boundary; only if there is none does it
                // fall back to resetting the part selection, and it returns false if neither
                // applies.
                if (mCurrentSelectedPlaneBoundary != null || mCurrentDrawnPlaneBoundary != null)
                {
                    this.SelectPlaneBoundary(null);              // reset selection if one exists
                    return true;
                }
                else if (ResetPartSelection(false))
                    return true;
            }
            else if (key == Keys.Back)      // 0x08
            {
                // Backspace steps the drawing back. With two points and a boundary: the first
                // press deletes the boundary from the channel and keeps both points, the second
                // leaves one point, the third leaves none and discards the draw control.
                if (mAllowExplicitDetectFunctionality && mPlaneBoundaryDrawControl != null)
                {
                    // remove last point form drawning if plane drawing was executed
                    if (mCurrentDrawnPlaneBoundary != null)
                    {
                        CurrentSelectedScrewChannel.DeletePlaneBoundary(mCurrentDrawnPlaneBoundary);
                        mCurrentDrawnPlaneBoundary = null;
                        return true;
                    }
                    else
                    {
                        mPlaneBoundaryDrawControl.RemoveLastPoint();

                        if (mPlaneBoundaryDrawControl.NrOfPoints() == 0)
                        {
                            DisposePlaneBoundaryDraw();
                        }

                        return true;
                    }
                }
            }
            else if (key == Keys.Enter)
            {
                // proceed to next command when executed
                if (mPlaneBoundaryDrawControl != null && mPlaneBoundaryDrawControl.NrOfPoints() == 2 && mCurrentDrawnPlaneBoundary != null)
                {
                    DisposePlaneBoundaryDraw();
                    return true;
                }
            }
            else if (key == Keys.Left || key == Keys.Right)
            {
                // Right navigates forward and Left backward, first through boundaries and then
                // through screw channels.
                if (NavigateSelection(key == Keys.Right))
                    return true;
            }

            return false;
        }

        #endregion public methods

        #region dispose
        /// <summary>
        /// The finalizer passes false so the draw control, another managed object, is not touched
        /// during finalization.
        /// </summary>
        ~FindInterfaceGeo_CreatePlane()
        {
            Dispose(false);
        }

        /// <summary>
        /// Explicit disposal releases the draw control and stops the finalizer from running later.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The draw control is released only on explicit disposal; the guard and flag make repeated
        /// calls no-ops before the base class is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (mHasBeenDisposed == true)
                return;

            if (disposing == true && mPlaneBoundaryDrawControl != null)
            {
                mPlaneBoundaryDrawControl.Dispose();
                mPlaneBoundaryDrawControl = null;
            }

            mHasBeenDisposed = true;

            base.Dispose(disposing);
        }

        #endregion dispose
    }

}
