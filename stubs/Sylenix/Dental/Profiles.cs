// Stand-in for the CAM kernel's building element profiles (Sylenix.Dental): named parameter sets per material, with defaults;
// the catalog's connector, sinter pin and tag profiles, then those made in the session.
using System.Collections.Generic;
using System.Linq;

namespace Sylenix.Dental {
    /// <summary>Base of the profile kinds: name, material, preview image; profiles sort by name.</summary>
    public class ElementProfile : System.IComparable {
        public string Name { get; set; }
        public Material Mat { get; set; }
        public bool IsUserdefined { get; set; }
        public string PreviewImageFilePath { get; set; }
        public string PreviewImageUserFilePath { get; set; }
        public override string ToString() => Name ?? string.Empty;
        public int CompareTo(object other) => string.Compare(Name, (other as ElementProfile)?.Name, System.StringComparison.CurrentCulture);
    }

    /// <summary>Profiles of one kind for the session, with one default per material.</summary>
    public class ProfileSet<T> : System.IDisposable where T : ElementProfile {
        protected static readonly List<T> sAll = new List<T>();
        private static readonly HashSet<T> sDefaults = new HashSet<T>();
        public T[] GetAll() => sAll.ToArray();
        public T[] GetAll(Material material) => sAll.Where(p => material == null || Equals(p.Mat, material)).ToArray();
        public bool IsADefault(T profile) => sDefaults.Contains(profile);
        public void SetAsDefault(T profile) {
            if (profile == null) return;
            sDefaults.RemoveWhere(p => Equals(p.Mat, profile.Mat));
            sDefaults.Add(profile);
        }
        public void RemoveAsDefault(T profile) { sDefaults.Remove(profile); }
        protected T GetDefault() => sDefaults.FirstOrDefault() ?? sAll.FirstOrDefault();
        protected T AddProfile(T profile) { sAll.Add(profile); return profile; }
        protected void RemoveProfile(T profile) { sAll.Remove(profile); sDefaults.Remove(profile); }
        /// <summary>Adds the profiles the catalog holds under the element name (name, material, default="true"), made by create.</summary>
        protected static void LoadCatalog(string element, System.Func<System.Xml.Linq.XElement, T> create) {
            foreach (System.Xml.Linq.XElement e in Catalog.Items(element)) {
                T profile = create(e);
                profile.Name = Catalog.Str(e, "name");
                profile.Mat = MaterialSet.Find(Catalog.Str(e, "material", null));
                sAll.Add(profile);
                if (Catalog.Flag(e, "default")) sDefaults.Add(profile);
            }
        }
        /// <summary>Keeps the profiles for the session (the catalog file is read only).</summary>
        public void SaveAll() { }
        public void Dispose() { }
    }

    /// <summary>Parameters of connectors.</summary>
    public class ConnectorProfileParams {
        public int ShapeType { get; set; }
        public double Width { get; set; }
        public double Diameter { get; set; }
        public double Angle { get; set; }
        public double DistToPrep { get; set; }
        public int CutDepthPercentage { get; set; }
        public double CutSafetyDistToPart { get; set; }
        public bool IgnoreEquator { get; set; }
        public bool HonourPontics { get; set; }
        public int GroupSize { get; set; }
    }

    /// <summary>How connectors are generated for a group of parts.</summary>
    public class ConnectorGenerationProfile {
        public string Name { get; set; }
        public uint GroupSize { get; set; }
        public override string ToString() => Name ?? string.Empty;
    }

    /// <summary>A connector profile.</summary>
    public class ConnectorProfile : ElementProfile {
        public int ShapeType { get; set; }
        public double Width { get; set; }
        public double Size { get; set; }
        public double Angle { get; set; }
        public double DistToPrep { get; set; }
        public int CutDepthPercentage { get; set; }
        public double CutSafetyDistToPart { get; set; }
        public bool IgnoreEquator { get; set; }
        public bool HonourPontics { get; set; }
        public uint GroupSize { get; set; }
        public bool UseForScrewchannel { get; set; }
        /// <summary>One generation profile per group size from 1 to GroupSize.</summary>
        public ConnectorGenerationProfile[] GetAllConnectorGenerationProfiles() =>
            Enumerable.Range(1, (int)System.Math.Max(GroupSize, 1u)).Select(i => new ConnectorGenerationProfile { Name = Name + " " + i, GroupSize = (uint)i }).ToArray();
    }

    public class ConnectorProfileSet : ProfileSet<ConnectorProfile> {
        static ConnectorProfileSet() {
            LoadCatalog("connectorprofile", e => new ConnectorProfile { ShapeType = (int)Catalog.Num(e, "shape"), Width = Catalog.Num(e, "width"), Size = Catalog.Num(e, "size"),
                Angle = Catalog.Num(e, "angle"), DistToPrep = Catalog.Num(e, "disttoprep"), GroupSize = (uint)Catalog.Num(e, "groupsize", 1) });
        }
        public ConnectorProfile GetDefaultConnectorProfile() => GetDefault();
        public ConnectorProfile CreateNewConnectorProfile(string name, Material mat, ConnectorProfileParams p, bool forScrewchannel) => AddProfile(new ConnectorProfile {
            Name = name, Mat = mat, IsUserdefined = true, UseForScrewchannel = forScrewchannel, ShapeType = p.ShapeType, Width = p.Width, Size = p.Diameter,
            Angle = p.Angle, DistToPrep = p.DistToPrep, CutDepthPercentage = p.CutDepthPercentage, CutSafetyDistToPart = p.CutSafetyDistToPart,
            IgnoreEquator = p.IgnoreEquator, HonourPontics = p.HonourPontics, GroupSize = (uint)System.Math.Max(p.GroupSize, 0) });
        public void RemoveConnectorProfile(ConnectorProfile profile) { RemoveProfile(profile); }
    }

    /// <summary>A part tag profile.</summary>
    public class TagProfile : ElementProfile {
        public string ContentType { get; set; }
        public string ContentPattern { get; set; }
        public int ContentMaxChars { get; set; }
        public string ContentPlaceholder { get; set; }
        public string FontType { get; set; }
        public double TextHeight { get; set; }
        public bool OutlineClosed { get; set; }
        public bool Occlusal { get; set; }
    }

    public class TagProfileSet : ProfileSet<TagProfile> {
        static TagProfileSet() {
            LoadCatalog("tagprofile", e => new TagProfile { TextHeight = Catalog.Num(e, "textheight"), FontType = Catalog.Str(e, "font", null) });
        }
        public TagProfile GetDefaultTagProfile() => GetDefault();
        public TagProfile CreateNewTagProfile(string name, string contentType, string contentPattern, int contentMaxChars, string placeholder,
            string fontType, double textHeight, bool outlineClosed, bool occlusal, bool isLocalOnly, Material mat) => AddProfile(new TagProfile {
            Name = name, ContentType = contentType, ContentPattern = contentPattern, ContentMaxChars = contentMaxChars, ContentPlaceholder = placeholder,
            FontType = fontType, TextHeight = textHeight, OutlineClosed = outlineClosed, Occlusal = occlusal, Mat = mat, IsUserdefined = true });
        public void RemoveTagProfile(TagProfile profile) { RemoveProfile(profile); }
    }

    /// <summary>Parameters of sinter pins.</summary>
    public class SinterPinProfileParams {
        public double Diameter { get; set; }
        public double Angle { get; set; }
    }

    /// <summary>A sinter pin profile.</summary>
    public class SinterPinProfile : ElementProfile {
        public double Size { get; set; }
        public double Angle { get; set; }
    }

    public class SinterPinProfileSet : ProfileSet<SinterPinProfile> {
        static SinterPinProfileSet() {
            LoadCatalog("sinterpinprofile", e => new SinterPinProfile { Size = Catalog.Num(e, "size"), Angle = Catalog.Num(e, "angle") });
        }
        public SinterPinProfile GetDefaultSinterPinProfile() => GetDefault();
    }

    /// <summary>A sinter frame profile.</summary>
    public class SinterFrameProfile : ElementProfile { }

    public class SinterFrameProfileSet : ProfileSet<SinterFrameProfile> { }
}
