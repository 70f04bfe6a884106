using System;
using System.Collections.Generic;
using System.Linq;
using Sylenix.Dental;
using Sylenix.Geo;
using Sylenix.Graphics;
using fmInterfaceBase.Commands;

namespace fmHyperDent.Commands {
    /// <summary>Base of the commands that change the base transformation of the selected parts.</summary>
    public abstract class AdjustBaseTransformation : Command {
    }

    /// <summary>Base of the commands that place the selected parts in their blank in one step.</summary>
    public abstract class PartPlacementCommand : AdjustBaseTransformation {
        protected PartPlacementCommand() {
            mCanBeInterrupted = false;
            mCancelOnInterrupt = true;
            mDirectExec = true;
        }

        public override bool Execute(CommandContext cc) {
            if (cc != null) {
                foreach (NestedPart np in cc.AtLeastOneFreeObjectSelected<NestedPart>())
                    if (np != null && np.MoveAllowed && !np.GetSystemLocked() && !np.GetUserLocked()) Place(cc, np);
                cc.Controller?.SceneInvalid();
            }
            FireCommandEnded();
            return true;
        }

        /// <summary>Places one part.</summary>
        protected abstract void Place(CommandContext cc, NestedPart np);

        /// <summary>Applies a world transformation to a part.</summary>
        protected static void Transform(NestedPart np, Matrix3d m) {
            np.NestedPartToWorldTransformation = m * np.NestedPartToWorldTransformation;
        }

        /// <summary>Centre of the part's bounding box.</summary>
        protected static Point3d Center(NestedPart np) {
            BoundingBox3d bb = np.BoundingBox;
            return bb == null || bb.IsEmpty ? new Point3d(0, 0, 0) : new Point3d((bb.Minimum.X + bb.Maximum.X) / 2, (bb.Minimum.Y + bb.Maximum.Y) / 2, (bb.Minimum.Z + bb.Maximum.Z) / 2);
        }

        /// <summary>Height (Z extent) the part's bounding box would have after a rotation around its centre.</summary>
        protected static double HeightAfter(NestedPart np, Matrix3d rotation) {
            BoundingBox3d bb = np.BoundingBox;
            if (bb == null || bb.IsEmpty) return 0;
            double min = double.MaxValue, max = double.MinValue;
            for (int i = 0; i < 8; i++) {
                Point3d p = rotation * new Point3d((i & 1) == 0 ? bb.Minimum.X : bb.Maximum.X, (i & 2) == 0 ? bb.Minimum.Y : bb.Maximum.Y, (i & 4) == 0 ? bb.Minimum.Z : bb.Maximum.Z);
                min = Math.Min(min, p.Z);
                max = Math.Max(max, p.Z);
            }
            return max - min;
        }

        /// <summary>Rotation (degrees) around a world axis through the part's centre.</summary>
        protected static Matrix3d Rotation(NestedPart np, double degrees, Vector3d axis) {
            return Matrix3d.Rotation(degrees * Math.PI / 180, axis, Center(np));
        }

        /// <summary>The Z offset last entered in the tilt panel (0 when none is set).</summary>
        protected static double LastOffset => System.Convert.ToDouble(Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("tiltingZMoveOffsetLastEntered") ?? 0.0);

        /// <summary>Height of the blank the part is nested in (the blank spans -height/2..height/2).</summary>
        protected static double BlankHeight(CommandContext cc, NestedPart np) {
            double h = cc.GetBlankModelsFromParts(new List<NestedPart> { np })?.FirstOrDefault()?.GetBlank()?.Type?.Height ?? 0;
            return h > 0 ? h : Globals.DEFAULT_MAX_BLANK_SIZE;
        }

        /// <summary>Tilts a part in steps within maxAngle to the smallest height; stops at once if it already fits target (&gt; 0).</summary>
        protected static void Minimize(NestedPart np, double maxAngle, double step, double target, ERotAxis axisLock) {
            Matrix3d best = null;
            double bestHeight = HeightAfter(np, new Matrix3d());
            if (target > 0 && bestHeight <= target) return;
            foreach (Vector3d axis in Axes(axisLock)) {
                for (double a = -maxAngle; a <= maxAngle; a += step) {
                    Matrix3d r = Rotation(np, a, axis);
                    double h = HeightAfter(np, r);
                    if (h < bestHeight - 1e-6) { bestHeight = h; best = r; }
                }
            }
            if (best != null) Transform(np, best);
        }

        /// <summary>The tilt axes allowed by an axis lock.</summary>
        protected static IEnumerable<Vector3d> Axes(ERotAxis axisLock) {
            if (axisLock != ERotAxis.Y) yield return new Vector3d(1, 0, 0);
            if (axisLock != ERotAxis.X) yield return new Vector3d(0, 1, 0);
        }
    }

    /// <summary>Moves the parts up until they touch the blank's top (less an offset).</summary>
    public class MovePartToBlankTop : PartPlacementCommand {
        private readonly double mOffset;
        /// <summary>With the offset last entered in the tilt panel.</summary>
        public MovePartToBlankTop() : this(LastOffset) { }
        public MovePartToBlankTop(double offset) { mOffset = offset; }
        protected override void Place(CommandContext cc, NestedPart np) {
            Transform(np, Matrix3d.Translation(new Vector3d(0, 0, BlankHeight(cc, np) / 2 - mOffset - np.BoundingBox.Maximum.Z)));
        }
    }

    /// <summary>Moves the parts down until they touch the blank's bottom (plus an offset).</summary>
    public class MovePartToBlankBottom : PartPlacementCommand {
        private readonly double mOffset;
        /// <summary>With the offset last entered in the tilt panel.</summary>
        public MovePartToBlankBottom() : this(LastOffset) { }
        public MovePartToBlankBottom(double offset) { mOffset = offset; }
        protected override void Place(CommandContext cc, NestedPart np) {
            Transform(np, Matrix3d.Translation(new Vector3d(0, 0, -BlankHeight(cc, np) / 2 + mOffset - np.BoundingBox.Minimum.Z)));
        }
    }

    /// <summary>Centres the parts in the blank's height.</summary>
    public class CenterPart : PartPlacementCommand {
        protected override void Place(CommandContext cc, NestedPart np) {
            Transform(np, Matrix3d.Translation(new Vector3d(0, 0, -Center(np).Z)));
        }
    }

    /// <summary>Turns the parts by 180° around the vertical axis.</summary>
    public class Rotate180 : PartPlacementCommand {
        protected override void Place(CommandContext cc, NestedPart np) {
            Transform(np, Rotation(np, 180, new Vector3d(0, 0, 1)));
        }
    }

    /// <summary>Removes all tilt and rotation of the parts, keeping their position.</summary>
    public class ResetTilting : PartPlacementCommand {
        protected override void Place(CommandContext cc, NestedPart np) {
            Matrix3d inv = np.NestedPartToWorldTransformation.Inverse();
            Point3d center = Center(np);
            Transform(np, Matrix3d.Translation(center - inv * center) * inv);
        }
    }

    /// <summary>Tilts the parts around one axis (within a limit) to the smallest height.</summary>
    public class AxisRotationOptimization : PartPlacementCommand {
        private readonly double mMaxAngle;
        private readonly ERotAxis mAxis;
        public AxisRotationOptimization(double maxAngle, ERotAxis axis) { mMaxAngle = maxAngle; mAxis = axis; }
        protected override void Place(CommandContext cc, NestedPart np) {
            Minimize(np, mMaxAngle, 1.0, 0, mAxis);
        }
    }

    /// <summary>Tilts the parts (within a limit, in steps) to the smallest height, or to the first tilt that fits the blank (targetHeight &lt; 0).</summary>
    public class MinimizeHeight : PartPlacementCommand {
        private readonly double mMaxAngle, mStep;
        private readonly float mTargetHeight;
        private readonly ERotAxis mAxisLock;

        public MinimizeHeight(double maxAngle, double step, float targetHeight, ERotAxis axisLock, bool rotationAxisOnly, bool lockTiltAxis) {
            mMaxAngle = Math.Abs(maxAngle);
            mStep = step > 0 ? step : 1;
            mTargetHeight = targetHeight;
            mAxisLock = rotationAxisOnly || lockTiltAxis ? axisLock : ERotAxis.NONE;
        }

        protected override void Place(CommandContext cc, NestedPart np) {
            Minimize(np, mMaxAngle, mStep, mTargetHeight < 0 ? BlankHeight(cc, np) : mTargetHeight, mAxisLock);
        }
    }

    /// <summary>Tilts the parts (within a limit) so that their insertion axis comes as close to vertical as possible.</summary>
    public class MinimizeInclination : PartPlacementCommand {
        private readonly double mMaxAngle, mStep;
        private readonly ERotAxis mAxisLock;

        public MinimizeInclination(double maxAngle, double step, ERotAxis axisLock, bool rotationAxisOnly, bool lockTiltAxis) {
            mMaxAngle = Math.Abs(maxAngle);
            mStep = step > 0 ? step : 1;
            mAxisLock = rotationAxisOnly || lockTiltAxis ? axisLock : ERotAxis.NONE;
        }

        protected override void Place(CommandContext cc, NestedPart np) {
            Vector3d up = new Vector3d(0, 0, 1);
            Vector3d axis = np.NestedPartToWorldTransformation * up;
            Matrix3d best = null;
            double bestAngle = axis.AngleTo(up);
            foreach (Vector3d a in Axes(mAxisLock)) {
                for (double d = -mMaxAngle; d <= mMaxAngle; d += mStep) {
                    Matrix3d r = Rotation(np, d, a);
                    double angle = (r * axis).AngleTo(up);
                    if (angle < bestAngle - 1e-9) { bestAngle = angle; best = r; }
                }
            }
            if (best != null) Transform(np, best);
        }
    }

    /// <summary>Moves the parts outwards (from the blank's centre) until they touch the blank's border.</summary>
    public class AdjustPartToBlankBorder : PartPlacementCommand {
        protected override void Place(CommandContext cc, NestedPart np) {
            double radius = (cc.GetBlankModelsFromParts(new List<NestedPart> { np })?[0]?.GetBlank()?.Type?.Geom?.Diameter ?? 0) / 2;
            BoundingBox3d bb = np.BoundingBox;
            Point3d c = Center(np);
            Vector3d dir = new Vector3d(c.X, c.Y, 0);
            if (radius <= 0 || bb == null || bb.IsEmpty || dir.Length < 1e-9) return;
            dir = dir.Normalize();
            double halfExtent = System.Math.Abs(dir.X) * (bb.Maximum.X - bb.Minimum.X) / 2 + System.Math.Abs(dir.Y) * (bb.Maximum.Y - bb.Minimum.Y) / 2;
            double shift = radius - halfExtent - new Vector3d(c.X, c.Y, 0).Length;
            Transform(np, Matrix3d.Translation(dir * shift));
        }
    }

    /// <summary>Removes all transformations of the parts (back to their loaded position).</summary>
    public class DeletePartTransformations : PartPlacementCommand {
        protected override void Place(CommandContext cc, NestedPart np) {
            np.NestedPartToWorldTransformation = new Matrix3d();
        }
    }
}
