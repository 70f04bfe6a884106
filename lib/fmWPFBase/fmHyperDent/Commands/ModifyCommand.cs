using System.Collections.Generic;
using Sylenix.Geo;
using Sylenix.Graphics;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;

namespace fmHyperDent.Commands {
    /// <summary>Base of the drag commands: left button down starts a modification, moving applies it, release ends it; Escape/Return end the command.</summary>
    public abstract class ModifyCommand : Command {
        private MouseEventHandler mMouseMove;
        private MouseButtonEventHandler mMouseDown;
        private MouseButtonEventHandler mMouseUp;
        private KeyEventHandler mKeyDown;
        protected uint mLastX;
        protected uint mLastY;
        protected bool mModifying;

        protected ModifyCommand() {
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
            mCanSelectionBeChanged = false;
        }

        /// <summary>The context the command runs in.</summary>
        public CommandContext CommandContext => mCc;

        public override bool PreExecute(CommandContext cc) {
            if (cc?.Scene == null || cc.NavigationStack == null) return false;
            mCc = cc;
            if (!Init(cc)) return false;
            mMouseMove = MouseMove;
            mMouseDown = MouseDown;
            mKeyDown = KeyDown;
            cc.NavigationStack.PushMouseMoveHandler(mMouseMove);
            cc.NavigationStack.PushMouseDownHandler(mMouseDown);
            cc.NavigationStack.PushKeyDownHandler(mKeyDown);
            return true;
        }

        /// <summary>The command stays active until it is ended.</summary>
        public override bool Execute(CommandContext cc) {
            return true;
        }

        public override void PostExecute(CommandContext cc) {
            if (mMouseUp != null) cc.NavigationStack.PopMouseUpHandler();
            if (mMouseMove != null) cc.NavigationStack.PopMouseMoveHandler();
            if (mMouseDown != null) cc.NavigationStack.PopMouseDownHandler();
            if (mKeyDown != null) cc.NavigationStack.PopKeyDownHandler();
            mMouseUp = null;
            mMouseMove = null;
            mMouseDown = null;
            mKeyDown = null;
        }

        /// <summary>Collects what the command works on; false refuses the command.</summary>
        protected abstract bool Init(CommandContext cc);

        /// <summary>Chooses the modification for a click on the scene; false leaves the click to the controller.</summary>
        protected abstract bool StartAt(uint x, uint y);

        /// <summary>Applies the mouse movement from (lastX, lastY) to (x, y).</summary>
        protected abstract void Apply(uint lastX, uint lastY, uint x, uint y);

        /// <summary>Starts a modification at a screen position.</summary>
        protected void Start(uint x, uint y) {
            mLastX = x;
            mLastY = y;
            mModifying = true;
        }

        /// <summary>Applies a movement to (x, y).</summary>
        public void Modify(uint x, uint y) {
            if (!mModifying) return;
            Apply(mLastX, mLastY, x, y);
            mLastX = x;
            mLastY = y;
            mCc?.Controller?.SceneInvalid();
            Modified();
        }

        /// <summary>Applies the last movement and ends the modification.</summary>
        public void EndModify(uint x, uint y) {
            Modify(x, y);
            mModifying = false;
        }

        /// <summary>Called after each applied movement.</summary>
        protected virtual void Modified() {
        }

        private void MouseDown(object sender, MouseButtonEventArgs e) {
            uint x = (uint)System.Math.Max(0, e.Position.X), y = (uint)System.Math.Max(0, e.Position.Y);
            if (e.ChangedButton != MouseButtons.LeftButton || !StartAt(x, y)) {
                mCc?.Controller?.MouseDown(sender, e);
                return;
            }
            Start(x, y);
            if (mMouseUp == null) {
                mMouseUp = MouseUp;
                mCc.NavigationStack.PushMouseUpHandler(mMouseUp);
            }
        }

        private void MouseMove(object sender, MouseEventArgs e) {
            if (mModifying && e.LeftButton != MouseButtonStates.Released) Modify((uint)System.Math.Max(0, e.Position.X), (uint)System.Math.Max(0, e.Position.Y));
            else mCc?.Controller?.MouseMoveInfo(sender, e);
        }

        private void MouseUp(object sender, MouseButtonEventArgs e) {
            EndModify((uint)System.Math.Max(0, e.Position.X), (uint)System.Math.Max(0, e.Position.Y));
            if (mMouseUp != null) mCc.NavigationStack.PopMouseUpHandler();
            mMouseUp = null;
        }

        private void KeyDown(object sender, KeyEventArgs e) {
            if (!KeyStroke(e.Key, e.Modifiers)) mCc?.Controller?.KeyDown(sender, e);
        }

        public override bool KeyStroke(Keys key, ModifierKeys modifiers) {
            if (key == Keys.Escape || key == Keys.Return) {
                FireCommandEnded();
                return true;
            }
            return false;
        }

        /// <summary>The scene object under a screen position.</summary>
        protected object PickAt(uint x, uint y) {
            return ((Scene)mCc.Scene).PickSelect(x, y, 4);
        }

        /// <summary>World point under a screen position on the horizontal plane at height z (null if the view is parallel to it).</summary>
        protected Point3d PointOnPlaneZ(uint x, uint y, double z) {
            ((Scene)mCc.Scene).GetViewRayAt(x, y, out Point3d near, out Vector3d dir);
            if (near == null || dir == null || System.Math.Abs(dir.Z) < 1e-9) return null;
            return near + dir * ((z - near.Z) / dir.Z);
        }

        /// <summary>World movement on the plane z between two screen positions.</summary>
        protected Vector3d MoveOnPlaneZ(uint x0, uint y0, uint x1, uint y1, double z) {
            Point3d a = PointOnPlaneZ(x0, y0, z), b = PointOnPlaneZ(x1, y1, z);
            return a == null || b == null ? new Vector3d(0, 0, 0) : b - a;
        }

        /// <summary>Selected, unlocked objects of a type.</summary>
        protected List<T> SelectedFree<T>() where T : class {
            return mCc?.AtLeastOneFreeObjectSelected<T>() ?? new List<T>();
        }
    }
}
