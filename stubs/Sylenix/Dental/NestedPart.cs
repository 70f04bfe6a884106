// Stand-in for the CAM kernel's nested part (Sylenix.Dental): a part placed in a blank, with its locks, status and elements.
using System;
using System.Collections.Generic;
using System.Linq;
using Sylenix.Geo;

namespace Sylenix.Dental {
    /// <summary>Status of a part; ProcessStatus_NotDone: the kernel has not finished processing the part's loaded
    /// mesh yet (the stand-in finishes it while loading).</summary>
    public enum ProcessStatus {
        NOT_SET = 0, NOTKNOWN = 0, SET = 1, PROBLEM = 2,
        DENTAL_PROCESS_STATUS_COLLISION_DETECTED = 3, UserLocked = 4, ProcessStatus_NotDone = 5
    }

    /// <summary>A part placed in a blank model.</summary>
    public class NestedPart : DomainObject {
        private Matrix3d mTrafo = new Matrix3d();
        private bool mUserLocked, mSystemLocked, mToolPathsExist;
        private ProcessStatus mStatus;
        private MillStrategy mMillStrategy = new MillStrategy();
        private readonly List<Connector> mConnectors = new List<Connector>();
        private readonly List<SinterPin> mSinterPins = new List<SinterPin>();
        private readonly List<PartTag> mTags = new List<PartTag>();

        public NestedPart(Part part) {
            Part = part;
            if (part.Owner == null) part.Owner = this;
            part.FieldChanged += (s, n) => RaiseFieldChanged(n);
            part.ObjectAdded += (s, o) => RaiseObjectAdded(o);
            part.ObjectRemoved += (s, o) => RaiseObjectRemoved(o);
        }

        public Part Part { get; }
        public BlankModel Model => DomainParent as BlankModel;
        public Blank Blank => Model?.GetBlank();
        public ObjectMessages Messages => Part.Messages;

        /// <summary>Placement of the nested part in the world; the part's connectors, sinter pins and tags move with it.</summary>
        public Matrix3d NestedPartToWorldTransformation {
            get => mTrafo;
            set {
                Matrix3d m = (value ?? new Matrix3d()) * mTrafo.Inverse();
                foreach (PartElement e in GetConnectors().Concat<PartElement>(GetSinterPins()).Concat(GetPartTags())) { e.Position = m * e.Position; e.Direction = m * e.Direction; }
                Set(mTrafo, value ?? new Matrix3d(), v => mTrafo = v, "Transformation");
            }
        }
        /// <summary>Part coordinates to world: the placement after the part's base transformation.</summary>
        public Matrix3d PartToWorldTransformation => mTrafo * Part.BaseTransformation;
        public BoundingBox3d BoundingBox => DentalGeometry.Transform(Part.LocalBox, PartToWorldTransformation);
        /// <summary>Height of the part in the blank (world z extent).</summary>
        public double RequiredHeight { get { BoundingBox3d b = BoundingBox; return b.IsEmpty ? 0 : b.Maximum.Z - b.Minimum.Z; } }

        public bool UpdateDependents { get; set; } = true;
        public bool RotationUserLock { get; set; }
        public bool XYPositionUserLock { get; set; }
        public bool ZPositionUserLock { get; set; }
        public bool ShowInBrowser { get; set; } = true;
        public string ToolPathFolder { get; set; }
        public bool ConnectorsNeeded => Blank?.Type?.Geom?.IsSingleElementBlank != true && GetConnectors().Length == 0;
        public MillStrategy MillStrategy { get => mMillStrategy; set => Set(mMillStrategy, value, v => mMillStrategy = v, "MillStrategy"); }

        public ProcessStatus ProcessStatus {
            get => mUserLocked ? ProcessStatus.UserLocked : mStatus;
            set => Set(mStatus, value, v => mStatus = v, "processstatus");
        }

        public bool GetUserLocked() => mUserLocked;
        public void SetUserLocked(bool locked) { Set(mUserLocked, locked, v => mUserLocked = v, "UserLocked"); }
        public bool GetSystemLocked() => mSystemLocked;
        public void SetSystemLocked(bool locked) { Set(mSystemLocked, locked, v => mSystemLocked = v, "SystemLocked"); }
        public bool GetForCalculationLocked() => mToolPathsExist || mSystemLocked;
        public bool GetToolPathsExist() => mToolPathsExist;
        public void SetToolPathsExist(bool exist) { Set(mToolPathsExist, exist, v => mToolPathsExist = v, "ToolPathsExist"); }
        public bool IsPersistent() => Model != null && !Model.SceneLight;
        /// <summary>Tilted when the part's z axis leaves the world z axis.</summary>
        public bool IsTilted() => (PartToWorldTransformation * new Vector3d(0, 0, 1)).Normalize().Z < 1 - 1e-9;

        private bool Free => !mUserLocked && !mSystemLocked && !IsDeleted();
        public bool MoveAllowed => Free && !(XYPositionUserLock && ZPositionUserLock);
        public bool PlacementAllowed => Free && !mToolPathsExist;
        public bool CanEdit() => Model?.CanEdit(this) ?? !IsDeleted();
        /// <summary>The sinter frame of the part's blank.</summary>
        public SinterFrame Sinterframe => Model?.SinterFrame;
        public bool DeleteAllowed => Free;
        public bool CalculationAllowed => !mSystemLocked && !IsDeleted() && Blank != null;
        public bool SetConnectorsAllowed => Free && !mToolPathsExist;
        public bool SetFeaturesAllowed => Free && !mToolPathsExist;
        public bool SetMainDirAllowed => Free && !mToolPathsExist && !RotationUserLock;
        public bool SetTemplateAllowed => Free && !mToolPathsExist;

        internal void CopyStateFrom(NestedPart np) {
            mTrafo = new Matrix3d(np.mTrafo); mUserLocked = np.mUserLocked; mMillStrategy = np.mMillStrategy; mStatus = np.mStatus;
            RotationUserLock = np.RotationUserLock; XYPositionUserLock = np.XYPositionUserLock; ZPositionUserLock = np.ZPositionUserLock;
        }

        // ---- building elements ----

        public Connector[] GetConnectors() => mConnectors.Where(c => !c.IsDeleted()).ToArray();
        public Connector AddConnector(Connector c) => AddChild(mConnectors, c);
        public void RemoveConnector(Connector c) { c?.SetDeleted(); }
        public SinterPin AddSinterPin(SinterPin p) => AddChild(mSinterPins, p);
        public void RemoveSinterPin(SinterPin p) { p?.SetDeleted(); }
        public SinterPin[] GetSinterPins() => mSinterPins.Where(p => !p.IsDeleted()).ToArray();
        public PartTag AddPartTag(PartTag t) => AddChild(mTags, t);
        public PartTag[] GetPartTags() => mTags.Where(t => !t.IsDeleted()).ToArray();

        // ---- geometry on the part (world coordinates) ----

        /// <summary>Where the ray first meets the part's extent; null when it misses.</summary>
        public Point3d CalculateMinimumIntersectionPoint(Point3d eye, Vector3d dir) => DentalGeometry.RayBox(eye, dir, BoundingBox);

        /// <summary>The point of the part nearest along normal from p.</summary>
        public Point3d FindMinimumVertexPoint(Point3d p, Vector3d normal) => CalculateMinimumIntersectionPoint(p - normal * 1000, normal) ?? p;

        /// <summary>A prep line around the part at the level of p, tilted by angle (degrees) from the insertion direction.</summary>
        public PrepLine FindPrepLineNear(Point3d p, double angle, PrepLineType type) {
            if (p == null) return null;
            Matrix3d toPart = PartToWorldTransformation.Inverse();
            Point3d lp = toPart * p;
            BoundingBox3d b = Part.LocalBox;
            var center = new Point3d((b.Minimum.X + b.Maximum.X) / 2, (b.Minimum.Y + b.Maximum.Y) / 2, lp.Z);
            double r = Math.Max(new Vector3d(lp.X - center.X, lp.Y - center.Y, 0).Length, 1e-3);
            Vector3d axis = Part.OcclusalInsertionDirection ?? new Vector3d(0, 0, 1);
            var line = new PrepLine(new Polyline3d(DentalGeometry.Circle(center, axis, r, 64)), type) {
                InsertionDirection = Matrix3d.Rotation(angle * Math.PI / 180, new Vector3d(1, 0, 0), center) * axis
            };
            return Part.AddPrepLine(line);
        }

        /// <summary>A prep line from a polyline in part coordinates seen along direction v.</summary>
        public PrepLine CreateProjectedPrepLine(Vector3d v, Polyline3d p, PrepLineType type, bool nestingArea, bool autoGenerated) {
            if (p == null || p.Points.Count < 2) return null;
            return Part.AddPrepLine(new PrepLine(p, type) { InsertionDirection = v, IsNestingArea = nestingArea, IsAutoGenerated = autoGenerated });
        }

        public FeatureCurve CreateFeatureCurve(Vector3d v, Polyline3d p, FeatureCurveType type) =>
            p == null ? null : Part.AddFeatureCurve(new FeatureCurve(p, v, type));
        public FeatureCurve CreateProjectedFeatureCurve(Vector3d v, Polyline3d p, FeatureCurveType type) => CreateFeatureCurve(v, p, type);

        /// <summary>A pontic position at the world point p.</summary>
        public PonticPos CreatePonticPos(Point3d p) =>
            p == null ? null : Part.AddPonticPos(new PonticPos { Position = PartToWorldTransformation.Inverse() * p });

        /// <summary>The cylinder through the three picked surface points (world): centre of their circle, axis normal to it.</summary>
        public ScrewChannel FindScrewChannelNear(ScrewChannelType type, Point3d p0, Point3d p1, Point3d p2, Vector3d n0, Vector3d n1, Vector3d n2,
            int patch0, int patch1, int patch2, bool useEllipse, bool withoutCavityCylinder, bool findPlateau, double angleTolerance, double minCylinderLength) {
            if (p0 == null || p1 == null || p2 == null) return null;
            Vector3d a = p1 - p0, b = p2 - p0, n = a.Cross(b);
            if (n.Length < 1e-9) return null;
            // circumcentre of the triangle p0 p1 p2
            Vector3d c = (b * a.Dot(a) - a * b.Dot(b)).Cross(n) / (2 * n.Dot(n));
            Point3d center = p0 + c;
            Vector3d axis = n.Normalize();
            Vector3d avgNormal = (n0 ?? axis) + (n1 ?? axis) + (n2 ?? axis);
            if (avgNormal.Dot(axis) < 0) axis = axis * -1;
            Matrix3d toPart = PartToWorldTransformation.Inverse();
            var sc = new ScrewChannel(type, toPart * center, (toPart * axis).Normalize(), c.Length) { IsAngledScrewChannelWithoutCavityCylinder = withoutCavityCylinder };
            return Part.AddScrewChannel(sc);
        }
    }
}
