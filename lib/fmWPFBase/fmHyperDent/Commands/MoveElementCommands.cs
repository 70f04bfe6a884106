using Sylenix.Dental;
using Sylenix.Geo;
using fmInterfaceBase.Commands;

namespace fmHyperDent.Commands {
    /// <summary>Base of the commands that drag building elements of a type (clicked, or the selected one) on the horizontal plane.</summary>
    public abstract class MoveElementCommand<T> : ModifyCommand where T : class {
        /// <summary>The element dragged.</summary>
        protected T mElement;

        protected override bool Init(CommandContext cc) {
            mElement = cc.ExactlyOneFreeObjectSelected<T>();
            return true;
        }

        protected override bool StartAt(uint x, uint y) {
            if (PickAt(x, y) is T element) mElement = element;
            return mElement != null && PickAt(x, y) == mElement;
        }

        protected override void Apply(uint lastX, uint lastY, uint x, uint y) {
            Point3d p = mElement == null ? null : PositionOf(mElement);
            if (p != null) Move(mElement, MoveOnPlaneZ(lastX, lastY, x, y, p.Z));
        }

        /// <summary>Current position of an element.</summary>
        protected abstract Point3d PositionOf(T element);

        /// <summary>Moves an element.</summary>
        protected abstract void Move(T element, Vector3d move);
    }

    /// <summary>Drags a connector: its anchor on the part, or (StartEndMove) its end, turning its direction.</summary>
    public class MoveConnector : MoveElementCommand<Connector> {
        private bool mMoveEnd;

        /// <summary>The connector dragged.</summary>
        public Connector Connector => mElement;

        public void StartAnchorMove(uint x, uint y) { if (mElement != null) { mMoveEnd = false; Start(x, y); } }
        public void StartEndMove(uint x, uint y) { if (mElement != null) { mMoveEnd = true; Start(x, y); } }

        protected override bool StartAt(uint x, uint y) {
            mMoveEnd = false;
            return base.StartAt(x, y);
        }

        protected override Point3d PositionOf(Connector c) { return c.Position; }

        protected override void Move(Connector c, Vector3d move) {
            if (!mMoveEnd) {
                c.Position = c.Position + move;
                return;
            }
            Vector3d dir = c.Direction * System.Math.Max(1, c.Width) + move;
            if (dir.Length > 1e-9) c.Direction = dir.Normalize();
        }
    }

    /// <summary>Drags a sinter pin.</summary>
    public class MoveSinterPin : MoveElementCommand<SinterPin> {
        protected override Point3d PositionOf(SinterPin p) { return p.Position; }
        protected override void Move(SinterPin p, Vector3d move) { p.Position = p.Position + move; }
    }

    /// <summary>Drags a part tag.</summary>
    public class MoveTag : MoveElementCommand<PartTag> {
        protected override Point3d PositionOf(PartTag t) { return t.Position; }
        protected override void Move(PartTag t, Vector3d move) { t.Position = t.Position + move; }
    }

    /// <summary>Drags a sinter frame (with the blank's parts it holds staying in place).</summary>
    public class MoveSinterFrame : MoveElementCommand<SinterFrame> {
        protected override Point3d PositionOf(SinterFrame f) { return f.Position; }
        protected override void Move(SinterFrame f, Vector3d move) { f.Position = f.Position + move; }
    }

    /// <summary>Drags a feature curve (arch curve, alveolar ridge) over its part.</summary>
    public class MoveFeatureCurve : MoveElementCommand<FeatureCurve> {
        protected override Point3d PositionOf(FeatureCurve f) { return f.Center; }
        protected override void Move(FeatureCurve f, Vector3d move) { f.Move(move); }
    }

    /// <summary>Drags a screw channel (its whole axis).</summary>
    public class MoveScrewChannel : MoveElementCommand<ScrewChannel> {
        protected override Point3d PositionOf(ScrewChannel s) { return s.Center; }
        protected override void Move(ScrewChannel s, Vector3d move) { s.Move(move); }
    }

    /// <summary>Drags the outer boundary end of a screw channel, turning its axis.</summary>
    public class MoveScrewChannelBoundary : MoveScrewChannel {
        protected override void Move(ScrewChannel s, Vector3d move) {
            Vector3d axis = s.MainAxis + move;
            if (axis.Length > 1e-9) s.MainAxis = axis;
        }
    }

    /// <summary>Drags the cylinder (cavity side) of a screw channel along the part.</summary>
    public class MoveScrewChannelCylinder : MoveScrewChannel {
        protected override void Move(ScrewChannel s, Vector3d move) {
            s.Move(move);
            Vector3d axis = s.MainAxis - move;
            if (axis.Length > 1e-9) s.MainAxis = axis;
        }
    }
}
