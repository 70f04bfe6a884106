// Stand-in for the CAM kernel's interactive draw/edit controls (Sylenix.Dental): pick points on a part and keep them; no rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using Sylenix.Geo;
using Sylenix.Graphics;

namespace Sylenix.Dental {
    /// <summary>Base of the controls: the part and scene they work on, attach state, picking.</summary>
    public class SceneDrawControl : IDisposable {
        public SceneDrawControl(NestedPart part, Scene scene) { Part = part; Scene = scene; }
        public NestedPart Part { get; }
        public Scene Scene { get; }
        public bool IsAttached { get; private set; }
        /// <summary>Pick radius of edit points (mm).</summary>
        public double Size { get; set; } = 0.5;
        public void AttachToScene() { IsAttached = true; Scene?.raise_SceneInvalid(); }
        public void DetachFromScene() { IsAttached = false; Scene?.raise_SceneInvalid(); }
        public void AttachToSceneUnchanged() { IsAttached = true; }
        public void DetachFromSceneUnchanged() { IsAttached = false; }
        public virtual void Dispose() { IsAttached = false; }

        /// <summary>Where the view ray at the window pixel meets the part (world); null when it misses.</summary>
        protected Point3d PickWorld(uint x, uint y, out Vector3d dir) {
            dir = null;
            if (Scene == null || Part == null) return null;
            Scene.GetObjectViewRayAt(Part, x, y, out Point3d eye, out dir);
            return Part.CalculateMinimumIntersectionPoint(eye, dir);
        }

        protected Point3d PickPart(uint x, uint y) {
            Point3d w = PickWorld(x, y, out _);
            return w == null ? null : Part.PartToWorldTransformation.Inverse() * w;
        }

        /// <summary>Index of the point nearest to p within the pick radius, else -1.</summary>
        protected int Nearest(IList<Point3d> pts, Point3d p) {
            if (p == null) return -1;
            int best = -1; double bestDist = Math.Max(Size, 1e-6) * 4;
            for (int i = 0; i < pts.Count; i++) { double d = pts[i].DistanceTo(p); if (d <= bestDist) { best = i; bestDist = d; } }
            return best;
        }
    }

    /// <summary>Draws a part in special modes (facet visibility, prep lines) and previews rotations.</summary>
    public class PartDrawControl : SceneDrawControl {
        private readonly List<PrepLine> mPrepLines = new List<PrepLine>();
        public PartDrawControl(NestedPart part, Scene scene) : base(part, scene) { ObjectToWorldTrafo = part?.PartToWorldTransformation ?? new Matrix3d(); }
        public Matrix3d ObjectToWorldTrafo { get; set; }
        public bool FacetVisibility { get; private set; }
        public bool ColoredFacetVisibility { get; private set; }
        /// <summary>Direction the facet visibility was last computed for, in part coordinates.</summary>
        public Vector3d VisibilityDirection { get; private set; }
        public IReadOnlyList<PrepLine> PrepLines => mPrepLines;
        public void AddDrawModePrepLines(PrepLine prep) { if (prep != null) mPrepLines.Add(prep); }
        public void SetDrawModeFacetVisibility() { FacetVisibility = true; }
        public void RemoveDrawModeFacetVisibility() { FacetVisibility = false; }
        public void AddDrawModeColoredFacetVisibility() { ColoredFacetVisibility = true; }
        public void RemoveDrawModeColoredFacetVisibility() { ColoredFacetVisibility = false; }
        /// <summary>Computes which facets are seen along the view direction (both ways when includeOpposite).</summary>
        public void CalculateFacetVisibility(bool includeOpposite) {
            VisibilityDirection = ObjectToWorldTrafo.Inverse() * (Scene?.ViewDirection ?? new Vector3d(0, 0, -1)) * -1;
        }
        /// <summary>Rotates the preview by angle (degrees) about axis through the part's centre.</summary>
        public void RotatePart(Vector3d axis, double angle) {
            BoundingBox3d b = Part.BoundingBox;
            Point3d c = b.IsEmpty ? new Point3d() : new Point3d((b.Minimum.X + b.Maximum.X) / 2, (b.Minimum.Y + b.Maximum.Y) / 2, (b.Minimum.Z + b.Maximum.Z) / 2);
            ObjectToWorldTrafo = Matrix3d.Rotation(angle * Math.PI / 180, axis, c) * ObjectToWorldTrafo;
            UpdateDrawing();
        }
        public void UpdateDrawing() { Scene?.raise_SceneInvalid(); }

        /// <summary>Sets the insertion direction of the drawn prep lines to the current view direction (part coordinates).</summary>
        public void SetPrepLineInsertionDirectionFromView() {
            Vector3d dir = ObjectToWorldTrafo.Inverse() * (Scene?.ViewDirection ?? new Vector3d(0, 0, -1)) * -1;
            foreach (PrepLine p in mPrepLines) p.InsertionDirection = dir.Normalize();
        }

        /// <summary>Sets the insertion direction of the drawn prep lines to the one with the least undercut area.</summary>
        public void SetPrepLineInsertionDirectionByUCMA() {
            Vector3d dir = Undercuts.MinimumUndercutDirection(Part.Part, Part.Part.OcclusalInsertionDirection);
            foreach (PrepLine p in mPrepLines) p.InsertionDirection = dir;
        }
    }

    /// <summary>Draws a new prep line point by point on a part.</summary>
    public class PrepDrawControl : SceneDrawControl {
        private readonly List<Point3d> mPoints = new List<Point3d>();
        public PrepDrawControl(NestedPart part, Scene scene) : base(part, scene) { }
        public Matrix3d AddViewTrafo { get; set; }
        public bool Closed { get; private set; }
        public bool SplineMode { get; private set; }
        public Point3d HoverPoint { get; private set; }
        public IReadOnlyList<Point3d> Points => mPoints;
        public void Hover(uint x, uint y, uint flags) { HoverPoint = PickPart(x, y); }

        /// <summary>Adds the picked point when final (else it only previews it); a final point on the first one closes
        /// the line. Returns whether the line is still open.</summary>
        public bool AddPoint(uint x, uint y, uint flags, bool final) {
            Point3d p = PickPart(x, y);
            HoverPoint = p;
            if (final && p != null && !Closed) {
                if (mPoints.Count > 2 && Nearest(mPoints, p) == 0) Closed = true; else mPoints.Add(p);
            }
            return !Closed;
        }
        public bool RemoveLastPoint() {
            if (mPoints.Count == 0) return false;
            mPoints.RemoveAt(mPoints.Count - 1); Closed = false;
            return true;
        }
        /// <summary>Suspends (or resumes) snapping the points to the part's edges; the stand-in snaps to none.</summary>
        public bool EdgeDetectionInterrupted { get; private set; }
        public void Interrupt(bool interrupt) { EdgeDetectionInterrupted = interrupt; }
        /// <summary>Switches between polyline and spline drawing.</summary>
        public bool Switch() { SplineMode = !SplineMode; return true; }
        public PrepLine CreatePrepLine(PrepLineType type, bool autoGenerated) {
            if (mPoints.Count < 3) return null;
            var pts = new List<Point3d>(mPoints);
            if (Closed) pts.Add(new Point3d(pts[0]));
            mPoints.Clear(); Closed = false;
            return Part.Part.AddPrepLine(new PrepLine(new Polyline3d(pts), type) { IsAutoGenerated = autoGenerated, InsertionDirection = Part.Part.OcclusalInsertionDirection });
        }
    }

    /// <summary>Edits the points of a list: pick, move, erase.</summary>
    public class PointsEditControl : SceneDrawControl {
        private int mActive = -1;
        public PointsEditControl(NestedPart part, Scene scene) : base(part, scene) { }
        protected virtual IList<Point3d> EditPoints => new List<Point3d>();
        protected virtual bool AddOnEmpty => false;
        protected virtual void Changed() { }
        protected virtual void Added(Point3d p) { }
        /// <summary>The picked point in the coordinates of the edited points (part coordinates).</summary>
        protected virtual Point3d PickEdit(uint x, uint y) => PickPart(x, y);
        public int HoverIndex { get; private set; } = -1;
        public void Hover(uint x, uint y, uint flags) { HoverIndex = Nearest(EditPoints, PickEdit(x, y)); }
        /// <summary>Grabs the point under the cursor (or adds one where allowed); false when there is none.</summary>
        public bool StartModify(uint x, uint y, uint flags) {
            Point3d p = PickEdit(x, y);
            mActive = Nearest(EditPoints, p);
            if (mActive < 0 && AddOnEmpty && p != null) { EditPoints.Add(p); mActive = EditPoints.Count - 1; Added(p); Changed(); }
            return mActive >= 0;
        }
        public void Modify(uint x, uint y) {
            Point3d p = PickEdit(x, y);
            if (mActive >= 0 && mActive < EditPoints.Count && p != null) { EditPoints[mActive] = p; Changed(); }
        }
        public void EndModify(uint x, uint y) { Modify(x, y); mActive = -1; }
        public bool ErasePoint(uint x, uint y, uint flags) {
            int i = Nearest(EditPoints, PickEdit(x, y));
            if (i < 0) return false;
            EditPoints.RemoveAt(i); Changed();
            return true;
        }
    }

    /// <summary>Edits the points of an existing prep line.</summary>
    public class PreplineEditControl : PointsEditControl {
        public PreplineEditControl(NestedPart part, PrepLine prepLine, Scene scene) : base(part, scene) { PrepLine = prepLine; }
        public PrepLine PrepLine { get; }
        protected override IList<Point3d> EditPoints => PrepLine?.Curve.Points ?? base.EditPoints;
        protected override void Changed() { PrepLine?.RaiseFieldChanged("Curve"); }
    }

    /// <summary>Draws and edits the outline of a working surface on a part (world coordinates).</summary>
    public class WorkingSurfaceEditControl : PointsEditControl {
        public WorkingSurfaceEditControl(WorkingSurface surface, Scene scene, NestedPart part) : base(part, scene) { Surface = surface; }
        public WorkingSurface Surface { get; }
        public bool OpenCurve { get; set; }
        public SurfaceInitMode SurfaceEditInitMode { get; set; }
        protected override IList<Point3d> EditPoints => Surface?.Spline ?? base.EditPoints;
        protected override bool AddOnEmpty => true;
        protected override Point3d PickEdit(uint x, uint y) => PickWorld(x, y, out _);
        /// <summary>The first point fixes the surface plane, facing the viewer.</summary>
        protected override void Added(Point3d p) {
            if (Surface == null || Surface.PlanePoint != null) return;
            Surface.PlanePoint = p;
            Surface.PlaneNormal = (Scene?.ViewDirection ?? new Vector3d(0, 0, -1)) * -1;
        }
    }

    /// <summary>Collects picked points (with view directions) on a part.</summary>
    public class PointPickControl : SceneDrawControl {
        protected readonly List<Point3d> mPoints = new List<Point3d>();
        protected readonly List<Vector3d> mNormals = new List<Vector3d>();
        public PointPickControl(NestedPart part, Scene scene) : base(part, scene) { }
        public int NrOfPoints() => mPoints.Count;
        public virtual bool AddPoint(uint x, uint y, uint positioning) {
            Point3d p = PickWorld(x, y, out Vector3d dir);
            if (p == null) return false;
            mPoints.Add(p); mNormals.Add((dir * -1).Normalize());
            return true;
        }
        public bool RemoveLastPoint() {
            if (mPoints.Count == 0) return false;
            mPoints.RemoveAt(mPoints.Count - 1); mNormals.RemoveAt(mNormals.Count - 1);
            return true;
        }
        public void ReInit() { mPoints.Clear(); mNormals.Clear(); }
    }

    /// <summary>Picks the three surface points a screw channel is found from.</summary>
    public class ScrewChannelDrawControl : PointPickControl {
        public enum ScrewChannelDrawControlPositioningType : uint { FaceLocal = 0, Vertex = 1, Free = 2 }
        public ScrewChannelDrawControl(NestedPart part, Scene scene) : base(part, scene) { }
        public Point3d PointWorld(int i) => i >= 0 && i < mPoints.Count ? mPoints[i] : null;
        public Vector3d NormalWorld(int i) => i >= 0 && i < mNormals.Count ? mNormals[i] : null;
        /// <summary>Surface patch of the i-th point: its index (one patch per pick).</summary>
        public int PatchWorld(int i) => i;
    }

    /// <summary>Picks the marker point of an implant interface corner.</summary>
    public class ImplantInterfaceCornerDrawControl : PointPickControl {
        public enum ImplantInterfaceCornerDrawControlPositioningType : uint { FaceLocal = 0, Vertex = 1, Free = 2 }
        public ImplantInterfaceCornerDrawControl(NestedPart part, Scene scene) : base(part, scene) { }
        public bool MarkerDefined => mPoints.Count > 0;
        /// <summary>The marker in part coordinates.</summary>
        public Point3d PointPart => MarkerDefined ? Part.PartToWorldTransformation.Inverse() * mPoints[mPoints.Count - 1] : null;
        public override bool AddPoint(uint x, uint y, uint positioning) { ReInit(); return base.AddPoint(x, y, positioning); }
    }

    /// <summary>Picks the plane point and height point of a mill boundary (part coordinates).</summary>
    public class MillBoundaryDrawControl : PointPickControl {
        public MillBoundaryDrawControl(NestedPart part, Scene scene) : base(part, scene) { }
        public Point3d PointPlane => mPoints.Count > 0 ? Part.PartToWorldTransformation.Inverse() * mPoints[0] : null;
        public Point3d PointHeight => mPoints.Count > 1 ? Part.PartToWorldTransformation.Inverse() * mPoints[1] : null;
    }

    public enum BlankModelChooseMode { Color, Empty, DisplayBlankModels }

    /// <summary>Lets the user pick a blank model (fixture slot) in the scene by hovering over its parts, its blank or its empty slot, as Mode allows.</summary>
    public class BlankModelSelectControl : IDisposable {
        private readonly DomainModel mModel;
        private readonly Scene mScene;
        public BlankModelSelectControl(DomainModel model, Scene scene, BlankModelChooseMode mode, List<Part> parts, uint nrOfParts) {
            mModel = model; mScene = scene; Mode = mode; Parts = parts ?? new List<Part>(); NrOfParts = nrOfParts;
        }
        public BlankModelChooseMode Mode { get; }
        public List<Part> Parts { get; }
        public uint NrOfParts { get; }
        public bool IsAttached { get; private set; }
        /// <summary>Fixture slot of the blank model under the cursor; -1 for none.</summary>
        public int HotModelIdx { get; private set; } = -1;
        /// <summary>The cursor in world coordinates.</summary>
        public Point3d CursorPos { get; private set; }
        public void AttachToScene() { IsAttached = true; }
        /// <summary>Leaves the scene; the last hot slot stays readable.</summary>
        public void DetachFromScene() { IsAttached = false; }

        public void Hover(uint x, uint y, uint range) {
            HotModelIdx = -1;
            if (mScene == null) return;
            mScene.GetViewRayAt(x, y, out Point3d near, out Vector3d dir);
            CursorPos = near;
            object hit = mScene.PickSelect(x, y, 0);
            BlankModel bm = (hit as NestedPart)?.Model ?? hit as BlankModel;
            if (bm != null && (mModel == null || mModel == bm || bm.DomainParent == mModel) && Fits(bm)) { HotModelIdx = bm.FixtureSlotIdx; return; }
            // else the slot (its blank, or the empty slot) under the cursor
            for (long i = 0; mModel != null && i < mModel.CountBlankmodels(); i++) {
                bm = mModel.GetBlankmodelAt(i);
                if (bm != null && Fits(bm) && DentalGeometry.RayBox(near, dir, SlotBox(bm)) != null) { HotModelIdx = bm.FixtureSlotIdx; return; }
            }
        }

        /// <summary>Empty: a slot without a blank; Color: one with a blank; DisplayBlankModels: any.</summary>
        private bool Fits(BlankModel bm) =>
            Mode == BlankModelChooseMode.DisplayBlankModels || (bm.GetBlank() == null) == (Mode == BlankModelChooseMode.Empty);

        /// <summary>Space between the fixture's slots, mm.</summary>
        private const double SlotPitch = 110;

        /// <summary>Where a slot is in the view: the fixture's slots lie side by side along x, SlotPitch apart, slot 0 on the origin;
        /// the blank's size (diameter, height), that of a 98 x 20 mm disc for an empty slot.</summary>
        private static BoundingBox3d SlotBox(BlankModel bm) {
            BlankType t = bm.GetBlank()?.Type;
            double r = (t?.Geom?.Diameter > 0 ? t.Geom.Diameter : 98) / 2, h = (t?.Height > 0 ? t.Height : 20) / 2, cx = bm.FixtureSlotIdx * SlotPitch;
            var box = new BoundingBox3d();
            box.Add(new Point3d(cx - r, -r, -h));
            box.Add(new Point3d(cx + r, r, h));
            return box;
        }

        public void Dispose() { DetachFromScene(); }
    }
}
