using System.Collections.Generic;
using System.Linq;
using Sylenix.Dental;
using Sylenix.Geo;
using fmInterfaceBase.Commands;

namespace fmHyperDent.Commands {
    /// <summary>Base of the one-step commands that change the selected features (prep lines, screw channels) of a type.</summary>
    public abstract class FeatureEditCommand<T> : Command where T : DomainObject {
        protected FeatureEditCommand() {
            mDirectExec = true;
        }

        public override bool Execute(CommandContext cc) {
            List<T> features = cc?.AtLeastOneFreeObjectSelected<T>() ?? new List<T>();
            bool done = features.Count > 0 && Edit(cc, features);
            cc?.Controller?.SceneInvalid();
            FireCommandEnded();
            return done;
        }

        /// <summary>Changes the selected features; false if nothing changed.</summary>
        protected abstract bool Edit(CommandContext cc, List<T> features);
    }

    /// <summary>Marks prep lines as coping (cap) margins.</summary>
    public class SetPreplineTypeCoping : SetPreplineTypeMulti { public SetPreplineTypeCoping() : base(PrepLineType.CAP) { } }

    /// <summary>Marks prep lines as onlay margins.</summary>
    public class SetPreplineTypeOnlay : SetPreplineTypeMulti { public SetPreplineTypeOnlay() : base(PrepLineType.ONLAY) { } }

    /// <summary>Marks prep lines as abutment base lines.</summary>
    public class SetPreplineTypeAbutmentbase : SetPreplineTypeMulti { public SetPreplineTypeAbutmentbase() : base(PrepLineType.ABUTMENT_BASE) { } }

    /// <summary>Marks prep lines as abutment emergence lines.</summary>
    public class SetPreplineTypeEmergence : SetPreplineTypeMulti { public SetPreplineTypeEmergence() : base(PrepLineType.ABUTMENT_EMERGENCE) { } }

    /// <summary>Marks prep lines as tooth pockets.</summary>
    public class SetPreplineTypeToothpocket : SetPreplineTypeMulti { public SetPreplineTypeToothpocket() : base(PrepLineType.TOOTH_POCKETS) { } }

    /// <summary>Marks prep lines as user defined areas.</summary>
    public class SetPreplineTypeUserDefArea : SetPreplineTypeMulti {
        public SetPreplineTypeUserDefArea() : base(PrepLineType.USER_DEFINED) { }

        /// <summary>True if user defined areas may be drawn freely ("span it yourself") instead of being picked from undercuts.</summary>
        public static bool IsVisible_SpanItYourself { get; set; } = true;
    }

    /// <summary>Switches the undercut flag of the selected prep lines.</summary>
    public class SetPreplineUndercut : FeatureEditCommand<PrepLine> {
        protected override bool Edit(CommandContext cc, List<PrepLine> lines) {
            bool undercut = !lines.All(l => l.Undercut);
            foreach (PrepLine l in lines) l.Undercut = undercut;
            return true;
        }
    }

    /// <summary>Adds a user defined area with the outline of each selected prep line.</summary>
    public class CopyPrepLineToUserDefArea : FeatureEditCommand<PrepLine> {
        protected override bool Edit(CommandContext cc, List<PrepLine> lines) {
            bool done = false;
            foreach (PrepLine l in lines) {
                Part part = cc.Model?.FindPartOf(l)?.Part;
                if (part == null) continue;
                part.AddPrepLine(new PrepLine(new Polyline3d(l.Curve.Points.Select(p => new Point3d(p))), PrepLineType.USER_DEFINED) { InsertionDirection = l.InsertionDirection });
                done = true;
            }
            return done;
        }
    }

    /// <summary>Turns the selected screw channels around.</summary>
    public class InvertScrewChannelDirection : FeatureEditCommand<ScrewChannel> {
        protected override bool Edit(CommandContext cc, List<ScrewChannel> channels) {
            foreach (ScrewChannel s in channels) s.MainAxis = -s.MainAxis;
            return true;
        }
    }

    /// <summary>Makes the selected angled screw channels straight (main axis along the occlusal axis).</summary>
    public class StraightScrewChannel : FeatureEditCommand<ScrewChannel> {
        protected override bool Edit(CommandContext cc, List<ScrewChannel> channels) {
            bool done = false;
            foreach (ScrewChannel s in channels.Where(c => c.OccAxis != null && c.OccAxis.Length > 0)) {
                s.MainAxis = new Vector3d(s.OccAxis);
                done = true;
            }
            return done;
        }
    }

    /// <summary>Undoes the user's changes of the selected screw channels: nominal diameters and deflection.</summary>
    public class ResetScrewChannel : FeatureEditCommand<ScrewChannel> {
        protected override bool Edit(CommandContext cc, List<ScrewChannel> channels) {
            foreach (ScrewChannel s in channels) {
                s.NominalMaxDiameter = 0;
                s.NominalMinDiameter = 0;
                s.DeflectionAngleMax = 0;
                s.MinimizedHole = false;
            }
            return true;
        }
    }

    /// <summary>Merges the selected screw channels of a part into one (mean position and axis).</summary>
    public class MergeScrewChannels : FeatureEditCommand<ScrewChannel> {
        protected override bool Edit(CommandContext cc, List<ScrewChannel> channels) {
            if (channels.Count < 2) return false;
            ScrewChannel keep = channels[0];
            Vector3d axis = keep.MainAxis;
            foreach (ScrewChannel s in channels.Skip(1)) {
                keep.Move((s.Center - keep.Center) / channels.Count);
                axis = axis + s.MainAxis;
                keep.MaxRadius = System.Math.Max(keep.MaxRadius, s.MaxRadius);
                s.SetDeleted();
            }
            if (axis.Length > 1e-9) keep.MainAxis = axis.Normalize();
            return true;
        }
    }

    /// <summary>Separates an angled screw channel: the cavity cylinder is no longer milled with it.</summary>
    public class SeparateScrewChannel : FeatureEditCommand<ScrewChannel> {
        protected override bool Edit(CommandContext cc, List<ScrewChannel> channels) {
            bool done = false;
            foreach (ScrewChannel s in channels.Where(c => c.IsAngledScrewChannel)) {
                s.IsAngledScrewChannelWithoutCavityCylinder = !s.IsAngledScrewChannelWithoutCavityCylinder;
                done = true;
            }
            return done;
        }
    }

    /// <summary>Adds a screw channel along the occlusal axis through the centre of the selected part.</summary>
    public class CreateDummyScrewChannel : FeatureEditCommand<NestedPart> {
        /// <summary>Radius (mm) of the added channel.</summary>
        public const double DefaultRadius = 1.25;

        protected override bool Edit(CommandContext cc, List<NestedPart> parts) {
            foreach (NestedPart np in parts.Where(p => p.Part != null)) {
                BoundingBox3d box = np.Part.LocalBox;
                Point3d center = box == null || box.IsEmpty ? new Point3d(0, 0, 0) :
                    new Point3d((box.Minimum.X + box.Maximum.X) / 2, (box.Minimum.Y + box.Maximum.Y) / 2, (box.Minimum.Z + box.Maximum.Z) / 2);
                np.Part.AddScrewChannel(new ScrewChannel(ScrewChannelType.ScrewChannel, center, new Vector3d(np.Part.OcclusalInsertionDirection), DefaultRadius));
            }
            return parts.Count > 0;
        }
    }

    /// <summary>Tilts the selected part so that the axis of its selected screw channel (implant interface) becomes vertical.</summary>
    public class AdjustExtGeoToInterface : FeatureEditCommand<ScrewChannel> {
        protected override bool Edit(CommandContext cc, List<ScrewChannel> channels) {
            NestedPart np = cc.Model?.FindPartOf(channels[0]);
            if (np?.PartToWorldTransformation == null || np.GetSystemLocked() || np.GetUserLocked()) return false;
            Vector3d axis = (np.PartToWorldTransformation * channels[0].MainAxis).Normalize();
            Vector3d up = new Vector3d(0, 0, 1);
            Vector3d rotAxis = axis.Cross(up);
            if (rotAxis.Length < 1e-9) return false;
            BoundingBox3d bb = np.BoundingBox;
            Point3d center = bb == null || bb.IsEmpty ? new Point3d(0, 0, 0) : new Point3d((bb.Minimum.X + bb.Maximum.X) / 2, (bb.Minimum.Y + bb.Maximum.Y) / 2, (bb.Minimum.Z + bb.Maximum.Z) / 2);
            np.NestedPartToWorldTransformation = Matrix3d.Rotation(axis.AngleTo(up), rotAxis.Normalize(), center) * np.NestedPartToWorldTransformation;
            return true;
        }
    }

    /// <summary>Looks along the axis of the selected screw channel.</summary>
    public class SetViewToScrewChannelAxis : SetViewToDirection {
        protected override Vector3d ViewDirection(CommandContext cc) {
            ScrewChannel s = cc.AtLeastOneObjectSelected<ScrewChannel>().FirstOrDefault();
            Vector3d axis = s == null ? null : PartAxis(cc.Model?.FindPartOf(s), s.MainAxis);
            return axis == null ? null : -axis;
        }
    }
}
