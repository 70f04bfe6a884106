// Stand-in for the CAM kernel's dental part (Sylenix.Dental): the model file's triangles (STL, PLY, OBJ, OFF), its features, its data kept beside the file.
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

        /// <summary>Writes name, type, intended material, color and machine, and the features to the info file.</summary>
        internal void SaveInfo() {
            if (InfoFile == null || !Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(InfoFile)))) return;
            new XElement("part", new XAttribute("name", mName ?? string.Empty), new XAttribute("type", mType?.IdentifierString ?? string.Empty),
                new XAttribute("material", IntendedMaterial?.Name ?? string.Empty), new XAttribute("color", IntendedColor ?? string.Empty),
                new XAttribute("machine", IntendedMachine?.Name ?? string.Empty), new XAttribute("user", User ?? Environment.UserName),
                new XAttribute("prepared", GetPrepLines().Length > 0), new XAttribute("autofeatures", IsAutoFeatureDetected),
                UserProperties.GetProperties().Select(p => new XElement("datum", new XAttribute("name", p), UserProperties.GetValue(p)?.ToString() ?? string.Empty)),
                ProjectXml.PartFeatures(this))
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
            ProjectXml.LoadPartFeatures(this, e);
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
        private Matrix3d mBaseTransformation = new Matrix3d();
        /// <summary>Part coordinates to those the part is placed in (its milling direction along -z); kept in the info file.</summary>
        public Matrix3d BaseTransformation { get => mBaseTransformation; set => Set(mBaseTransformation, value ?? new Matrix3d(), v => mBaseTransformation = v, "BaseTransformation"); }
        public Material IntendedMaterial { get; set; }
        public string IntendedColor { get; set; }
        public Machinetool IntendedMachine { get; set; }
        public Vector3d OcclusalInsertionDirection { get; set; } = new Vector3d(0, 0, 1);
        public Vector3d BuccalDirection { get; set; } = new Vector3d(0, -1, 0);
        /// <summary>Extent of the model in its own coordinates.</summary>
        public BoundingBox3d LocalBox { get; }
        /// <summary>The model's triangles (from its model file), in part coordinates.</summary>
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

        /// <summary>The model files the kernel reads: STL, PLY, OBJ and OFF.</summary>
        public static bool IsModelFile(string file) => new[] { ".stl", ".ply", ".obj", ".off" }.Contains(Path.GetExtension(file ?? string.Empty).ToLowerInvariant());

        private static readonly char[] Blanks = { ' ', '\t', '\r', '\n' };
        private static double Num(string s) => double.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>The triangles of a model file (STL ASCII or binary, PLY ASCII or binary, OBJ, OFF); none for other files.</summary>
        private static List<Point3d[]> ReadFacets(string file) {
            var facets = new List<Point3d[]>();
            if (string.IsNullOrEmpty(file) || !File.Exists(file) || !IsModelFile(file)) return facets;
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (ext == ".obj") return ReadObj(file);
            if (ext == ".off") return ReadOff(file);
            if (ext == ".ply") return ReadPly(file);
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

        /// <summary>The triangles of polygons given as vertex indices (fans from each polygon's first vertex).</summary>
        private static List<Point3d[]> Triangles(List<Point3d> vertices, IEnumerable<int[]> faces) =>
            faces.SelectMany(f => Enumerable.Range(1, Math.Max(0, f.Length - 2)).Select(i => new[] { vertices[f[0]], vertices[f[i]], vertices[f[i + 1]] })).ToList();

        /// <summary>OBJ: "v x y z" vertices, "f a b c ..." faces (1-based, negative counted back, "a/t/n" forms).</summary>
        private static List<Point3d[]> ReadObj(string file) {
            var vertices = new List<Point3d>();
            var faces = new List<int[]>();
            foreach (string line in File.ReadLines(file)) {
                string[] t = line.Split(Blanks, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length >= 4 && t[0] == "v") vertices.Add(new Point3d(Num(t[1]), Num(t[2]), Num(t[3])));
                else if (t.Length >= 4 && t[0] == "f")
                    faces.Add(t.Skip(1).Select(v => int.Parse(v.Split('/')[0], CultureInfo.InvariantCulture)).Select(i => i < 0 ? vertices.Count + i : i - 1).ToArray());
            }
            return Triangles(vertices, faces);
        }

        /// <summary>OFF: the header ("OFF", counts of vertices and faces), a vertex per line, then "n i j k ..." faces (0-based).</summary>
        private static List<Point3d[]> ReadOff(string file) {
            List<string[]> lines = File.ReadLines(file).Select(l => l.Split('#')[0].Split(Blanks, StringSplitOptions.RemoveEmptyEntries)).Where(t => t.Length > 0).ToList();
            if (lines.Count == 0) return new List<Point3d[]>();
            string[] counts = lines[0][0].EndsWith("OFF") ? lines[0].Skip(1).ToArray() : lines[0];
            int first = 1;
            if (counts.Length == 0 && lines.Count > 1) { counts = lines[1]; first = 2; }
            int nv = int.Parse(counts[0], CultureInfo.InvariantCulture), nf = int.Parse(counts[1], CultureInfo.InvariantCulture);
            List<Point3d> vertices = lines.Skip(first).Take(nv).Select(t => new Point3d(Num(t[0]), Num(t[1]), Num(t[2]))).ToList();
            return Triangles(vertices, lines.Skip(first + nv).Take(nf).Select(t => t.Skip(1).Take(int.Parse(t[0], CultureInfo.InvariantCulture)).Select(int.Parse).ToArray()));
        }

        /// <summary>PLY (ASCII or binary): the x, y, z of the "vertex" elements and the vertex index lists of the "face" elements.</summary>
        private static List<Point3d[]> ReadPly(string file) {
            byte[] data = File.ReadAllBytes(file);
            string text = System.Text.Encoding.ASCII.GetString(data);
            int end = text.IndexOf("end_header", StringComparison.Ordinal);
            if (end < 0) return new List<Point3d[]>();
            int pos = text.IndexOf('\n', end) + 1;
            var elements = new List<Tuple<string, int, List<string[]>>>();
            string format = "ascii";
            foreach (string[] t in text.Substring(0, end).Split('\n').Select(l => l.Split(Blanks, StringSplitOptions.RemoveEmptyEntries)).Where(t => t.Length > 1)) {
                if (t[0] == "format") format = t[1];
                else if (t[0] == "element") elements.Add(Tuple.Create(t[1], int.Parse(t[2], CultureInfo.InvariantCulture), new List<string[]>()));
                else if (t[0] == "property" && elements.Count > 0) elements[elements.Count - 1].Item3.Add(t.Skip(1).ToArray());
            }
            Func<string, double> next;
            if (format == "ascii") {
                IEnumerator<string> tokens = ((IEnumerable<string>)text.Substring(pos).Split(Blanks, StringSplitOptions.RemoveEmptyEntries)).GetEnumerator();
                next = type => tokens.MoveNext() ? Num(tokens.Current) : 0;
            } else {
                bool swap = (format == "binary_big_endian") == BitConverter.IsLittleEndian;
                next = type => {
                    int size = type.Contains("char") || type.EndsWith("8") ? 1 : type.Contains("short") || type.EndsWith("16") ? 2 : type == "double" || type == "float64" ? 8 : 4;
                    byte[] b = new byte[8];
                    Array.Copy(data, pos, b, 0, size);
                    pos += size;
                    if (swap) Array.Reverse(b, 0, size);
                    switch (type) {
                        case "char": case "int8": return (sbyte)b[0];
                        case "uchar": case "uint8": return b[0];
                        case "short": case "int16": return BitConverter.ToInt16(b, 0);
                        case "ushort": case "uint16": return BitConverter.ToUInt16(b, 0);
                        case "int": case "int32": return BitConverter.ToInt32(b, 0);
                        case "uint": case "uint32": return BitConverter.ToUInt32(b, 0);
                        case "float": case "float32": return BitConverter.ToSingle(b, 0);
                        default: return BitConverter.ToDouble(b, 0);
                    }
                };
            }
            var vertices = new List<Point3d>();
            var faces = new List<int[]>();
            foreach (var element in elements) {
                for (int i = 0; i < element.Item2; i++) {
                    var values = new Dictionary<string, double>();
                    int[] indices = null;
                    foreach (string[] p in element.Item3) {
                        if (p[0] != "list") { values[p[1]] = next(p[0]); continue; }
                        int[] list = Enumerable.Range(0, (int)next(p[1])).Select(_ => (int)next(p[2])).ToArray();
                        if (p[3].StartsWith("vertex_ind")) indices = list;
                    }
                    if (element.Item1 == "vertex") vertices.Add(new Point3d(values["x"], values["y"], values["z"]));
                    else if (element.Item1 == "face" && indices != null) faces.Add(indices);
                }
            }
            return Triangles(vertices, faces);
        }
    }
}
