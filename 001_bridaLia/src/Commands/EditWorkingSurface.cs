/*
 * Runs an interactive command in which the user clicks the points of a contour on a plane facing
 * the view and saves it onto a part as a margin line or as a feature curve. PreExecute builds a
 * WorkingSurface and its edit control and pushes mouse and key handlers onto the navigation stack.
 * PostExecute pops only the handlers still set, disposes the control, and restores rotation and
 * the part selection. The mouse handlers route clicks and drags to the edit control, while Enter
 * saves through SaveToPart and Escape clears through Reset; both leave a fresh empty surface
 * behind. UpdateCanAcceptContour reports the point count to listeners and to the command message
 * after each change.
 */
using System;
using System.Collections.Generic;
using Sylenix.Dental;
using Sylenix.Geo;
using Sylenix.Graphics;
using Sylenix.Utils;
using fmHyperDent.Commands;
using bridaLia.AppLogic;
using fmWPFBase.Utilities;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Components;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;

namespace bridaLia.Commands
{
    public class EditWorkingSurface : Command
    {
        /// <summary>
        /// Raised by UpdateCanAcceptContour, with canAccept true once the contour has more than two
        /// points, which is the same count SaveToPart requires.
        /// </summary>
        public delegate void CanAcceptContourHandler(object sender, WorkingSurface surface, bool canAccept);
        public event CanAcceptContourHandler CanAcceptContour;

        /// <summary>
        /// Surface whose Spline holds the clicked contour points; Reset replaces it with a new
        /// empty one. A Spline count of zero is the sign used throughout for a contour that has not
        /// been started.
        /// </summary>
        protected WorkingSurface mSurface = null;

        protected WorkingSurfaceEditControl mWorkingSurfaceEditControl = null;
        public WorkingSurfaceEditControl WorkingSurfaceEditControl
        {
            get { return mWorkingSurfaceEditControl; }
            set { mWorkingSurfaceEditControl = value; }
        }

        /// <summary>
        /// Part that receives the saved curve and that the selection returns to when the command
        /// ends; SaveToPart does nothing while it is null.
        /// </summary>
        protected Sylenix.Dental.NestedPart mPart = null;
        public Sylenix.Dental.NestedPart Part
        {
            get { return mPart; }
            set { mPart = value; }
        }

        public EditWorkingSurfaceMode EditWorkingSurfaceMode { get; }

        /// <summary>
        /// Passed on to the prep line creation in SaveToPart; the feature curve branch does not use
        /// it.
        /// </summary>
        public bool IsNestingArea { get; set; } = false;

        protected KeyEventHandler mKeyDownHandler;
        protected KeyEventHandler mKeyUpHandler;
        protected MouseEventHandler mMouseMoveHandler;
        protected MouseButtonEventHandler mMouseLMouseDownHandler;
        protected MouseButtonEventHandler mMouseLMouseUpHandler;
        protected MouseButtonEventHandler mMouseDoubleClickHandler;
        protected Sylenix.Graphics.MoveRotationControl.HotOperationType mHotOpMoveRotControl;

        /// <summary>
        /// When false, PostExecute leaves the selection as it is instead of putting the part back.
        /// </summary>
        public bool ResetToPartSelection { get; set; } = true;

        /// <summary>
        /// Started from a toolbar: draws a margin line on the part to prepare or of the selection.
        /// </summary>
        public EditWorkingSurface() : this(EditWorkingSurfaceMode.PrepLine)
        {
            // The chained constructors have already set prep line mode and rough-curve spanning,
            // so only the target part is filled in here.
            Part = PrepareObjectGlobals.Instance.PartToPrepareOrSelected;
        }

        public EditWorkingSurface(EditWorkingSurfaceMode editWorkingSurfaceMode) : this(editWorkingSurfaceMode, SurfaceInitMode.SpanRoughCurve)
        { }

        public EditWorkingSurface(EditWorkingSurfaceMode editWorkingSurfaceMode, SurfaceInitMode surfaceInitMode)
        {
            EditWorkingSurfaceMode = editWorkingSurfaceMode;
            // Written to the field rather than the property, so the change handler (rotation, edit
            // control, message insertion) does not run before the command starts.
            mSurfaceInitMode = surfaceInitMode;

            // Interruption keeps the command's state; PostExecute calls CancelCommand only when
            // mCancelOnInterrupt is set.
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;

            SetCursor(fmInterfaceBase.Interaction.Base.Cursors.CrossHair);

            commandMessage.UpdateImmediately = true;
            // Fills the three step messages for the chosen mode without showing any of them yet;
            // UpdateCanAcceptContour later picks which one to show.
            HandleCommandMessages(SurfaceInitMode, false);
        }

        private static Sylenix.Utils.LocString mLabel = null;
        public static Sylenix.Utils.LocString GetLabel(fmInterfaceBase.Commands.CommandContext cc)
        {
            // The label is built once and cached in the static field for all instances.
            if (mLabel == null)
                mLabel = new Sylenix.Utils.LocString("Menu_WorkingSurface_Edit", "Edit working surface");
            return mLabel;
        }

        public static bool CanBeExecuted(fmInterfaceBase.Commands.CommandContext cc)
        {
            return true;
        }

        /// <summary>
        /// Cleared while the first point of an empty contour is placed, so the view stays fixed
        /// once the plane has been taken from it. The command lists below read it to allow or block
        /// view changes.
        /// </summary>
        protected bool mCan3DBeRotated = true;

        public override System.Collections.Generic.List<System.Type> GetValidCommandsInContext(fmInterfaceBase.Commands.CommandContext cc)
        {
            List<Type> list = base.GetValidCommandsInContext(cc);

            list.Add(typeof(MovePrepLine));
            list.Add(typeof(MoveFeatureCurve));
            list.Add(typeof(SetMarginLineInsertDirectionNoAutoSave));

            // Turning the view to a part side is offered only for feature curves, and only while
            // rotation is allowed.
            if (mCan3DBeRotated && EditWorkingSurfaceMode == EditWorkingSurfaceMode.FeatureCurve)
                list.Add(typeof(SetViewToPartSide));

            if (EditWorkingSurfaceMode == EditWorkingSurfaceMode.PrepLine)
                list.Add(typeof(DeletePrepLine));

            return list;
        }

        public override System.Collections.Generic.List<System.Type> GetInvalidCommandsInContext(fmInterfaceBase.Commands.CommandContext cc)
        {
            List<Type> list = base.GetInvalidCommandsInContext(cc);

            // While rotation is locked, the listed view commands are refused, since the drawing
            // plane was taken from the current view.
            if (!mCan3DBeRotated)
            {
                list.Add(typeof(fmInterfaceBase.Commands.SetView));
                list.Add(typeof(fmInterfaceBase.Commands.RotateViewToSurface));
                list.Add(typeof(SetViewToMarginLineInsertDirection));
            }

            return list;
        }

        public override bool PreExecute(fmInterfaceBase.Commands.CommandContext cc)
        {
            if (!CanBeExecuted(cc))
                return false;

            if (cc.Scene == null)
                return false;

            // The context is stored before any handler is pushed, because every handler reads mCc.
            mCc = cc;

            // If Create returns null, no edit control exists; the handlers are still pushed but
            // skip all editing.
            mSurface = WorkingSurface.Create();
            if (mSurface != null)
                CreateWorkingSurfaceEditControl();

            // Each handler is kept in a field so that PostExecute can tell which ones were pushed
            // and pop exactly those.
            mMouseMoveHandler = new MouseEventHandler(MouseMove);
            mCc.NavigationStack.PushMouseMoveHandler(mMouseMoveHandler);
            mMouseLMouseDownHandler = new MouseButtonEventHandler(LMouseDown);
            mCc.NavigationStack.PushMouseDownHandler(mMouseLMouseDownHandler);
            mMouseDoubleClickHandler = new MouseButtonEventHandler(MouseDoubleClick);
            mCc.NavigationStack.PushMouseDoubleClickHandler(mMouseDoubleClickHandler);

            mKeyDownHandler = new KeyEventHandler(KeyDown);
            mCc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);
            mKeyUpHandler = new KeyEventHandler(KeyUp);
            cc.NavigationStack.PushKeyUpHandler(mKeyUpHandler);

            return true;
        }

        /// <summary>
        /// True only in feature curve mode; the same flag shapes the edit control and the polyline
        /// built in SaveToPart.
        /// </summary>
        bool IsOpenCurve
        {
            get
            {
                return EditWorkingSurfaceMode == EditWorkingSurfaceMode.FeatureCurve;
            }
        }

        void CreateWorkingSurfaceEditControl()
        {
            // Open or closed drawing and the init mode are copied onto each new control, so it
            // matches the command after every Reset as well as at start.
            mWorkingSurfaceEditControl = new WorkingSurfaceEditControl(mSurface, (Sylenix.Graphics.Scene)mCc.Scene, Part);

            mWorkingSurfaceEditControl.Size = 0.5;
            mWorkingSurfaceEditControl.AttachToScene();
            mWorkingSurfaceEditControl.OpenCurve = IsOpenCurve;
            mWorkingSurfaceEditControl.SurfaceEditInitMode = SurfaceInitMode;
        }

        public override bool Execute(fmInterfaceBase.Commands.CommandContext cc)
        {
            // No work happens here; all editing is driven by the input handlers pushed in
            // PreExecute.
            return false;
        }

        public override void PostExecute(fmInterfaceBase.Commands.CommandContext cc)
        {
            // Unless cancel-on-interrupt was set, the unsaved contour is simply discarded together
            // with its control.
            if (mCancelOnInterrupt && mWorkingSurfaceEditControl != null)
                CancelCommand();

            if (mWorkingSurfaceEditControl != null)
            {
                mWorkingSurfaceEditControl.DetachFromScene();
                mWorkingSurfaceEditControl.Dispose();
            }
            mWorkingSurfaceEditControl = null;

            // Each pop is guarded by its field, so only handlers that are still pushed get popped.
            // The mouse-up handler is present only while a left press has not yet been released.
            if (mMouseMoveHandler != null)
                cc.NavigationStack.PopMouseMoveHandler();
            mMouseMoveHandler = null;
            if (mMouseLMouseDownHandler != null)
                cc.NavigationStack.PopMouseDownHandler();
            mMouseLMouseDownHandler = null;
            if (mMouseLMouseUpHandler != null)
                cc.NavigationStack.PopMouseUpHandler();
            mMouseLMouseUpHandler = null;
            if (mMouseDoubleClickHandler != null)
                cc.NavigationStack.PopMouseDoubleClickHandler();
            mMouseDoubleClickHandler = null;

            if (mKeyDownHandler != null)
                cc.NavigationStack.PopKeyDownHandler();
            mKeyDownHandler = null;
            if (mKeyUpHandler != null)
                cc.NavigationStack.PopKeyUpHandler();
            mKeyUpHandler = null;

            // LMouseUp unlocks rotation only while the contour is empty, so once points exist
            // rotation stays locked until Reset or a mode change; it is switched back on here for
            // whatever runs next.
            mCc.NavigationBinding.RotateEnabled = true;

            ResetPartSelection();
        }

        private void ResetPartSelection()
        {
            if (!ResetToPartSelection)
                return;

            var selection = mCc?.Selection;
            // Nothing to do when there is no selection or the part is already its first object.
            if (selection == null || selection.GetObjects()?[0] == Part)
                return;

            // Changes are allowed for a moment so the selection can be replaced with the part, and
            // the earlier lock state is then put back.
            bool disableChanges = selection.DisableChanges;
            selection.DisableChanges = false;

            selection.Clear();
            if (Part != null)
            {
                selection.Add(Part);
            }
            selection.DisableChanges = disableChanges;
        }

        public void MouseMove(object sender, MouseEventArgs e)
        {
            bool restoreDefaultCursor = false;
            //If Rough curve is empty
            if (mSurface != null && mSurface.Spline != null && mSurface.Spline.Count == 0)
            {
                var prepLine = ((Sylenix.Graphics.Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y, 4) as PrepLine;
                if (prepLine != null && prepLine.Type == PrepLineType.MARGINLINE)
                {
                    if ((SurfaceInitMode == SurfaceInitMode.SpanRoughCurve && !prepLine.IsAutoGenerated)
                        || (SurfaceInitMode == SurfaceInitMode.AutoGenerateFromPrepLine && prepLine.IsAutoGenerated))
                    {
                        SetCursor(fmInterfaceBase.Interaction.Base.Cursors.ContourPointCursor, e);
                        restoreDefaultCursor = true;
                    }
                }
            }
            if (mWorkingSurfaceEditControl != null)
            {
                // With no button held, the control only hovers over what is under the pointer;
                // while the left button is held, the position goes to Modify for the edit begun in
                // StartModify.
                if (e.LeftButton == MouseButtonStates.Released)
                {
                    mWorkingSurfaceEditControl.Hover((uint)e.Position.X, (uint)e.Position.Y, 4);
                }
                else
                {
                    mWorkingSurfaceEditControl.Modify((uint)e.Position.X, (uint)e.Position.Y);
                }
            }

            // The crosshair is set on every move that found no matching margin line, which also
            // undoes the contour point cursor from an earlier move.
            if (!restoreDefaultCursor)
                SetCursor(fmInterfaceBase.Interaction.Base.Cursors.CrossHair, e);
        }

        public void LMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (mCc == null)
                return;

            // Middle button: delete the point under the pointer. If no point was hit and the
            // binding is panning or rotating, the event falls through to the controller below;
            // otherwise it is swallowed.
            if (e.ChangedButton == MouseButtons.MiddleButton && mWorkingSurfaceEditControl != null)
            {
                if (mWorkingSurfaceEditControl.ErasePoint((uint)e.Position.X, (uint)e.Position.Y, 4))
                {
                    UpdateCanAcceptContour();
                    return;
                }
                else
                {
                    UpdateCanAcceptContour();
                    if (!mCc.NavigationBinding.Panning(e) && !mCc.NavigationBinding.Rotating(e))
                        return;
                }
            }

            // Any button other than left goes to the view controller.
            if (e.ChangedButton != MouseButtons.LeftButton)
            {
                mCc?.Controller?.MouseDown(sender, e);
                return;
            }

            // The mouse-up handler is pushed on each left press and popped again in LMouseUp,
            // MouseDoubleClick or PostExecute.
            mMouseLMouseUpHandler = new MouseButtonEventHandler(LMouseUp);
            mCc.NavigationStack.PushMouseUpHandler(mMouseLMouseUpHandler);

            if (mWorkingSurfaceEditControl != null && mSurface != null)
            {

                //If Rough curve is empty
                if (mSurface.Spline != null && mSurface.Spline.Count == 0)
                {
                    var prepLine = ((Sylenix.Graphics.Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y, 4) as PrepLine;
                    if (prepLine != null && prepLine.Type == PrepLineType.MARGINLINE)
                    {
                        if ((SurfaceInitMode == SurfaceInitMode.SpanRoughCurve && !prepLine.IsAutoGenerated)
                            || (SurfaceInitMode == SurfaceInitMode.AutoGenerateFromPrepLine && prepLine.IsAutoGenerated))
                        {
                            return;
                        }
                    }
                }
                // First point of a new contour: rotation is locked and the drawing plane is taken
                // from the view. The plane normal is the view ray direction v, and the plane
                // passes through -80 times v; for example, v = (0, 0, -1) gives the point (0, 0,
                // 80).
                if (mSurface.Spline.Count == 0)
                {
                    EnableRotating(false);
                    Sylenix.Geo.Point3d p;
                    Sylenix.Geo.Vector3d v;
                    ((Sylenix.Graphics.Scene)mCc.Scene).GetViewRayAt(0, 0, out p, out v);
                    double far = 80.0;
                    Sylenix.Geo.Point3d plPoint = new Sylenix.Geo.Point3d(v.X * (-far), v.Y * (-far), v.Z * (-far));
                    mSurface.PlanePoint = plPoint;
                    mSurface.PlaneNormal = v;
                }

                // Uses the same pick tolerance of 4 as the other picks.
                mWorkingSurfaceEditControl.StartModify((uint)e.Position.X, (uint)e.Position.Y, 4);
            }
        }

        public void LMouseUp(object sender, MouseButtonEventArgs e)
        {
            // The release of any other button goes to the controller, and the mouse-up handler
            // stays pushed until the left release.
            if (e.ChangedButton != MouseButtons.LeftButton)
            {
                mCc?.Controller?.MouseUp(sender, e);
                UpdateCanAcceptContour();
                return;
            }

            if (mMouseLMouseUpHandler != null)
                mCc.NavigationStack.PopMouseUpHandler();
            mMouseLMouseUpHandler = null;

            //If Rough curve is empty
            if (mSurface != null && mSurface.Spline != null && mSurface.Spline.Count == 0)
            {
                // The same margin line test as in MouseMove and LMouseDown; a match selects that
                // line instead of finishing an edit.
                var prepLine = ((Sylenix.Graphics.Scene)mCc.Scene).PickSelect((uint)e.Position.X, (uint)e.Position.Y, 4) as PrepLine;
                if (prepLine != null && prepLine.Type == PrepLineType.MARGINLINE)
                {
                    if ((SurfaceInitMode == SurfaceInitMode.SpanRoughCurve && !prepLine.IsAutoGenerated)
                        || (SurfaceInitMode == SurfaceInitMode.AutoGenerateFromPrepLine && prepLine.IsAutoGenerated))
                    {
                        SelectPrepLine(prepLine);
                        return;
                    }

                }
            }

            if (mWorkingSurfaceEditControl != null)
            {
                mWorkingSurfaceEditControl.EndModify((uint)e.Position.X, (uint)e.Position.Y);
            }

            UpdateCanAcceptContour();

            // Rotation is unlocked again only if the click left the contour empty; once points
            // exist, the plane must stay fixed.
            if (mSurface != null && mSurface.Spline != null && mSurface.Spline.Count == 0)
                EnableRotating(true);
        }

        public void MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click ends any pending press, so the mouse-up handler pushed in LMouseDown
            // is popped before the controller gets the event.
            if (mMouseLMouseUpHandler != null)
                mCc.NavigationStack.PopMouseUpHandler();
            mMouseLMouseUpHandler = null;

            mCc?.Controller?.MouseDblClick(sender, e);
        }

        public void KeyDown(object sender, KeyEventArgs e)
        {
            // Keys that KeyStroke does not consume go on to the controller.
            if (!KeyStroke(e.Key, e.Modifiers))
            {
                mCc?.Controller?.KeyDown(sender, e);
            }
        }

        public void KeyUp(object sender, KeyEventArgs e)
        {
            mCc?.Controller?.KeyUp(sender, e);
        }

        public override bool KeyStroke(fmInterfaceBase.Interaction.Base.Keys key, fmInterfaceBase.Interaction.Base.ModifierKeys modifiers)
        {
            if (key == fmInterfaceBase.Interaction.Base.Keys.Escape)
            {
                // Escape only clears a started contour; with no points it returns false, so the
                // controller can handle the key.
                if (mSurface != null && mSurface.Spline != null && mSurface.Spline.Count > 0)
                {
                    Reset();
                    return true;
                }
            }
            else if (key == fmInterfaceBase.Interaction.Base.Keys.Enter)
            {
                // Enter always counts as handled, even when SaveToPart returns false because there
                // are too few points or no part.
                SaveToPart();
                return true;
            }
            else if (key == fmInterfaceBase.Interaction.Base.Keys.Delete)
            {
                // Delete is consumed only when a prep line can be deleted in this context, and
                // DeletePrepLine then runs as a command of its own.
                if (DeleteObject<PrepLine>.CanBeExecuted(mCc))
                {
                    CommandHandler.GetInstance()?.CommandExe(new DeletePrepLine());
                    return true;
                }
            }
            return false;
        }

        public void SelectPrepLine(PrepLine prep)
        {
            // Both selection flags are lifted so the selection can be replaced without selection
            // changed events, and the finally block restores them even if adding throws. With no
            // line given, the part is selected instead.
            bool disableChanges = mCc.Selection.DisableChanges;
            bool sendEvents = mCc.Selection.EnableSelectionChangedEvent;
            try
            {
                mCc.Selection.DisableChanges = false;
                mCc.Selection.EnableSelectionChangedEvent = false;

                mCc.Selection.Clear();
                if (prep != null)
                {
                    mCc.Selection.Add(prep);
                }
                else
                {
                    mCc.Selection.Add(mPart);
                }
            }
            finally
            {
                mCc.Selection.EnableSelectionChangedEvent = true;
                mCc.Selection.DisableChanges = disableChanges;
                mCc.Selection.EnableSelectionChangedEvent = sendEvents;
            }
        }

        public bool DoCreate()
        {
            return SaveToPart();
        }

        FeatureCurveType mFeatureCurveType;
        public FeatureCurveType FeatureCurveType
        {
            get { return mFeatureCurveType; }
            set
            {
                // Setting the type raises CanAcceptContour again, so listeners see the current
                // state after a type switch.
                mFeatureCurveType = value;
                UpdateCanAcceptContour();
            }
        }

        /// <summary>
        /// Set by Dispose(bool), so a repeated Dispose call or the finalizer returns at once the
        /// second time.
        /// </summary>
        private bool mHasBeenDisposed = false;

        protected bool SaveToPart()
        {
            if (Part == null || mWorkingSurfaceEditControl == null)
                return false;

            // At least three points are needed, the same threshold as the accept state in
            // UpdateCanAcceptContour. With fewer, the contour is kept and false is returned.
            if (mWorkingSurfaceEditControl.Surface != null && mWorkingSurfaceEditControl.Surface.Spline != null && mWorkingSurfaceEditControl.Surface.Spline.Count > 2)
            {
                using (WaitCursor.Show())
                {
                    Presentation pres = null;
                    if (mCc.Scene != null)
                    {
                        pres = mCc.Scene.GetPresentation(Part);
                    }

                    // The surface is turned into a polyline with 0.05 passed to ToPolyline, open
                    // or closed according to the mode.
                    var p = mWorkingSurfaceEditControl.Surface.ToPolyline(IsOpenCurve, 0.05);
                    var v = mWorkingSurfaceEditControl.Surface.PlaneNormal;
                    // The polyline and the plane normal are in world space; when the part has a
                    // presentation, both are moved into the part's object space before the curve
                    // is created.
                    if (pres != null)
                    {
                        p.TransformBy(pres.WorldToObjectTransformation);
                        v = pres.WorldToObjectTransformation * v;
                    }
                    if (p != null)
                    {
                        switch (EditWorkingSurfaceMode)
                        {
                            case EditWorkingSurfaceMode.FeatureCurve:
                                // An arch curve or alveolar ridge is created with its type like an
                                // open curve; the curve is reset in any case.
                                switch (FeatureCurveType)
                                {
                                    case FeatureCurveType.Projected:
                                        Part.CreateProjectedFeatureCurve(v, p, FeatureCurveType.Projected);
                                        break;
                                    case FeatureCurveType.Open:
                                        Part.CreateFeatureCurve(v, p, FeatureCurveType.Open);
                                        break;
                                    case FeatureCurveType.ArchCurve:
                                    case FeatureCurveType.AlveolarRidge:
                                        Part.CreateFeatureCurve(v, p, FeatureCurveType);
                                        break;
                                }
                                break;
                            case EditWorkingSurfaceMode.PrepLine:
                                // The last argument is true exactly when the init mode is
                                // AutoGenerateFromPrepLine.
                                Part.CreateProjectedPrepLine(v, p, PrepLineType.MARGINLINE, IsNestingArea, (SurfaceInitMode == SurfaceInitMode.AutoGenerateFromPrepLine));
                                break;
                        }
                    }
                }
            }
            else
            {
                return false;
            }

            // After a save, the contour is cleared so the next one can be drawn at once.
            Reset();

            return true;
        }

        public void Reset()
        {
            if (mWorkingSurfaceEditControl != null)
            {
                // The init mode is read back from the control into the field, bypassing the
                // setter, so the new control starts with the mode the old one held and no message
                // is inserted.
                mSurfaceInitMode = mWorkingSurfaceEditControl.SurfaceEditInitMode;
                mWorkingSurfaceEditControl.DetachFromScene();
                mWorkingSurfaceEditControl.Dispose();
            }
            mWorkingSurfaceEditControl = null;
            // A new empty surface has a Spline count of 0, so rotation is unlocked and the
            // first-click message is shown.
            mSurface = WorkingSurface.Create();
            if (mSurface != null)
                CreateWorkingSurfaceEditControl();

            EnableRotating(true);

            UpdateCanAcceptContour();
        }

        private void EnableRotating(bool enable)
        {
            mCan3DBeRotated = enable;
            // The flag is also kept in mCan3DBeRotated for the command lists;
            // InvalidateRequerySuggested makes WPF ask again which commands can run, so those
            // lists take effect at once.
            if (mCc.NavigationBinding != null)
                mCc.NavigationBinding.RotateEnabled = enable;

            //force update all commands available
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        private void UpdateCanAcceptContour()
        {
            // Point counts map to messages: 0 shows the first-click message, 1 or 2 the support
            // message, and 3 or more the success message. For example, after the second click the
            // support message is shown.
            if(CanAcceptContour != null && mSurface != null && mSurface.Spline != null)
                CanAcceptContour(this, mSurface, (mSurface.Spline.Count > 2));

            if (mSurface != null && mSurface.Spline != null)
            {
                if (mSurface.Spline.Count == 0)
                {
                    InsertInformation(commandMessage.UserInteractionMessage);
                    return;
                }
                if (mSurface.Spline.Count < 3)
                {
                    InsertInformation(commandMessage.SupportMessage);
                    return;
                }
                InsertInformation(commandMessage.SuccessMessage);
            }
        }

        private SurfaceInitMode mSurfaceInitMode = SurfaceInitMode.SpanRoughCurve;
        public SurfaceInitMode SurfaceInitMode
        {
            get { return mSurfaceInitMode; }
            set
            {
                // Only a real change runs the handler, so assigning the current mode inserts no
                // message.
                if (mSurfaceInitMode != value)
                {
                    mSurfaceInitMode = value;
                    OnSurfaceInitModeChanged(mSurfaceInitMode);
                }
            }
        }

        private void OnSurfaceInitModeChanged(SurfaceInitMode surfaceInitMode)
        {
            EnableRotating(true);

            //update Surface Control
            if (WorkingSurfaceEditControl != null)
            {
                WorkingSurfaceEditControl.SurfaceEditInitMode = surfaceInitMode;
            }

            // Unlike in the constructor, a mode change shows the new first-step message at once.
            HandleCommandMessages(surfaceInitMode, true);
        }

        private void HandleCommandMessages(SurfaceInitMode surfaceInitMode, bool insertInformation)
        {
            switch (surfaceInitMode)
            {
                case SurfaceInitMode.SpanRoughCurve:
                    commandMessage.UserInteractionMessage = MultiLanguageUtil.TranslateStringID("Command_EditWorkingSurface_MainMessage", "Rotate the view frontally to the drawing surface - Then click to set the first point of the contour.");
                    commandMessage.SupportMessage = MultiLanguageUtil.TranslateStringID("Command_EditWorkingSurface_SupportMessage", "Click to span a rough contour consisting of 3 points.");
                    commandMessage.SuccessMessage = MultiLanguageUtil.TranslateStringID("Command_EditWorkingSurface_SuccessMessage", "Click on curve segment to insert a new point, hold and move for refinement - Click middle mouse button to delete point.");
                    break;
                case SurfaceInitMode.AutoGenerateFromPrepLine:
                    commandMessage.UserInteractionMessage = MultiLanguageUtil.TranslateStringID("Command_EditWorkingSurface_SelectFromUndercutArea_SupportMessage", "Rotate the view frontally to the drawing surface - Then click into an undercut area to generate a contour.");
                    // Auto generation sets no support message, so in that mode a contour with one
                    // or two points shows an empty message.
                    commandMessage.SupportMessage = string.Empty;
                    commandMessage.SuccessMessage = MultiLanguageUtil.TranslateStringID("Command_EditWorkingSurface_SelectFromUndercutArea_SuccessMessage", "If desired, edit contour. Press 'Accept' to create contour as margin line.");
                    break;
                default:
                    break;
            }

            commandMessage.MessageType = CommandMessage.MessageTypeEnum.CommandStep;

            if (insertInformation)
                InsertInformation(commandMessage.UserInteractionMessage);
        }

        #region IDisposable Member

        ~EditWorkingSurface()
        {
            // The finalizer passes false, so the edit control is disposed only on the explicit
            // Dispose path.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (mHasBeenDisposed)
                return;

            if (disposing)
            {
                if (mWorkingSurfaceEditControl != null)
                {
                    mWorkingSurfaceEditControl.Dispose();
                    mWorkingSurfaceEditControl = null;
                }
            }

            mHasBeenDisposed = true;
            base.Dispose(disposing);
        }
        #endregion
    }
}
