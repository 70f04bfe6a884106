// Stand-in for the CAM kernel's model scenes (Sylenix.Dental): the parts of a model and their building elements as scene objects, their presentations, the selection.
using System.Collections.Generic;
using System.Linq;
using Sylenix.Geo;
using Sylenix.Graphics;

namespace Sylenix.Dental {
    /// <summary>The selected objects; raises Changed when they change.</summary>
    public class ObjectSelection : System.IDisposable {
        private readonly List<object> mObjects = new List<object>();
        private bool mEnableSelectionChangedEvent = true, mChangedSilently;
        public event ChangedHandler Changed;
        /// <summary>While true, Add, Remove and Clear do nothing.</summary>
        public bool DisableChanges { get; set; }
        /// <summary>While false, changes raise no Changed; enabling it raises the one held back.</summary>
        public bool EnableSelectionChangedEvent {
            get => mEnableSelectionChangedEvent;
            set {
                mEnableSelectionChangedEvent = value;
                if (value && mChangedSilently) RaiseChanged();
            }
        }
        public int Size => mObjects.Count;
        public object[] GetObjects() => mObjects.ToArray();
        public bool IsSelected(object obj) => mObjects.Contains(obj);

        public void Add(object obj) {
            if (DisableChanges || obj == null || mObjects.Contains(obj)) return;
            mObjects.Add(obj); RaiseChanged();
        }
        public void Remove(object obj) { if (!DisableChanges && mObjects.Remove(obj)) RaiseChanged(); }
        public void Clear() {
            if (DisableChanges || mObjects.Count == 0) return;
            mObjects.Clear(); RaiseChanged();
        }
        private void RaiseChanged() {
            mChangedSilently = !mEnableSelectionChangedEvent;
            if (mEnableSelectionChangedEvent) Changed?.Invoke(this);
        }
        public void Dispose() { Changed = null; }
    }

    /// <summary>The info shown for a part in the scene.</summary>
    public class PartInfoEntity {
        public PartInfoEntity(NestedPart part) { NestedPart = part; }
        public NestedPart NestedPart { get; }
        public bool IsFocused { get; set; }
        public bool WizardCompleted { get; set; }
    }

    /// <summary>How an object is shown: where it lies in the world.</summary>
    public class Presentation {
        public Presentation(object obj, NestedPart part) { Object = obj; Part = part; }
        public object Object { get; }
        protected NestedPart Part { get; }
        public Matrix3d ObjectToWorldTransformation => Part?.PartToWorldTransformation ?? new Matrix3d();
        public Matrix3d WorldToObjectTransformation => ObjectToWorldTransformation.Inverse();
        public BoundingBox3d BoundingBox => Part?.BoundingBox ?? new BoundingBox3d();
    }

    /// <summary>Presentation of a nested part.</summary>
    public class NestedPartPresentation : Presentation {
        public NestedPartPresentation(NestedPart part) : base(part, part) { InfoEntity = new PartInfoEntity(part); }
        public PartInfoEntity InfoEntity { get; }
        /// <summary>Whether the scene draws the part's undercuts.</summary>
        public bool DrawModeUndercuts { get; set; }
    }

    /// <summary>A scene showing a domain model.</summary>
    public class ModelScene : Scene {
        private readonly Dictionary<object, Presentation> mPresentations = new Dictionary<object, Presentation>();
        public ModelScene(DomainModel model, ObjectSelection selection) { Model = model; Selection = selection; }
        private bool mFixtureVisible = true;
        public DomainModel Model { get; }
        public ObjectSelection Selection { get; }
        /// <summary>Whether the model's fixture is shown.</summary>
        public bool FixtureVisible { get => mFixtureVisible; set { mFixtureVisible = value; raise_SceneInvalid(); } }

        /// <summary>The presentation of a part or of a part's feature or element; null for other objects.</summary>
        public Presentation GetPresentation(object obj) {
            if (obj == null) return null;
            if (mPresentations.TryGetValue(obj, out Presentation p)) return p;
            NestedPart np = obj as NestedPart ?? (obj as PartElement)?.NestedPart ?? (obj is DomainObject d ? Model?.FindPartOf(d) : null)
                ?? (obj as PartInfoEntity)?.NestedPart;
            if (np == null) return null;
            p = obj == np ? new NestedPartPresentation(np) : new Presentation(obj, np);
            mPresentations[obj] = p;
            return p;
        }

        /// <summary>The parts with their lines, connectors, sinter pins and tags, and the sinter frames around the blanks' parts.</summary>
        protected override IEnumerable<KeyValuePair<object, BoundingBox3d>> GetObjects(uint mode) {
            NestedPart[] parts = Model?.GetParts() ?? new NestedPart[0];
            foreach (NestedPart np in parts) {
                yield return new KeyValuePair<object, BoundingBox3d>(np, np.BoundingBox);
                foreach (var line in Lines(np, mode))
                    yield return line;
                foreach (Connector c in np.GetConnectors())
                    yield return new KeyValuePair<object, BoundingBox3d>(c, Box(c.Position, c.EndPos, System.Math.Max(c.Diameter, c.Width)));
                foreach (SinterPin p in np.GetSinterPins())
                    yield return new KeyValuePair<object, BoundingBox3d>(p, Box(p.Position, p.Position + p.Direction.Normalize() * p.MaxLength, p.Diameter));
                foreach (PartTag t in np.GetPartTags())
                    yield return new KeyValuePair<object, BoundingBox3d>(t, Box(t.Position, t.Position, t.TextHeight));
            }
            foreach (SinterFrame f in parts.Select(np => np.Sinterframe).Where(f => f != null && !f.IsDeleted()).Distinct()) {
                var box = new BoundingBox3d();
                foreach (NestedPart np in f.BlankModel.GetParts())
                    if (!np.BoundingBox.IsEmpty) { box.Add(np.BoundingBox.Minimum + (f.Position - new Point3d())); box.Add(np.BoundingBox.Maximum + (f.Position - new Point3d())); }
                if (!box.IsEmpty)
                    yield return new KeyValuePair<object, BoundingBox3d>(f, Box(box.Minimum, box.Maximum, 2 * (f.WallThickness + f.BaseExtendedWidth)));
            }
        }

        /// <summary>The box around the segment a-b grown by half of size (at least 0.5) on every side.</summary>
        private static BoundingBox3d Box(Point3d a, Point3d b, double size) {
            double r = System.Math.Max(size / 2, 0.5);
            var box = new BoundingBox3d();
            box.Add(new Point3d(System.Math.Min(a.X, b.X) - r, System.Math.Min(a.Y, b.Y) - r, System.Math.Min(a.Z, b.Z) - r));
            box.Add(new Point3d(System.Math.Max(a.X, b.X) + r, System.Math.Max(a.Y, b.Y) + r, System.Math.Max(a.Z, b.Z) + r));
            return box;
        }

        /// <summary>Elements and lines on a part are picked before the part, parts before a sinter frame around them.</summary>
        protected override int PickOrder(object obj) => obj is PartElement || obj is PartFeature ? 0 : obj is NestedPart ? 1 : 2;

        /// <summary>The lines on a part (prep lines, feature curves): a box around each segment, the pick radius (0.5 mm)
        /// wide; none when a pick looks for facets.</summary>
        private static IEnumerable<KeyValuePair<object, BoundingBox3d>> Lines(NestedPart np, uint mode) {
            if (mode == (uint)Target.FACET) yield break;
            var lines = np.Part.GetPrepLines().Select(l => new KeyValuePair<object, Polyline3d>(l, l.Curve))
                .Concat(np.Part.GetFeatureCurves().Select(f => new KeyValuePair<object, Polyline3d>(f, f.Curve)));
            var r = new Vector3d(0.5, 0.5, 0.5);
            foreach (var line in lines)
                for (int i = 0; i + 1 < line.Value.Points.Count; i++) {
                    Point3d a = np.PartToWorldTransformation * line.Value.Points[i], b = np.PartToWorldTransformation * line.Value.Points[i + 1];
                    var box = new BoundingBox3d();
                    foreach (Point3d p in new[] { a - r, a + r, b - r, b + r }) box.Add(p);
                    yield return new KeyValuePair<object, BoundingBox3d>(line.Key, box);
                }
        }

        protected override IEnumerable<object> GetSelectedObjects() => Selection?.GetObjects() ?? new object[0];
    }

    /// <summary>The 3D scene of a model view.</summary>
    public class ModelScene3d : ModelScene {
        public ModelScene3d(DomainModel model, ObjectSelection selection) : base(model, selection) { }
    }
}
