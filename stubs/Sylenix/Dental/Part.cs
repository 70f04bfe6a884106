// Stand-in for the CAM kernel's dental part (Sylenix.Dental): the model file's triangles (STL), its features, its data kept beside the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Sylenix.Geo;

namespace Sylenix.Dental {
    /// <summary>A dental part (one model file) and the features found or drawn on it.</summary>
    public class Part : DomainObject {
        private string mName;
        private IPartType mType;
        private readonly List<PrepLine> mPrepLines = new List<PrepLine>();
        private readonly List<ScrewChannel> mScrewChannels = new List<ScrewChannel>();
        private readonly List<PonticPos> mPontics = new List<PonticPos>();
        private readonly List<FeatureCurve> mFeatureCurves = new List<FeatureCurve>();

        public Part(string modelPath) {
            ModelPath = modelPath;
            mName = Path.GetFileNameWithoutExtension(modelPath ?? string.Empty);
            Facets = ReadFacets(modelPath);
            LocalBox = Extent(Facets.SelectMany(f => f));
            LoadInfo();
        }

        /// <summary>The file beside the model that keeps the part's data.</summary>
        private string InfoFile => string.IsNullOrEmpty(ModelPath) ? null : ModelPath + ".info.xml";

        /// <summary>Writes name, type and intended material, color and machine to the info file.</summary>
        internal void SaveInfo() {
            if (InfoFile == null || !Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(InfoFile)))) return;
            new XElement("part", new XAttribute("name", mName ?? string.Empty), new XAttribute("type", mType?.IdentifierString ?? string.Empty),
                new XAttribute("material", IntendedMaterial?.Name ?? string.Empty), new XAttribute("color", IntendedColor ?? string.Empty),
                new XAttribute("machine", IntendedMachine?.Name ?? string.Empty), new XAttribute("user", User ?? Environment.UserName),
                new XAttribute("prepared", GetPrepLines().Length > 0), new XAttribute("autofeatures", IsAutoFeatureDetected),
                UserProperties.GetProperties().Select(p => new XElement("datum", new XAttribute("name", p), UserProperties.GetValue(p)?.ToString() ?? string.Empty)))
                .Save(InfoFile);
        }

        private void LoadInfo() {
            if (InfoFile == null || !File.Exists(InfoFile)) return;
            XElement e = XElement.Load(InfoFile);
            if (!string.IsNullOrEmpty((string)e.Attribute("name"))) mName = (string)e.Attribute("name");
            mType = PartTypeSet.FromIdentifier((string)e.Attribute("type"));
            IntendedMaterial = MaterialSet.Find((string)e.Attribute("material"));
            IntendedColor = string.IsNullOrEmpty((string)e.Attribute("color")) ? null : (string)e.Attribute("color");
            IntendedMachine = MachinetoolSet.GetMachinetools().FirstOrDefault(m => m.Name == (string)e.Attribute("machine"));
            User = (string)e.Attribute("user");
            IsPrepared = (bool?)e.Attribute("prepared") ?? false;
            IsAutoFeatureDetected = (bool?)e.Attribute("autofeatures") ?? false;
            foreach (XElement d in e.Elements("datum")) UserProperties.SetValue((string)d.Attribute("name"), d.Value);
        }

        public string ModelPath { get; }
        /// <summary>The first nested part placing this part; its model records the part's undo steps.</summary>
        internal NestedPart Owner { get; set; }
        protected override DomainObject UndoParent => DomainParent ?? Owner;
        public string Name { get => mName; set => Set(mName, value, v => mName = v, "Name"); }
        public IPartType Type { get => mType; set => Set(mType, value, v => mType = v, "parttype"); }
        public string TypeIdentifier => mType?.IdentifierString;
        public bool IsAutoFeatureDetected { get; set; }
        /// <summary>Who saved the part's data last (from its info file).</summary>
        public string User { get; private set; }
        /// <summary>Whether the part had prep lines when its data was saved.</summary>
        public bool IsPrepared { get; private set; }
        public Properties UserProperties { get; } = new Properties();
        public ObjectMessages Messages { get; } = new ObjectMessages();
        public Matrix3d BaseTransformation { get; set; } = new Matrix3d();
        public Material IntendedMaterial { get; set; }
        public string IntendedColor { get; set; }
        public Machinetool IntendedMachine { get; set; }
        public Vector3d OcclusalInsertionDirection { get; set; } = new Vector3d(0, 0, 1);
        public Vector3d BuccalDirection { get; set; } = new Vector3d(0, -1, 0);
        /// <summary>Extent of the model in its own coordinates.</summary>
        public BoundingBox3d LocalBox { get; }
        /// <summary>The model's triangles (from an STL file), in part coordinates.</summary>
        public IReadOnlyList<Point3d[]> Facets { get; }
        public bool HasErrorMessage() => Messages.HasError();

        public PrepLine[] GetPrepLines() => mPrepLines.Where(p => !p.IsDeleted()).ToArray();
        public ScrewChannel[] GetAllScrewChannels() => mScrewChannels.Where(s => !s.IsDeleted()).ToArray();
        public ScrewChannel[] GetImplantInterfaces() => GetAllScrewChannels().Where(s => s.Type == ScrewChannelType.SCREW_CHANNEL_IMPLANT).ToArray();
        public ScrewChannel[] GetAnyHoles() => GetAllScrewChannels().Where(s => s.Type != ScrewChannelType.SCREW_CHANNEL_IMPLANT).ToArray();
        public PonticPos[] GetPonticPositions() => mPontics.Where(p => !p.IsDeleted()).ToArray();

        public PrepLine AddPrepLine(PrepLine p) => AddChild(mPrepLines, p);
        public ScrewChannel AddScrewChannel(ScrewChannel s) => AddChild(mScrewChannels, s);
        public PonticPos AddPonticPos(PonticPos p) => AddChild(mPontics, p);
        public FeatureCurve AddFeatureCurve(FeatureCurve f) => AddChild(mFeatureCurves, f);
        public void RemoveFeatureCurve(FeatureCurve f) { f?.SetDeleted(); }
        internal FeatureCurve[] GetFeatureCurves() => mFeatureCurves.Where(f => !f.IsDeleted()).ToArray();

        /// <summary>Moves the prep line's points toward its centre by at most maxDist.</summary>
        public void ModifyToInnerPrepLine(PrepLine prep, double maxDist) {
            if (prep?.Curve == null || prep.Curve.Points.Count == 0) return;
            Point3d c = Centroid(prep.Curve.Points);
            for (int i = 0; i < prep.Curve.Points.Count; i++) {
                Vector3d d = c - prep.Curve.Points[i];
                prep.Curve.Points[i] = prep.Curve.Points[i] + d.Normalize() * Math.Min(maxDist, d.Length);
            }
            prep.RaiseFieldChanged("Curve");
        }

        internal static Point3d Centroid(IList<Point3d> pts) =>
            new Point3d(pts.Average(p => p.X), pts.Average(p => p.Y), pts.Average(p => p.Z));

        /// <summary>Extent of the points; an empty box at the origin when there are none.</summary>
        internal static BoundingBox3d Extent(IEnumerable<Point3d> points) {
            var pts = points.ToList();
            if (pts.Count == 0) return new BoundingBox3d(new Point3d(), new Point3d());
            return new BoundingBox3d(new Point3d(pts.Min(p => p.X), pts.Min(p => p.Y), pts.Min(p => p.Z)),
                new Point3d(pts.Max(p => p.X), pts.Max(p => p.Y), pts.Max(p => p.Z)));
        }

        /// <summary>The triangles of an STL file (ASCII or binary); none for other files.</summary>
        private static List<Point3d[]> ReadFacets(string file) {
            var facets = new List<Point3d[]>();
            if (string.IsNullOrEmpty(file) || !File.Exists(file) || !file.EndsWith(".stl", StringComparison.OrdinalIgnoreCase)) return facets;
            byte[] data = File.ReadAllBytes(file);
            if (data.Length >= 84 && 84 + 50L * BitConverter.ToUInt32(data, 80) == data.Length) {
                for (int off = 84; off + 50 <= data.Length; off += 50)
                    facets.Add(Enumerable.Range(0, 3).Select(v => off + 12 + v * 12)
                        .Select(o => new Point3d(BitConverter.ToSingle(data, o), BitConverter.ToSingle(data, o + 4), BitConverter.ToSingle(data, o + 8))).ToArray());
                return facets;
            }
            var corners = new List<Point3d>();
            foreach (string line in File.ReadLines(file)) {
                string[] t = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length != 4 || t[0] != "vertex") continue;
                corners.Add(new Point3d(double.Parse(t[1], CultureInfo.InvariantCulture), double.Parse(t[2], CultureInfo.InvariantCulture), double.Parse(t[3], CultureInfo.InvariantCulture)));
                if (corners.Count == 3) { facets.Add(corners.ToArray()); corners.Clear(); }
            }
            return facets;
        }
    }
}
