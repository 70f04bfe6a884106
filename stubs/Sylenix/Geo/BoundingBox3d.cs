// Stand-in for the CAM kernel's axis-aligned box (Sylenix.Geo): holds its corners, grows by points.
using System;

namespace Sylenix.Geo {
    /// <summary>Axis-aligned bounding box.</summary>
    public class BoundingBox3d : IDisposable {
        public Point3d Minimum { get; set; }
        public Point3d Maximum { get; set; }

        public BoundingBox3d() { }
        public BoundingBox3d(Point3d min, Point3d max) { Minimum = min; Maximum = max; }

        /// <summary>Extent along X, Y (depth) and Z (height); 0 when empty.</summary>
        public double Width => IsEmpty ? 0 : Maximum.X - Minimum.X;
        public double Depth => IsEmpty ? 0 : Maximum.Y - Minimum.Y;
        public double Height => IsEmpty ? 0 : Maximum.Z - Minimum.Z;

        public bool IsEmpty => Minimum == null || Maximum == null;

        /// <summary>Grows the box so it holds p.</summary>
        public void Add(Point3d p) {
            if (IsEmpty) { Minimum = new Point3d(p); Maximum = new Point3d(p); return; }
            Minimum = new Point3d(System.Math.Min(Minimum.X, p.X), System.Math.Min(Minimum.Y, p.Y), System.Math.Min(Minimum.Z, p.Z));
            Maximum = new Point3d(System.Math.Max(Maximum.X, p.X), System.Math.Max(Maximum.Y, p.Y), System.Math.Max(Maximum.Z, p.Z));
        }

        public void Dispose() { }
    }
}
