/*
 * Code-behind for a touch navigation control that drives the current move command from four touch
 * areas: pan in XY, pan in Z, rotate about Z, and tilt. Each area follows the WPF manipulation
 * sequence. Starting picks the tracked modes. Started records a baseline point, calls the
 * command's matching Start method and highlights the area. Delta passes points through a one-pixel
 * deadzone to Modify, and Completed calls EndModify and clears the highlight. The pan areas send
 * screen coordinates, while rotate and tilt send a point built from the projected center of the
 * command's first part. The single field mLastPtModelView is the baseline shared by all four
 * areas. On load the control subscribes to the command's scene, so each repaint or invalidation
 * refreshes IsZMoveViewDirValid, which in turn recolors the Z pan area.
 */
using Sylenix.Dental;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using fmHyperDent;
using fmHyperDent.Commands;
using fmWPFApp.Interaction.WPF;
using Sylenix.Geo;


namespace bridaLia.Controls
{
    class NewBlank
    {
    }

    public partial class NavTouchMovePart
    {
        #region Public Methods

        // Constructor.
        public NavTouchMovePart()
        {
            // Initialize the navigation control.
            InitializeComponent();

            // Initialize the binding context.
            this.DataContext = this;

            // Register with the load and unload events.
            Loaded +=
                new RoutedEventHandler(OnLoaded);

            Unloaded +=
                new RoutedEventHandler(OnUnloaded);

            return;
        }

        /// <summary>
        /// Called when the control is loaded and needs to be initialized.
        /// This is where we register for scene paint events.
        /// </summary>
        private void OnLoaded(
            // Object which raised the event.
            Object sender,

            // Arguments provided with the event.
            RoutedEventArgs e)
        {
            // Remove this method as an event listener.
            Loaded -= OnLoaded;

            // MoveCommand looks up the command handler again on every access, so one snapshot is
            // taken here for the checks below.
            MovePart cmd = MoveCommand;

            if (cmd != null)
            {
                // Both the context and its scene must exist; otherwise no scene events are
                // subscribed and mSubscribedScene stays null, which OnUnloaded treats as nothing
                // to detach.
                if (cmd.CommandContext != null &&
                    cmd.CommandContext.Scene != null)
                {
                    // The context exposes the scene through a property that must be cast to the
                    // concrete Scene type, which carries the paint and invalidate events.
                    Sylenix.Graphics.Scene activeScene =
                        (Sylenix.Graphics.Scene)cmd.CommandContext.Scene;

                    // One callback serves both events, so a repaint and an invalidation each
                    // re-read the Z view direction state from the command.
                    activeScene.ScenePaint +=
                        new Sylenix.Graphics.ScenePaintHandler(OnScenePaint);

                    activeScene.SceneInvalid +=
                        new Sylenix.Graphics.SceneInvalidHandler(OnScenePaint);

                    // Keeping the scene lets OnUnloaded detach from the same object it attached
                    // to, even if the current command has changed since.
                    mSubscribedScene = activeScene;
                }
            }

            // Force an initial activate button paint request
            OnScenePaint();

            return;
        }

        /// <summary>
        /// Called when the control is unloaded.
        /// This is where we will remove any events registered.
        /// </summary>
        private void OnUnloaded(
            // Object which raised the event.
            Object sender,

            // Arguments provided with the event.
            RoutedEventArgs e)
        {
            // Remove this method as an event listener.
            Unloaded -= OnUnloaded;

            // The scene subscribed at load is used, since the current command may have changed.
            Sylenix.Graphics.Scene activeScene = mSubscribedScene;
            // The field is cleared before detaching, so a later unload finds null and removes
            // nothing.
            mSubscribedScene = null;

            if (activeScene != null)
            {
                // Removing with a freshly created delegate works because delegates compare equal
                // by target and method.
                activeScene.ScenePaint -=
                    new Sylenix.Graphics.ScenePaintHandler(OnScenePaint);

                activeScene.SceneInvalid -=
                    new Sylenix.Graphics.SceneInvalidHandler(OnScenePaint);
            }

            return;
        }

        /// <summary>
        /// Restricts the XY pan area to translation tracking before the gesture begins.
        /// </summary>
        private void OnManipulationStarting_PanXY(object sender,
            System.Windows.Input.ManipulationStartingEventArgs e)
        {
            e.Mode = System.Windows.Input.ManipulationModes.Translate;
        }

        /// <summary>
        /// Begins an XY move. Like every gesture handler below, it does nothing when the current
        /// command is not a MovePart.
        /// </summary>
        private void OnManipulationStarted_PanXY(object sender,
            System.Windows.Input.ManipulationStartedEventArgs e)
        {
            MovePart cmd = MoveCommand;
            if (cmd == null)
                return;

            Point ptEvt = e.ManipulationOrigin;
            // The manipulation origin is relative to this control; converting it gives screen
            // pixels, and the pan areas forward that screen point as is.
            Point ptScreenCoords = PointToScreen(ptEvt);
            WPFOpenGLModelView modelView = GetModelView();

            Point ptModel = ptScreenCoords;
            // Baseline for the deadzone test in the Delta handler; one field serves all four
            // areas.
            mLastPtModelView = ptModel;

            // Negative coordinates clamp to 0 because the command takes unsigned values, and the
            // cast truncates, e.g. X = -3.4 gives 0 and X = 120.7 gives 120.
            uint modelX = (ptModel.X < 0) ? 0 : (uint)ptModel.X;
            uint modelY = (ptModel.Y < 0) ? 0 : (uint)ptModel.Y;
            cmd.StartXYMove(modelX, modelY);

            // Highlights the area while the gesture lasts; if the resource key is not found,
            // TryFindResource returns null and the background becomes null.
            border_PanXY.Background = TryFindResource("NavHoverBackgroundBrush") as Brush;

            return;
        }

        /// <summary>
        /// Finishes the XY gesture at the final origin, clamped the same way as in Started, and
        /// removes the highlight.
        /// </summary>
        private void OnManipulationCompleted_PanXY(object sender,
            System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            MovePart cmd = MoveCommand;
            if (cmd == null)
                return;

            Point ptEvt = e.ManipulationOrigin;
            Point ptScreenCoords = PointToScreen(ptEvt);
            WPFOpenGLModelView modelView = GetModelView();

            Point ptModel = ptScreenCoords;

            uint modelX = (ptModel.X < 0) ? 0 : (uint)ptModel.X;
            uint modelY = (ptModel.Y < 0) ? 0 : (uint)ptModel.Y;
            // EndModify is the finishing call shared by all four gestures, whichever Start method
            // began them.
            cmd.EndModify(modelX, modelY);

            border_PanXY.Background = Brushes.Transparent;

            return;
        }

        /// <summary>
        /// Forwards each XY movement to the command, but only once it moves at least one whole
        /// pixel from the last forwarded point.
        /// </summary>
        private void OnManipulationDelta_PanXY(object sender,
            System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            MovePart cmd = MoveCommand;
            if (cmd == null)
                return;

            var trans = e.DeltaManipulation.Translation;
            var exp = e.DeltaManipulation.Expansion;
            var scale = e.DeltaManipulation.Scale;
            var rot = e.DeltaManipulation.Rotation;

            Point ptEvt = e.ManipulationOrigin;
            Point ptScreenCoords = PointToScreen(ptEvt);
            WPFOpenGLModelView modelView = GetModelView();

            Point ptModel = ptScreenCoords;

            uint modelX = (ptModel.X < 0) ? 0 : (uint)ptModel.X;
            uint modelY = (ptModel.Y < 0) ? 0 : (uint)ptModel.Y;

            // The differences are truncated to whole pixels. With baseline (100.0, 50.0) and a new
            // point (100.6, 50.9), both become 0 and the event is dropped without moving the
            // baseline. A later point at (101.2, 50.9) gives xDelta 1, so it is forwarded.
            // Sub-pixel drift therefore adds up against the kept baseline.
            int xDelta = (int)(Math.Abs(ptModel.X - mLastPtModelView.X));
            int yDelta = (int)(Math.Abs(ptModel.Y - mLastPtModelView.Y));

            // Deadzone on movements which are too small.
            if (Math.Abs(xDelta) < 1 && Math.Abs(yDelta) < 1)
                return;

            // The baseline moves only after an event passes the deadzone.
            mLastPtModelView = ptModel;

            // Modify receives the absolute clamped point, not the delta computed above.
            cmd.Modify(modelX, modelY);

            return;
        }

        /// <summary>
        /// Boundary feedback is left unhandled for the XY area.
        /// </summary>
        private void OnManipulationBoundaryFeedback_PanXY(object sender,
            System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
        }

        /// <summary>
        /// The Z pan area also tracks translation only.
        /// </summary>
        private void OnManipulationStarting_PanZ(object sender,
            System.Windows.Input.ManipulationStartingEventArgs e)
        {
            e.Mode = System.Windows.Input.ManipulationModes.Translate;
        }

        /// <summary>
        /// Same path as the XY start, but it begins the gesture with StartZMove and highlights
        /// border_PanZ.
        /// </summary>
        private void OnManipulationStarted_PanZ(object sender,
            System.Windows.Input.ManipulationStartedEventArgs e)
        {
            MovePart cmd = MoveCommand;
            if (cmd == null)
                return;

            Point ptEvt = e.ManipulationOrigin;
            Point ptScreenCoords = PointToScreen(ptEvt);
            WPFOpenGLModelView modelView = GetModelView();

            Point ptModel = ptScreenCoords;
            mLastPtModelView = ptModel;

            uint modelX = (ptModel.X < 0) ? 0 : (uint)ptModel.X;
            uint modelY = (ptModel.Y < 0) ? 0 : (uint)ptModel.Y;
            cmd.StartZMove(modelX, modelY);

            // This hover brush replaces whatever background OnIsZMoveViewDirValidChanged last set
            // on this border.
            border_PanZ.Background = TryFindResource("NavHoverBackgroundBrush") as Brush;

            return;
        }

        /// <summary>
        /// Ends the Z pan gesture with the same EndModify call and clamping used by the other
        /// areas.
        /// </summary>
        private void OnManipulationCompleted_PanZ(object sender,
            System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            MovePart cmd = MoveCommand;
            if (cmd == null)
                return;

            Point ptEvt = e.ManipulationOrigin;
            Point ptScreenCoords = PointToScreen(ptEvt);
            WPFOpenGLModelView modelView = GetModelView();

            Point ptModel = ptScreenCoords;

            uint modelX = (ptModel.X < 0) ? 0 : (uint)ptModel.X;
            uint modelY = (ptModel.Y < 0) ? 0 : (uint)ptModel.Y;
            cmd.EndModify(modelX, modelY);

            border_PanZ.Background = Brushes.Transparent;

            return;
        }

        /// <summary>
        /// Same deadzone and forwarding rules as the XY delta; Z movement is told apart only by the
        /// StartZMove call that began the gesture.
        /// </summary>
        private void OnManipulationDelta_PanZ(object sender,
            System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            MovePart cmd = MoveCommand;
            if (cmd == null)
                return;

            var trans = e.DeltaManipulation.Translation;
            var exp = e.DeltaManipulation.Expansion;
            var scale = e.DeltaManipulation.Scale;
            var rot = e.DeltaManipulation.Rotation;

            Point ptEvt = e.ManipulationOrigin;
            Point ptScreenCoords = PointToScreen(ptEvt);
            WPFOpenGLModelView modelView = GetModelView();

            Point ptModel = ptScreenCoords;

            uint modelX = (ptModel.X < 0) ? 0 : (uint)ptModel.X;
            uint modelY = (ptModel.Y < 0) ? 0 : (uint)ptModel.Y;

            int xDelta = (int)(Math.Abs(ptModel.X - mLastPtModelView.X));
            int yDelta = (int)(Math.Abs(ptModel.Y - mLastPtModelView.Y));

            // Deadzone on movements which are too small.
            if (Math.Abs(xDelta) < 1 && Math.Abs(yDelta) < 1)
                return;

            mLastPtModelView = ptModel;

            cmd.Modify(modelX, modelY);

            return;
        }

        private void OnManipulationBoundaryFeedback_PanZ(object sender,
            System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
        }

        /// <summary>
        /// Rotation about Z is still tracked as translation; the rotation comes from how the
        /// command reads the moving point.
        /// </summary>
        private void OnManipulationStarting_RotateZ(object sender,
            System.Windows.Input.ManipulationStartingEventArgs e)
        {
            e.Mode = System.Windows.Input.ManipulationModes.Translate;
        }

        /// <summary>
        /// Begins a Z rotation. Unlike the pan areas, the point comes from
        /// WinCoordinatesToPartCenter relative to border_RotateZ, not from plain screen
        /// coordinates.
        /// </summary>
        private void OnManipulationStarted_RotateZ(object sender,
            System.Windows.Input.ManipulationStartedEventArgs e)
        {
            MovePart cmd = MoveCommand;
            if (cmd == null)
                return;

            Point ptEvt = e.ManipulationOrigin;
            Point ptModel = WinCoordinatesToPartCenter(ptEvt, border_RotateZ);
            mLastPtModelView = ptModel;

            uint modelX = (ptModel.X < 0) ? 0 : (uint)ptModel.X;
            uint modelY = (ptModel.Y < 0) ? 0 : (uint)ptModel.Y;
            // The converted point is clamped to unsigned values before StartZRot, so a converted
            // coordinate below 0 reaches the command as 0.
            cmd.StartZRot(modelX, modelY);

            border_RotateZ.Background = TryFindResource("NavHoverBackgroundBrush") as Brush;

            return;
        }

        private void OnManipulationCompleted_RotateZ(object sender,
            System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            MovePart cmd = MoveCommand;
            if (cmd == null)
                return;

            Point ptEvt = e.ManipulationOrigin;
            Point ptModel = WinCoordinatesToPartCenter(ptEvt, border_RotateZ);

            uint modelX = (ptModel.X < 0) ? 0 : (uint)ptModel.X;
            uint modelY = (ptModel.Y < 0) ? 0 : (uint)ptModel.Y;
            cmd.EndModify(modelX, modelY);

            border_RotateZ.Background = Brushes.Transparent;

            return;
        }

        /// <summary>
        /// The deadzone here compares converted points, so the one-pixel threshold applies after
        /// the shift toward the part center.
        /// </summary>
        private void OnManipulationDelta_RotateZ(object sender,
            System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            MovePart cmd = MoveCommand;
            if (cmd == null)
                return;

            Point ptEvt = e.ManipulationOrigin;
            Point ptModel = WinCoordinatesToPartCenter(ptEvt, border_RotateZ);

            uint modelX = (ptModel.X < 0) ? 0 : (uint)ptModel.X;
            uint modelY = (ptModel.Y < 0) ? 0 : (uint)ptModel.Y;

            int xDelta = (int)(Math.Abs(ptModel.X - mLastPtModelView.X));
            int yDelta = (int)(Math.Abs(ptModel.Y - mLastPtModelView.Y));

            // Deadzone on movements which are too small.
            if (Math.Abs(xDelta) < 1 && Math.Abs(yDelta) < 1)
                return;

            mLastPtModelView = ptModel;

            cmd.Modify(modelX, modelY);

            return;
        }

        private void OnManipulationBoundaryFeedback_RotateZ(object sender,
            System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
        }

        /// <summary>
        /// Tilt is the only area that tracks all manipulation modes, though its handlers still read
        /// only the origin.
        /// </summary>
        private void OnManipulationStarting_Tilt(object sender,
            System.Windows.Input.ManipulationStartingEventArgs e)
        {
            e.Mode = System.Windows.Input.ManipulationModes.All;
        }

        /// <summary>
        /// Begins a tilt with StartTilt, using a point converted relative to border_Tilt.
        /// </summary>
        private void OnManipulationStarted_Tilt(object sender,
            System.Windows.Input.ManipulationStartedEventArgs e)
        {
            MovePart cmd = MoveCommand;
            if (cmd == null)
                return;

            Point ptEvt = e.ManipulationOrigin;
            Point ptModel = WinCoordinatesToPartCenter(ptEvt, border_Tilt);
            mLastPtModelView = ptModel;

            uint modelX = (ptModel.X < 0) ? 0 : (uint)ptModel.X;
            uint modelY = (ptModel.Y < 0) ? 0 : (uint)ptModel.Y;
            cmd.StartTilt(modelX, modelY);

            border_Tilt.Background = TryFindResource("NavHoverBackgroundBrush") as Brush;

            return;
        }

        private void OnManipulationCompleted_Tilt(object sender,
            System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            MovePart cmd = MoveCommand;
            if (cmd == null)
                return;

            Point ptEvt = e.ManipulationOrigin;
            Point ptModel = WinCoordinatesToPartCenter(ptEvt, border_Tilt);

            uint modelX = (ptModel.X < 0) ? 0 : (uint)ptModel.X;
            uint modelY = (ptModel.Y < 0) ? 0 : (uint)ptModel.Y;
            cmd.EndModify(modelX, modelY);

            border_Tilt.Background = Brushes.Transparent;

            return;
        }
        /// <summary>
        /// Same deadzone and Modify call as the rotate area, with points converted relative to
        /// border_Tilt.
        /// </summary>
        private void OnManipulationDelta_Tilt(object sender,
                    System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            MovePart cmd = MoveCommand;
            if (cmd == null)
                return;

            Point ptEvt = e.ManipulationOrigin;
            Point ptModel = WinCoordinatesToPartCenter(ptEvt, border_Tilt);

            uint modelX = (ptModel.X < 0) ? 0 : (uint)ptModel.X;
            uint modelY = (ptModel.Y < 0) ? 0 : (uint)ptModel.Y;

            int xDelta = (int)(Math.Abs(ptModel.X - mLastPtModelView.X));
            int yDelta = (int)(Math.Abs(ptModel.Y - mLastPtModelView.Y));

            // Deadzone on movements which are too small.
            if (Math.Abs(xDelta) < 1 && Math.Abs(yDelta) < 1)
                return;

            mLastPtModelView = ptModel;

            cmd.Modify(modelX, modelY);

            return;
        }

        private void OnManipulationBoundaryFeedback_Tilt(object sender,
            System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Returns null when the global instance is missing, when the main window is not an
        /// fmAppWindow, or when its ModelView is not a WPFOpenGLModelView.
        /// </summary>
        private fmWPFApp.Interaction.WPF.WPFOpenGLModelView GetModelView()
        {
            var wndMain = Globals.GetInstance() != null ? Globals.GetInstance().GetMainAppWindow() : null;
            var fmMainWnd = wndMain as fmWPFApp.fmAppWindow;

            if (fmMainWnd == null)
                return null;

            return fmMainWnd.ModelView as fmWPFApp.Interaction.WPF.WPFOpenGLModelView;
        }

        /// <summary>
        /// Maps a touch point to window coordinates near the projected center of the command's
        /// first part, shifted by how far the touch is from the given element's center. It returns
        /// the input unchanged when there is no command or no first part.
        /// </summary>
        private Point WinCoordinatesToPartCenter(Point winCoord, FrameworkElement parent)
        {
            MovePart cmd = MoveCommand;
            if (cmd == null)
                return winCoord;

            Point ptScreenCoords = PointToScreen(winCoord);
            WPFOpenGLModelView modelView = GetModelView();
            // Only the first part is used; a null or empty Parts list yields no part.
            Sylenix.Dental.NestedPart part = cmd.Parts != null && cmd.Parts.Count > 0 ? cmd.Parts[0] : null;
            if (part == null)
                return winCoord;

            Sylenix.Geo.BoundingBox3d box = fmInterfaceBase.AppLogic.GraphicViewUtilities.GetBoundingBoxFromNestedPart(
                Globals.GetInstance() != null ? Globals.GetInstance().GetCommandContext() : null,
                part);
            Sylenix.Geo.Point3d a = box.Minimum;
            Sylenix.Geo.Point3d b = box.Maximum;
            // Midpoint of the box corners, e.g. minimum (0,0,0) and maximum (10,4,2) give center
            // (5,2,1).
            Sylenix.Geo.Point3d modelCenter = new Sylenix.Geo.Point3d((a.X + b.X) / 2.0, (a.Y + b.Y) / 2.0, (a.Z + b.Z) / 2.0);
            // Projects the 3D center into the view's window coordinates.
            Sylenix.Geo.Point3d winPt = modelView.WorldToWinCoordInView(modelCenter);
            // Half of the parent's size is taken as a point relative to this control and converted
            // to screen pixels; a null parent gives (0,0).
            Point dlgBounds = parent != null ? PointToScreen(new Point(parent.ActualWidth / 2.0, parent.ActualHeight / 2.0)) : new Point(0, 0);
            // The returned point is the projected center plus the offset from touch to element
            // center. With center (400,300), element center (1000,500) and touch (1010,480), the
            // offset is (-10,20) and the result is (390,320).
            Vector offset = dlgBounds - ptScreenCoords;
            return new Point(winPt.X + offset.X, winPt.Y + offset.Y);
        }
        #endregion Private Methods

        #region Private Event Callbacks
        /// <summary>
        /// Called when the ZMove view dir applicability is analyzed
        /// </summary>

        private void OnScenePaint()
        {
            // Scene events may be raised off the UI thread, while the dependency property below
            // may only be set on the dispatcher's thread.
            if (this.Dispatcher.CheckAccess())
            {
                // With no MovePart command the property keeps its last value.
                MovePart cmd = MoveCommand;
                if (cmd != null)
                    IsZMoveViewDirValid = cmd.ZMovementViewDirValid;
                return;
            }
            else // Invoke on the UI thread.
            {
                // Invoke blocks until the call has run on the UI thread, where CheckAccess then
                // succeeds and the first branch runs.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    OnScenePaint();
                    return;
                }));
                return;
            }
        }

        #endregion Private Event Callbacks

        #region Private Members

        /// <summary>
        /// Current command from the command handler singleton; the as-cast yields null when it is
        /// some other command type.
        /// </summary>
        private MovePart MoveCommand
        {
            get
            {
                fmInterfaceBase.Commands.Command currentCmd =
                    fmInterfaceBase.Commands.CommandHandler.GetInstance() != null ?
                    fmInterfaceBase.Commands.CommandHandler.GetInstance().CurrentCommand :
                    null;

                if (currentCmd == null)
                    return null;

                return currentCmd as MovePart;
            }
        }

        /// <summary>
        /// Computed property which tests if at least one of the actions is enabled, and thus the control should be visible.
        /// </summary>
        public bool IsAtLeastOneAllowed
        {
            get
            {
                // The checks short-circuit left to right, and each one looks up the current
                // command again.
                return IsMoveXYAllowed || IsZMoveEnabled || IsRotZAllowed || IsTiltAllowed;
            }
        }

        /// <summary>
        /// Computed property which tests if movement in the image plane is allowed.
        /// </summary>
        public bool IsMoveXYAllowed
        {
            // Each of these permission properties returns false when no MovePart is current;
            // otherwise it passes on the command's own flag.
            get
            {
                MovePart cmd = MoveCommand;
                if (cmd == null)
                    return false;

                return cmd.IsMoveXYAllowed;

            }
        }

        /// <summary>
        /// Computed property which tests if movement away from and towards the user should be allowed.
        /// </summary>
        public bool IsZMoveEnabled
        {
            get
            {
                MovePart cmd = MoveCommand;
                if (cmd == null)
                    return false;

                return cmd.IsZMoveEnabled;
            }
        }

        /// <summary>
        /// Computed property which tests if rotation around the Z axis is allowed.
        /// </summary>
        public bool IsRotZAllowed
        {
            get
            {
                MovePart cmd = MoveCommand;
                if (cmd == null)
                    return false;

                return cmd.IsRotZAllowed;
            }
        }

        /// <summary>
        /// Computed property which tests if over and under rotation is allowed.
        /// </summary>
        public bool IsTiltAllowed
        {
            get
            {
                MovePart cmd = MoveCommand;
                if (cmd == null)
                    return false;

                return cmd.IsTiltAllowed;
            }
        }

        /// <summary>
        /// Property which indicates how Z transforms map to screen coordinates,
        /// used to decide if we should show the Z button.
        /// </summary>
        public bool IsZMoveViewDirValid
        {
            get
            {
                // Backed by the dependency property below, so setting it runs the change callback.
                return (bool)GetValue(IsZMoveViewDirValidProperty);
            }
            set
            {
                SetValue(IsZMoveViewDirValidProperty, value);
            }
        }

        /// <summary>
        /// Defaults to true and is registered with the Inherits option; OnScenePaint sets it from
        /// the command's ZMovementViewDirValid.
        /// </summary>
        public static readonly DependencyProperty IsZMoveViewDirValidProperty =
                        DependencyProperty.Register("IsZMoveViewDirValid",
                        typeof(bool),
                        typeof(NavTouchMovePart),
                        new FrameworkPropertyMetadata(true,
                        FrameworkPropertyMetadataOptions.Inherits,
                        new PropertyChangedCallback(OnIsZMoveViewDirValidChanged))
                        );

        /// <summary>
        /// Shows the Z pan area with a transparent background when the view direction is valid and
        /// with the disabled brush otherwise.
        /// </summary>
        private static void OnIsZMoveViewDirValidChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs eventArgs)
        {
            if (eventArgs.NewValue == eventArgs.OldValue)
                return;

            // Only NavTouchMovePart owns this property, so the sender is cast to that type.
            NavTouchMovePart navTouchMs = (NavTouchMovePart)depObj;
            if (navTouchMs != null)
            {
                if (navTouchMs.IsZMoveViewDirValid == true)
                {
                    navTouchMs.border_PanZ.Background = Brushes.Transparent;
                }
                else
                {
                    navTouchMs.border_PanZ.Background = navTouchMs.TryFindResource("NavDisabledBackgroundBrush") as Brush;
                }
            }
        }

        /// <summary>
        /// Last point forwarded to the command, in whichever coordinate space the active area uses;
        /// set in each Started and after each accepted Delta.
        /// </summary>
        private Point mLastPtModelView;

        /// <summary>
        /// Scene subscribed in OnLoaded and detached in OnUnloaded; null when nothing is
        /// subscribed.
        /// </summary>
        private Sylenix.Graphics.Scene mSubscribedScene;

        #endregion Private Members
    }
}
