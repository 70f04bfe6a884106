// Stand-in for the CAM kernel's part types, colors and category mappings (Sylenix.Dental): fixed dental type tree plus catalog entries.
using System.Collections.Generic;
using System.Linq;

namespace Sylenix.Dental {
    public enum ConstructionType { Single, CrownBridge, Denture, Model, Other }

    /// <summary>A part type: built-in or user-defined.</summary>
    public interface IPartType {
        string IdentifierString { get; }
        string BaseIdentifierString { get; }
        string DisplayString { get; }
        ConstructionType Construction { get; }
        /// <summary>Whether this type is type or derives from it.</summary>
        bool IsFromBaseType(IPartType type);
        bool EqualsPartType(IPartType type);
    }

    /// <summary>The built-in part types; each exists once, so they compare by reference.</summary>
    public class PartType : IPartType {
        private static readonly Dictionary<string, PartType> sTypes = new Dictionary<string, PartType>();
        private PartType(string id, string baseId, ConstructionType construction) { IdentifierString = id; BaseIdentifierString = baseId ?? id; Construction = construction; }

        private static PartType Get(string id, string baseId = null, ConstructionType c = ConstructionType.Single) {
            if (!sTypes.TryGetValue(id, out PartType t)) sTypes[id] = t = new PartType(id, baseId, c);
            return t;
        }

        public string IdentifierString { get; }
        public string BaseIdentifierString { get; }
        public string DisplayString => IdentifierString;
        public ConstructionType Construction { get; }
        public PartType BaseType => BaseIdentifierString == IdentifierString ? null : Find(BaseIdentifierString);
        public bool IsFromBaseType(IPartType type) {
            for (PartType t = this; t != null; t = t.BaseType) if (t.EqualsPartType(type)) return true;
            return false;
        }
        public bool EqualsPartType(IPartType type) => type != null && type.IdentifierString == IdentifierString;
        public override string ToString() => IdentifierString;

        public static PartType Crown() => Get("Crown");
        public static PartType CrownBridge() => Get("CrownBridge", "Crown", ConstructionType.CrownBridge);
        public static PartType Coping() => Get("Coping");
        public static PartType CopingFine() => Get("CopingFine", "Coping");
        public static PartType CopingBridge() => Get("CopingBridge", "Coping", ConstructionType.CrownBridge);
        public static PartType ThimbleBridge() => Get("ThimbleBridge", "Coping", ConstructionType.CrownBridge);
        public static PartType Onlay() => Get("Onlay");
        public static PartType OnlayBridge() => Get("OnlayBridge", "Onlay", ConstructionType.CrownBridge);
        public static PartType OnlayCrown() => Get("OnlayCrown", "Onlay");
        public static PartType OnlayCrownBridge() => Get("OnlayCrownBridge", "OnlayCrown", ConstructionType.CrownBridge);
        public static PartType Veneer() => Get("Veneer");
        public static PartType VeneerBridge() => Get("VeneerBridge", "Veneer", ConstructionType.CrownBridge);
        public static PartType Overpress() => Get("Overpress");
        public static PartType Telescope() => Get("Telescope");
        public static PartType SecondaryTelescope() => Get("SecondaryTelescope");
        public static PartType SecondaryTelescopeBridge() => Get("SecondaryTelescopeBridge", "SecondaryTelescope", ConstructionType.CrownBridge);
        public static PartType Abutment() => Get("Abutment");
        public static PartType AbutmentBridge() => Get("AbutmentBridge", "Abutment", ConstructionType.CrownBridge);
        public static PartType AbutmentCrown() => Get("AbutmentCrown", "Abutment");
        public static PartType AbutmentCrownBridge() => Get("AbutmentCrownBridge", "AbutmentCrown", ConstructionType.CrownBridge);
        public static PartType ReducedAbutmentCrown() => Get("ReducedAbutmentCrown", "Abutment");
        public static PartType ReducedAbutmentCrownBridge() => Get("ReducedAbutmentCrownBridge", "ReducedAbutmentCrown", ConstructionType.CrownBridge);
        public static PartType Bitesplint() => Get("Bitesplint", null, ConstructionType.Other);
        public static PartType BitesplintTooth() => Get("BitesplintTooth", "Bitesplint", ConstructionType.Other);
        public static PartType UpperDenture() => Get("UpperDenture", null, ConstructionType.Denture);
        public static PartType LowerDenture() => Get("LowerDenture", null, ConstructionType.Denture);
        public static PartType UpperPartial() => Get("UpperPartial", null, ConstructionType.Denture);
        public static PartType LowerPartial() => Get("LowerPartial", null, ConstructionType.Denture);
        public static PartType Model() => Get("Model", null, ConstructionType.Model);
        public static PartType ModelStump() => Get("ModelStump", "Model", ConstructionType.Model);
        public static PartType Test() => Get("Test", null, ConstructionType.Other);

        internal static PartType Find(string id) {
            PartTypeSet.AllPartTypes();
            return id != null && sTypes.TryGetValue(id, out PartType t) ? t : null;
        }
    }

    /// <summary>The list of built-in part types.</summary>
    public static class PartTypeSet {
        public static PartType[] AllPartTypes() => new[] {
            PartType.Crown(), PartType.CrownBridge(), PartType.Coping(), PartType.CopingFine(), PartType.CopingBridge(), PartType.ThimbleBridge(),
            PartType.Onlay(), PartType.OnlayBridge(), PartType.OnlayCrown(), PartType.OnlayCrownBridge(), PartType.Veneer(), PartType.VeneerBridge(),
            PartType.Overpress(), PartType.Telescope(), PartType.SecondaryTelescope(), PartType.SecondaryTelescopeBridge(),
            PartType.Abutment(), PartType.AbutmentBridge(), PartType.AbutmentCrown(), PartType.AbutmentCrownBridge(),
            PartType.ReducedAbutmentCrown(), PartType.ReducedAbutmentCrownBridge(), PartType.Bitesplint(), PartType.BitesplintTooth(),
            PartType.UpperDenture(), PartType.LowerDenture(), PartType.UpperPartial(), PartType.LowerPartial(),
            PartType.Model(), PartType.ModelStump(), PartType.Test() };

        /// <summary>The built-in or user type with the identifier; null when unknown.</summary>
        public static IPartType FromIdentifier(string id) => (IPartType)PartType.Find(id) ?? new UserPartTypeSet().GetTypeByName(id);
    }

    /// <summary>A user-defined part type derived from a built-in one.</summary>
    public class UserPartType : IPartType {
        public UserPartType(string name, PartType baseType) { IdentifierString = name; BaseType = baseType; }
        public string IdentifierString { get; }
        public PartType BaseType { get; }
        public string BaseIdentifierString => BaseType?.IdentifierString;
        public string DisplayString => IdentifierString;
        public ConstructionType Construction => BaseType?.Construction ?? ConstructionType.Other;
        public System.Drawing.Bitmap Icon { get; set; }
        public bool IsFromBaseType(IPartType type) => EqualsPartType(type) || (BaseType?.IsFromBaseType(type) ?? false);
        public bool EqualsPartType(IPartType type) => type != null && type.IdentifierString == IdentifierString;
        /// <summary>The built-in type of an identifier.</summary>
        public static IPartType FromPartTypeString(string id) => PartType.Find(id);
        public override string ToString() => IdentifierString;
    }

    /// <summary>The user-defined part types of the catalog.</summary>
    public class UserPartTypeSet {
        private static List<UserPartType> sAll;
        private static List<UserPartType> All => sAll ?? (sAll = Catalog.Items("userparttype")
            .Select(e => new UserPartType(Catalog.Str(e, "name"), PartType.Find(Catalog.Str(e, "base")))).ToList());
        public UserPartType[] GetAll(PartType baseType) => All.Where(u => baseType == null || u.BaseType == baseType).ToArray();
        public UserPartType GetTypeByName(string name) => All.FirstOrDefault(u => u.IdentifierString == name);
    }

    /// <summary>A tooth color.</summary>
    public class Color {
        public string ID { get; set; }
        public string Name { get; set; }
        public BlankColorScheme Scheme { get; set; }
        public override string ToString() => Name ?? ID ?? string.Empty;
    }

    /// <summary>A color by name, resolved in the color set.</summary>
    public class ColorDefinition : System.IComparable<ColorDefinition> {
        public int CompareTo(ColorDefinition other) => string.Compare(Name, other?.Name, System.StringComparison.CurrentCulture);
        public ColorDefinition(string name) { Name = name; ColorPlain = ColorSet.All.FirstOrDefault(c => c.Name == name); }
        public ColorDefinition(Color color) { ColorPlain = color; Name = color?.Name; }
        public string Name { get; }
        public Color ColorPlain { get; }
        public BlankColorScheme ColorScheme => ColorPlain?.Scheme;
    }

    /// <summary>The tooth colors.</summary>
    public class ColorSet {
        internal static readonly List<Color> All = Catalog.Items("color").Select(e => new Color { ID = Catalog.Str(e, "id", Catalog.Str(e, "name")), Name = Catalog.Str(e, "name") }).ToList();
        public Color[] GetAll() => All.ToArray();
        /// <summary>Fills the set with the 16 classical shades.</summary>
        public void CreateDefaultColorSet() {
            All.Clear();
            foreach (string s in new[] { "A1", "A2", "A3", "A3.5", "A4", "B1", "B2", "B3", "B4", "C1", "C2", "C3", "C4", "D2", "D3", "D4" })
                All.Add(new Color { ID = s, Name = s });
        }
        /// <summary>Keeps the set for the session (the catalog file is read only).</summary>
        public void SaveAll() { }
    }

    public enum CategoryMappingType { None = 0, CategoryNone = 0, Margin, UDA, UDANoPattern, AutoUDA, Screw, ConnectorAuto, ConnectorUser, Milling_Boundary }

    /// <summary>A category number with its name for one kind of element.</summary>
    public class CategoryMapping {
        public CategoryMappingType Type { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public override string ToString() => string.IsNullOrEmpty(Name) ? Number.ToString() : Name;
    }

    /// <summary>The category mappings of the catalog.</summary>
    public class CategoryMappingSet {
        private static List<CategoryMapping> sAll;
        private static List<CategoryMapping> All => sAll ?? (sAll = Catalog.Items("categorymapping").Select(e => new CategoryMapping {
            Type = System.Enum.TryParse(Catalog.Str(e, "type"), out CategoryMappingType t) ? t : CategoryMappingType.None,
            Number = (int)Catalog.Num(e, "number"), Name = Catalog.Str(e, "name") }).ToList());
        public CategoryMapping[] GetAll(CategoryMappingType type) => All.Where(m => m.Type == type).ToArray();
        public bool HasMapping(CategoryMappingType type) => All.Any(m => m.Type == type);
    }

    /// <summary>An information field the user fills for a part.</summary>
    public class PartInformation {
        public string Name { get; set; }
        public string Label { get; set; }
        public bool Mandatory { get; set; }
        public bool Hidden { get; set; }
    }

    /// <summary>The part information fields of the catalog, read once and kept (with their edits) for the session.</summary>
    public class PartInformationSet {
        private static List<PartInformation> sAll;
        public PartInformation[] GetAll() => (sAll ?? (sAll = Catalog.Items("partinformation").Select(e => new PartInformation {
            Name = Catalog.Str(e, "name"), Label = Catalog.Str(e, "label", Catalog.Str(e, "name")),
            Mandatory = Catalog.Flag(e, "mandatory"), Hidden = Catalog.Flag(e, "hidden") }).ToList())).ToArray();
    }
}
