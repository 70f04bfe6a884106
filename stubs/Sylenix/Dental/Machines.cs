// Stand-in for the CAM kernel's machine catalog (Sylenix.Dental): machine tools, fixtures and their slots, tools and holders.
using System.Collections.Generic;
using System.Linq;

namespace Sylenix.Dental {
    /// <summary>State of the connection to a milling machine.</summary>
    public enum MachineConnect {
        Init, Started, Running, Suspended, Finished, Cancelled, Error, ServerError,
        MachineCommandEnd, MachineCommandExternal, MachineError, MachineFatal
    }

    /// <summary>A laser sintering machine of a hybrid (sinter and mill) process.</summary>
    public class LSMachine {
        public LSMachine(object machineType) { MachineType = machineType; }
        /// <summary>The machine type it was created from.</summary>
        public object MachineType { get; }
        /// <summary>True once the machine was set up for the current project.</summary>
        public bool IsInitialized { get; set; }
        public string Name => MachineType?.ToString() ?? string.Empty;
    }

    /// <summary>The laser sintering machine types of the catalog (by name).</summary>
    public static class LSMachineTypeSet {
        public static string[] GetAll() => Catalog.Items("lsmachinetype").Select(e => Catalog.Str(e, "name")).ToArray();
    }

    /// <summary>A milling machine type.</summary>
    public class Machinetool {
        public string Name { get; set; }
        public string OmaPath { get; set; }
        public Properties Properties { get; } = new Properties();
        public override bool Equals(object obj) => obj is Machinetool m && m.Name == Name;
        public override int GetHashCode() => Name?.GetHashCode() ?? 0;
        public override string ToString() => Name ?? string.Empty;
    }

    /// <summary>The machine tools of the catalog.</summary>
    public static class MachinetoolSet {
        private static List<Machinetool> sAll;
        public static Machinetool[] GetMachinetools() => (sAll ?? (sAll = Catalog.Items("machinetool")
            .Select(e => new Machinetool { Name = Catalog.Str(e, "name"), OmaPath = Catalog.Str(e, "omapath") }).ToList())).ToArray();
    }

    /// <summary>One slot of a fixture type.</summary>
    public class FixtureSlotInfo {
        public uint Index { get; set; }
        public string Name { get; set; }
    }

    /// <summary>A fixture type: its slots and the machines it fits.</summary>
    public class FixtureType {
        public string ID { get; set; }
        public string Name { get; set; }
        public int NrOfSlots { get; set; }
        public List<string> Machinetools { get; } = new List<string>();
        /// <summary>Names of the blank geometries (and geometry groups) the slots take; empty for any.</summary>
        public List<string> BlankGeometries { get; } = new List<string>();
        public string[] Instances { get; set; } = new string[0];
        public string Thumbnail { get; set; }
        public Properties Properties { get; } = new Properties();
        public BlankGeometry[] GetAllBlankGeometryFilters() => new BlankGeometrySet().GetAll().Where(g => BlankGeometries.Contains(g.Name)).ToArray();
        public BlankGeometryGroup[] GetAllBlankGeometryGroupFilters() => new BlankGeometrySet().GetAll()
            .Select(g => g.BelongsToGroup).Where(g => g != null && BlankGeometries.Contains(g.Name)).Distinct().ToArray();
        public string[] GetAvailableInstances() => Instances;
        public string ThumbnailFile() => Thumbnail;
        /// <summary>Thumbnail of one slot: the fixture thumbnail with the slot number before the extension.</summary>
        public string SlotThumbnailFile(int slot) => string.IsNullOrEmpty(Thumbnail) ? null
            : System.IO.Path.ChangeExtension(Thumbnail, null) + "_" + slot + System.IO.Path.GetExtension(Thumbnail);
        public FixtureSlotInfo GetFixtureSlotInfo(long idx) => idx >= 0 && idx < NrOfSlots ? new FixtureSlotInfo { Index = (uint)idx, Name = (idx + 1).ToString() } : null;
        public override bool Equals(object obj) => obj is FixtureType f && f.ID == ID;
        public override int GetHashCode() => ID?.GetHashCode() ?? 0;
        public override string ToString() => Name ?? string.Empty;
    }

    /// <summary>The fixture types of the catalog.</summary>
    public static class FixtureTypeSet {
        private static List<FixtureType> sAll;
        public static FixtureType[] GetAll() => (sAll ?? (sAll = Catalog.Items("fixturetype").Select(e => {
            var t = new FixtureType { ID = Catalog.Str(e, "id", Catalog.Str(e, "name")), Name = Catalog.Str(e, "name"), NrOfSlots = (int)Catalog.Num(e, "slots", 1) };
            t.Machinetools.AddRange(Catalog.Str(e, "machinetools").Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries));
            t.BlankGeometries.AddRange(Catalog.Str(e, "geometries").Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries));
            t.Instances = Catalog.Str(e, "instances").Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries);
            t.Thumbnail = Catalog.Str(e, "thumbnail", null);
            return t;
        }).ToList())).ToArray();

        /// <summary>The fixture types that fit the machine tool (all for null), optionally holding the blank type's geometry.</summary>
        public static FixtureType[] GetAllMatching(Machinetool machinetool, BlankType blankType) =>
            GetAll().Where(f => machinetool == null || f.Machinetools.Count == 0 || f.Machinetools.Contains(machinetool.Name)).ToArray();
    }

    /// <summary>A fixture (instance of a fixture type) on the machine.</summary>
    public class Fixture {
        public Fixture(FixtureType type) { Type = type; }
        public FixtureType Type { get; }
        public string Name => Type?.Name;
        public int NrOfSlots => Type?.NrOfSlots ?? 0;
        public string InstanceId { get; set; }
    }

    /// <summary>A milling tool.</summary>
    public class Tool {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public double Diameter { get; set; }
    }

    /// <summary>The tools usable with a model's machine tool (catalog entries naming it, or naming none); read once and kept for the session.</summary>
    public class ToolSet {
        private static List<KeyValuePair<string, Tool>> sAll;
        public Tool[] GetAll(DomainModel model) => (sAll ?? (sAll = Catalog.Items("tool")
            .Select(e => new KeyValuePair<string, Tool>(Catalog.Str(e, "machinetool"), new Tool { ID = (int)Catalog.Num(e, "id"), Name = Catalog.Str(e, "name"), Type = Catalog.Str(e, "type"), Diameter = Catalog.Num(e, "diameter") })).ToList()))
            .Where(t => t.Key == "" || t.Key == model?.GetMachinetool()?.Name).Select(t => t.Value).ToArray();
    }

    /// <summary>A tool holder.</summary>
    public class ToolHolder {
        public string Name { get; set; }
    }

    /// <summary>The tool holders usable with a model's machine tool; read once and kept for the session.</summary>
    public class ToolHolderSet {
        private static List<KeyValuePair<string, ToolHolder>> sAll;
        public ToolHolder[] GetAll(DomainModel model) => (sAll ?? (sAll = Catalog.Items("toolholder")
            .Select(e => new KeyValuePair<string, ToolHolder>(Catalog.Str(e, "machinetool"), new ToolHolder { Name = Catalog.Str(e, "name") })).ToList()))
            .Where(t => t.Key == "" || t.Key == model?.GetMachinetool()?.Name).Select(t => t.Value).ToArray();
    }

    /// <summary>A place of a machine's tool magazine and the tool in it.</summary>
    public class MagazineEntry {
        public MagazineEntry() { }
        public MagazineEntry(MagazineEntry other) { Id = other.Id; Position = other.Position; Name = other.Name; Type = other.Type; }
        public int Id { get; set; }
        public int Position { get; set; }
        public string Name { get; set; }
        /// <summary>Type id of the tool; 0 for an empty place.</summary>
        public int Type { get; set; }
        public bool IsEmpty => Type == 0;
    }
}
