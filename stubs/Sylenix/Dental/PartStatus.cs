// Stand-in for the CAM kernel's part tracking (Sylenix.Dental): the part in-queue folder and where part files are nested.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Sylenix.Dental {
    /// <summary>A part file in the in-queue folder with its saved data.</summary>
    public class PartStatusManagerItem : IDisposable {
        private readonly Part mPart;
        public PartStatusManagerItem(string partFile) { PartFile = partFile; mPart = new Part(partFile); }
        public string PartFile { get; }
        public string PartName => mPart.Name;
        public string ProjectName => Path.GetFileName(Path.GetDirectoryName(PartFile) ?? string.Empty);
        public IPartType PartType => mPart.Type;
        public double PartHeight => mPart.LocalBox.Maximum.Z - mPart.LocalBox.Minimum.Z;
        public Material Material => mPart.IntendedMaterial;
        public string MaterialName => Material?.Name;
        public string ColorName => mPart.IntendedColor;
        public string User => mPart.User;
        public bool IsPrepared => mPart.IsPrepared;
        public bool IsAutoFeatureDetected => mPart.IsAutoFeatureDetected;
        public bool IsValid() => File.Exists(PartFile);
        public string GetCustomDatum(string name) => mPart.UserProperties.GetValue(name)?.ToString() ?? string.Empty;
        public void Dispose() { mPart.Dispose(); }
    }

    /// <summary>The in-queue folder of parts ("partqueuepath", Documents\Sylenix\Parts otherwise) and the blanks the parts are nested in.</summary>
    public class PartStatusManager {
        public static string Folder => AppGlobals.Instance().GetValue("partqueuepath") as string
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Sylenix", "Parts");

        /// <summary>Whether parts are tracked (setting "parttracking", on by default).</summary>
        public bool PartTrackingEnabled => AppGlobals.Instance().GetValue("parttracking") as bool? ?? true;

        /// <summary>Copies the part file (and its data) into the in-queue folder.</summary>
        public bool AddToNew(string partFile, Part part) {
            if (!File.Exists(partFile)) return false;
            Directory.CreateDirectory(Folder);
            string target = Path.Combine(Folder, Path.GetFileName(partFile));
            if (!string.Equals(Path.GetFullPath(partFile), Path.GetFullPath(target), StringComparison.OrdinalIgnoreCase)) File.Copy(partFile, target, true);
            part?.SaveInfo();
            if (File.Exists(partFile + ".info.xml") && !File.Exists(target + ".info.xml")) File.Copy(partFile + ".info.xml", target + ".info.xml");
            return true;
        }

        /// <summary>Removes the part from the in-queue: its copy there, also when the file given is the one it was added from.</summary>
        public void DeleteFromNew(string partFile) {
            if (string.IsNullOrEmpty(partFile)) return;
            string queued = Path.Combine(Folder, Path.GetFileName(partFile));
            foreach (string f in new[] { queued, queued + ".info.xml" })
                if (File.Exists(f)) File.Delete(f);
        }

        public PartStatusManagerItem GetNewItem(string partFile) => File.Exists(partFile) ? new PartStatusManagerItem(partFile) : null;

        /// <summary>The queued parts passing every filter that is switched on (colors: names or color definitions; custom fields: name/value pairs).</summary>
        public PartStatusManagerItem[] GetAllNew(bool materialFilter, Material material, bool incUnassignedMaterial, bool colorFilter, object[] colors, bool incUnassignedColor,
            bool typeFilter, IPartType partType, bool incUnassignedType, bool readinessFilter, bool readinessAvailable,
            bool heightFilter, double maxHeight, bool lockedFilter, bool nameFilter, string name, object customFields) {
            if (!Directory.Exists(Folder)) return new PartStatusManagerItem[0];
            var colorNames = (colors ?? new object[0]).Select(c => (c as ColorDefinition)?.Name ?? (c as Color)?.Name ?? c?.ToString()).ToList();
            var custom = customFields as IEnumerable<KeyValuePair<string, string>>;
            return Directory.GetFiles(Folder).Where(Part.IsModelFile).Select(f => new PartStatusManagerItem(f)).Where(i =>
                (!materialFilter || (i.Material == null ? incUnassignedMaterial : Equals(i.Material, material) || Equals(i.Material.BelongsToGroup, material)))
                && (!colorFilter || (i.ColorName == null ? incUnassignedColor : colorNames.Contains(i.ColorName)))
                && (!typeFilter || (i.PartType == null ? incUnassignedType : i.PartType.IsFromBaseType(partType)))
                && (!readinessFilter || i.IsPrepared == readinessAvailable)
                && (!heightFilter || i.PartHeight <= maxHeight)
                && (!nameFilter || (i.PartName ?? string.Empty).IndexOf(name ?? string.Empty, StringComparison.CurrentCultureIgnoreCase) >= 0)
                && (custom == null || custom.All(kv => string.IsNullOrEmpty(kv.Value) || i.GetCustomDatum(kv.Key).IndexOf(kv.Value, StringComparison.CurrentCultureIgnoreCase) >= 0))).ToArray();
        }

        /// <summary>Names of the saved blanks that hold the part file.</summary>
        public string[] GetPartNestingBlankNames(string partFile) {
            if (string.IsNullOrEmpty(partFile)) return new string[0];
            string full = Path.GetFullPath(partFile);
            return ModelDatabaseManager.Files().Select(f => new ModelDatabaseInfo(f))
                .Where(i => i.PartFiles.Any(p => string.Equals(p, full, StringComparison.OrdinalIgnoreCase) || Path.GetFileName(p) == Path.GetFileName(full)))
                .Select(i => i.BlankName ?? Path.GetFileNameWithoutExtension(i.DatabaseFile)).ToArray();
        }

        public PartFileStatus GetPartFileStatus(string partFile) =>
            GetPartNestingBlankNames(partFile).Length > 0 ? PartFileStatus.NestedInAnyPlate : PartFileStatus.HASNEVERBEENNESTED;
    }
}
