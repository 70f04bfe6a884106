using System;
using System.Collections.Generic;
using System.Linq;
using Sylenix.Dental;
using Sylenix.Geo;

namespace fmHyperDent.AppLogic {
    /// <summary>Places parts side by side in a blank: rows of bounding boxes, centred on the blank's axis.</summary>
    public static class AutoNester {
        /// <summary>Gap (mm) kept between neighbouring parts.</summary>
        public const double PartGap = 2.0;

        /// <summary>Suggest connectors for the parts after nesting.</summary>
        public static bool SetAutoConnectors { get; set; }

        /// <summary>Adds the parts to the blank model and arranges them in rows; returns false if nothing was nested.</summary>
        public static bool NestPartsInBlank(BlankModel blankModel, List<NestedPart> parts, NestingLocation location, bool addToBlank, bool allowConnectors) {
            if (blankModel == null || parts == null) return false;
            List<NestedPart> toNest = parts.Where(p => p != null && !p.IsDeleted() && p.MoveAllowed).ToList();
            if (toNest.Count == 0) return false;

            // Parts not yet in the blank are placed there as copies; the copies are the ones nested.
            if (addToBlank) {
                NestedPart[] inBlank = blankModel.GetParts() ?? new NestedPart[0];
                toNest = toNest.Select(np => inBlank.Contains(np) ? np : blankModel.AddNestedPart(np)).Where(np => np != null).ToList();
            }

            // Row width: the side of a square holding all part footprints.
            double area = toNest.Sum(p => (SizeX(p) + PartGap) * (SizeY(p) + PartGap));
            double rowWidth = Math.Max(Math.Sqrt(area), toNest.Max(p => SizeX(p)));
            var rows = new List<List<NestedPart>>();
            var row = new List<NestedPart>();
            double x = 0;
            foreach (NestedPart np in toNest.OrderByDescending(SizeY)) {
                if (row.Count > 0 && x + SizeX(np) > rowWidth) {
                    rows.Add(row);
                    row = new List<NestedPart>();
                    x = 0;
                }
                row.Add(np);
                x += SizeX(np) + PartGap;
            }
            rows.Add(row);

            double totalDepth = rows.Sum(r => r.Max(SizeY) + PartGap) - PartGap;
            double y = totalDepth / 2;
            foreach (List<NestedPart> r in rows) {
                double depth = r.Max(SizeY);
                double width = r.Sum(p => SizeX(p) + PartGap) - PartGap;
                double left = -width / 2;
                foreach (NestedPart np in r) {
                    MoveCenterTo(np, left + SizeX(np) / 2, y - depth / 2);
                    left += SizeX(np) + PartGap;
                }
                y -= depth + PartGap;
            }

            if (allowConnectors && SetAutoConnectors) ConnectorOperations.DoConnectorSuggestion(blankModel, toNest);
            return true;
        }

        private static double SizeX(NestedPart np) {
            BoundingBox3d bb = np.BoundingBox;
            return bb == null || bb.IsEmpty ? 0 : bb.Maximum.X - bb.Minimum.X;
        }

        private static double SizeY(NestedPart np) {
            BoundingBox3d bb = np.BoundingBox;
            return bb == null || bb.IsEmpty ? 0 : bb.Maximum.Y - bb.Minimum.Y;
        }

        /// <summary>Shifts the part in XY so that its bounding box centre lies at (x, y).</summary>
        private static void MoveCenterTo(NestedPart np, double x, double y) {
            BoundingBox3d bb = np.BoundingBox;
            if (bb == null || bb.IsEmpty) return;
            Vector3d shift = new Vector3d(x - (bb.Minimum.X + bb.Maximum.X) / 2, y - (bb.Minimum.Y + bb.Maximum.Y) / 2, 0);
            np.NestedPartToWorldTransformation = Matrix3d.Translation(shift) * np.NestedPartToWorldTransformation;
        }
    }
}
