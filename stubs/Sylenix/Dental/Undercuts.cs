// Stand-in for the CAM kernel's undercut analysis (Sylenix.Dental): facets facing away from a direction, grouped into areas.
using System;
using System.Collections.Generic;
using System.Linq;
using Sylenix.Geo;

namespace Sylenix.Dental {
    /// <summary>Undercut measures on a part's facets (part coordinates).</summary>
    public static class Undercuts {
        internal static Vector3d Normal(Point3d[] f) => (f[1] - f[0]).Cross(f[2] - f[0]);
        internal static double FacetArea(Point3d[] f) => Normal(f).Length / 2;

        /// <summary>Whether a facet can't be reached along dir: it faces away from it by more than the tolerance angle.</summary>
        internal static bool IsUndercut(Point3d[] f, Vector3d dir, double toleranceRad) {
            Vector3d n = Normal(f);
            return n.Length > 1e-12 && n.Normalize().Dot(dir.Normalize()) < -Math.Sin(toleranceRad);
        }

        /// <summary>The undercut facets for insertion along dir, those of the part's lowest level (its base) excluded.</summary>
        internal static IEnumerable<Point3d[]> UndercutFacets(Part part, Vector3d dir, double toleranceRad) {
            if (part == null || dir == null || part.Facets.Count == 0) return Enumerable.Empty<Point3d[]>();
            Vector3d u = dir.Normalize();
            double bottom = part.Facets.SelectMany(f => f).Min(p => p.X * u.X + p.Y * u.Y + p.Z * u.Z) + 1e-3;
            return part.Facets.Where(f => IsUndercut(f, u, toleranceRad) && f.Any(p => p.X * u.X + p.Y * u.Y + p.Z * u.Z > bottom));
        }

        /// <summary>Total area of the undercut facets for insertion along dir.</summary>
        public static double UndercutArea(Part part, Vector3d dir) => UndercutFacets(part, dir, 0).Sum(FacetArea);

        /// <summary>The direction within 30 degrees of start (5 degree steps) with the least undercut area.</summary>
        public static Vector3d MinimumUndercutDirection(Part part, Vector3d start) {
            Vector3d s = (start ?? new Vector3d(0, 0, 1)).Normalize();
            Vector3d best = s; double bestArea = UndercutArea(part, s);
            for (int ax = -6; ax <= 6; ax++)
                for (int ay = -6; ay <= 6; ay++) {
                    Matrix3d r = Matrix3d.Rotation(ax * 5 * Math.PI / 180, new Vector3d(1, 0, 0), new Point3d()) * Matrix3d.Rotation(ay * 5 * Math.PI / 180, new Vector3d(0, 1, 0), new Point3d());
                    Vector3d d = (r * s).Normalize();
                    double a = UndercutArea(part, d);
                    if (a < bestArea - 1e-9) { best = d; bestArea = a; }
                }
            return best;
        }

        /// <summary>Groups facets into connected areas (sharing a corner).</summary>
        internal static List<List<Point3d[]>> Connected(List<Point3d[]> facets) {
            var parent = Enumerable.Range(0, facets.Count).ToArray();
            int Find(int i) { while (parent[i] != i) i = parent[i] = parent[parent[i]]; return i; }
            var byCorner = new Dictionary<string, int>();
            for (int i = 0; i < facets.Count; i++)
                foreach (Point3d p in facets[i]) {
                    string key = Math.Round(p.X, 4) + ";" + Math.Round(p.Y, 4) + ";" + Math.Round(p.Z, 4);
                    if (byCorner.TryGetValue(key, out int j)) parent[Find(i)] = Find(j); else byCorner[key] = i;
                }
            return Enumerable.Range(0, facets.Count).GroupBy(Find).Select(g => g.Select(i => facets[i]).ToList()).ToList();
        }

        /// <summary>Convex outline of the points seen along dir, as a closed ring at their mean level.</summary>
        internal static List<Point3d> Outline(IEnumerable<Point3d> points, Vector3d dir) {
            Vector3d n = dir.Normalize();
            Vector3d u = (Math.Abs(n.Z) < 0.9 ? new Vector3d(0, 0, 1) : new Vector3d(1, 0, 0)).Cross(n).Normalize();
            Vector3d v = n.Cross(u);
            var pts = points.ToList();
            double level = pts.Average(p => p.X * n.X + p.Y * n.Y + p.Z * n.Z);
            var flat = pts.Select(p => (x: p.X * u.X + p.Y * u.Y + p.Z * u.Z, y: p.X * v.X + p.Y * v.Y + p.Z * v.Z)).Distinct().OrderBy(p => p.x).ThenBy(p => p.y).ToList();
            if (flat.Count < 3) return new List<Point3d>();
            double Cross((double x, double y) o, (double x, double y) a, (double x, double y) b) => (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
            var hull = new List<(double x, double y)>();
            foreach (var pass in new[] { flat, Enumerable.Reverse(flat).ToList() }) {
                int start = hull.Count;
                foreach (var p in pass) {
                    while (hull.Count >= start + 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0) hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
            }
            return hull.Select(h => new Point3d(0, 0, 0) + u * h.x + v * h.y + n * level).ToList();
        }
    }

    /// <summary>Finds the undercut areas of a part and makes user-defined areas (prep lines) of them.</summary>
    public class AutoUDAs {
        private readonly List<PrepLine> mLines = new List<PrepLine>();
        public AxisId RotationAxis { get; set; }
        public double MaxDeviation_deg { get; set; }
        public double MinUdaSurfaceAreaThreshold_mm2 { get; set; }
        public double MinUdaDepthThreshold_mm { get; set; }
        public double CategoryDepthThreshold { get; set; }
        public int BelowDepthThresholdCategory { get; set; }
        public int AboveDepthThresholdCategory { get; set; }
        public double FuzzyDistance_mm { get; set; }

        /// <summary>Finds the areas for the part's insertion direction; false when the part has no facets.</summary>
        public bool Calculate(NestedPart part, Matrix3d objectToWorld, Matrix3d worldToObject) {
            mLines.Clear();
            if (part?.Part == null || part.Part.Facets.Count == 0) return false;
            Vector3d dir = (part.Part.OcclusalInsertionDirection ?? new Vector3d(0, 0, 1)).Normalize();
            var undercut = Undercuts.UndercutFacets(part.Part, dir, MaxDeviation_deg * Math.PI / 180).ToList();
            foreach (List<Point3d[]> area in Undercuts.Connected(undercut)) {
                var pts = area.SelectMany(f => f).ToList();
                double depth = DentalGeometry.Depth(pts, dir);
                if (area.Sum(Undercuts.FacetArea) < MinUdaSurfaceAreaThreshold_mm2 || depth < MinUdaDepthThreshold_mm) continue;
                List<Point3d> ring = Undercuts.Outline(pts, dir);
                if (ring.Count < 3) continue;
                mLines.Add(new PrepLine(new Polyline3d(ring), PrepLineType.USER_DEFINED) {
                    InsertionDirection = dir, IsAutoGenerated = true,
                    Category = depth < CategoryDepthThreshold ? BelowDepthThresholdCategory : AboveDepthThresholdCategory
                });
            }
            return true;
        }

        public PrepLine[] GetUdaPrepLines() => mLines.ToArray();
    }
}
