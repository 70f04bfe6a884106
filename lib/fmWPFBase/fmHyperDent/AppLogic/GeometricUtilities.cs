using System;
using System.Globalization;
using Sylenix.Dental;
using Sylenix.Geo;

namespace fmHyperDent.AppLogic {
    /// <summary>Angles and lengths of directions and screw channels, and their display texts.</summary>
    public static class GeometricUtilities {
        private const double RadToDeg = 180.0 / Math.PI;

        /// <summary>Angle (degrees) between two directions.</summary>
        public static double CalculateAngleToAxis(Vector3d dir, Vector3d axis) {
            if (dir == null || axis == null || dir.Length == 0 || axis.Length == 0) return 0;
            double c = dir.Dot(axis) / (dir.Length * axis.Length);
            return Math.Acos(Math.Max(-1, Math.Min(1, c))) * RadToDeg;
        }

        /// <summary>Tilt (degrees) of a direction against +Z around the X axis, the Y axis, and in total.</summary>
        public static Vector3d CalculateInsertDirAnglesAroundAxis(Vector3d dir) {
            if (dir == null || dir.Length == 0) return new Vector3d(0, 0, 0);
            double aroundX = Math.Atan2(dir.Y, dir.Z) * RadToDeg;
            double aroundY = Math.Atan2(dir.X, dir.Z) * RadToDeg;
            double total = CalculateAngleToAxis(dir, new Vector3d(0, 0, 1));
            return new Vector3d(Math.Abs(aroundX), Math.Abs(aroundY), total);
        }

        /// <summary>Text of the angles, e.g. "X: 3.5°, Y: 1.2°, total: 3.7°".</summary>
        public static string GetFormattedInsertDirAngleInfo(Vector3d angles) {
            if (angles == null) return "-";
            return "X: " + Format(angles.X) + "°, Y: " + Format(angles.Y) + "°, " + "total: " + Format(angles.Z) + "°";
        }

        /// <summary>Short text of the angles, e.g. "3.5° / 1.2°".</summary>
        public static string GetShortFormattedInsertDirAngleInfo(Vector3d angles) {
            if (angles == null) return "-";
            return Format(angles.X) + "° / " + Format(angles.Y) + "°";
        }

        /// <summary>Length of a screw channel's main axis in world space, e.g. "12.50 mm".</summary>
        public static string GetFormattedLengthInfo(ScrewChannel screwChannel, NestedPart part) {
            Vector3d axis = screwChannel?.MainAxis;
            if (axis == null) return "-";
            if (part != null && part.PartToWorldTransformation != null) axis = part.PartToWorldTransformation * axis;
            return Format(axis.Length) + " mm";
        }

        private static string Format(double value) {
            return Math.Round(value, Globals.NrDecimalDigits()).ToString("F" + Globals.NrDecimalDigits(), CultureInfo.CurrentCulture);
        }
    }
}
