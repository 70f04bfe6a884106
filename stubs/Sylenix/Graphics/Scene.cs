// Stand-in for the CAM kernel's OpenGL scene (Sylenix.Graphics): an orthographic camera, visibility and picking by bounding boxes; no rendering.
using System.Collections.Generic;
using System.Linq;
using Sylenix.Geo;

namespace Sylenix.Graphics {
    public delegate void SceneInvalidHandler();
    public delegate void ScenePaintHandler();

    /// <summary>A 3D scene seen through an orthographic camera; derived scenes name the objects it holds.</summary>
    public class Scene {
        /// <summary>What a pick looks for.</summary>
        public enum Target : uint { OBJECT = 0, FACET = 1, POINT = 2, EDGE = 3 }

        /// <summary>A saved camera.</summary>
        private class View {
            public Point3d Target; public Vector3d Dir, Up; public double Scale;
        }

        private Point3d mTarget = new Point3d();
        private Vector3d mDir = new Vector3d(0, 0, -1);
        private Vector3d mUp = new Vector3d(0, 1, 0);
        private double mScale = 0.1;
        private int mWidth, mHeight;
        private double mPreAngle;
        private Vector3d mPreAxis = new Vector3d(0, 0, 1);
        private bool mAllHidden;
        private readonly HashSet<object> mShown = new HashSet<object>();

        public event SceneInvalidHandler SceneInvalid;
        public event ScenePaintHandler ScenePaint;

        public void raise_SceneInvalid() { SceneInvalid?.Invoke(); }
        public void raise_ScenePaint() { ScenePaint?.Invoke(); }

        /// <summary>Viewing direction (into the screen), unit length.</summary>
        public Vector3d ViewDirection => new Vector3d(mDir);
        public int Multisamples { get; private set; }
        public int[] FocusOffsets { get; private set; } = new int[4];

        public int ViewportWidth() => mWidth;
        public int ViewportHeight() => mHeight;

        /// <summary>Sets the viewport size in pixels (called by the view's controller).</summary>
        public void Resize(int width, int height) { mWidth = width; mHeight = height; raise_SceneInvalid(); }

        public void ResizeOffset(int widthBegin, int heightBegin, int widthEnd, int heightEnd) {
            FocusOffsets = new[] { widthBegin, heightBegin, widthEnd, heightEnd };
        }

        public void SetMultisamples(int samples) { Multisamples = samples; }
        public void RefreshFBOWithMultiSampling() { raise_SceneInvalid(); }
        public void RefreshFBOWithMultiSampling(int width, int height) { Resize(width, height); }

        /// <summary>Objects that can be shown and picked, with their world bounding boxes; derived scenes fill it.</summary>
        protected virtual IEnumerable<KeyValuePair<object, BoundingBox3d>> GetObjects(uint mode) {
            return Enumerable.Empty<KeyValuePair<object, BoundingBox3d>>();
        }

        /// <summary>The selected objects (ZoomSelected); derived scenes fill it.</summary>
        protected virtual IEnumerable<object> GetSelectedObjects() => Enumerable.Empty<object>();

        private bool IsVisible(object obj) => !mAllHidden || mShown.Contains(obj);
        public void HideAll() { mAllHidden = true; mShown.Clear(); raise_SceneInvalid(); }
        public void ShowAll() { mAllHidden = false; mShown.Clear(); raise_SceneInvalid(); }
        public void Show(object obj) { Show(obj, false); }
        /// <summary>Shows obj again after HideAll.</summary>
        public void Show(object obj, bool redraw) { if (obj != null) mShown.Add(obj); raise_SceneInvalid(); }

        // ---- camera ----

        public object SaveView() => new View { Target = new Point3d(mTarget), Dir = new Vector3d(mDir), Up = new Vector3d(mUp), Scale = mScale };

        public void RestoreView(object view) {
            if (!(view is View v)) return;
            mTarget = new Point3d(v.Target); mDir = new Vector3d(v.Dir); mUp = new Vector3d(v.Up); mScale = v.Scale;
            raise_SceneInvalid();
        }

        private void SetCamera(Vector3d dir, Vector3d up, Point3d target) {
            mDir = dir.Normalize();
            // keep up perpendicular to the view direction
            Vector3d u = up - mDir * up.Dot(mDir);
            if (u.Length < 1e-9) u = System.Math.Abs(mDir.Z) < 0.9 ? new Vector3d(0, 0, 1) : new Vector3d(0, 1, 0);
            mUp = (u - mDir * u.Dot(mDir)).Normalize();
            if (target != null) mTarget = new Point3d(target);
            raise_SceneInvalid();
        }

        // Main views in the coordinate system cs: index 0 top, 1 bottom, 2 front, 3 back, 4 left, 5 right.
        private static readonly double[][] sMainViews = {
            new double[] { 0, 0, -1, 0, 1, 0 }, new double[] { 0, 0, 1, 0, 1, 0 }, new double[] { 0, 1, 0, 0, 0, 1 },
            new double[] { 0, -1, 0, 0, 0, 1 }, new double[] { 1, 0, 0, 0, 0, 1 }, new double[] { -1, 0, 0, 0, 0, 1 } };

        private void SetMainView(int i, Matrix3d cs, Point3d pivot) {
            double[] d = sMainViews[i];
            SetCamera(cs * new Vector3d(d[0], d[1], d[2]), cs * new Vector3d(d[3], d[4], d[5]), cs * pivot);
        }

        private bool IsInMainView(int i, Matrix3d cs) {
            double[] d = sMainViews[i];
            return (cs * new Vector3d(d[0], d[1], d[2])).Normalize().Dot(mDir) > 1 - 1e-6;
        }

        public void SetTopView(Matrix3d cs, Point3d pivot) { SetMainView(0, cs, pivot); }
        /// <summary>Top view whose screen x axis follows xDir (in cs).</summary>
        public void SetTopView(Matrix3d cs, Point3d pivot, Vector3d xDir) {
            Vector3d dir = cs * new Vector3d(0, 0, -1);
            SetCamera(dir, (cs * xDir).Cross(dir), cs * pivot);
        }
        public void SetTopViewImmediate(Matrix3d cs, Point3d pivot) { SetTopView(cs, pivot); }
        public void SetBottomViewImmediate(Matrix3d cs, Point3d pivot) { SetMainView(1, cs, pivot); }

        public bool IsInTopView(Matrix3d cs, Point3d origin) => IsInMainView(0, cs);
        public bool IsInBottomView(Matrix3d cs, Point3d origin) => IsInMainView(1, cs);
        public bool IsInFrontView(Matrix3d cs, Point3d origin) => IsInMainView(2, cs);
        public bool IsInBackView(Matrix3d cs, Point3d origin) => IsInMainView(3, cs);
        public bool IsInLeftView(Matrix3d cs, Point3d origin) => IsInMainView(4, cs);
        public bool IsInRightView(Matrix3d cs, Point3d origin) => IsInMainView(5, cs);

        /// <summary>Looks along (x, y, z) at pivot.</summary>
        public void SetCustomViewDirection(double x, double y, double z, Point3d pivot) {
            var dir = new Vector3d(x, y, z);
            if (dir.Length > 0) SetCamera(dir, mUp, pivot);
        }
        public void SetCustomViewDirectionImmediate(double x, double y, double z, Point3d pivot) { SetCustomViewDirection(x, y, z, pivot); }

        /// <summary>Rotates the camera by angle (degrees) about axis through center.</summary>
        public void RotateCamera(Vector3d axis, double angle, Point3d center, bool animate) {
            Matrix3d r = Matrix3d.Rotation(angle * System.Math.PI / 180, axis, center ?? new Point3d());
            mTarget = r * mTarget;
            SetCamera(r * mDir, r * mUp, null);
        }

        public void RotateCamera(Vector3d axis, double angle, Point3d center) { RotateCamera(axis, angle, center, false); }

        /// <summary>Zooms by factor (greater than 1 zooms in).</summary>
        public void Zoom(double factor) { if (factor > 0) { mScale /= factor; raise_SceneInvalid(); } }

        /// <summary>Moves the content by (dx, dy) pixels.</summary>
        public void Pan(double dx, double dy) {
            mTarget = mTarget - mDir.Cross(mUp) * (dx * mScale) + mUp * (dy * mScale);
            raise_SceneInvalid();
        }

        /// <summary>Window pixel (x, y) of a world point; z is its depth along the view.</summary>
        public Point3d WorldToWinCoord(Point3d world) {
            Vector3d v = world - mTarget;
            return new Point3d(mWidth / 2.0 + v.Dot(mDir.Cross(mUp)) / mScale, mHeight / 2.0 - v.Dot(mUp) / mScale, v.Dot(mDir));
        }

        public void SetViewPreRotation(double angle, Vector3d axis) { mPreAngle = angle; mPreAxis = new Vector3d(axis); }
        public double GetViewPreAngle() => mPreAngle;
        public Vector3d GetViewPreAxis() => new Vector3d(mPreAxis);

        /// <summary>Centers the camera on box and scales it so the box fills the viewport.</summary>
        public void TranslateToMinDistImmediate(BoundingBox3d box, bool animate) {
            if (box == null || box.IsEmpty) return;
            Vector3d diag = box.Maximum - box.Minimum;
            mTarget = box.Minimum + diag * 0.5;
            int pixels = System.Math.Min(mWidth, mHeight);
            if (pixels > 0 && diag.Length > 0) mScale = diag.Length / pixels;
            raise_SceneInvalid();
        }

        private BoundingBox3d Bounds(IEnumerable<KeyValuePair<object, BoundingBox3d>> objects) {
            var box = new BoundingBox3d();
            foreach (var o in objects)
                if (o.Value != null && !o.Value.IsEmpty) { box.Add(o.Value.Minimum); box.Add(o.Value.Maximum); }
            return box;
        }

        public void ZoomAll() { TranslateToMinDistImmediate(Bounds(GetObjects(0).Where(o => IsVisible(o.Key))), false); }
        public void ZoomAllImmediate() { ZoomAll(); }
        public void ZoomSelected() {
            var sel = new HashSet<object>(GetSelectedObjects());
            TranslateToMinDistImmediate(Bounds(GetObjects(0).Where(o => sel.Contains(o.Key))), false);
        }
        /// <summary>Doubles the visible area.</summary>
        public void ZoomOut() { mScale *= 2; raise_SceneInvalid(); }

        // ---- rays and picking ----

        /// <summary>The view ray through pixel (x, y): a point in front of everything and the viewing direction (world).</summary>
        public void GetViewRayAt(double x, double y, out Point3d near, out Vector3d dir) {
            Vector3d right = mDir.Cross(mUp);
            Point3d onPlane = mTarget + right * ((x - mWidth / 2.0) * mScale) + mUp * ((mHeight / 2.0 - y) * mScale);
            near = onPlane - mDir * 1e4;
            dir = new Vector3d(mDir);
        }

        /// <summary>The view ray through (x, y) starting where it enters obj's bounding box (world).</summary>
        public void GetObjectViewRayAt(object obj, double x, double y, out Point3d point, out Vector3d dir) {
            GetViewRayAt(x, y, out point, out dir);
            foreach (var o in GetObjects(0))
                if (Equals(o.Key, obj) && Hit(o.Value, point, dir, out double t)) { point = point + dir * t; break; }
        }

        /// <summary>Pick precedence of an object (lower first) among those under the same pixel; derived scenes rank them.</summary>
        protected virtual int PickOrder(object obj) => 0;

        /// <summary>The visible object whose bounding box the view ray through (x, y) hits, of the first pick order the nearest, else null.</summary>
        public object PickSelect(double x, double y, uint mode) {
            GetViewRayAt(x, y, out Point3d p, out Vector3d d);
            object best = null;
            double bestT = double.MaxValue;
            int bestOrder = int.MaxValue;
            foreach (var o in GetObjects(mode)) {
                if (!IsVisible(o.Key) || !Hit(o.Value, p, d, out double t)) continue;
                int order = PickOrder(o.Key);
                if (order < bestOrder || (order == bestOrder && t < bestT)) { best = o.Key; bestT = t; bestOrder = order; }
            }
            return best;
        }

        /// <summary>Ray/box intersection (slab test); t is the entry distance.</summary>
        private static bool Hit(BoundingBox3d box, Point3d p, Vector3d d, out double t) {
            t = 0;
            if (box == null || box.IsEmpty) return false;
            double t0 = double.MinValue, t1 = double.MaxValue;
            double[] o = { p.X, p.Y, p.Z }, v = { d.X, d.Y, d.Z };
            double[] lo = { box.Minimum.X, box.Minimum.Y, box.Minimum.Z }, hi = { box.Maximum.X, box.Maximum.Y, box.Maximum.Z };
            for (int i = 0; i < 3; i++) {
                if (System.Math.Abs(v[i]) < 1e-12) { if (o[i] < lo[i] || o[i] > hi[i]) return false; continue; }
                double a = (lo[i] - o[i]) / v[i], b = (hi[i] - o[i]) / v[i];
                t0 = System.Math.Max(t0, System.Math.Min(a, b));
                t1 = System.Math.Min(t1, System.Math.Max(a, b));
            }
            t = System.Math.Max(t0, 0);
            return t1 >= t0 && t1 >= 0;
        }
    }
}
