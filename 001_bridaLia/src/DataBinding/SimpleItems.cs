using Sylenix.Dental;

namespace bridaLia.DataBinding
{
    /// <summary>A colour offered in the part and project lists.</summary>
    public class ColorItem
    {
        public ColorItem(ColorDefinition colorDef)
        {
            ColorDef = colorDef;
        }

        public ColorDefinition ColorDef { get; }

        public string Name => ColorDef?.Name ?? string.Empty;

        public override string ToString() => Name;
    }

    /// <summary>A material offered in the part list.</summary>
    public class MaterialItem
    {
        public MaterialItem(Material material)
        {
            Material = material;
        }

        public Material Material { get; }

        public string Name => Material?.Name ?? string.Empty;

        public override string ToString() => Name;
    }

    /// <summary>A new project choice: a machine with one of its fixture types.</summary>
    public class NewProjectItem
    {
        public NewProjectItem(Machinetool machinetool, FixtureType fixtureType)
        {
            Machinetool = machinetool;
            FixtureType = fixtureType;
        }

        public Machinetool Machinetool { get; }
        public FixtureType FixtureType { get; }

        public string Name => (Machinetool?.Name ?? string.Empty) + " - " + (FixtureType?.Name ?? string.Empty);

        public override string ToString() => Name;
    }
}
