/*
 * Drives one WPF model view: it owns the ModelScene3d built from the domain model and selection,
 * and turns mouse, key and drop input into picking, selection changes, panning, rotating and
 * redraws. Each input event first goes through ToStack to the navigation stack, and the controller
 * does its own handling only when the stack returns false and the event is not marked handled. A
 * press records its position and arguments, and moves past the threshold mark a drag, which either
 * hands a selected object to a move command through MoveObjectRequest or navigates. A release
 * without a drag selects what lies under the mouse, and scene changes end in SceneInvalid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using fmInterfaceBase.Interaction.Graphics;
using fmInterfaceBase.Interaction.Navigation;
using Sylenix.Dental;
using Sylenix.Geo;
using ISize = fmInterfaceBase.Interaction.Size;
using IPoint = fmInterfaceBase.Interaction.Point;

namespace fmWPFApp.Interaction.WPF
{
    /// <summary>
    /// Controller of a WPF model view: owns the scene, passes input first to the handlers that
    /// commands pushed on the navigation stack, and otherwise picks, selects and navigates itself.
    /// </summary>
    public class WPFOpenGLController : IController, IDisposable
    {
        /// <summary>
        /// Pixel distance per axis from the press position that the mouse must exceed to count as a
        /// drag; a move from (10,10) to (13,12) is still a click, one to (14,10) is a drag.
        /// </summary>
        private const double sDragThreshold = 3;
        private readonly WPFOpenGLModelView mView;
        private readonly ModelScene3d mScene;
        private readonly ObjectSelection mSelection;
        private readonly NavigationStack mNavigationStack = new NavigationStack();
        private readonly WPFNavigationBinding mNavigationBinding;
        private readonly ViewTooltipHandler mTooltipHandler;
        /// <summary>
        /// Set by MouseDown and cleared by MouseUp, RequestMoveObject and
        /// ReleaseObjSelectionRectUsed; null means no press is in progress, which stops both drag
        /// detection and navigation.
        /// </summary>
        private IPoint mDownPosition;
        /// <summary>
        /// Kept so RequestMoveObject can pick at the press point and replay the press to the move
        /// command.
        /// </summary>
        private MouseButtonEventArgs mDownArgs;
        /// <summary>
        /// Base for the pan and rotate deltas in Navigate.
        /// </summary>
        private IPoint mLastPosition;
        /// <summary>
        /// Set on press when the navigation binding reports panning or rotating; Navigate does
        /// nothing while it is false.
        /// </summary>
        private bool mNavigating;
        private bool mInStackHandler;
        private OffscreenBuffer mFrameBuffer;
        private ISize mSize;

        public WPFOpenGLController(WPFOpenGLModelView view, DomainModel model, ObjectSelection selection)
        {
            mView = view;
            mSelection = selection;
            mScene = new ModelScene3d(model, selection);
            mNavigationBinding = new WPFNavigationBinding(view);
            mTooltipHandler = new ViewTooltipHandler(view);
            InitializeTouchManipulation();
        }

        public ModelScene3d Scene => mScene;
        public NavigationStack NavigationStack => mNavigationStack;
        public INavigationBinding NavigationBinding => mNavigationBinding;
        public ITooltipHandler TooltipHandler => mTooltipHandler;
        public double ControlWidth => mView.ActualWidth;
        public double ControlHeight => mView.ActualHeight;
        public IFrameBuffer FrameBuffer => mFrameBuffer;
        /// <summary>True in the views where parts are prepared (rotation about the part, no blank picking).</summary>
        public bool IsPrepareMode { get; set; }
        /// <summary>True when the mouse moved beyond the click threshold since the last button press.</summary>
        public bool WasDragged { get; private set; }

        public event SceneReadyHandler SceneReady;
        public event SceneDrawHandler SceneDraw;
        public event ObjectSelectedHandler ObjectSelected;
        public event DropFileObjectHandler DropFileObject;
        public event DropFileProjectHandler DropFileProject;
        /// <summary>Asked first when something is dropped on the view; true takes the drop.</summary>
        public event fmInterfaceBase.Interaction.Events.DragEventHandler DropOnController;

        public delegate bool MoveObjectRequestHandler(bool isPrepareMode);

        /// <summary>
        /// Asked when a selected object is dragged in a view and no command takes the mouse; true
        /// when the application started a command that moves it (it gets the button press).
        /// </summary>
        public static event MoveObjectRequestHandler MoveObjectRequest;

        internal void RaiseSceneReady()
        {
            SceneReady?.Invoke();
        }

        #region Frame buffer and size
        public IFrameBuffer CreateFrameBuffer(ISize size)
        {
            // The previous buffer is disposed before it is replaced, so the controller holds at
            // most one.
            mFrameBuffer?.Dispose();
            mFrameBuffer = new OffscreenBuffer(size.Width, size.Height);
            return mFrameBuffer;
        }

        public void ResizeOffscreen(ISize size)
        {
            if (mFrameBuffer != null)
            {
                CreateFrameBuffer(size);
            }
        }

        public void Resized(ISize size)
        {
            // Zero or negative sizes and an unchanged size are ignored, so the scene is not
            // resized and no redraw is asked for.
            if (size.Width <= 0 || size.Height <= 0 || (size.Width == mSize.Width && size.Height == mSize.Height))
            {
                return;
            }
            mSize = size;
            mScene?.Resize(size.Width, size.Height);
            SceneInvalid();
        }

        /// <summary>Asks for a redraw of the view.</summary>
        public void SceneInvalid()
        {
            mView.InvalidateVisual();
            SceneDraw?.Invoke(this, false);
        }
        #endregion

        #region Selection
        public void SelectObject(object obj)
        {
            // While the selection forbids changes, nothing is cleared, no event is raised and no
            // redraw is asked for.
            if (mSelection == null || mSelection.DisableChanges)
            {
                return;
            }
            mSelection.Clear();
            if (obj != null)
            {
                mSelection.Add(obj);
            }
            ObjectSelected?.Invoke(this, obj != null ? new List<object> { obj } : new List<object>());
            SceneInvalid();
        }

        public void SelectObjects(IEnumerable objects)
        {
            if (mSelection == null || mSelection.DisableChanges)
            {
                return;
            }
            mSelection.Clear();
            List<object> selected = new List<object>();
            if (objects != null)
            {
                foreach (object obj in objects)
                {
                    if (obj != null)
                    {
                        mSelection.Add(obj);
                        selected.Add(obj);
                    }
                }
            }
            ObjectSelected?.Invoke(this, selected);
            SceneInvalid();
        }

        public void SetCursor(Cursors cursor)
        {
            // Several application cursors share one WPF cursor; any cursor not listed clears the
            // view's own cursor.
            switch (cursor)
            {
                case Cursors.Wait: mView.Cursor = System.Windows.Input.Cursors.Wait; break;
                case Cursors.Hand:
                case Cursors.HandleCursor:
                case Cursors.Pickup: mView.Cursor = System.Windows.Input.Cursors.Hand; break;
                case Cursors.CrossHair:
                case Cursors.ContourPointCursor: mView.Cursor = System.Windows.Input.Cursors.Cross; break;
                case Cursors.Drag:
                case Cursors.MoveSchraffur: mView.Cursor = System.Windows.Input.Cursors.SizeAll; break;
                case Cursors.Pen: mView.Cursor = System.Windows.Input.Cursors.Pen; break;
                case Cursors.UpArrow: mView.Cursor = System.Windows.Input.Cursors.UpArrow; break;
                default: mView.Cursor = null; break;
            }
        }

        /// <summary>Picks the object at a view position (null for none).</summary>
        private object Pick(IPoint position)
        {
            // Negative coordinates would wrap around in the uint cast, so they give no object.
            if (mScene == null || position.X < 0 || position.Y < 0)
            {
                return null;
            }
            return mScene.PickSelect((uint)position.X, (uint)position.Y, 0u);
        }
        #endregion

        #region Mouse and keys
        public void CaptureMouse()
        {
            mView.CaptureMouse();
        }

        public void ReleaseMouseCapture()
        {
            mView.ReleaseMouseCapture();
        }

        /// <summary>Ends a selection rectangle or navigation that is still going on.</summary>
        public void ReleaseObjSelectionRectUsed()
        {
            // With the press position cleared, later moves show tooltips instead of navigating
            // until the next press.
            mNavigating = false;
            mDownPosition = null;
            if (mView.IsMouseCaptured)
            {
                mView.ReleaseMouseCapture();
            }
        }

        /// <summary>Switches touch gestures of the view on or off as the application setting says.</summary>
        public void InitializeTouchManipulation()
        {
            object value = AppGlobals.Instance()?.GetValue("enableTouchManipulation");
            // Touch is enabled only for a boolean true; a missing setting or a value of another
            // type disables it.
            mView.IsManipulationEnabled = value is bool enabled && enabled;
        }

        public void MouseMoveInfo(object sender, MouseEventArgs e)
        {
            bool dragStarted = false;
            if (mDownPosition != null && (Math.Abs(e.Position.X - mDownPosition.X) > sDragThreshold || Math.Abs(e.Position.Y - mDownPosition.Y) > sDragThreshold))
            {
                // True only on the first move past the threshold after a press, so the move
                // request below is asked at most once per press.
                dragStarted = !WasDragged;
                WasDragged = true;
            }
            // When the stack handler or an earlier handler takes the event, none of the
            // controller's handling runs, not even the update of mLastPosition.
            if (ToStack(() => mNavigationStack.MouseMove(sender, e)) || e.Handled)
            {
                return;
            }
            if (dragStarted && RequestMoveObject(sender))
            {
                return;
            }
            // A drag navigates; without a press or below the threshold, the object under the mouse
            // is picked for the tooltip, or null when tooltips are off, which hides it.
            if (mDownPosition != null && WasDragged)
            {
                Navigate(e);
            }
            else
            {
                mTooltipHandler.ShowFor(mTooltipHandler.Enabled ? Pick(e.Position) : null);
            }
            mLastPosition = e.Position;
        }

        /// <summary>A left drag that began on a selected object: the application may start moving it, and the move command gets the press.</summary>
        private bool RequestMoveObject(object sender)
        {
            MouseButtonEventArgs down = mDownArgs;
            // Only a left press, with a selection and a listener present, can start a move.
            if (down == null || down.ChangedButton != fmInterfaceBase.Interaction.Base.MouseButton.Left || mSelection == null || MoveObjectRequest == null)
            {
                return false;
            }
            object picked = Pick(down.Position);
            // Each condition must hold in turn: the press was on an object already selected, a
            // listener started a move command, and that command's stack handler accepted the
            // replayed press; otherwise the drag falls through to navigation.
            if (picked == null || !mSelection.IsSelected(picked) || !MoveObjectRequest(IsPrepareMode) || !ToStack(() => mNavigationStack.MouseDown(sender, down)))
            {
                return false;
            }
            // The move command now owns the gesture, so the controller forgets the press, stops
            // navigating and releases the capture.
            mNavigating = false;
            mDownPosition = null;
            ReleaseMouseCapture();
            return true;
        }

        public void MouseDown(object sender, MouseButtonEventArgs e)
        {
            mDownArgs = e;
            mDownPosition = e.Position;
            mLastPosition = e.Position;
            WasDragged = false;
            if (ToStack(() => mNavigationStack.MouseDown(sender, e)) || e.Handled)
            {
                return;
            }
            // Capture is taken even when neither pan nor rotate applies, so moves and the release
            // still reach the view when the mouse leaves it.
            mNavigating = mNavigationBinding.Panning(e) || mNavigationBinding.Rotating(e);
            CaptureMouse();
        }

        public void MouseUp(object sender, MouseButtonEventArgs e)
        {
            bool handled = ToStack(() => mNavigationStack.MouseUp(sender, e)) || e.Handled;
            // A left click without a drag selects: with Ctrl the picked object is toggled in the
            // selection, otherwise it replaces the selection, and a click on empty space clears it
            // even with Ctrl. With A and B selected, Ctrl-clicking B leaves A, and Ctrl-clicking C
            // gives A, B and C.
            if (!handled && !WasDragged && e.ChangedButton == fmInterfaceBase.Interaction.Base.MouseButton.Left && mDownPosition != null)
            {
                object picked = Pick(e.Position);
                if (picked != null && (e.Modifiers & ModifierKeys.Control) != 0 && mSelection != null)
                {
                    List<object> objects = new List<object>(mSelection.GetObjects());
                    if (!objects.Remove(picked))
                    {
                        objects.Add(picked);
                    }
                    SelectObjects(objects);
                }
                else
                {
                    SelectObject(picked);
                }
            }
            mNavigating = false;
            mDownPosition = null;
            ReleaseMouseCapture();
        }

        public void MouseDblClick(object sender, MouseButtonEventArgs e)
        {
            // A double click on empty space zooms out; on an object it does nothing here.
            if (!ToStack(() => mNavigationStack.MouseDoubleClick(sender, e)) && !e.Handled && mScene != null && Pick(e.Position) == null)
            {
                mScene.ZoomOut();
                SceneInvalid();
            }
        }

        public void KeyDown(object sender, KeyEventArgs e)
        {
            ToStack(() => mNavigationStack.KeyDown(sender, e));
        }

        public void KeyUp(object sender, KeyEventArgs e)
        {
            ToStack(() => mNavigationStack.KeyUp(sender, e));
        }

        /// <summary>
        /// Hands an event to the top handler of the navigation stack; true when there was one. A handler
        /// that passes the event back to the controller gets the controller's own handling, not itself again.
        /// </summary>
        private bool ToStack(Func<bool> dispatch)
        {
            if (mInStackHandler)
            {
                return false;
            }
            mInStackHandler = true;
            // The flag is reset in finally, so an exception in a handler does not keep the stack
            // blocked for later events.
            try
            {
                return dispatch();
            }
            finally
            {
                mInStackHandler = false;
            }
        }

        /// <summary>Pans or rotates the scene by the mouse movement since the last event.</summary>
        private void Navigate(MouseEventArgs e)
        {
            // Navigation needs a press that started a pan or rotate, otherwise dragging changes
            // nothing.
            if (!mNavigating || mScene == null || mLastPosition == null)
            {
                return;
            }
            double dx = e.Position.X - mLastPosition.X;
            double dy = e.Position.Y - mLastPosition.Y;
            // The binding is asked again with the move event, so the gesture is judged by the
            // current buttons and modifiers.
            if (mNavigationBinding.Panning(e))
            {
                mScene.Pan(dx, dy);
            }
            else if (mNavigationBinding.Rotating(e))
            {
                // The angle is half the pixel distance, about the axis (dy, dx, 0) through the
                // origin; a move of (3,4) pixels rotates by 2.5 about (4,3,0).
                double angle = Math.Sqrt(dx * dx + dy * dy) * 0.5;
                if (angle > 0)
                {
                    mScene.RotateCamera(new Vector3d(dy, dx, 0), angle, new Point3d(0d, 0d, 0d));
                }
            }
            SceneInvalid();
        }
        #endregion

        /// <summary>Hands a drop to DropOnController (the dragged objects, a List&lt;object&gt;, as its data), then to the project and object file handlers.</summary>
        internal bool Drop(IDataObject data, IPoint position)
        {
            // DropOnController gets the data as List<object>, null when the drop carries none, and
            // can take the drop before any file handling.
            if (DropOnController != null && DropOnController(this, new fmInterfaceBase.Interaction.Events.DragEventArgs(data?.GetData(typeof(List<object>)), position)))
            {
                return true;
            }
            if (!(data?.GetData(DataFormats.FileDrop) is string[] files) || files.Length == 0)
            {
                return false;
            }
            List<string> fileList = new List<string>(files);
            bool isProject = false;
            // A project handler counts only when it returns true and reports the files as a
            // project; otherwise the same list goes to the object handler.
            if (DropFileProject != null && DropFileProject(this, fileList, out isProject) && isProject)
            {
                return true;
            }
            return DropFileObject != null && DropFileObject(this, fileList);
        }

        public void Dispose()
        {
            // Ends any gesture and capture, clears the tooltip and disposes the buffer; the scene
            // itself is left untouched here.
            ReleaseObjSelectionRectUsed();
            mTooltipHandler.ReleaseShowInformation();
            mFrameBuffer?.Dispose();
            mFrameBuffer = null;
        }

        /// <summary>An offscreen buffer of the given pixel size.</summary>
        private sealed class OffscreenBuffer : IFrameBuffer
        {
            private int mWidth;
            private int mHeight;

            public OffscreenBuffer(int width, int height)
            {
                mWidth = Math.Max(0, width);
                mHeight = Math.Max(0, height);
            }

            public bool IsValid() { return mWidth > 0 && mHeight > 0; }
            public int Width() { return mWidth; }
            public int Height() { return mHeight; }
            /// <summary>
            /// Disposing only zeroes the size, so a disposed buffer reports itself invalid.
            /// </summary>
            public void Dispose() { mWidth = 0; mHeight = 0; }
        }

        /// <summary>Shows the tooltip text of the object under the mouse, as the view's tooltip context gives it.</summary>
        private sealed class ViewTooltipHandler : ITooltipHandler
        {
            private readonly WPFOpenGLModelView mView;
            private object mShownFor;

            public ViewTooltipHandler(WPFOpenGLModelView view)
            {
                mView = view;
            }

            /// <summary>Tooltips are shown when the application setting asks for them.</summary>
            public bool Enabled
            {
                get
                {
                    object value = AppGlobals.Instance()?.GetValue("toolTip_ShowInformation");
                    // Tooltips need a tooltip context; a missing or non-boolean setting counts as
                    // on, and only a boolean false turns them off.
                    return mView.TooltipContext != null && (!(value is bool b) || b);
                }
            }

            public void ShowFor(object obj)
            {
                // The tooltip text is fetched again only when the object under the mouse changes.
                if (obj == mShownFor)
                {
                    return;
                }
                mShownFor = obj;
                mView.ToolTip = obj != null ? mView.TooltipContext?.GetTooltipText(obj) : null;
            }

            public void ReleaseShowInformation()
            {
                mShownFor = null;
                mView.ToolTip = null;
            }
        }
    }
}
