/*
 * Commands that change the 3D view. SetView subclasses turn the view along a fixed direction that
 * passes through the context coordinate system, then frame the whole model. The zoom, fixture and
 * property commands run once and end at once. ViewClickCommand pushes mouse-down, mouse-up and
 * key-down handlers onto the navigation stack in PreExecute and pops them in PostExecute. While
 * they are pushed, left-button presses and releases go to Pressed and Released, and other buttons
 * and unhandled keys go on to the controller. ZoomWindow and RotateViewToSurface build on this and
 * end themselves once a click has done its work.
 */
using Sylenix.Geo;
using Sylenix.Graphics;
using Sylenix.Utils;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;

namespace fmInterfaceBase.Commands {
    /// <summary>Base of the commands that turn the view to a main direction of the context's coordinate system.</summary>
    public abstract class SetView : Command {
        /// <summary>
        /// Direction components in the context coordinate system, fixed by each subclass's
        /// constructor.
        /// </summary>
        private readonly double mX, mY, mZ;

        protected SetView(double x, double y, double z) {
            mX = x;
            mY = y;
            mZ = z;
            mDirectExec = true;
        }

        /// <summary>The coordinate system the main views refer to: the world.</summary>
        public static Matrix3d GetContextCoordSystem(CommandContext cc) {
            // Execute sends both the view direction and the target point through this matrix, so
            // returning another system would turn every main view along with it.
            return new Matrix3d();
        }

        public static new bool CanBeExecuted(CommandContext cc) { return cc?.Scene != null; }

        public override bool Execute(CommandContext cc) {
            // A null context gives a null scene: the view is left as it is, the command still
            // ends, and Execute returns false.
            Scene scene = cc?.Scene;
            if (scene != null) {
                Matrix3d cs = GetContextCoordSystem(cc);
                Vector3d dir = cs * new Vector3d(mX, mY, mZ);
                // The target point goes through the same matrix as the direction, so both stay in
                // the one coordinate system.
                scene.SetCustomViewDirection(dir.X, dir.Y, dir.Z, cs * new Point3d());
                // Zooming after the turn frames the whole model as seen from the new side.
                scene.ZoomAll();
            }
            // The end is fired on both paths, so this command never stays running.
            FireCommandEnded();
            return scene != null;
        }
    }

    /// <summary>
    /// Opposite views use negated vectors: Top looks along (0,0,-1) and Bottom along (0,0,1); Front
    /// and Back, and Left and Right, pair the same way on Y and X.
    /// </summary>
    public class SetViewTop : SetView {
        public SetViewTop() : base(0, 0, -1) { }
        public static new LocString GetLabel(CommandContext cc) { return new LocString("Command_SetViewTop_Label", "Top view"); }
    }

    public class SetViewBottom : SetView {
        public SetViewBottom() : base(0, 0, 1) { }
        public static new LocString GetLabel(CommandContext cc) { return new LocString("Command_SetViewBottom_Label", "Bottom view"); }
    }

    public class SetViewFront : SetView {
        public SetViewFront() : base(0, 1, 0) { }
        public static new LocString GetLabel(CommandContext cc) { return new LocString("Command_SetViewFront_Label", "Front view"); }
    }

    public class SetViewBack : SetView {
        public SetViewBack() : base(0, -1, 0) { }
        public static new LocString GetLabel(CommandContext cc) { return new LocString("Command_SetViewBack_Label", "Back view"); }
    }

    public class SetViewLeft : SetView {
        public SetViewLeft() : base(1, 0, 0) { }
        public static new LocString GetLabel(CommandContext cc) { return new LocString("Command_SetViewLeft_Label", "Left view"); }
    }

    public class SetViewRight : SetView {
        public SetViewRight() : base(-1, 0, 0) { }
        public static new LocString GetLabel(CommandContext cc) { return new LocString("Command_SetViewRight_Label", "Right view"); }
    }

    /// <summary>Fits all visible objects into the view.</summary>
    public class ZoomAll : Command {
        public ZoomAll() { mDirectExec = true; }
        public static new LocString GetLabel(CommandContext cc) { return new LocString("Command_ZoomAll_Label", "Zoom all"); }

        public override bool Execute(CommandContext cc) {
            cc?.Scene?.ZoomAll();
            FireCommandEnded();
            // The end fires even without a scene; the result then reports false.
            return cc?.Scene != null;
        }
    }

    /// <summary>Fits the selected objects into the view.</summary>
    public class ZoomSelected : Command {
        public ZoomSelected() { mDirectExec = true; }
        public static new LocString GetLabel(CommandContext cc) { return new LocString("Command_ZoomSelected_Label", "Zoom selected"); }
        /// <summary>
        /// Any selected object of any type is enough, because the type argument is object.
        /// </summary>
        public static new bool CanBeExecuted(CommandContext cc) { return cc != null && cc.IsAtLeastOneObjectSelected<object>(); }

        public override bool Execute(CommandContext cc) {
            cc?.Scene?.ZoomSelected();
            FireCommandEnded();
            return cc?.Scene != null;
        }
    }

    /// <summary>Base of the view modes that wait for one or two clicks in the view; Escape ends them.</summary>
    public abstract class ViewClickCommand : Command {
        /// <summary>
        /// These fields hold the handlers only while they are pushed; a non-null mDown is what
        /// tells PostExecute that there is something to pop.
        /// </summary>
        private MouseButtonEventHandler mDown, mUp;
        private KeyEventHandler mKey;

        protected ViewClickCommand() {
            mCanBeInterrupted = true;
            mCancelOnInterrupt = true;
        }

        public override bool PreExecute(CommandContext cc) {
            // When this returns false nothing has been pushed, so a later PostExecute pops
            // nothing.
            if (cc?.NavigationStack == null || cc.Scene == null)
                return false;
            mCc = cc;
            // The guard keeps a second PreExecute, before PostExecute, from pushing a second set
            // of handlers that would never be popped.
            if (mDown == null) {
                mDown = OnMouseDown;
                mUp = OnMouseUp;
                mKey = OnKeyDown;
                cc.NavigationStack.PushMouseDownHandler(mDown);
                cc.NavigationStack.PushMouseUpHandler(mUp);
                cc.NavigationStack.PushKeyDownHandler(mKey);
            }
            SetCursor(Cursors.CrossHair);
            return true;
        }

        /// <summary>
        /// Returns true without firing the end, so the command stays active until Released ends it
        /// or Escape cancels it.
        /// </summary>
        public override bool Execute(CommandContext cc) { return true; }

        public override void PostExecute(CommandContext cc) {
            // The pops run in the reverse order of the pushes (key, up, down), as the stack needs,
            // and only when this instance pushed them.
            if (mDown != null && cc?.NavigationStack != null) {
                cc.NavigationStack.PopKeyDownHandler();
                cc.NavigationStack.PopMouseUpHandler();
                cc.NavigationStack.PopMouseDownHandler();
            }
            // Clearing the handlers lets a later PreExecute push them again.
            mDown = null;
            mUp = null;
            mKey = null;
        }

        public override bool KeyStroke(Keys key, ModifierKeys modifiers) {
            // Keys other than Escape return false, and OnKeyDown then passes them on to the
            // controller.
            if (key != Keys.Escape)
                return false;
            CancelCommand();
            return true;
        }

        private void OnKeyDown(object sender, KeyEventArgs e) {
            // Handled is set only for a consumed key; every other key still reaches the
            // controller.
            if (KeyStroke(e.Key, e.Modifiers))
                e.Handled = true;
            else
                mCc?.Controller?.KeyDown(sender, e);
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e) {
            // Only the left button drives the command; right, middle and extra buttons go on to
            // the controller unchanged.
            if (e.ChangedButton == Interaction.Base.MouseButton.Left)
                Pressed(e.Position);
            else
                mCc?.Controller?.MouseDown(sender, e);
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton == Interaction.Base.MouseButton.Left)
                Released(e.Position);
            else
                mCc?.Controller?.MouseUp(sender, e);
        }

        /// <summary>
        /// Pressed may be left empty, but each subclass must handle Released.
        /// </summary>
        protected virtual void Pressed(Interaction.Point p) { }
        protected abstract void Released(Interaction.Point p);
    }

    /// <summary>Zooms to the rectangle the user drags in the view.</summary>
    public class ZoomWindow : ViewClickCommand {
        /// <summary>
        /// The last left-button press; null until the first press of this command.
        /// </summary>
        private Interaction.Point mStart;

        public static new LocString GetLabel(CommandContext cc) { return new LocString("Command_ZoomWindow_Label", "Zoom window"); }

        protected override void Pressed(Interaction.Point p) { mStart = p; }

        protected override void Released(Interaction.Point p) {
            Scene scene = mCc?.Scene;
            // A release with no press before it, or with no scene, is ignored and the command
            // keeps running.
            if (mStart == null || scene == null)
                return;
            double w = System.Math.Abs(p.X - mStart.X), h = System.Math.Abs(p.Y - mStart.Y);
            // A drag under 2 pixels in either direction skips the zoom, but the command still
            // ends, so a plain click just leaves the mode.
            if (w >= 2 && h >= 2) {
                // Move the rectangle's center to the view's center, then scale it up to fill the view.
                scene.Pan(scene.ViewportWidth() / 2.0 - (p.X + mStart.X) / 2, (p.Y + mStart.Y) / 2 - scene.ViewportHeight() / 2.0);
                // Example: a press at (100,100) and a release at (300,200) in an 800x600 view give
                // w=200 and h=100, a pan of (400-200, 150-300) = (200,-150) and a zoom of min(4,6)
                // = 4; the smaller factor keeps the whole rectangle in view.
                scene.Zoom(System.Math.Min(scene.ViewportWidth() / w, scene.ViewportHeight() / h));
            }
            FireCommandEnded();
        }
    }

    /// <summary>Turns the view so that it looks at the surface point clicked, from the current direction.</summary>
    public class RotateViewToSurface : ViewClickCommand {
        public static new LocString GetLabel(CommandContext cc) { return new LocString("Command_RotateViewToSurface_Label", "Rotate view to surface"); }

        protected override void Released(Interaction.Point p) {
            Scene scene = mCc?.Scene;
            // Only facets are picked; a click on empty space returns without ending, so the user
            // can click again.
            object obj = scene?.PickSelect(p.X, p.Y, (uint)Scene.Target.FACET);
            if (obj == null)
                return;
            // The view direction is set to the ray through the clicked pixel and centred on the
            // hit point.
            scene.GetObjectViewRayAt(obj, p.X, p.Y, out Point3d hit, out Vector3d dir);
            scene.SetCustomViewDirection(dir.X, dir.Y, dir.Z, hit);
            FireCommandEnded();
        }
    }

    /// <summary>Shows the fixture in the view, or hides it when it is shown.</summary>
    public class ShowHideFixture : Command {
        public ShowHideFixture() { mDirectExec = true; }
        public static new LocString GetLabel(CommandContext cc) { return new LocString("Command_ShowHideFixture_Label", "Show/hide fixture"); }
        /// <summary>
        /// Both a scene and a model fixture are needed; a null model fails the check as well.
        /// </summary>
        public static new bool CanBeExecuted(CommandContext cc) { return cc?.Scene != null && cc.Model?.GetFixture() != null; }

        public override bool Execute(CommandContext cc) {
            // Execute checks again because it may be called without a CanBeExecuted check first;
            // in that case it does nothing and returns false.
            bool ok = CanBeExecuted(cc);
            if (ok)
                cc.Scene.FixtureVisible = !cc.Scene.FixtureVisible;
            FireCommandEnded();
            return ok;
        }
    }

    /// <summary>Clears the application's settings that no default defines (named in the command trigger dialog by its label).</summary>
    public class ClearUndefinedProperties : InstantCommand {
        public static new LocString GetLabel(CommandContext cc) { return new LocString("Command_ClearUndefinedProperties_Label", "Clear undefined properties"); }

        public override bool Execute(CommandContext cc) {
            // Always returns true once the call has returned.
            Sylenix.AppBase.Application.Instance.ClearUndefinedProperties();
            FireCommandEnded();
            return true;
        }
    }
}
