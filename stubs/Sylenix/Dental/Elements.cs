// Stand-in for the CAM kernel's building elements (Sylenix.Dental): connectors, sinter pins, sinter frames, part tags.
using Sylenix.Geo;

namespace Sylenix.Dental {
    /// <summary>An element placed on a nested part at a position, pointing in a direction.</summary>
    public class PartElement : DomainObject {
        private Point3d mPosition;
        private Vector3d mDirection;
        public PartElement(NestedPart part, Point3d position, Vector3d direction) {
            NestedPart = part; mPosition = position ?? new Point3d(); mDirection = direction ?? new Vector3d(0, 0, 1);
        }
        public NestedPart NestedPart { get; }
        public Point3d Position { get => mPosition; set => Set(mPosition, value, v => mPosition = v, "Position"); }
        public Vector3d Direction { get => mDirection; set => Set(mDirection, value, v => mDirection = v, "Direction"); }
        public bool CanEdit() => NestedPart?.Model?.CanEdit(this) ?? !IsDeleted();
    }

    /// <summary>A connector holding a part in the blank.</summary>
    public class Connector : PartElement {
        public Connector(NestedPart part, Point3d position, Vector3d direction) : base(part, position, direction) { }
        public int ShapeType { get; set; }
        public double Width { get; set; }
        public double Diameter { get; set; }
        public double Angle { get; set; }
        public double DistToPrep { get; set; }
        public double MillingCutPercentage { get; set; }
        public double MillingCutObjectDist { get; set; }
        /// <summary>Whether the connector reaches the blank (it does once the part is in one).</summary>
        public bool BlankDependent => NestedPart?.Blank != null;
        public Point3d AnchorPos => Position;
        /// <summary>Outer end: the anchor moved by the diameter along the direction.</summary>
        public Point3d EndPos => Position + Direction.Normalize() * System.Math.Max(Diameter, Width);
    }

    /// <summary>A sinter pin supporting a part.</summary>
    public class SinterPin : PartElement {
        public SinterPin(NestedPart part, Point3d position, Vector3d direction) : base(part, position, direction) { }
        public double Diameter { get; set; }
        public double Angle { get; set; }
        public double Offset { get; set; }
        public double MaxLength { get; set; }
    }

    /// <summary>A text tag engraved on a part.</summary>
    public class PartTag : PartElement {
        public PartTag(NestedPart part, Point3d position, Vector3d direction) : base(part, position, direction) { }
        public string Text { get; set; }
        public double TextHeight { get; set; }
        public string FontType { get; set; }
        public bool OutlineClosed { get; set; }
    }

    /// <summary>Settings of a new part tag.</summary>
    public class TagParams {
        public double TextHeight { get; set; }
        public string FontType { get; set; }
        public bool OutlineClosed { get; set; }
    }

    /// <summary>A sinter frame around the parts of a blank.</summary>
    public class SinterFrame : DomainObject {
        public SinterFrame(BlankModel bm) { BlankModel = bm; }
        public BlankModel BlankModel { get; }
        public Point3d Position { get; set; } = new Point3d();
        public double MaxLength { get; set; }
        public bool Closed { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double WallThickness { get; set; }
        public double BaseHeight { get; set; }
        public double BaseExtendedWidth { get; set; }
        public double SupportPlateThickness { get; set; }
        public bool WithSupportPlate { get; set; }
    }
}
