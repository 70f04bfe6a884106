// Stand-in for the CAM kernel's geometric helpers (Sylenix.Dental): ray/box intersection, polyline measures.
using System;
using System.Collections.Generic;
using System.Linq;
using Sylenix.Geo;

namespace Sylenix.Dental {
    internal static class DentalGeometry {
        /// <summary>First point where the ray enters the box; null when it misses.</summary>
        public static Point3d RayBox(Point3d o, Vector3d d, BoundingBox3d box) {
            if (o == null || d == null || box == null || box.IsEmpty) return null;
            double t0 = double.NegativeInfinity, t1 = double.PositiveInfinity;
            double[] orig = { o.X, o.Y, o.Z }, dir = { d.X, d.Y, d.Z };
            double[] min = { box.Minimum.X, box.Minimum.Y, box.Minimum.Z }, max = { box.Maximum.X, box.Maximum.Y, box.Maximum.Z };
            for (int i = 0; i < 3; i++) {
                if (Math.Abs(dir[i]) < 1e-12) {
                    if (orig[i] < min[i] || orig[i] > max[i]) return null;
                    continue;
                }
                double a = (min[i] - orig[i]) / dir[i], b = (max[i] - orig[i]) / dir[i];
                t0 = Math.Max(t0, Math.Min(a, b));
                t1 = Math.Min(t1, Math.Max(a, b));
            }
            if (t0 > t1 || t1 < 0) return null;
            return o + d * Math.Max(t0, 0);
        }

        /// <summary>Box of the 8 corners of box transformed by m.</summary>
        public static BoundingBox3d Transform(BoundingBox3d box, Matrix3d m) {
            if (box == null || box.IsEmpty) return new BoundingBox3d();
            var result = new BoundingBox3d();
            foreach (double x in new[] { box.Minimum.X, box.Maximum.X })
                foreach (double y in new[] { box.Minimum.Y, box.Maximum.Y })
                    foreach (double z in new[] { box.Minimum.Z, box.Maximum.Z })
                        result.Add(m * new Point3d(x, y, z));
            return result;
        }

        /// <summary>Area of the closed polygon projected on the plane normal to n.</summary>
        public static double Area(IList<Point3d> pts, Vector3d n) {
            if (pts.Count < 3) return 0;
            Vector3d sum = new Vector3d();
            for (int i = 0; i < pts.Count; i++) {
                Point3d a = pts[i], b = pts[(i + 1) % pts.Count];
                sum = sum + new Vector3d(a.X, a.Y, a.Z).Cross(new Vector3d(b.X, b.Y, b.Z));
            }
            return Math.Abs(sum.Dot(n.Normalize())) / 2;
        }

        /// <summary>Extent of the points along n.</summary>
        public static double Depth(IList<Point3d> pts, Vector3d n) {
            if (pts.Count == 0) return 0;
            Vector3d u = n.Normalize();
            var proj = pts.Select(p => p.X * u.X + p.Y * u.Y + p.Z * u.Z).ToList();
            return proj.Max() - proj.Min();
        }

        /// <summary>Ring of count points around center in the plane normal to axis.</summary>
        public static List<Point3d> Circle(Point3d center, Vector3d axis, double radius, int count) {
            Vector3d n = axis.Normalize();
            Vector3d u = (Math.Abs(n.Z) < 0.9 ? new Vector3d(0, 0, 1) : new Vector3d(1, 0, 0)).Cross(n).Normalize();
            Vector3d v = n.Cross(u);
            var pts = new List<Point3d>();
            for (int i = 0; i < count; i++) {
                double a = 2 * Math.PI * i / count;
                pts.Add(center + u * (radius * Math.Cos(a)) + v * (radius * Math.Sin(a)));
            }
            return pts;
        }
    }
}
