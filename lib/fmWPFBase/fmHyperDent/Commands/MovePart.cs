/*
 * Moves the selected parts while the user drags, by premultiplying one matrix into each part's
 * world transformation per step. Init keeps only parts that may move, are not locked and have no
 * tool paths. A plain click starts an XY drag, while the four Start methods pick the Z, rotation
 * or tilt mode first. Each Apply turns the pixel delta into a translation or a rotation about the
 * shared centre of all parts, so they move as one block. The static event reports start and end,
 * and the instance event reports each applied movement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sylenix.Dental;
using Sylenix.Geo;
using Sylenix.Graphics;
using Sylenix.Utils;
using fmInterfaceBase.Commands;

namespace fmHyperDent.Commands {
    /// <summary>Moves the selected parts in their blank: drag in XY, or (started from the touch pad) move in Z, rotate around Z, tilt.</summary>
    public class MovePart : ModifyCommand {
        private enum Mode { XY, Z, RotZ, Tilt }

        public delegate void MovePartCommandChangedHandler(bool started, Command moveCmd);
        public delegate void MovePartModificationHandler(Command moveCmd);

        /// <summary>Raised when a move command starts (true) and ends (false).</summary>
        public static event MovePartCommandChangedHandler MovePartCommandChanged;
        /// <summary>Raised after each applied movement.</summary>
        public event MovePartModificationHandler MovePartModificationApplied;

        private static LocString mLabel;
        private Mode mMode;

        /// <summary>Millimetres per screen pixel of a Z move; degrees per pixel of a rotation.</summary>
        public const double ZPerPixel = 0.05, DegreesPerPixel = 0.5;

        /// <summary>The parts moved.</summary>
        public List<NestedPart> Parts { get; private set; } = new List<NestedPart>();

        /// <summary>
        /// Each mode flag is false for an empty list, and one part with the matching user lock
        /// blocks that mode for every part.
        /// </summary>
        public bool IsMoveXYAllowed => Parts.Count > 0 && Parts.All(p => !p.XYPositionUserLock);
        public bool IsZMoveEnabled => Parts.Count > 0 && Parts.All(p => !p.ZPositionUserLock);
        public bool IsRotZAllowed => Parts.Count > 0 && Parts.All(p => !p.RotationUserLock);
        /// <summary>
        /// Tilting uses the rotation lock, as no separate tilt lock is checked.
        /// </summary>
        public bool IsTiltAllowed => IsRotZAllowed;

        /// <summary>True unless the view looks straight down or up (then a vertical drag can't show a Z move).</summary>
        public bool ZMovementViewDirValid {
            get {
                if (mCc?.Scene == null) return false;
                ((Scene)mCc.Scene).GetViewRayAt(0, 0, out Point3d near, out Vector3d dir);
                // dir.Z / dir.Length is the cosine of the angle to vertical, so 0.99 rejects views
                // within about 8 degrees of straight down or up.
                return dir != null && dir.Length > 0 && Math.Abs(dir.Z / dir.Length) < 0.99;
            }
        }

        public static new LocString GetLabel(CommandContext cc) {
            // Created on first use and shared by all instances through the static field.
            return mLabel ?? (mLabel = new LocString("Form_Operation_MovePart", "Move part"));
        }

        public static new string GetIconName(CommandContext cc) {
            return "ShowOperationMovePartPanel";
        }

        /// <summary>At least one selected part may be moved.</summary>
        public static new bool CanBeExecuted(CommandContext cc) {
            return cc?.Model != null && MovableParts(cc).Count > 0;
        }

        private static List<NestedPart> MovableParts(CommandContext cc) {
            return cc.AtLeastOneFreeObjectSelected<NestedPart>().Where(p => p != null && p.MoveAllowed && !p.GetSystemLocked() && !p.GetUserLocked() && !p.GetToolPathsExist()).ToList();
        }

        /// <summary>The move panel's placement tools (centre, to top, to bottom, reset tilting) run while the parts are moved.</summary>
        public override List<Type> GetValidCommandsInContext(CommandContext cc) {
            List<Type> list = base.GetValidCommandsInContext(cc);
            // Adding PartPlacementCommand lets its subclasses run without ending this command.
            list.Add(typeof(PartPlacementCommand));
            return list;
        }

        protected override bool Init(CommandContext cc) {
            Parts = MovableParts(cc);
            return Parts.Count > 0;
        }

        public override bool Execute(CommandContext cc) {
            MovePartCommandChanged?.Invoke(true, this);
            return true;
        }

        public override void PostExecute(CommandContext cc) {
            MovePartCommandChanged?.Invoke(false, this);
            base.PostExecute(cc);
        }

        protected override bool StartAt(uint x, uint y) {
            // Only a click on a part in the moved set starts a drag, and it is always an XY drag.
            if (!IsMoveXYAllowed || !(PickAt(x, y) is NestedPart np) || !Parts.Contains(np)) return false;
            mMode = Mode.XY;
            return true;
        }

        /// <summary>
        /// Each method does nothing when its flag forbids the mode, so a locked part never enters
        /// that mode.
        /// </summary>
        public void StartXYMove(uint x, uint y) { if (IsMoveXYAllowed) { mMode = Mode.XY; Start(x, y); } }
        public void StartZMove(uint x, uint y) { if (IsZMoveEnabled) { mMode = Mode.Z; Start(x, y); } }
        public void StartZRot(uint x, uint y) { if (IsRotZAllowed) { mMode = Mode.RotZ; Start(x, y); } }
        public void StartTilt(uint x, uint y) { if (IsTiltAllowed) { mMode = Mode.Tilt; Start(x, y); } }

        protected override void Apply(uint lastX, uint lastY, uint x, uint y) {
            Point3d center = Center();
            // Null when no part has a non-empty bounding box; then the step moves nothing.
            if (center == null) return;
            Matrix3d m;
            switch (mMode) {
                // The drag is projected onto the horizontal plane at the centre's height, so Z
                // stays unchanged.
                case Mode.XY: m = Matrix3d.Translation(MoveOnPlaneZ(lastX, lastY, x, y, center.Z)); break;
                // lastY - y: a drag from y = 120 to y = 100 gives 20 × 0.05 = +1 mm.
                case Mode.Z: m = Matrix3d.Translation(new Vector3d(0, 0, ((double)lastY - y) * ZPerPixel)); break;
                // A drag of 10 pixels to the right turns the parts 10 × 0.5 = 5 degrees about the
                // vertical axis through the centre.
                case Mode.RotZ: m = Matrix3d.Rotation(((double)x - lastX) * DegreesPerPixel * Math.PI / 180, new Vector3d(0, 0, 1), center); break;
                // Tilt mode rotates about the world X axis through the centre, driven by the
                // vertical drag.
                default: m = Matrix3d.Rotation(((double)y - lastY) * DegreesPerPixel * Math.PI / 180, new Vector3d(1, 0, 0), center); break;
            }
            // Premultiplying applies the step in world coordinates after each part's current
            // placement, and one matrix for all parts keeps their spacing.
            foreach (NestedPart np in Parts) np.NestedPartToWorldTransformation = m * np.NestedPartToWorldTransformation;
        }

        protected override void Modified() {
            MovePartModificationApplied?.Invoke(this);
        }

        /// <summary>Centre of the parts' bounding boxes.</summary>
        private Point3d Center() {
            // The minima and maxima over all boxes give the centre of their union, not the mean of
            // the part centres.
            var boxes = Parts.Select(p => p.BoundingBox).Where(b => b != null && !b.IsEmpty).ToList();
            if (boxes.Count == 0) return null;
            return new Point3d((boxes.Min(b => b.Minimum.X) + boxes.Max(b => b.Maximum.X)) / 2,
                (boxes.Min(b => b.Minimum.Y) + boxes.Max(b => b.Maximum.Y)) / 2, (boxes.Min(b => b.Minimum.Z) + boxes.Max(b => b.Maximum.Z)) / 2);
        }
    }
}
