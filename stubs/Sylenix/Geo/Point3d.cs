// Stand-in for the CAM kernel's 3D point (Sylenix.Geo): plain point math.
using System;

namespace Sylenix.Geo {
    /// <summary>A position in 3D space.</summary>
    public class Point3d : IDisposable {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Point3d() { }
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(Point3d p) : this(p.X, p.Y, p.Z) { }

        public double DistanceTo(Point3d p) => (this - p).Length;

        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator +(Point3d a, Vector3d v) => new Point3d(a.X + v.X, a.Y + v.Y, a.Z + v.Z);
        public static Point3d operator -(Point3d a, Vector3d v) => new Point3d(a.X - v.X, a.Y - v.Y, a.Z - v.Z);

        public void Dispose() { }
        public override string ToString() => $"({X}, {Y}, {Z})";
    }
}
