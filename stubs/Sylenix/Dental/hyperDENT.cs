// Stand-in for the CAM kernel's application entry points (Sylenix.Dental): licence checks (always refused) and part adjustments.
using System;
using System.Globalization;
using System.IO;
using Sylenix.Geo;

namespace Sylenix.Dental {
    /// <summary>Kernel functions called by name from the application.</summary>
    public static class hyperDENT {
        /// <summary>Whether the feature is licensed; there is no licence, so never.</summary>
        public static bool cl(string feature) => false;

        /// <summary>Refreshes the licence counters of a model; there is no licence, nothing to refresh.</summary>
        public static void refreshLC(DomainModel model) { }

        /// <summary>Turns a dropped part so its occlusal direction points up (world z).</summary>
        public static void AutoAdjust(NestedPart part, DomainModel model) {
            Vector3d occ = part?.Part?.OcclusalInsertionDirection;
            if (occ == null || occ.Length < 1e-9 || model?.CanEdit(part) == false) return;
            Vector3d world = (part.PartToWorldTransformation * occ).Normalize(), up = new Vector3d(0, 0, 1);
            Vector3d axis = world.Cross(up);
            if (axis.Length < 1e-9) {
                if (world.Z > 0) return;
                axis = new Vector3d(1, 0, 0);
            }
            BoundingBox3d b = part.BoundingBox;
            var c = b.IsEmpty ? new Point3d() : new Point3d((b.Minimum.X + b.Maximum.X) / 2, (b.Minimum.Y + b.Maximum.Y) / 2, (b.Minimum.Z + b.Maximum.Z) / 2);
            part.NestedPartToWorldTransformation = Matrix3d.Rotation(world.AngleTo(up), axis.Normalize(), c) * part.NestedPartToWorldTransformation;
        }

        /// <summary>Deletes calculation folders older than "calculationkeepdays" (30) under the folder set as "calculationpath".</summary>
        public static void AutoCleanup() {
            if (!(AppGlobals.Instance().GetValue("calculationpath") is string root) || !Directory.Exists(root)) return;
            int days = AppGlobals.Instance().GetValue("calculationkeepdays") as int? ?? 30;
            foreach (string dir in Directory.GetDirectories(root))
                if (DateTime.TryParseExact(Path.GetFileName(dir), "yyyyMMdd_HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime t)
                    && t < DateTime.Now.AddDays(-days)) Directory.Delete(dir, true);
        }
    }

    /// <summary>The dental kernel application.</summary>
    public class hyperDENTApp : Sylenix.AppBase.Application {
        private static hyperDENTApp sApp;
        public static new hyperDENTApp Instance => sApp ?? (sApp = new hyperDENTApp());
        public bool IsInitialized { get; private set; }
        /// <summary>Ends start-up: the catalog is read and the application is ready.</summary>
        public void FinalizeInitialization() { _ = MaterialSet.All; IsInitialized = true; }
        /// <summary>Whether the feature is licensed; there is no licence, so never.</summary>
        public bool cl(string feature) => hyperDENT.cl(feature);
    }
}
