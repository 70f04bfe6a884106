/*
 * Each command turns a click on a part into a new building element and lets the user drag it.
 * StartAt picks the part and turns it away if it is locked. It then takes the point of the view
 * ray nearest to the part's bounding-box centre and a horizontal outward direction from that
 * centre, and hands both to the subclass's Place. While the mouse drags, Apply passes each move to
 * MovePlaced, which shifts the element that Place stored in a field. Because that field stays null
 * until Place succeeds, MovePlaced does nothing before then. PostExecute then makes the clicked
 * part the only selected object.
 */
using System.Linq;
using Sylenix.Dental;
using Sylenix.Geo;
using Sylenix.Graphics;
using fmInterfaceBase.Commands;

namespace fmHyperDent.Commands {
    /// <summary>Base of the commands that place a building element on a part by clicking it; the new element can be dragged at once.</summary>
    public abstract class PlaceElementCommand : ModifyCommand {
        protected PlaceElementCommand(bool endAfterPlacing) {
            EndAfterPlacing = endAfterPlacing;
            mCanSelectionBeChanged = true;
        }

        /// <summary>End the command after one element was placed.</summary>
        public bool EndAfterPlacing { get; }
        /// <summary>Select the clicked part again when the command ends.</summary>
        public bool ForceResetPartSelection { get; set; } = true;
        /// <summary>The part the last element was placed on.</summary>
        protected NestedPart mPart;

        protected override bool Init(CommandContext cc) {
            return cc.Model != null;
        }

        protected override bool StartAt(uint x, uint y) {
            // An empty click or a click on a user- or system-locked part places nothing and starts
            // no drag.
            if (!(PickAt(x, y) is NestedPart np) || np.GetSystemLocked() || np.GetUserLocked()) return false;
            ((Scene)mCc.Scene).GetViewRayAt(x, y, out Point3d near, out Vector3d dir);
            Point3d c = Center(np);
            if (near == null || dir == null || c == null) return false;
            // the point of the view ray nearest to the part's centre
            Vector3d d = dir.Normalize();
            // Projects the centre onto the ray. With near (0,0,10), dir (0,0,-1) and centre
            // (2,0,0): (c-near)·d = 10, so p = (0,0,0), and outward becomes (-2,0,0), normalized
            // to (-1,0,0).
            Point3d p = near + d * (c - near).Dot(d);
            Vector3d outward = new Vector3d(p.X - c.X, p.Y - c.Y, 0);
            // A ray through the centre's vertical axis gives no horizontal offset, so +X is used
            // as the direction.
            if (outward.Length < 1e-9) outward = new Vector3d(1, 0, 0);
            // This is set before Place, so PostExecute reselects the part even when Place returns
            // false.
            mPart = np;
            if (!Place(np, p, outward.Normalize())) return false;
            // With EndAfterPlacing the command ends here and returns false, so no drag follows.
            // Otherwise it returns true and Apply moves the new element.
            if (EndAfterPlacing) FireCommandEnded();
            return !EndAfterPlacing;
        }

        protected override void Apply(uint lastX, uint lastY, uint x, uint y) {
            // The part centre's height, or 0 when the part has no bounding box, is passed as the
            // plane height for the drag vector.
            Vector3d move = MoveOnPlaneZ(lastX, lastY, x, y, Center(mPart)?.Z ?? 0);
            MovePlaced(move);
        }

        public override void PostExecute(CommandContext cc) {
            base.PostExecute(cc);
            // Clear comes first, so the placed part ends up as the only selected object.
            if (ForceResetPartSelection && mPart != null && cc.Selection != null) {
                cc.Selection.Clear();
                cc.Selection.Add(mPart);
            }
        }

        /// <summary>Creates the element at a point (world) with an outward direction; false if it can't.</summary>
        protected abstract bool Place(NestedPart np, Point3d point, Vector3d outward);

        /// <summary>Moves the element placed last.</summary>
        protected abstract void MovePlaced(Vector3d move);

        /// <summary>
        /// Unlike the placement commands' Center, this one returns null for a missing or empty box
        /// rather than the origin, and every caller here checks for that null.
        /// </summary>
        protected static Point3d Center(NestedPart np) {
            BoundingBox3d bb = np?.BoundingBox;
            return bb == null || bb.IsEmpty ? null : new Point3d((bb.Minimum.X + bb.Maximum.X) / 2, (bb.Minimum.Y + bb.Maximum.Y) / 2, (bb.Minimum.Z + bb.Maximum.Z) / 2);
        }
    }

    /// <summary>Places connectors (part to blank) with the given profile values.</summary>
    public class SetConnector : PlaceElementCommand {
        /// <summary>
        /// This is the connector placed last. MovePlaced moves it, and SetScrewchannelConnector
        /// widens it after base.Place.
        /// </summary>
        protected Connector mConnector;

        /// <summary>Places connectors of the default connector profile (toolbar).</summary>
        public SetConnector() : this(false, new ConnectorProfileSet().GetDefaultConnectorProfile()) {
        }

        /// <summary>
        /// A null profile gives zero for every value.
        /// </summary>
        private SetConnector(bool endAfterPlacing, ConnectorProfile p)
            : this(endAfterPlacing, p?.ShapeType ?? 0, p?.Width ?? 0, p?.Size ?? 0, p?.Angle ?? 0, p?.DistToPrep ?? 0, p?.CutDepthPercentage ?? 0, p?.CutSafetyDistToPart ?? 0) {
        }

        public SetConnector(bool endAfterPlacing, int shapeType, double width, double diameter, double angle, double distToPrep, double millingCutPercentage, double millingCutObjectDist)
            : base(endAfterPlacing) {
            ShapeType = shapeType;
            Width = width;
            Diameter = diameter;
            Angle = angle;
            DistToPrep = distToPrep;
            MillingCutPercentage = millingCutPercentage;
            MillingCutObjectDist = millingCutObjectDist;
        }

        public int ShapeType { get; set; }
        public double Width { get; set; }
        public double Diameter { get; set; }
        public double Angle { get; set; }
        public double DistToPrep { get; set; }
        public double MillingCutPercentage { get; set; }
        public double MillingCutObjectDist { get; set; }

        protected override bool Place(NestedPart np, Point3d point, Vector3d outward) {
            mConnector = new Connector(np, point, outward) {
                ShapeType = ShapeType, Width = Width, Diameter = Diameter, Angle = Angle,
                DistToPrep = DistToPrep, MillingCutPercentage = MillingCutPercentage, MillingCutObjectDist = MillingCutObjectDist
            };
            np.AddConnector(mConnector);
            return true;
        }

        protected override void MovePlaced(Vector3d move) {
            if (mConnector != null) mConnector.Position = mConnector.Position + move;
        }
    }

    /// <summary>Places connectors manually, optionally also below the part's equator.</summary>
    public class SetConnectorManual : SetConnector {
        public SetConnectorManual(bool endAfterPlacing, int shapeType, double width, double diameter, double angle, double distToPrep, double millingCutPercentage, double millingCutObjectDist, bool ignoreEquator)
            : base(endAfterPlacing, shapeType, width, diameter, angle, distToPrep, millingCutPercentage, millingCutObjectDist) {
            IgnoreEquator = ignoreEquator;
        }

        public bool IgnoreEquator { get; set; }

        protected override bool Place(NestedPart np, Point3d point, Vector3d outward) {
            if (!IgnoreEquator) {
                Point3d c = Center(np);
                // A click below the centre height is raised to that height, keeping X and Y.
                // Clicks at or above it stay as they are.
                if (c != null && point.Z < c.Z) point = new Point3d(point.X, point.Y, c.Z);
            }
            return base.Place(np, point, outward);
        }
    }

    /// <summary>Places traverses: connectors from a part to its nearest neighbour in the blank.</summary>
    public class SetTraverse : SetConnector {
        public SetTraverse(bool endAfterPlacing, int shapeType, double width, double diameter, double angle, double distToPrep, double millingCutPercentage, double millingCutObjectDist)
            : base(endAfterPlacing, shapeType, width, diameter, angle, distToPrep, millingCutPercentage, millingCutObjectDist) {
        }

        protected override bool Place(NestedPart np, Point3d point, Vector3d outward) {
            Point3d c = Center(np);
            // The neighbour is the other part in the same blank whose centre lies closest to this
            // part's centre. Parts without a bounding box are skipped.
            NestedPart neighbour = mCc.GetBlankModelsFromParts(new System.Collections.Generic.List<NestedPart> { np })?.FirstOrDefault()?.GetParts()?
                .Where(p => p != null && p != np && Center(p) != null).OrderBy(p => Center(p).DistanceTo(c)).FirstOrDefault();
            // With no neighbour, no traverse is created and the click starts no drag.
            if (neighbour == null) return false;
            Vector3d toNeighbour = Center(neighbour) - c;
            // The click's outward direction is replaced by the horizontal direction to the
            // neighbour. With centre (0,0,0) and neighbour (3,4,5) it becomes (0.6,0.8,0).
            return base.Place(np, point, new Vector3d(toNeighbour.X, toNeighbour.Y, 0).Normalize());
        }
    }

    /// <summary>Places a connector on a part with a screw channel.</summary>
    public class SetScrewchannelConnector : SetConnector {
        /// <summary>
        /// The diameter fills both Width and Diameter, and the cut values go into the milling
        /// fields the two properties below map onto.
        /// </summary>
        public SetScrewchannelConnector(bool endAfterPlacing, double diameter, double angle, int cutDepthPercentage, double cutSafetyDistToPart)
            : base(endAfterPlacing, 0, diameter, diameter, angle, 0, cutDepthPercentage, cutSafetyDistToPart) {
        }

        /// <summary>
        /// The cast truncates, so a stored 37.9 reads back as 37.
        /// </summary>
        public int CutDepthPercentage { get => (int)MillingCutPercentage; set => MillingCutPercentage = value; }
        public double CutSafetyDistToPart { get => MillingCutObjectDist; set => MillingCutObjectDist = value; }
        /// <summary>Wall thickness (mm) kept around the screw channel.</summary>
        public double WallThickness { get; set; }

        /// <summary>Parts with screw channels are selected.</summary>
        public static new bool CanBeExecuted(CommandContext cc) {
            // This hides the base CanBeExecuted with new rather than overriding it. It is true
            // only when at least one selected part has screw channels.
            return cc?.AtLeastOneObjectSelected<NestedPart>().Any(p => p.Part?.GetAllScrewChannels()?.Length > 0) == true;
        }

        protected override bool Place(NestedPart np, Point3d point, Vector3d outward) {
            // A part without screw channels gets no connector, and the command starts no drag.
            if (!(np.Part?.GetAllScrewChannels()?.Length > 0)) return false;
            if (!base.Place(np, point, outward)) return false;
            // The width is recomputed from Diameter. With Diameter 2 and WallThickness 0.5 it is
            // 3. With the default WallThickness of 0 it equals Diameter, the value the constructor
            // already set.
            mConnector.Width = Diameter + 2 * WallThickness;
            return true;
        }
    }

    /// <summary>Places sinter pins on parts.</summary>
    public class SetSinterPin : PlaceElementCommand {
        private SinterPin mPin;

        /// <summary>Places pins of the default sinter pin profile (toolbar).</summary>
        public SetSinterPin() : this(false, new SinterPinProfileSet().GetDefaultSinterPinProfile()) {
        }

        /// <summary>
        /// The profile's Size becomes the diameter. Offset starts at 0 and MaxLength at false; a
        /// null profile gives zeros.
        /// </summary>
        private SetSinterPin(bool endAfterPlacing, SinterPinProfile profile) : this(endAfterPlacing, profile?.Size ?? 0, profile?.Angle ?? 0, 0, false) {
        }

        public SetSinterPin(bool endAfterPlacing, double diameter, double angle, double offset, bool maxLength) : base(endAfterPlacing) {
            Diameter = diameter;
            Angle = angle;
            Offset = offset;
            MaxLength = maxLength;
        }

        public double Diameter { get; set; }
        public double Angle { get; set; }
        public double Offset { get; set; }
        /// <summary>True: the pin reaches down to the blank's bottom; false: it has its profile's length.</summary>
        public bool MaxLength { get; set; }

        protected override bool Place(NestedPart np, Point3d point, Vector3d outward) {
            // When the blank or its type is missing, the height is 0.
            double blankHeight = mCc.GetBlankModelsFromParts(new System.Collections.Generic.List<NestedPart> { np })?.FirstOrDefault()?.GetBlank()?.Type?.Height ?? 0;
            // The pin always points straight down, whatever outward direction was given.
            mPin = new SinterPin(np, point, new Vector3d(0, 0, -1)) {
                Diameter = Diameter, Angle = Angle, Offset = Offset, MaxLength = MaxLength ? point.Z + blankHeight / 2 : 0
            };
            np.AddSinterPin(mPin);
            return true;
        }

        protected override void MovePlaced(Vector3d move) {
            if (mPin != null) mPin.Position = mPin.Position + move;
        }
    }

    /// <summary>Places part tags (the part's name as text) with the default tag profile.</summary>
    public class SetTag : PlaceElementCommand {
        private PartTag mTag;

        public SetTag() : base(false) {
        }

        protected override bool Place(NestedPart np, Point3d point, Vector3d outward) {
            // The default profile is read again for every placement. When it is null, the tag
            // keeps its own default text height, font and outline.
            TagProfile profile = new TagProfileSet().GetDefaultTagProfile();
            // A part without a Part object gets an empty tag text.
            mTag = new PartTag(np, point, outward) { Text = np.Part?.Name ?? string.Empty };
            if (profile != null) {
                mTag.TextHeight = profile.TextHeight;
                mTag.FontType = profile.FontType;
                mTag.OutlineClosed = profile.OutlineClosed;
            }
            np.AddPartTag(mTag);
            return true;
        }

        protected override void MovePlaced(Vector3d move) {
            if (mTag != null) mTag.Position = mTag.Position + move;
        }
    }
}
