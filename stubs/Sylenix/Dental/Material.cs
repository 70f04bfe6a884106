// Stand-in for the CAM kernel's materials and blank types (Sylenix.Dental): catalog entries and blank instances.
using System.Collections.Generic;
using System.Linq;

namespace Sylenix.Dental {
    /// <summary>A blank material, or a group of materials.</summary>
    public class Material : System.IComparable<Material>, System.IComparable {
        public string Name { get; set; }
        public bool IsAGroup { get; set; }
        public Material BelongsToGroup { get; set; }
        public double DefaultScaleX { get; set; } = 1;
        public double DefaultScaleY { get; set; } = 1;
        public double DefaultScaleZ { get; set; } = 1;
        public bool ScalingRequired => DefaultScaleX != 1 || DefaultScaleY != 1 || DefaultScaleZ != 1;
        /// <summary>Whether the scaling is fixed by the material (blanks can't change it).</summary>
        public bool ScalingFix { get; set; }
        public override bool Equals(object obj) => obj is Material m && m.Name == Name;
        public override int GetHashCode() => Name?.GetHashCode() ?? 0;
        public int CompareTo(Material other) => string.Compare(Name, other?.Name, System.StringComparison.CurrentCulture);
        int System.IComparable.CompareTo(object other) => CompareTo(other as Material);
        public override string ToString() => Name ?? string.Empty;
    }

    /// <summary>All materials of the catalog.</summary>
    public class MaterialSet : System.IDisposable {
        private static List<Material> sAll;
        internal static List<Material> All => sAll ?? (sAll = Load());
        private static List<Material> Load() {
            var list = Catalog.Items("material").Select(e => new Material {
                Name = Catalog.Str(e, "name"), IsAGroup = Catalog.Flag(e, "group"),
                DefaultScaleX = Catalog.Num(e, "scalex", 1), DefaultScaleY = Catalog.Num(e, "scaley", 1), DefaultScaleZ = Catalog.Num(e, "scalez", 1)
            }).ToList();
            foreach (var e in Catalog.Items("material"))
                list.First(m => m.Name == Catalog.Str(e, "name")).BelongsToGroup = list.FirstOrDefault(m => m.Name == Catalog.Str(e, "ingroup", null));
            return list;
        }
        public Material[] GetAll() => All.ToArray();
        internal static Material Find(string name) => All.FirstOrDefault(m => m.Name == name);
        public void Dispose() { }
    }

    /// <summary>Color scheme of a blank type.</summary>
    public class BlankColorScheme {
        public string ID { get; set; }
        public string Name { get; set; }
        public Color[] GetToothColors() => ColorSet.All.Where(c => c.Scheme == null || c.Scheme == this).ToArray();
        public bool AllToothColorsSupported { get; set; }
    }

    /// <summary>A group of blank geometries.</summary>
    public class BlankGeometryGroup {
        public string Name { get; set; }
    }

    /// <summary>Shape of a blank.</summary>
    public class BlankGeometry {
        public string Name { get; set; }
        public double Diameter { get; set; }
        public double Height { get; set; }
        public bool IsSingleElementBlank { get; set; }
        public bool IsPrefabAbutmentBlank { get; set; }
        public bool ImplantPositionDataValid { get; set; }
        public BlankGeometryGroup BelongsToGroup { get; set; }
    }

    /// <summary>All blank geometries of the catalog.</summary>
    public class BlankGeometrySet {
        public BlankGeometry[] GetAll() => BlankTypeSet.All.Select(t => t.Geom).Where(g => g != null).Distinct().ToArray();
    }

    /// <summary>A blank type: material, geometry and height.</summary>
    public class BlankType {
        public string ID { get; set; }
        public string Name { get; set; }
        public string ObjectDisplayName => Name;
        public string DisplayName => Name;
        public Material Mat { get; set; }
        public BlankGeometry Geom { get; set; }
        public BlankColorScheme ColorScheme { get; set; }
        public double Height { get; set; }
        public double UsableHeight { get; set; }
        public double Transparency { get; set; }
        public bool IsUserdefined { get; set; }
        public bool IsLocalOnly { get; set; }
        public override string ToString() => Name ?? string.Empty;
    }

    /// <summary>All blank types of the catalog.</summary>
    public class BlankTypeSet : System.IDisposable {
        private static List<BlankType> sAll;
        internal static List<BlankType> All => sAll ?? (sAll = Catalog.Items("blanktype").Select(e => new BlankType {
            ID = Catalog.Str(e, "id", Catalog.Str(e, "name")), Name = Catalog.Str(e, "name"), Mat = MaterialSet.Find(Catalog.Str(e, "material")),
            Height = Catalog.Num(e, "height"), UsableHeight = Catalog.Num(e, "usableheight", Catalog.Num(e, "height")),
            Geom = new BlankGeometry { Name = Catalog.Str(e, "geometry"), Diameter = Catalog.Num(e, "diameter"), Height = Catalog.Num(e, "height"), IsSingleElementBlank = Catalog.Flag(e, "singleelement"),
                IsPrefabAbutmentBlank = Catalog.Flag(e, "prefababutment"), ImplantPositionDataValid = Catalog.Flag(e, "implantpositions") },
            ColorScheme = new BlankColorScheme { ID = Catalog.Str(e, "colorscheme") }
        }).ToList());
        public BlankType[] GetAll() => All.ToArray();
        public void Dispose() { }
    }

    /// <summary>A blank placed in a fixture slot.</summary>
    public class Blank : DomainObject {
        private double mZRotation;
        public Blank(BlankType type) { Type = type; }
        public BlankType Type { get; }
        public Material Mat => Type?.Mat;
        public Material GetMaterial() => Mat;
        public string MaterialName => Mat?.Name;
        public string Name => Type?.Name;
        public string DisplayName { get; set; }
        public string ExternalID { get; set; }
        public string Charge { get; set; }
        public double ScalingX { get; set; } = 1;
        public double ScalingY { get; set; } = 1;
        public double ScalingZ { get; set; } = 1;
        public int FixtureSlotIndex => (DomainParent as BlankModel)?.FixtureSlotIdx ?? 0;
        /// <summary>Rotation about z, degrees.</summary>
        public double ZRotation { get => mZRotation; set => Set(mZRotation, value, v => mZRotation = v, "ZRotation"); }
    }

    /// <summary>Converts blank scaling factors to the code printed on blanks.</summary>
    public static class ScaleCodeManager {
        public static int ScaleCodeDecimalPlaces() => 4;
        /// <summary>The code of a factor: its shrinkage in percent.</summary>
        public static double ScaleFactorToScaleCode(double factor) => (factor - 1) * 100;
    }
}
