using System.Collections.Generic;
using Sylenix.Geo;

namespace fmHyperDent.AppLogic {
    /// <summary>What a blank image shows: the drawn area (XY, mm) and the blanks' names.</summary>
    public class BlankImageData {
        public double MinX { get; set; } = -50;
        public double MinY { get; set; } = -50;
        public double MaxX { get; set; } = 50;
        public double MaxY { get; set; } = 50;
        public List<string> BlankNames { get; } = new List<string>();

        /// <summary>Grows the area to hold a box.</summary>
        public void Include(BoundingBox3d bb) {
            if (bb == null || bb.IsEmpty) return;
            MinX = System.Math.Min(MinX, bb.Minimum.X);
            MinY = System.Math.Min(MinY, bb.Minimum.Y);
            MaxX = System.Math.Max(MaxX, bb.Maximum.X);
            MaxY = System.Math.Max(MaxY, bb.Maximum.Y);
        }
    }
}
