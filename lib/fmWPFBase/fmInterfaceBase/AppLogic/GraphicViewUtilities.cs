using Sylenix.Dental;
using Sylenix.Geo;
using fmInterfaceBase.Commands;

namespace fmInterfaceBase.AppLogic {
    /// <summary>Geometry helpers for the model views.</summary>
    public static class GraphicViewUtilities {
        /// <summary>The world bounding box of a part (empty when it has none).</summary>
        public static BoundingBox3d GetBoundingBoxFromNestedPart(CommandContext cc, NestedPart part) {
            return part?.BoundingBox ?? new BoundingBox3d();
        }

        /// <summary>The point the view turns about: the center of the selected parts, else the origin.</summary>
        public static Point3d GetGraphicViewPivotPoint() {
            CommandContext cc = Globals.GetCommandContext();
            var box = new BoundingBox3d();
            if (cc != null) {
                foreach (NestedPart part in cc.AtLeastOneObjectSelected<NestedPart>()) {
                    BoundingBox3d b = GetBoundingBoxFromNestedPart(cc, part);
                    if (!b.IsEmpty) {
                        box.Add(b.Minimum);
                        box.Add(b.Maximum);
                    }
                }
            }
            if (box.IsEmpty)
                return new Point3d();
            return new Point3d((box.Minimum.X + box.Maximum.X) / 2, (box.Minimum.Y + box.Maximum.Y) / 2, (box.Minimum.Z + box.Maximum.Z) / 2);
        }
    }
}
