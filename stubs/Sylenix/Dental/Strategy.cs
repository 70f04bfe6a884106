// Stand-in for the CAM kernel's mill strategies (Sylenix.Dental): profiles of jobs with parameters, assigned to parts.
using System.Collections.Generic;
using System.Linq;
using Sylenix.Utils;

namespace Sylenix.Dental {
    public enum ProfileLevel { User, Service, Administrator }

    public enum CoolantValue { Unused = -1, NoCoolant = 0, Water = 1, DepositSuck = 2, DepositSuckThoroughBub = 3 }

    /// <summary>A value of an enumeration with its label (choice lists).</summary>
    public class EnumItem {
        public EnumItem(object value, LocString label) { Value = value; Label = label; }
        public object Value { get; }
        public LocString Label { get; }
        public override string ToString() => Label?.GetString() ?? string.Empty;
    }

    /// <summary>The coolant choices of strategy and job parameters.</summary>
    public static class CoolantDescriptor {
        public static List<EnumItem> CoolantItems => new[] { CoolantValue.NoCoolant, CoolantValue.Water, CoolantValue.DepositSuck, CoolantValue.DepositSuckThoroughBub }
            .Select(c => new EnumItem((int)c, new LocString("Coolant_" + c, c.ToString()))).ToList();
        public static List<EnumItem> JobCoolantItems => new[] { new EnumItem((int)CoolantValue.Unused, new LocString("Coolant_Unused", "Unused")) }.Concat(CoolantItems).ToList();
    }

    /// <summary>What a strategy profile is meant for: a part type (null for any).</summary>
    public class MillTemplateType {
        public IPartType PartType { get; private set; }
        public static MillTemplateType PartTypeDependent(IPartType type) => new MillTemplateType { PartType = type };
    }

    /// <summary>The kind of machining a job does.</summary>
    public class MillTemplate {
        public string Type { get; set; }
        public LocString Name { get; set; }
    }

    /// <summary>One machining job of a strategy with its parameters.</summary>
    public class MillStrategyJob {
        public string Name { get; set; }
        public MillTemplate Template { get; set; }
        public Properties Parameters { get; } = new Properties();
        public bool GetCalculate(bool overwrite, bool inherit) => Parameters.GetValue("calculate", overwrite, inherit) as bool? ?? true;
        public void SetCalculate(bool calculate, bool overwrite, bool inherit) { Parameters.SetValue("calculate", calculate, overwrite, inherit); }

        internal MillStrategyJob Copy() {
            var job = new MillStrategyJob { Name = Name, Template = Template };
            foreach (string p in Parameters.GetProperties()) job.Parameters.SetValue(p, Parameters.GetValue(p, false, false));
            return job;
        }
    }

    /// <summary>A named strategy profile: jobs for some part types.</summary>
    public class MillStrategyProfile {
        public string Name { get; set; }
        public List<MillStrategyJob> Jobs { get; } = new List<MillStrategyJob>();
        /// <summary>Identifiers of the part types the profile is for; empty for any.</summary>
        public List<string> PartTypes { get; } = new List<string>();
        public bool IsAssignableTo(MillTemplateType type) =>
            PartTypes.Count == 0 || type?.PartType == null || PartTypes.Any(t => type.PartType.IsFromBaseType(PartTypeSet.FromIdentifier(t)));
        public override string ToString() => Name ?? string.Empty;
    }

    /// <summary>The strategy profiles of the catalog.</summary>
    public class MillStrategyProfileSet {
        private static List<MillStrategyProfile> sAll;
        internal static List<MillStrategyProfile> All => sAll ?? (sAll = Catalog.Items("millstrategy").Select(e => {
            var p = new MillStrategyProfile { Name = Catalog.Str(e, "name") };
            p.PartTypes.AddRange(Catalog.Str(e, "parttypes").Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries));
            p.Jobs.AddRange(e.Elements("job").Select(j => new MillStrategyJob {
                Name = Catalog.Str(j, "name"), Template = new MillTemplate { Type = Catalog.Str(j, "template"), Name = new LocString(Catalog.Str(j, "name")) }
            }));
            return p;
        }).ToList());
        public MillStrategyProfile[] GetAll() => All.ToArray();
        /// <summary>Opens the protected strategy database at a level; not licensed here, so always refused.</summary>
        public static bool TryDecryptDatabase(ProfileLevel level) => false;
    }

    /// <summary>The strategy of one part: a copy of a profile's jobs, possibly changed.</summary>
    public class MillStrategy {
        public MillStrategyProfile BaseProfile { get; private set; }
        public List<MillStrategyJob> Jobs { get; } = new List<MillStrategyJob>();

        public void Assign(MillStrategyProfile profile) {
            BaseProfile = profile;
            Jobs.Clear();
            if (profile != null) Jobs.AddRange(profile.Jobs.Select(j => j.Copy()));
        }

        /// <summary>Whether the jobs still have the profile's parameters.</summary>
        public bool IsEqualToBaseProfile() {
            if (BaseProfile == null || BaseProfile.Jobs.Count != Jobs.Count) return BaseProfile == null && Jobs.Count == 0;
            for (int i = 0; i < Jobs.Count; i++) {
                Properties a = Jobs[i].Parameters, b = BaseProfile.Jobs[i].Parameters;
                if (a.GetProperties().Union(b.GetProperties()).Any(p => !Equals(a.GetValue(p), b.GetValue(p)))) return false;
            }
            return true;
        }
    }
}
