// Stand-in for the CAM kernel's blank database (Sylenix.Dental): the saved blank files in a folder, their info, filtering.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Sylenix.Dental {
    /// <summary>The file a blank model lives in.</summary>
    public class ModelDatabase {
        public ModelDatabase(string filename) { Filename = filename; }
        public string Filename { get; }
    }

    /// <summary>What a saved blank file holds (read from the file written by DomainModel.SaveBlankAt / SaveProject).</summary>
    public class ModelDatabaseInfo : IDisposable {
        public ModelDatabaseInfo(string file) {
            DatabaseFile = file;
            XElement root = File.Exists(file) ? XElement.Load(file) : null;
            XElement b = root?.Name == "blank" ? root : root?.Element("blank");
            if (b == null) return;
            LastWriteTime = File.GetLastWriteTime(file);
            // an unnamed blank is known by its file's name
            BlankName = string.IsNullOrEmpty((string)b.Attribute("name")) ? Path.GetFileNameWithoutExtension(file) : (string)b.Attribute("name");
            BlankCharge = (string)b.Attribute("charge");
            Scaling = (double?)b.Attribute("sz") ?? 1;
            BlankType = BlankTypeSet.All.FirstOrDefault(t => t.Name == (string)b.Attribute("type"));
            var parts = b.Elements("part").ToList();
            PartCount = parts.Count;
            IsLocked = parts.Any(p => (bool?)p.Attribute("locked") == true);
            PartNames = parts.Select(p => (string)p.Attribute("name")).ToList();
            PartFiles = parts.Select(p => (string)p.Attribute("file")).Where(p => !string.IsNullOrEmpty(p)).Select(Path.GetFullPath).ToList();
            ColorName = parts.Select(p => (string)p.Attribute("color")).FirstOrDefault(c => !string.IsNullOrEmpty(c));
        }
        public string DatabaseFile { get; }
        public string BlankName { get; }
        public string BlankCharge { get; }
        /// <summary>Scaling factor of the blank (z).</summary>
        public double Scaling { get; } = 1;
        /// <summary>Intended color of the blank's parts.</summary>
        public string ColorName { get; }
        public DateTime LastWriteTime { get; }
        public BlankType BlankType { get; }
        public string BlankTypeName => BlankType?.Name;
        public Material Material => BlankType?.Mat;
        public string MaterialName => Material?.Name;
        public double BlankHeight => BlankType?.Height ?? 0;
        public string ColorSchemeName => BlankType?.ColorScheme?.Name ?? BlankType?.ColorScheme?.ID;
        public bool IsSingleElement => BlankType?.Geom?.IsSingleElementBlank ?? false;
        public int PartCount { get; }
        public List<string> PartNames { get; } = new List<string>();
        public List<string> PartFiles { get; } = new List<string>();
        public bool IsEmpty => PartCount == 0;
        public bool IsLocked { get; }
        public void Dispose() { }
    }

    /// <summary>One saved blank in the database.</summary>
    public class ModelDatabaseManagerItem : ModelDatabaseInfo {
        public ModelDatabaseManagerItem(string file) : base(file) { }
    }

    /// <summary>The saved blanks: the project and blank files in the folder set as "modeldatabasepath" (Documents\Sylenix\Blanks otherwise).</summary>
    public class ModelDatabaseManager {
        public static string Folder => AppGlobals.Instance().GetValue("modeldatabasepath") as string
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Sylenix", "Blanks");

        /// <summary>The saved projects (*.hdproj) and blanks (*.hdblank) in the folder.</summary>
        public static string[] Files() => Directory.Exists(Folder)
            ? new[] { "*.hdproj", "*.hdblank" }.SelectMany(pattern => Directory.GetFiles(Folder, pattern)).ToArray() : new string[0];

        /// <summary>The saved blanks passing every filter that is switched on.</summary>
        public ModelDatabaseManagerItem[] GetAll(bool materialFilter, Material material, bool materialUngroupedOnly, bool blankTypeFilter, BlankType blankType,
            bool heightFilter, double minHeight, double maxHeight, bool colorFilter, Color[] colors, bool nameFilter, string name,
            bool loading, bool fullInventory, bool emptyFilter, bool showEmpty, bool getLocked) {
            return Files().Select(f => new ModelDatabaseManagerItem(f)).Where(i =>
                (!materialFilter || material == null || Equals(i.Material, material) || (!materialUngroupedOnly && Equals(i.Material?.BelongsToGroup, material)))
                && (!blankTypeFilter || blankType == null || i.BlankTypeName == blankType.Name)
                && (!heightFilter || (i.BlankHeight >= minHeight && i.BlankHeight <= maxHeight))
                && (!colorFilter || colors == null || colors.Length == 0 || colors.Any(c => c?.Scheme == null || c.Scheme.ID == i.BlankType?.ColorScheme?.ID))
                && (!nameFilter || (i.BlankName ?? Path.GetFileNameWithoutExtension(i.DatabaseFile)).IndexOf(name ?? string.Empty, StringComparison.CurrentCultureIgnoreCase) >= 0)
                && (!emptyFilter || i.IsEmpty == showEmpty)
                && (getLocked || !i.IsLocked)).ToArray();
        }

        /// <summary>Moves the file into the Archive subfolder (replacing an archived file of the same name).</summary>
        public void MoveModelDatabaseToArchive(string file) {
            if (!File.Exists(file)) return;
            string archived = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(file), "Archive")).FullName, Path.GetFileName(file));
            if (File.Exists(archived)) File.Delete(archived);
            File.Move(file, archived);
        }

        public void RemoveModelDatabase(string file) { if (File.Exists(file)) File.Delete(file); }
    }

    public enum CheckCondition { SameMaterial, SameBlankType, SameBlankHeight, SameMachinetool, SameFixture, SameCharge, SameScalingMaterial }

    /// <summary>Picks the saved blanks that suit the selected parts, machine and fixture.</summary>
    public class SuggestModelDatabaseManagerItem {
        private ModelDatabaseManagerItem[] mItems = new ModelDatabaseManagerItem[0];
        private readonly HashSet<CheckCondition> mConditions = new HashSet<CheckCondition>((CheckCondition[])Enum.GetValues(typeof(CheckCondition)));
        private Part[] mParts = new Part[0];
        private Machinetool mMachine;
        private Fixture mFixture;

        public void SetAvailableItems(ModelDatabaseManagerItem[] items) { mItems = items ?? new ModelDatabaseManagerItem[0]; }
        public void SetCheckCondition(CheckCondition condition, bool check) { if (check) mConditions.Add(condition); else mConditions.Remove(condition); }
        public void SetSelectedParts(Part[] parts) { mParts = parts ?? new Part[0]; }
        public void SetSelectedMachinetool(Machinetool machine) { mMachine = machine; }
        public void SetSelectedFixture(Fixture fixture, long slotIdx) { mFixture = fixture; }

        /// <summary>The items whose blank fits: the parts' material, their height, and a geometry the fixture takes.</summary>
        public ModelDatabaseManagerItem[] GetPossibleItems() => mItems.Where(i => i != null
            && (!mConditions.Contains(CheckCondition.SameMaterial) || mParts.All(p => p.IntendedMaterial == null || Equals(p.IntendedMaterial, i.Material)))
            && (!mConditions.Contains(CheckCondition.SameBlankHeight) || mParts.All(p => p.LocalBox.Maximum.Z - p.LocalBox.Minimum.Z <= (i.BlankType?.UsableHeight ?? i.BlankHeight) || i.BlankHeight == 0))
            && (!mConditions.Contains(CheckCondition.SameFixture) || mFixture?.Type == null || mFixture.Type.BlankGeometries.Count == 0
                || mFixture.Type.BlankGeometries.Contains(i.BlankType?.Geom?.Name ?? string.Empty))
            && (!mConditions.Contains(CheckCondition.SameMachinetool) || mMachine == null || mFixture?.Type == null || mFixture.Type.Machinetools.Count == 0
                || mFixture.Type.Machinetools.Contains(mMachine.Name))).ToArray();
    }
}
