// Stand-in for the CAM kernel's toolpath calculation (Sylenix.Dental): plain contour passes per part and job, NC files and calcinfo.xml;
// or the slicing of the parts into layers for the laser sintering machine, CLI files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Sylenix.Geo;

namespace Sylenix.Dental {
    public enum Answer { DefaultBehavior, Yes, No }
    public enum Buttons { YesNo, YesNoDefaultCancel }

    public delegate void CalculationStatusChangedHandler(object sender, CalculationStatus status);
    public delegate void ProgressOutputHandler(object sender, int nth, int nall);
    public delegate void MessageOutputHandler(object sender, string msg, bool overwriteLast, bool serious);
    public delegate Answer QuestionOutputHandler(object sender, string msg, Buttons buttons);
    public delegate void NCCalculationStatusChangedHandler(object sender, bool finalEvent, string statusFile);

    /// <summary>Calculates the toolpaths of parts: z-level contour passes around each part, one NC file per blank;
    /// or slices the parts: the contours of their triangles in layers, one CLI file per part.</summary>
    public class ModelCalculator : IDisposable {
        private const double StepDown = 0.5, FeedMmPerS = 25, RapidMmPerS = 250, LayerHeight = 0.05;
        private readonly DomainModel mModel;
        private readonly string mScreenDumpPath, mProjDocPath;
        private readonly NestedPart[] mOrder;
        private readonly Queue<NestedPart> mPending = new Queue<NestedPart>();
        private readonly List<XElement> mResults = new List<XElement>();
        private SynchronizationContext mContext;
        private int mCount, mDone;
        private bool mSuspended, mCancelled, mWarnings, mInPart, mScheduled;

        public event CalculationStatusChangedHandler CalculationStatusChanged;
        public event ProgressOutputHandler ProgressOutput;
        public event MessageOutputHandler MessageOutput;
        public event QuestionOutputHandler QuestionOutput;
        public event NCCalculationStatusChangedHandler NCCalculationStatusChanged;

        public ModelCalculator(DomainModel model, string screenDumpPath, string projDocPath, NestedPart[] calcOrder) {
            mModel = model; mScreenDumpPath = screenDumpPath; mProjDocPath = projDocPath; mOrder = calcOrder;
        }

        public string CalculationPath { get; private set; }
        public bool IsRunning { get; private set; }
        public CalculationSuccess Success { get; private set; } = CalculationSuccess.NotCalculated;
        /// <summary>True: the parts are sliced into layers (laser sintering) instead of milled.</summary>
        public bool Slicing { get; set; }
        /// <summary>Parameters asked before a calculation; this calculator needs none.</summary>
        public object PreCalculationParams => null;
        public string PreCalculationParamsLabel => string.Empty;

        /// <summary>Checks that the parts fit into the blank; the reason goes to text.</summary>
        public bool ExternalCanCalculateCheck(Blank blank, NestedPart[] parts, out string text) {
            text = string.Empty;
            if (blank?.Type == null) text = "No blank.";
            else if (parts == null || parts.Length == 0) text = "No parts.";
            else {
                double usable = blank.Type.UsableHeight > 0 ? blank.Type.UsableHeight : blank.Type.Height;
                NestedPart high = usable > 0 ? parts.FirstOrDefault(p => p != null && p.Model?.GetBlank() == blank && p.RequiredHeight > usable) : null;
                if (high != null) {
                    text = string.Format(CultureInfo.InvariantCulture, "{0} needs {1:0.##} mm, the blank has {2:0.##} mm.", high.Part.Name, high.RequiredHeight, usable);
                    high.Messages.Add(new ObjectMessageItem(MessageTypes.Height, MessageSeverity.Error, new Sylenix.Utils.LocString(text)));
                }
            }
            return text.Length == 0;
        }

        /// <summary>Starts calculating the parts (in the calculation order given at creation, if any).</summary>
        public void StartCalculations(NestedPart[] parts) {
            if (IsRunning || parts == null) return;
            var list = parts.Where(p => p != null && !p.IsDeleted()).ToList();
            if (mOrder != null) list = mOrder.Where(list.Contains).Concat(list.Where(p => !mOrder.Contains(p))).ToList();
            string root = AppGlobals.Instance().GetValue("calculationpath") as string
                ?? Path.Combine(Path.GetDirectoryName(mModel?.ProjectFile ?? Path.Combine(Path.GetTempPath(), "Sylenix", "x")), "Calculations");
            CalculationPath = Path.Combine(root, DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture));
            Directory.CreateDirectory(CalculationPath);
            mPending.Clear(); mResults.Clear();
            list.ForEach(mPending.Enqueue);
            mCount = list.Count; mDone = 0; mCancelled = mSuspended = mWarnings = false;
            Success = CalculationSuccess.NotCalculated;
            IsRunning = true;
            mContext = SynchronizationContext.Current;
            RaiseStatus(CalculationStatus.Starting);
            RaiseStatus(CalculationStatus.Running);
            Next();
        }

        public void SuspendCalculations() { if (IsRunning && !mSuspended) { mSuspended = true; RaiseStatus(CalculationStatus.Suspended); } }
        public void ResumeCalculations() { if (IsRunning && mSuspended) { mSuspended = false; RaiseStatus(CalculationStatus.Running); Next(); } }
        /// <summary>Ends the calculation: at once between two parts, else once the current part is done.</summary>
        public void CancelCalculations() {
            if (!IsRunning) return;
            mCancelled = true;
            if (!mInPart) Finish();
        }

        /// <summary>The caller has finished its end-of-calculation work.</summary>
        public void ExternalEndCalculationEvent() { IsRunning = false; }

        /// <summary>Calculates the next part on the caller's thread, after the thread has drawn the progress and taken
        /// input (pause, stop) between parts; at once without a caller's thread.</summary>
        private void Next() {
            if (mContext == null) { while (IsRunning && !mSuspended && Step()) { } return; }
            if (mScheduled) return;
            mScheduled = true;
            Task.Delay(1).ContinueWith(_ => mContext.Post(s => { mScheduled = false; Step(); }, null));
        }

        private bool Step() {
            if (mSuspended || !IsRunning) return false;
            if (mCancelled || mPending.Count == 0) { Finish(); return false; }
            NestedPart np = mPending.Dequeue();
            mInPart = true;
            if (Slicing) SlicePart(np); else CalculatePart(np);
            mInPart = false;
            mDone++;
            ProgressOutput?.Invoke(this, mDone, mCount);
            if (mContext != null) Next();
            return true;
        }

        /// <summary>Z-level passes around the part's outline, per job of its strategy.</summary>
        private void CalculatePart(NestedPart np) {
            MessageOutput?.Invoke(this, "Calculating " + np.Part.Name, false, false);
            BoundingBox3d box = np.BoundingBox;
            var jobs = np.MillStrategy?.Jobs.Where(j => j.GetCalculate(true, false)).Select(j => j.Name).ToList() ?? new List<string>();
            if (jobs.Count == 0) jobs.Add("Contour");
            if (box.IsEmpty || box.Maximum.Z - box.Minimum.Z <= 0) {
                mWarnings = true;
                MessageOutput?.Invoke(this, np.Part.Name + ": no geometry, nothing to mill.", false, true);
                np.Messages.Add(new ObjectMessageItem(MessageTypes.Calculation, MessageSeverity.Warning, new Sylenix.Utils.LocString("No geometry, nothing to mill.")));
                if (Ask(np.Part.Name + " has no geometry. Continue with the other parts?", Buttons.YesNo) == Answer.No) mCancelled = true;
            }
            int levels = box.IsEmpty ? 0 : (int)Math.Ceiling((box.Maximum.Z - box.Minimum.Z) / StepDown);
            double perimeter = box.IsEmpty ? 0 : 2 * ((box.Maximum.X - box.Minimum.X) + (box.Maximum.Y - box.Minimum.Y));
            var nc = new StringBuilder().AppendLine("%").AppendLine("(" + np.Part.Name + ")").AppendLine("G90 G21");
            for (int j = 0; j < jobs.Count; j++) {
                nc.AppendLine("(" + jobs[j] + ")").AppendLine("T" + (j + 1) + " M6");
                for (int l = 0; l < levels; l++) {
                    double z = box.Maximum.Z - (l + 1) * StepDown;
                    nc.AppendLine(Fmt("G0 X{0:0.###} Y{1:0.###} Z{2:0.###}", box.Minimum.X, box.Minimum.Y, box.Maximum.Z + 2));
                    nc.AppendLine(Fmt("G1 Z{0:0.###}", z)).AppendLine(Fmt("G1 X{0:0.###}", box.Maximum.X)).AppendLine(Fmt("G1 Y{0:0.###}", box.Maximum.Y))
                      .AppendLine(Fmt("G1 X{0:0.###}", box.Minimum.X)).AppendLine(Fmt("G1 Y{0:0.###}", box.Minimum.Y));
                }
                mResults.Add(new XElement("toolpath", new XAttribute("tool", j + 1), new XAttribute("part", np.Part.Name ?? string.Empty),
                    new XAttribute("g0", levels * 4 / RapidMmPerS), new XAttribute("g1", levels * (perimeter + StepDown) / FeedMmPerS)));
            }
            nc.AppendLine("M30").AppendLine("%");
            // each part's toolpaths go into its own folder in the calculation's folder
            np.ToolPathFolder = Path.Combine(CalculationPath, MakeFileName(np.Part.Name));
            Directory.CreateDirectory(np.ToolPathFolder);
            string file = Path.Combine(np.ToolPathFolder, MakeFileName(np.Part.Name) + ".nc");
            File.WriteAllText(file, nc.ToString());
            mResults.Add(new XElement("ncfile", file));
            np.SetToolPathsExist(true);
            np.ProcessStatus = ProcessStatus.SET;
        }

        /// <summary>Cuts the part's triangles (placed in the blank) by planes LayerHeight apart and writes each layer's
        /// contours as polylines of a CLI file.</summary>
        private void SlicePart(NestedPart np) {
            MessageOutput?.Invoke(this, "Slicing " + np.Part.Name, false, false);
            Matrix3d toWorld = np.PartToWorldTransformation;
            List<Point3d[]> facets = np.Part.Facets.Select(f => f.Select(p => toWorld * p).ToArray()).ToList();
            BoundingBox3d box = np.BoundingBox;
            if (facets.Count == 0 || box.IsEmpty) {
                mWarnings = true;
                MessageOutput?.Invoke(this, np.Part.Name + ": no geometry, nothing to slice.", false, true);
                np.Messages.Add(new ObjectMessageItem(MessageTypes.Calculation, MessageSeverity.Warning, new Sylenix.Utils.LocString("No geometry, nothing to slice.")));
                return;
            }
            int layers = (int)Math.Ceiling((box.Maximum.Z - box.Minimum.Z) / LayerHeight);
            var cli = new StringBuilder().AppendLine("$$HEADERSTART").AppendLine("$$ASCII").AppendLine("$$UNITS/1").AppendLine("$$VERSION/200")
                .AppendLine("$$LABEL/1," + np.Part.Name).AppendLine("$$LAYERS/" + layers).AppendLine("$$HEADEREND").AppendLine("$$GEOMETRYSTART");
            for (int l = 0; l < layers; l++) {
                cli.AppendLine(Fmt("$$LAYER/{0:0.###}", box.Minimum.Z + (l + 1) * LayerHeight));
                foreach (List<Point3d> c in Contours(facets, box.Minimum.Z + (l + 0.5) * LayerHeight))
                    cli.AppendLine(Fmt("$$POLYLINE/1,{0},{1},", Direction(c), c.Count) + string.Join(",", c.Select(p => Fmt("{0:0.###},{1:0.###}", p.X, p.Y))));
            }
            cli.AppendLine("$$GEOMETRYEND");
            string file = Path.Combine(CalculationPath, MakeFileName(np.Part.Name) + ".cli");
            File.WriteAllText(file, cli.ToString());
            mResults.Add(new XElement("slicefile", new XAttribute("part", np.Part.Name ?? string.Empty), file));
        }

        /// <summary>The lines where the plane at height z cuts the triangles, joined end to end into contours.</summary>
        private static List<List<Point3d>> Contours(List<Point3d[]> facets, double z) {
            var segments = new List<Point3d[]>();
            foreach (Point3d[] f in facets) {
                var cut = new List<Point3d>();
                for (int i = 0; i < 3; i++) {
                    // each edge is cut from its lower end, so both triangles of an edge give the same point
                    Point3d a = f[i], b = f[(i + 1) % 3];
                    if (a.Z > b.Z) { Point3d t = a; a = b; b = t; }
                    if (a.Z < z && b.Z >= z) cut.Add(a + (b - a) * ((z - a.Z) / (b.Z - a.Z)));
                }
                if (cut.Count < 2) continue;
                // oriented along up x outward normal: outer contours run counter-clockwise, holes clockwise
                Vector3d n = (f[1] - f[0]).Cross(f[2] - f[0]);
                Vector3d d = cut[1] - cut[0];
                segments.Add(d.X * -n.Y + d.Y * n.X >= 0 ? cut.ToArray() : new[] { cut[1], cut[0] });
            }
            Func<Point3d, (double, double)> key = p => (Math.Round(p.X, 6), Math.Round(p.Y, 6));
            var atPoint = new Dictionary<(double, double), List<int>>();
            for (int i = 0; i < segments.Count; i++)
                foreach (Point3d p in segments[i]) {
                    if (!atPoint.TryGetValue(key(p), out List<int> list)) atPoint[key(p)] = list = new List<int>();
                    list.Add(i);
                }
            var used = new bool[segments.Count];
            var contours = new List<List<Point3d>>();
            for (int s = 0; s < segments.Count; s++) {
                if (used[s]) continue;
                used[s] = true;
                var contour = new List<Point3d>(segments[s]);
                while (true) {
                    Point3d end = contour[contour.Count - 1];
                    List<int> at = atPoint[key(end)];
                    int k = at.FindIndex(i => !used[i]);
                    if (k < 0) break;
                    used[at[k]] = true;
                    contour.Add(key(segments[at[k]][0]).Equals(key(end)) ? segments[at[k]][1] : segments[at[k]][0]);
                }
                contours.Add(contour);
            }
            return contours;
        }

        /// <summary>CLI direction of a contour: 1 counter-clockwise (outer), 0 clockwise (inner), 2 open.</summary>
        private static int Direction(List<Point3d> c) {
            if (c.Count < 4 || c[0].DistanceTo(c[c.Count - 1]) > 1e-6) return 2;
            double area = 0;
            for (int i = 1; i < c.Count; i++) area += c[i - 1].X * c[i].Y - c[i].X * c[i - 1].Y;
            return area > 0 ? 1 : 0;
        }

        private void Finish() {
            var root = new XElement("calculation", new XAttribute("timestamp", DateTime.Now.ToString("o", CultureInfo.InvariantCulture)),
                new XAttribute("machinetool", (Slicing ? mModel?.GetLSMachine()?.Name : mModel?.GetMachinetool()?.Name) ?? string.Empty), new XAttribute("fixture", mModel?.GetFixture()?.Name ?? string.Empty),
                new XAttribute("jobcount", mResults.Count(r => r.Name == "toolpath")), new XAttribute("ncoutput", CalculationPath));
            var blanks = (mModel?.GetParts() ?? new NestedPart[0]).Select(p => p.Model).Where(b => b != null).Distinct().ToList();
            foreach (BlankModel bm in blanks) {
                root.Add(new XElement("fixtureslot", new XAttribute("index", bm.FixtureSlotIdx), new XAttribute("name", (bm.FixtureSlotIdx + 1).ToString())));
                root.Add(new XElement("blank", new XAttribute("index", blanks.IndexOf(bm)), new XAttribute("name", bm.GetBlank()?.DisplayName ?? bm.GetBlank()?.Name ?? string.Empty),
                    new XAttribute("fixtureslot", bm.FixtureSlotIdx)));
                foreach (NestedPart np in bm.GetParts().Where(p => p.GetToolPathsExist()))
                    root.Add(new XElement("part", new XAttribute("name", np.Part.Name ?? string.Empty), new XAttribute("blank", blanks.IndexOf(bm)),
                        new XAttribute("type", np.Part.Type?.IdentifierString ?? string.Empty)));
            }
            foreach (int tool in mResults.Where(r => r.Name == "toolpath").Select(r => (int)r.Attribute("tool")).Distinct())
                root.Add(new XElement("tool", new XAttribute("index", tool), new XAttribute("id", tool), new XAttribute("name", "T" + tool), new XAttribute("type", "mill")));
            root.Add(mResults);
            root.Add(new XElement("summary", string.Format(CultureInfo.InvariantCulture, "{0} of {1} parts calculated.", mDone, mCount)));
            // the project images (screen dump, document images) go beside the info file
            if (File.Exists(mScreenDumpPath)) File.Copy(mScreenDumpPath, Path.Combine(CalculationPath, Path.GetFileName(mScreenDumpPath)), true);
            if (Directory.Exists(mProjDocPath))
                foreach (string img in Directory.GetFiles(mProjDocPath, "*.png")) File.Copy(img, Path.Combine(CalculationPath, Path.GetFileName(img)), true);
            string info = Path.Combine(CalculationPath, "calcinfo.xml");
            root.Save(info);
            Success = mCancelled ? CalculationSuccess.Error : mDone == 0 ? CalculationSuccess.NotCalculated
                : mWarnings ? CalculationSuccess.CalculationOKWithWarnings : CalculationSuccess.CalculationOK;
            IsRunning = false;
            NCCalculationStatusChanged?.Invoke(this, true, info);
            RaiseStatus(CalculationStatus.Ended);
            RaiseStatus(CalculationStatus.Choice);
        }

        /// <summary>Asks the user through QuestionOutput; DefaultBehavior when nobody listens.</summary>
        private Answer Ask(string msg, Buttons buttons) => QuestionOutput?.Invoke(this, msg, buttons) ?? Answer.DefaultBehavior;

        private void RaiseStatus(CalculationStatus status) { CalculationStatusChanged?.Invoke(this, status); }
        private static string Fmt(string format, params object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);
        private static string MakeFileName(string name) => string.Concat((name ?? "part").Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));

        public void Dispose() { mPending.Clear(); IsRunning = false; }
    }
}
