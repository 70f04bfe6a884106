/*
 * Turns touch drags on two handles into calls on the current connector-move command: one handle
 * drives the connector's anchor point and the other drives its end point. A drag starts by
 * projecting the chosen 3D point into the model view's window coordinates and passing it to
 * StartAnchorMove or StartEndMove. While the finger moves the control sends Modify, and on release
 * it sends EndModify. During a drag, the point sent is the projected point shifted by how far the
 * finger has moved on screen since the drag began. Every handler first fetches the command from
 * the command handler and does nothing if no MoveConnector is current.
 */
using fmHyperDent.Commands;
using fmInterfaceBase.Commands;
using fmWPFApp;
using fmWPFApp.Interaction.WPF;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Sylenix.Dental;
using Sylenix.Geo;
using bridaLia;

namespace bridaLia.Controls
{
    /// <summary>
    /// Interaction logic for NavTouchMoveConnector.xaml
    /// </summary>
    public partial class NavTouchMoveConnector : UserControl
    {
        #region member attributes
        /// <summary>
        /// Manipulation origin captured when an anchor drag starts; WinCoordinatesToAnchorMove
        /// measures finger travel from it, so it must be set before any delta or completion of that
        /// drag.
        /// </summary>
        private Point mAnchorStartPt;
        /// <summary>
        /// Manipulation origin captured when an end drag starts; WinCoordinatesToEndMove measures
        /// finger travel from it.
        /// </summary>
        private Point mEndStartPt;
        /// <summary>
        /// Last window point sent to the command, shared by both handles; the delta handlers
        /// compare against it to drop moves of under one unit.
        /// </summary>
        private Point mLastPtModelView;
        #endregion

        public NavTouchMoveConnector()
        {
            InitializeComponent();
            // Makes this control the binding source for its own XAML, so bindings there can read
            // the public properties below.
            DataContext = this;
        }

        #region Mouse handling attributes

        private void OnManipulationStarting_PanAnchor(object sender, ManipulationStartingEventArgs e)
        {
            // Restricts the gesture to translation, so no rotation or scaling is reported in the
            // deltas.
            e.Mode = ManipulationModes.Translate;
        }

        private void OnManipulationStarted_PanAnchor(object sender, ManipulationStartedEventArgs e)
        {
            MoveConnector cmd = MoveCommand;
            if (cmd == null)
                return;

            // Stored before anything else because both the delta and completion conversions
            // subtract the current screen point from this origin.
            mAnchorStartPt = e.ManipulationOrigin;
            // The center conversion ignores the finger position and returns the anchor's projected
            // position, so the command starts from the anchor itself.
            Point pt = WinCoordinatesToAnchorCenter(e.ManipulationOrigin, border_PanAnchor);
            mLastPtModelView = pt;
            // Negative window coordinates are clamped to 0 before the uint cast, which also
            // truncates fractions; e.g. (-3.5, 120.7) is sent as (0, 120).
            cmd.StartAnchorMove((uint)(pt.X < 0 ? 0 : pt.X), (uint)(pt.Y < 0 ? 0 : pt.Y));
            // Highlights the handle while it is dragged; if the resource is not found, the cast
            // yields null and the background is cleared.
            border_PanAnchor.Background = TryFindResource("NavHoverBackgroundBrush") as System.Windows.Media.Brush;
        }

        private void OnManipulationCompleted_PanAnchor(System.Object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            MoveConnector cmd = MoveCommand;
            if (cmd == null)
                return;

            // Uses the same offset-adjusted conversion as the deltas, so EndModify receives the
            // position implied by where the finger was released.
            Point pt = WinCoordinatesToAnchorMove(e.ManipulationOrigin, border_PanAnchor);
            cmd.EndModify((uint)(pt.X < 0 ? 0 : pt.X), (uint)(pt.Y < 0 ? 0 : pt.Y));
            // Removes the drag highlight set when the manipulation started.
            border_PanAnchor.Background = Brushes.Transparent;
        }

        private void OnManipulationDelta_PanAnchor(System.Object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            MoveConnector cmd = MoveCommand;
            if (cmd == null)
                return;

            Point pt = WinCoordinatesToAnchorMove(e.ManipulationOrigin, border_PanAnchor);

            // Differences are truncated to int before the check, so a move is forwarded only when
            // at least one axis changed by a whole unit; e.g. dx 0.8 with dy 0.6 is skipped, while
            // dx 1.3 is sent.
            int nXDelta = (int)(System.Math.Abs((int)(pt.X - mLastPtModelView.X)));
            int nYDelta = (int)(System.Math.Abs((int)(pt.Y - mLastPtModelView.Y)));
            if (System.Math.Abs(nXDelta) < 1 && System.Math.Abs(nYDelta) < 1)
                return;

            // Updated only when a move is sent, so a series of small skipped moves adds up until
            // it crosses the one-unit threshold.
            mLastPtModelView = pt;

            cmd.Modify((uint)(pt.X < 0 ? 0 : pt.X), (uint)(pt.Y < 0 ? 0 : pt.Y));
        }

        private void OnManipulationBoundaryFeedback_PanAnchor(System.Object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
        }

        private void OnManipulationStarting_PanEnd(object sender, ManipulationStartingEventArgs e)
        {
            e.Mode = ManipulationModes.Translate;
        }

        private void OnManipulationStarted_PanEnd(object sender, ManipulationStartedEventArgs e)
        {
            MoveConnector cmd = MoveCommand;
            if (cmd == null)
                return;

            // Mirrors the anchor flow but records mEndStartPt, projects EndPos and starts the
            // command with StartEndMove.
            mEndStartPt = e.ManipulationOrigin;
            Point pt = WinCoordinatesToEndCenter(e.ManipulationOrigin, border_PanEnd);
            mLastPtModelView = pt;
            cmd.StartEndMove((uint)(pt.X < 0 ? 0 : pt.X), (uint)(pt.Y < 0 ? 0 : pt.Y));
            border_PanEnd.Background = TryFindResource("NavHoverBackgroundBrush") as System.Windows.Media.Brush;
        }

        private void OnManipulationCompleted_PanEnd(System.Object sender, System.Windows.Input.ManipulationCompletedEventArgs e)
        {
            MoveConnector cmd = MoveCommand;
            if (cmd == null)
                return;

            // Final end point uses the offset-adjusted conversion measured from mEndStartPt.
            Point pt = WinCoordinatesToEndMove(e.ManipulationOrigin, border_PanEnd);
            cmd.EndModify((uint)(pt.X < 0 ? 0 : pt.X), (uint)(pt.Y < 0 ? 0 : pt.Y));
            border_PanEnd.Background = Brushes.Transparent;
        }

        private void OnManipulationDelta_PanEnd(System.Object sender, System.Windows.Input.ManipulationDeltaEventArgs e)
        {
            MoveConnector cmd = MoveCommand;
            if (cmd == null)
                return;

            // Same one-unit filter as the anchor handler, against the shared last point.
            Point pt = WinCoordinatesToEndMove(e.ManipulationOrigin, border_PanEnd);

            int nXDelta = (int)(System.Math.Abs((int)(pt.X - mLastPtModelView.X)));
            int nYDelta = (int)(System.Math.Abs((int)(pt.Y - mLastPtModelView.Y)));
            if (System.Math.Abs(nXDelta) < 1 && System.Math.Abs(nYDelta) < 1)
                return;

            mLastPtModelView = pt;

            cmd.Modify((uint)(pt.X < 0 ? 0 : pt.X), (uint)(pt.Y < 0 ? 0 : pt.Y));
        }

        private void OnManipulationBoundaryFeedback_PanEnd(System.Object sender, System.Windows.Input.ManipulationBoundaryFeedbackEventArgs e)
        {
        }
        #endregion

        #region Helper Methods
        private WPFOpenGLModelView GetModelView()
        {
            // Walks from the global instance to the main window; the result is null when the
            // instance is missing, when the window is not an fmAppWindow, or when its ModelView is
            // not a WPFOpenGLModelView.
            Window win = Globals.GetInstance() != null ? Globals.GetInstance().GetMainAppWindow() : null;
            fmWPFApp.fmAppWindow win3D = win as fmWPFApp.fmAppWindow;
            if (win3D == null)
                return null;

            return win3D.ModelView as WPFOpenGLModelView;
        }

        /// <summary>
        /// Projects the connector's anchor from part space into the model view's window
        /// coordinates; returns winCoord unchanged when there is no command, no connector, or no
        /// nested part with a part.
        /// </summary>
        private System.Windows.Point WinCoordinatesToAnchorCenter(System.Windows.Point winCoord, FrameworkElement parent)
        {
            MoveConnector cmd = MoveCommand;
            if (cmd == null)
                return winCoord;
            Point ptScreen = PointToScreen(winCoord);
            WPFOpenGLModelView view = GetModelView();
            Sylenix.Dental.Connector connector = cmd.Connector;
            if (connector == null)
                return winCoord;
            NestedPart nestedPart = connector.NestedPart;
            if (nestedPart == null || nestedPart.Part == null)
                return winCoord;
            Sylenix.Geo.Point3d ptAnchor3d = cmd.Connector.AnchorPos;
            // The scene is optional; without it, the anchor position goes to the projection
            // untransformed.
            ModelScene3d scene = view == null || view.Controller == null ? null : view.Controller.Scene;
            if (scene != null)
            {
                // Kept as constructed when the scene has no presentation for this nested part.
                Sylenix.Geo.Matrix3d objToWorld = new Sylenix.Geo.Matrix3d();
                Presentation presentation = scene.GetPresentation(nestedPart);
                if (presentation != null)
                    objToWorld = presentation.ObjectToWorldTransformation;
                // Applied right to left: the nested-part-to-world transform first, then the
                // presentation's object-to-world transform.
                ptAnchor3d = objToWorld * nestedPart.NestedPartToWorldTransformation * ptAnchor3d;
            }
            Sylenix.Geo.Point3d ptAnchor2d = view.WorldToWinCoordInView(ptAnchor3d);
            return new System.Windows.Point(ptAnchor2d.X, ptAnchor2d.Y);
        }

        /// <summary>
        /// Same projection as WinCoordinatesToAnchorCenter, then shifted by finger travel. vStart
        /// is the start point minus the current screen point, and subtracting it adds the travel.
        /// E.g. start (100,50), current (130,45), projected anchor (200,300): vStart is (-30,5) and
        /// the result is (230,295).
        /// </summary>
        private System.Windows.Point WinCoordinatesToAnchorMove(System.Windows.Point winCoord, System.Windows.FrameworkElement parent)
        {
            MoveConnector cmd = MoveCommand;
            if (cmd == null)
                return winCoord;
            System.Windows.Point ptScreen = PointToScreen(winCoord);
            WPFOpenGLModelView view = GetModelView();
            Sylenix.Dental.Connector connector = cmd.Connector;
            if (connector == null)
                return winCoord;
            NestedPart nestedPart = connector.NestedPart;
            if (nestedPart == null || nestedPart.Part == null)
                return winCoord;
            Sylenix.Geo.Point3d ptAnchor3d = connector.AnchorPos;
            ModelScene3d scene = view == null || view.Controller == null ? null : view.Controller.Scene;
            if (scene != null)
            {
                Sylenix.Geo.Matrix3d objToWorld = new Sylenix.Geo.Matrix3d();
                Sylenix.Dental.Presentation presentation = scene.GetPresentation(nestedPart);
                if (presentation != null)
                    objToWorld = presentation.ObjectToWorldTransformation;
                ptAnchor3d = objToWorld * nestedPart.NestedPartToWorldTransformation * ptAnchor3d;
            }
            Sylenix.Geo.Point3d ptAnchor2d = view.WorldToWinCoordInView(ptAnchor3d);
            System.Windows.Point ptStart = PointToScreen(mAnchorStartPt);
            System.Windows.Vector vStart = ptStart - ptScreen;
            return new System.Windows.Point(ptAnchor2d.X - vStart.X, ptAnchor2d.Y - vStart.Y);
        }

        /// <summary>
        /// Same projection as the anchor center conversion, applied to the connector's EndPos.
        /// </summary>
        private System.Windows.Point WinCoordinatesToEndCenter(System.Windows.Point winCoord, System.Windows.FrameworkElement parent)
        {
            MoveConnector cmd = MoveCommand;
            if (cmd == null)
                return winCoord;
            System.Windows.Point ptScreen = PointToScreen(winCoord);
            WPFOpenGLModelView view = GetModelView();
            Sylenix.Dental.Connector connector = cmd.Connector;
            if (connector == null)
                return winCoord;
            NestedPart nestedPart = connector.NestedPart;
            if (nestedPart == null || nestedPart.Part == null)
                return winCoord;
            Sylenix.Geo.Point3d ptEnd3d = cmd.Connector.EndPos;
            ModelScene3d scene = view == null || view.Controller == null ? null : view.Controller.Scene;
            if (scene != null)
            {
                Sylenix.Geo.Matrix3d objToWorld = new Sylenix.Geo.Matrix3d();
                Sylenix.Dental.Presentation presentation = scene.GetPresentation(nestedPart);
                if (presentation != null)
                    objToWorld = presentation.ObjectToWorldTransformation;
                ptEnd3d = objToWorld * nestedPart.NestedPartToWorldTransformation * ptEnd3d;
            }
            Sylenix.Geo.Point3d ptEnd2d = view.WorldToWinCoordInView(ptEnd3d);
            return new System.Windows.Point(ptEnd2d.X, ptEnd2d.Y);
        }

        /// <summary>
        /// Offset-adjusted end projection; the finger travel is measured from mEndStartPt, which is
        /// set when the end drag starts.
        /// </summary>
        private System.Windows.Point WinCoordinatesToEndMove(System.Windows.Point winCoord, System.Windows.FrameworkElement parent)
        {
            MoveConnector cmd = MoveCommand;
            if (cmd == null)
                return winCoord;
            System.Windows.Point ptScreen = PointToScreen(winCoord);
            WPFOpenGLModelView view = GetModelView();
            Sylenix.Dental.Connector connector = cmd.Connector;
            if (connector == null)
                return winCoord;
            NestedPart nestedPart = connector.NestedPart;
            if (nestedPart == null || nestedPart.Part == null)
                return winCoord;
            Sylenix.Geo.Point3d ptEnd3d = connector.EndPos;
            ModelScene3d scene = view == null || view.Controller == null ? null : view.Controller.Scene;
            if (scene != null)
            {
                Sylenix.Geo.Matrix3d objToWorld = new Sylenix.Geo.Matrix3d();
                Sylenix.Dental.Presentation presentation = scene.GetPresentation(nestedPart);
                if (presentation != null)
                    objToWorld = presentation.ObjectToWorldTransformation;
                ptEnd3d = objToWorld * nestedPart.NestedPartToWorldTransformation * ptEnd3d;
            }
            Sylenix.Geo.Point3d ptEnd2d = view.WorldToWinCoordInView(ptEnd3d);
            // Both points go through PointToScreen on this control, so their difference is the
            // finger travel in screen units.
            System.Windows.Point ptStart = PointToScreen(mEndStartPt);
            System.Windows.Vector vStart = ptStart - ptScreen;
            return new System.Windows.Point(ptEnd2d.X - vStart.X, ptEnd2d.Y - vStart.Y);
        }

        #endregion

        #region Properties        
        /// <summary>
        /// Current command of the command handler if it is a MoveConnector. It is null when the
        /// handler, the current command or the right type is missing. It is read again on every
        /// access, so each handler sees the command that is active at that moment.
        /// </summary>
        private MoveConnector MoveCommand
        {
            get
            {
                Command cmd = CommandHandler.GetInstance() != null ? CommandHandler.GetInstance().CurrentCommand : null;
                if (cmd == null)
                    return null;

                return cmd as MoveConnector;
            }
        }

        /// <summary>
        /// True when either handle may be moved; both properties below test the same condition, so
        /// this equals having a MoveConnector current.
        /// </summary>
        public bool IsAtLeastOneAllowed
        {
            get
            {
                return IsMoveAnchorAllowed || IsMoveEndAllowed;
            }
        }

        /// <summary>
        /// True exactly when a MoveConnector command is current.
        /// </summary>
        public bool IsMoveAnchorAllowed
        {
            get
            {
                if (MoveCommand == null)
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Same test as IsMoveAnchorAllowed; the end handle has no separate condition.
        /// </summary>
        public bool IsMoveEndAllowed
        {
            get
            {
                if (MoveCommand == null)
                    return false;

                return true;
            }
        }
        #endregion
    }
}
