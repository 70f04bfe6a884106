// Stand-in for the CAM kernel's 3D transformation (Sylenix.Geo): a 4x4 affine matrix with real math.
using System;

namespace Sylenix.Geo {
    /// <summary>Affine transformation, row-major, applied to column vectors.</summary>
    public class Matrix3d : IDisposable {
        private readonly double[,] mM = new double[4, 4];

        /// <summary>Creates the identity.</summary>
        public Matrix3d() { for (int i = 0; i < 4; i++) mM[i, i] = 1; }
        public Matrix3d(Matrix3d m) { Array.Copy(m.mM, mM, 16); }

        public double this[int row, int col] { get => mM[row, col]; set => mM[row, col] = value; }

        public static Matrix3d Translation(Vector3d v) {
            var m = new Matrix3d();
            m[0, 3] = v.X; m[1, 3] = v.Y; m[2, 3] = v.Z;
            return m;
        }

        /// <summary>Rotation by angle (radians) around axis through center.</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center) {
            Vector3d a = axis.Normalize();
            double c = System.Math.Cos(angle), s = System.Math.Sin(angle), t = 1 - c;
            var r = new Matrix3d();
            r[0, 0] = t * a.X * a.X + c; r[0, 1] = t * a.X * a.Y - s * a.Z; r[0, 2] = t * a.X * a.Z + s * a.Y;
            r[1, 0] = t * a.X * a.Y + s * a.Z; r[1, 1] = t * a.Y * a.Y + c; r[1, 2] = t * a.Y * a.Z - s * a.X;
            r[2, 0] = t * a.X * a.Z - s * a.Y; r[2, 1] = t * a.Y * a.Z + s * a.X; r[2, 2] = t * a.Z * a.Z + c;
            var toOrigin = new Vector3d(center.X, center.Y, center.Z);
            return Translation(toOrigin) * r * Translation(-toOrigin);
        }

        /// <summary>Returns the inverse (Gauss-Jordan); throws if singular.</summary>
        public Matrix3d Inverse() {
            double[,] a = (double[,])mM.Clone();
            var inv = new Matrix3d();
            for (int c = 0; c < 4; c++) {
                int p = c;
                for (int r = c + 1; r < 4; r++) if (System.Math.Abs(a[r, c]) > System.Math.Abs(a[p, c])) p = r;
                if (System.Math.Abs(a[p, c]) < 1e-12) throw new InvalidOperationException("Matrix is singular.");
                for (int k = 0; k < 4; k++) {
                    double t = a[c, k]; a[c, k] = a[p, k]; a[p, k] = t;
                    t = inv.mM[c, k]; inv.mM[c, k] = inv.mM[p, k]; inv.mM[p, k] = t;
                }
                double d = a[c, c];
                for (int k = 0; k < 4; k++) { a[c, k] /= d; inv.mM[c, k] /= d; }
                for (int r = 0; r < 4; r++) {
                    if (r == c) continue;
                    double f = a[r, c];
                    for (int k = 0; k < 4; k++) { a[r, k] -= f * a[c, k]; inv.mM[r, k] -= f * inv.mM[c, k]; }
                }
            }
            return inv;
        }

        public static Matrix3d operator *(Matrix3d a, Matrix3d b) {
            var m = new Matrix3d();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++) {
                    double s = 0;
                    for (int k = 0; k < 4; k++) s += a.mM[i, k] * b.mM[k, j];
                    m.mM[i, j] = s;
                }
            return m;
        }

        public static Point3d operator *(Matrix3d m, Point3d p) => new Point3d(
            m[0, 0] * p.X + m[0, 1] * p.Y + m[0, 2] * p.Z + m[0, 3],
            m[1, 0] * p.X + m[1, 1] * p.Y + m[1, 2] * p.Z + m[1, 3],
            m[2, 0] * p.X + m[2, 1] * p.Y + m[2, 2] * p.Z + m[2, 3]);

        /// <summary>Transforms a direction (no translation).</summary>
        public static Vector3d operator *(Matrix3d m, Vector3d v) => new Vector3d(
            m[0, 0] * v.X + m[0, 1] * v.Y + m[0, 2] * v.Z,
            m[1, 0] * v.X + m[1, 1] * v.Y + m[1, 2] * v.Z,
            m[2, 0] * v.X + m[2, 1] * v.Y + m[2, 2] * v.Z);

        public void Dispose() { }
    }
}
