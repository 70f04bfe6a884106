/*
 * Generates connectors on dental parts, spreading them evenly around each part's bounding box.
 * SuggestConnectorsParams holds the values, taken from a connector profile or left at their
 * defaults. SuggestConnectors keeps one instance of them and exposes its fields through
 * pass-through properties, so edits made while the command runs apply to the next clicked part,
 * for which Place calls the static Generate. SetAllConnectorsForBlank instead runs Generate at
 * once over every unlocked part of the current blank and can then select those parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sylenix.Dental;
using Sylenix.Geo;
using fmInterfaceBase.Commands;

namespace fmHyperDent.Commands {
    /// <summary>Values of automatically generated connectors.</summary>
    public class SuggestConnectorsParams {
        public SuggestConnectorsParams() {
        }

        /// <summary>Takes the values of a connector profile.</summary>
        public SuggestConnectorsParams(ConnectorProfile profile) {
            // A null profile leaves every value at its default: GroupSize is 2, and everything
            // else is zero or false.
            if (profile == null) return;
            ShapeType = (int)profile.ShapeType;
            Angle = profile.Angle;
            Diameter = profile.Size;
            Width = profile.Width;
            DistToPrep = profile.DistToPrep;
            IgnoreEquator = profile.IgnoreEquator;
            GroupSize = (uint)profile.GroupSize;
            HonourPontics = profile.HonourPontics;
            CutDepthPercentage = (int)profile.CutDepthPercentage;
            CutSafetyDistToPart = profile.CutSafetyDistToPart;
        }

        public int ShapeType { get; set; }
        public double Angle { get; set; }
        public double Diameter { get; set; }
        public double Width { get; set; }
        public double DistToPrep { get; set; }
        public bool IgnoreEquator { get; set; }
        /// <summary>Number of connectors per part.</summary>
        public uint GroupSize { get; set; } = 2;
        public bool HonourPontics { get; set; }
        public int CutDepthPercentage { get; set; }
        public double CutSafetyDistToPart { get; set; }
    }

    /// <summary>Generates connectors for each part clicked while it runs: GroupSize connectors spread evenly around the part's equator,
    /// with the values it has then (the connector panel updates them while it runs).</summary>
    public class SuggestConnectors : PlaceElementCommand {
        /// <summary>
        /// Stored by reference, so the properties below and any later edits the caller makes to the
        /// object it passed in all reach the same values.
        /// </summary>
        protected readonly SuggestConnectorsParams mParams;

        /// <summary>Replaces the connectors of the clicked parts with ones of the default connector profile (toolbar).</summary>
        public SuggestConnectors() : this(false, new SuggestConnectorsParams(new ConnectorProfileSet().GetDefaultConnectorProfile()), null) {
        }

        public SuggestConnectors(bool keepExisting, SuggestConnectorsParams parameters, List<ConnectorGenerationProfile> profiles) : base(false) {
            KeepExisting = keepExisting;
            // After construction, a null parameter set has been replaced by defaults and null
            // profiles by an empty list.
            mParams = parameters ?? new SuggestConnectorsParams();
            ConnectorGenerationProfiles = profiles ?? new List<ConnectorGenerationProfile>();
        }

        /// <summary>Keep connectors the parts already have.</summary>
        public bool KeepExisting { get; }
        public List<ConnectorGenerationProfile> ConnectorGenerationProfiles { get; set; }
        public int ShapeType { get => mParams.ShapeType; set => mParams.ShapeType = value; }
        public double Angle { get => mParams.Angle; set => mParams.Angle = value; }
        public double Diameter { get => mParams.Diameter; set => mParams.Diameter = value; }
        public double Width { get => mParams.Width; set => mParams.Width = value; }
        public double DistToPrep { get => mParams.DistToPrep; set => mParams.DistToPrep = value; }
        public bool IgnoreEquator { get => mParams.IgnoreEquator; set => mParams.IgnoreEquator = value; }
        public uint GroupSize { get => mParams.GroupSize; set => mParams.GroupSize = value; }
        public bool HonourPontics { get => mParams.HonourPontics; set => mParams.HonourPontics = value; }
        public int CutDepthPercentage { get => mParams.CutDepthPercentage; set => mParams.CutDepthPercentage = value; }
        public double CutSafetyDistToPart { get => mParams.CutSafetyDistToPart; set => mParams.CutSafetyDistToPart = value; }

        /// <summary>
        /// The clicked point and outward direction are ignored, because connectors are placed
        /// around the whole part. The method always returns true.
        /// </summary>
        protected override bool Place(NestedPart np, Point3d point, Vector3d outward) {
            Generate(np, mParams, KeepExisting);
            return true;
        }

        /// <summary>
        /// Left empty, so the generated connectors are not moved.
        /// </summary>
        protected override void MovePlaced(Vector3d move) {
        }

        /// <summary>Adds connectors around a part's equator (at mid height unless IgnoreEquator), replacing its old ones unless keepExisting.</summary>
        public static void Generate(NestedPart np, SuggestConnectorsParams p, bool keepExisting) {
            BoundingBox3d bb = np?.BoundingBox;
            // A part with no bounding box or an empty one gets nothing, and its old connectors are
            // kept too.
            if (bb == null || bb.IsEmpty) return;
            // Old connectors are removed before the new ones are added. A null connector list
            // counts as having none.
            if (!keepExisting) foreach (Connector old in np.GetConnectors() ?? new Connector[0]) np.RemoveConnector(old);
            double cx = (bb.Minimum.X + bb.Maximum.X) / 2, cy = (bb.Minimum.Y + bb.Maximum.Y) / 2;
            // With IgnoreEquator the height is a third of the way up the box instead of its
            // middle. For Z from 0 to 9, that gives 3 instead of 4.5.
            double z = p.IgnoreEquator ? bb.Minimum.Z + (bb.Maximum.Z - bb.Minimum.Z) / 3 : (bb.Minimum.Z + bb.Maximum.Z) / 2;
            // The half-extents describe an ellipse inscribed in the box's footprint. Each
            // connector therefore starts on the side of the box it faces.
            double rx = (bb.Maximum.X - bb.Minimum.X) / 2, ry = (bb.Maximum.Y - bb.Minimum.Y) / 2;
            // At least one connector is made even when GroupSize is 0.
            int n = (int)Math.Max(1, p.GroupSize);
            for (int i = 0; i < n; i++) {
                // Angles start at +Y and step by 2π/n. With n = 2 they are 90° and 270°, which
                // puts connectors at (cx, cy + ry) and (cx, cy − ry), pointing along +Y and −Y.
                double a = Math.PI / 2 + 2 * Math.PI * i / n;
                Vector3d dir = new Vector3d(Math.Cos(a), Math.Sin(a), 0);
                // Position and horizontal outward direction come from the ellipse point. The other
                // values come from p, with CutDepthPercentage going to MillingCutPercentage and
                // CutSafetyDistToPart to MillingCutObjectDist.
                np.AddConnector(new Connector(np, new Point3d(cx + rx * dir.X, cy + ry * dir.Y, z), dir) {
                    ShapeType = p.ShapeType, Width = p.Width, Diameter = p.Diameter, Angle = p.Angle, DistToPrep = p.DistToPrep,
                    MillingCutPercentage = p.CutDepthPercentage, MillingCutObjectDist = p.CutSafetyDistToPart
                });
            }
        }
    }

    /// <summary>Generates connectors for all parts of the current blank.</summary>
    public class SetAllConnectorsForBlank : SuggestConnectors {
        /// <summary>With the default connector profile (toolbar).</summary>
        public SetAllConnectorsForBlank() : this(new SuggestConnectorsParams(new ConnectorProfileSet().GetDefaultConnectorProfile()), null) {
        }

        public SetAllConnectorsForBlank(SuggestConnectorsParams parameters, List<ConnectorGenerationProfile> profiles) : base(false, parameters, profiles) {
            mDirectExec = true;
        }

        /// <summary>Runs at once: no clicks to wait for.</summary>
        public override bool PreExecute(CommandContext cc) {
            // Only stores the context, with no clicks to wait for. A null context makes PreExecute
            // return false.
            mCc = cc;
            return cc != null;
        }

        public override bool Execute(CommandContext cc) {
            // Null, system-locked and user-locked parts are left out. When there is no blank, the
            // list is empty.
            List<NestedPart> parts = (cc.GetBlankModelFromContext(true)?.GetParts() ?? new NestedPart[0]).Where(p => p != null && !p.GetSystemLocked() && !p.GetUserLocked()).ToList();
            foreach (NestedPart np in parts) Generate(np, mParams, KeepExisting);
            cc.Controller?.SceneInvalid();
            // When ForceResetPartSelection is set and at least one part was processed, the
            // selection is replaced by exactly the processed parts.
            if (ForceResetPartSelection && cc.Selection != null && parts.Count > 0) {
                cc.Selection.Clear();
                foreach (NestedPart np in parts) cc.Selection.Add(np);
            }
            // The command ends after this single pass over the parts.
            FireCommandEnded();
            return true;
        }
    }
}
