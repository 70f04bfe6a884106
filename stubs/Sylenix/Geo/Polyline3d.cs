// Stand-in for the CAM kernel's 3D polyline (Sylenix.Geo): a list of points.
using System;
using System.Collections.Generic;

namespace Sylenix.Geo {
    /// <summary>Open or closed chain of points.</summary>
    public class Polyline3d : IDisposable {
        public List<Point3d> Points { get; } = new List<Point3d>();

        public Polyline3d() { }
        public Polyline3d(IEnumerable<Point3d> points) { Points.AddRange(points); }

        /// <summary>Transforms every point by m.</summary>
        public void TransformBy(Matrix3d m) {
            for (int i = 0; i < Points.Count; i++) Points[i] = m * Points[i];
        }

        public void Dispose() { }
    }
}
