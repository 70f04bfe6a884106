// Stand-in for the CAM kernel's 3D vector (Sylenix.Geo): plain vector math.
using System;

namespace Sylenix.Geo {
    /// <summary>A direction in 3D space.</summary>
    public class Vector3d : IDisposable {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Vector3d() { }
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3d(Vector3d v) : this(v.X, v.Y, v.Z) { }

        public double Length => System.Math.Sqrt(X * X + Y * Y + Z * Z);

        public double Dot(Vector3d v) => X * v.X + Y * v.Y + Z * v.Z;
        public Vector3d Cross(Vector3d v) => new Vector3d(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);

        /// <summary>Returns the unit vector of this one (the zero vector stays zero).</summary>
        public Vector3d Normalize() {
            double l = Length;
            return l > 0 ? new Vector3d(X / l, Y / l, Z / l) : new Vector3d();
        }

        /// <summary>Angle to v in radians.</summary>
        public double AngleTo(Vector3d v) {
            double l = Length * v.Length;
            return l > 0 ? System.Math.Acos(System.Math.Max(-1, System.Math.Min(1, Dot(v) / l))) : 0;
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double s) => new Vector3d(a.X * s, a.Y * s, a.Z * s);
        public static Vector3d operator *(double s, Vector3d a) => a * s;
        public static Vector3d operator /(Vector3d a, double s) => new Vector3d(a.X / s, a.Y / s, a.Z / s);

        public void Dispose() { }
        public override string ToString() => $"({X}, {Y}, {Z})";
    }
}
