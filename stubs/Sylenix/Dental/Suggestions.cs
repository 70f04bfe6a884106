// Stand-in for the CAM kernel's placement helpers (Sylenix.Dental): tilt and position suggestions, comparisons, autosave, server link.
using System;
using System.Collections.Generic;
using System.Linq;
using Sylenix.Geo;

namespace Sylenix.Dental {
    /// <summary>Suggests the tilt of a part with the least height (rotations about x and y up to 30 degrees).</summary>
    public class SuggestPartTilt : IDisposable {
        private Part mPart;
        private double mScaleZ = 1;
        public BlankType BlankType { get; private set; }
        public Fixture Fixture { get; private set; }
        public Machinetool Machinetool { get; private set; }
        public void SetSelectedBlankType(BlankType type) { BlankType = type; }
        public void SetSelectedFixture(Fixture fixture) { Fixture = fixture; }
        public void SetSelectedMachinetool(Machinetool machine) { Machinetool = machine; }
        public void SetSelectedPart(Part part) { mPart = part; }
        public void SetSelectedScaleInfo(double scaleX, double scaleY, double scaleZ) { mScaleZ = scaleZ; }

        /// <summary>The tilt giving the lowest (scaled) height; height is set to that height.</summary>
        public Matrix3d GetSuggestedTiltTrafo(ref double height) {
            var best = new Matrix3d();
            if (mPart == null) return best;
            List<Point3d> pts = mPart.Facets.SelectMany(f => f).ToList();
            if (pts.Count == 0) pts = Corners(mPart.LocalBox);
            double bestHeight = double.MaxValue;
            for (int ax = -6; ax <= 6; ax++)
                for (int ay = -6; ay <= 6; ay++) {
                    Matrix3d r = Matrix3d.Rotation(ax * 5 * Math.PI / 180, new Vector3d(1, 0, 0), new Point3d())
                        * Matrix3d.Rotation(ay * 5 * Math.PI / 180, new Vector3d(0, 1, 0), new Point3d());
                    var z = pts.Select(p => (r * p).Z).ToList();
                    double h = (z.Max() - z.Min()) * mScaleZ;
                    if (h < bestHeight - 1e-9) { bestHeight = h; best = r; }
                }
            height = bestHeight;
            return best;
        }

        internal static List<Point3d> Corners(BoundingBox3d b) => new[] { b.Minimum.X, b.Maximum.X }
            .SelectMany(x => new[] { b.Minimum.Y, b.Maximum.Y }.SelectMany(y => new[] { b.Minimum.Z, b.Maximum.Z }.Select(z => new Point3d(x, y, z)))).ToList();

        public void Dispose() { }
    }

    /// <summary>Suggests where a part goes in a blank: the free spot nearest to the blank centre.</summary>
    public class SuggestPartPositions {
        private readonly BlankModel mModel;
        private readonly NestedPart mPart;
        private SuggestPartPositions(BlankModel model, NestedPart part) { mModel = model; mPart = part; }
        public static SuggestPartPositions CreateFromBlankModel(BlankModel model, NestedPart part) => new SuggestPartPositions(model, part);

        /// <summary>Moves the part (centred on the blank's mid-plane) to the nearest spot where it overlaps no other part.</summary>
        public bool ApplyPlacementSuggestion() {
            if (mModel == null || mPart == null) return false;
            BoundingBox3d box = mPart.BoundingBox;
            if (box.IsEmpty) return false;
            var others = mModel.GetParts().Where(p => p != mPart).Select(p => p.BoundingBox).Where(b => !b.IsEmpty).ToList();
            double w = box.Maximum.X - box.Minimum.X, d = box.Maximum.Y - box.Minimum.Y, step = Math.Max(1, Math.Min(w, d) / 2);
            var center = new Point3d((box.Minimum.X + box.Maximum.X) / 2, (box.Minimum.Y + box.Maximum.Y) / 2, (box.Minimum.Z + box.Maximum.Z) / 2);
            for (int ring = 0; ring < 100; ring++)
                for (int i = -ring; i <= ring; i++)
                    for (int j = -ring; j <= ring; j++) {
                        if (Math.Max(Math.Abs(i), Math.Abs(j)) != ring) continue;
                        double x = i * step, y = j * step;
                        if (others.Any(o => x - w / 2 < o.Maximum.X && x + w / 2 > o.Minimum.X && y - d / 2 < o.Maximum.Y && y + d / 2 > o.Minimum.Y)) continue;
                        mPart.NestedPartToWorldTransformation = Matrix3d.Translation(new Point3d(x, y, 0) - center) * mPart.NestedPartToWorldTransformation;
                        return true;
                    }
            return false;
        }
    }

    /// <summary>The placements of a blank's parts at one moment, to see whether they were tilted since.</summary>
    public class BlankModelComparable : IDisposable {
        private readonly Dictionary<Part, Matrix3d> mTrafos = new Dictionary<Part, Matrix3d>();
        public static BlankModelComparable CreateComparableFromBlankModel(BlankModel model, IEnumerable<NestedPart> parts) {
            var c = new BlankModelComparable();
            foreach (NestedPart np in parts ?? model?.GetParts() ?? new NestedPart[0])
                if (np?.Part != null) c.mTrafos[np.Part] = new Matrix3d(np.PartToWorldTransformation);
            return c;
        }

        /// <summary>Whether a part present in both was rotated (its z axis changed) between before and after.</summary>
        public static bool TiltChangeRequired(BlankModelComparable before, BlankModelComparable after) {
            if (before == null || after == null) return false;
            foreach (var kv in before.mTrafos)
                if (after.mTrafos.TryGetValue(kv.Key, out Matrix3d m)
                    && (kv.Value * new Vector3d(0, 0, 1)).Normalize().Dot((m * new Vector3d(0, 0, 1)).Normalize()) < 1 - 1e-9) return true;
            return false;
        }

        public void Dispose() { mTrafos.Clear(); }
    }

    /// <summary>Saves a part's data (name, type, intents) beside its model file, and a nested part's project when it has a file.</summary>
    public class PartSaver : IDisposable {
        private readonly Part mPart;
        private readonly NestedPart mNestedPart;
        public PartSaver(Part part) { mPart = part; }
        public PartSaver(NestedPart part) { mNestedPart = part; mPart = part?.Part; }
        public bool DoAutosave() {
            mPart?.SaveInfo();
            DomainModel root = mNestedPart?.Model;
            while (root?.DomainParent is DomainModel parent) root = parent;
            if (string.IsNullOrEmpty(root?.ProjectFile) || root.SceneLight) return false;
            root.SaveProject(root.ProjectFile);
            return true;
        }
        public void Dispose() { }
    }

    /// <summary>Link to the order server a project came from: reports how its models end.</summary>
    public class HFConnector : IDisposable {
        private readonly HashSet<DomainModel> mEnded = new HashSet<DomainModel>();
        private readonly HashSet<DomainModel> mFailed = new HashSet<DomainModel>();
        public void EndModel(DomainModel model) { if (model != null) mEnded.Add(model); }
        public void ErrorCalculatingModel(DomainModel model) { if (model != null) mFailed.Add(model); }
        public void Dispose() { mEnded.Clear(); mFailed.Clear(); }
    }
}
