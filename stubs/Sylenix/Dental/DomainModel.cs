// Stand-in for the CAM kernel's project model (Sylenix.Dental): blank models, fixture, machine, undo; saves and loads XML.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Sylenix.Geo;
using Sylenix.Utils;

namespace Sylenix.Dental {
    /// <summary>Kind of project; a milling project (Dental, PT_Milling, the compact program's Intraoral) is one of blanks (Blank);
    /// a hybrid one (SLM, PT_Hybrid, PROJECT_SMALGAN) is laser sintered on a sintering machine, then milled; PROJECT_SMALS is sintered only.</summary>
    public enum ProjectType {
        Dental = 0, PT_Milling = 0, Blank = 0, Intraoral = 0, SLM = 3, PT_Hybrid = 3, PROJECT_SMALGAN = 3, PROJECT_SMALS = 6
    }

    /// <summary>A project: the blank models in the slots of a fixture on a machine tool.</summary>
    public class DomainModel : DomainObject {
        private readonly List<BlankModel> mBlankModels = new List<BlankModel>();
        private readonly UndoManager mUndo = new UndoManager();
        private Fixture mFixture;
        private Machinetool mMachinetool;
        private LSMachine mLSMachine;
        private ProjectType mProjectType;

        public DomainModel(bool bSceneLight = false) {
            SceneLight = bSceneLight;
            FitSlots();
            FieldChanged += (s, n) => IsModified = true;
            ObjectAdded += (s, o) => IsModified = true;
            ObjectRemoved += (s, o) => IsModified = true;
            // The kernel keeps one blank model per fixture slot (one without a fixture), empty until a blank is loaded there.
            FieldChanged += (s, n) => { if (string.Equals(n, "fixture", StringComparison.OrdinalIgnoreCase)) FitSlots(); };
        }

        /// <summary>A light model is only shown (previews), never saved.</summary>
        public bool SceneLight { get; }
        public bool IsModified { get; set; }
        public string ProjectFile { get; set; }
        public UndoManager GetUndoManager() => mUndo;

        /// <summary>The number of fixture slots that blank models are found at (0 to count - 1).</summary>
        public virtual int CountBlankmodels() => mBlankModels.Count == 0 ? 0 : mBlankModels.Max(b => b.FixtureSlotIdx) + 1;
        /// <summary>The blank model of the fixture slot.</summary>
        public virtual BlankModel GetBlankmodelAt(long idx) => mBlankModels.FirstOrDefault(b => b.FixtureSlotIdx == idx);
        public virtual NestedPart[] GetParts() => mBlankModels.SelectMany(b => b.GetParts()).ToArray();
        public uint CountParts => (uint)GetParts().Length;
        /// <summary>Saving needs a real (not preview) model with a blank.</summary>
        public bool SaveProjectAllowed() => !SceneLight && GetParts().Length + mBlankModels.Count(b => b.GetBlank() != null) > 0;

        /// <summary>The screw channel owning a corner or plane boundary.</summary>
        public ScrewChannel FindScrewChannelOf(DomainObject obj) {
            for (DomainObject o = obj; o != null; o = o.DomainParent) if (o is ScrewChannel s) return s;
            return null;
        }

        /// <summary>The file a blank model was loaded from or saved to (the project file otherwise).</summary>
        public ModelDatabase GetModelDatabase(BlankModel bm) => bm == null ? null : new ModelDatabase(bm.FileName ?? ProjectFile);

        /// <summary>Moves a blank model to another fixture slot (swapping with the one there).</summary>
        public void MoveBlankmodelTo(BlankModel bm, long slotIdx) {
            if (bm == null || !mBlankModels.Contains(bm)) return;
            BlankModel other = mBlankModels.FirstOrDefault(b => b.FixtureSlotIdx == slotIdx);
            if (other != null) other.FixtureSlotIdx = bm.FixtureSlotIdx;
            bm.FixtureSlotIdx = (int)slotIdx;
            RaiseFieldChanged("fixtureslot");
        }

        public ProjectType GetProjectType() => mProjectType;
        public void SetProjectType(ProjectType type) { Set(mProjectType, type, v => mProjectType = v, "ProjectType"); }
        public Fixture GetFixture() => mFixture;
        public void SetFixture(Fixture fixture) { Set(mFixture, fixture, v => mFixture = v, "fixture"); }
        public Machinetool GetMachinetool() => mMachinetool;
        public void SetMachinetool(Machinetool tool) { Set(mMachinetool, tool, v => mMachinetool = v, "machinetool"); }
        public LSMachine GetLSMachine() => mLSMachine;
        public void SetLSMachine(LSMachine machine) { Set(mLSMachine, machine, v => mLSMachine = v, "lsmachine"); }

        /// <summary>The part that owns obj (obj itself when it is a nested part).</summary>
        public NestedPart FindPartOf(DomainObject obj) {
            for (DomainObject o = obj; o != null; o = o.DomainParent)
                if (o is NestedPart np) return np;
            if (obj is Part p) return GetParts().FirstOrDefault(n => n.Part == p);
            return obj is PartFeature f && f.Part != null ? GetParts().FirstOrDefault(n => n.Part == f.Part) : null;
        }

        /// <summary>Whether obj may be changed: not deleted and its part not locked.</summary>
        public bool CanEdit(DomainObject obj) {
            if (obj == null || obj.IsDeleted()) return false;
            NestedPart np = FindPartOf(obj);
            return np == null || (!np.GetUserLocked() && !np.GetSystemLocked());
        }

        /// <summary>Empties the project.</summary>
        public void NewProject() {
            foreach (BlankModel bm in mBlankModels.ToArray()) RemoveBlankModel(bm);
            SetFixture(null); SetMachinetool(null); SetLSMachine(null); ProjectFile = null;
            FitSlots();
            mUndo.ClearTransactions();
            IsModified = false;
        }

        /// <summary>Processes pending changes while the application is idle; changes apply at once here, so there are none.</summary>
        public void IdleProcessing() { }

        /// <summary>Creates a blank of type in the fixture slot, replacing the one there.</summary>
        public BlankModel CreateBlankAt(long slotIdx, BlankType type) {
            BlankModel old = mBlankModels.FirstOrDefault(b => b.FixtureSlotIdx == slotIdx);
            if (old != null) RemoveBlankModel(old);
            var bm = new BlankModel(SceneLight) { FixtureSlotIdx = (int)slotIdx };
            bm.SetBlank(new Blank(type));
            return AddChild(mBlankModels, bm);
        }

        private void RemoveBlankModel(BlankModel bm) { mBlankModels.Remove(bm); RaiseObjectRemoved(bm); }

        /// <summary>Gives every slot of the fixture an (empty) blank model and drops the empty ones of slots it lacks.</summary>
        private void FitSlots() {
            if (this is BlankModel) return;
            int slots = mFixture != null ? mFixture.NrOfSlots : 1;
            foreach (BlankModel bm in mBlankModels.Where(b => b.FixtureSlotIdx >= slots && b.GetBlank() == null && b.GetParts().Length == 0).ToArray()) RemoveBlankModel(bm);
            for (int i = 0; i < slots; i++) {
                if (GetBlankmodelAt(i) != null) continue;
                var bm = new BlankModel(SceneLight) { FixtureSlotIdx = i, DomainParent = this };
                mBlankModels.Add(bm);
                RaiseObjectAdded(bm);
            }
        }

        // ---- files ----

        public void SaveProject(string file) {
            var root = new XElement("project", new XAttribute("type", mProjectType),
                new XAttribute("fixture", mFixture?.Type?.ID ?? string.Empty), new XAttribute("machinetool", mMachinetool?.Name ?? string.Empty),
                new XAttribute("lsmachine", mLSMachine?.Name ?? string.Empty),
                mBlankModels.Where(b => b.GetBlank() != null || b.GetParts().Length > 0).Select(b => b.ToXml()));
            root.Save(file);
            ProjectFile = file;
            IsModified = false;
        }

        public void LoadProject(string file) {
            XElement root = XElement.Load(file);
            NewProject();
            if (Enum.TryParse((string)root.Attribute("type"), out ProjectType pt)) SetProjectType(pt);
            FixtureType ft = FixtureTypeSet.GetAll().FirstOrDefault(f => f.ID == (string)root.Attribute("fixture"));
            if (ft != null) SetFixture(new Fixture(ft));
            SetMachinetool(MachinetoolSet.GetMachinetools().FirstOrDefault(m => m.Name == (string)root.Attribute("machinetool")));
            string ls = (string)root.Attribute("lsmachine");
            if (!string.IsNullOrEmpty(ls)) SetLSMachine(new LSMachine(ls) { IsInitialized = true });
            foreach (XElement b in root.Elements("blank")) LoadBlank(b, (int?)b.Attribute("slot") ?? 0, out _);
            FitSlots();
            ProjectFile = file;
            IsModified = false;
            mUndo.ClearTransactions();
        }

        public void SaveBlankAt(string file, long slotIdx) {
            BlankModel bm = mBlankModels.FirstOrDefault(b => b.FixtureSlotIdx == slotIdx) ?? (this as BlankModel);
            if (bm == null) return;
            bm.ToXml().Save(file);
            bm.FileName = file;
        }

        /// <summary>Loads a blank file written by SaveBlankAt (or a project's first blank) into the slot.</summary>
        public BlankModel LoadBlankAt(string file, long slotIdx, out NestedPart[] partsAdded) {
            XElement root = XElement.Load(file);
            XElement b = root.Name == "blank" ? root : root.Element("blank");
            partsAdded = new NestedPart[0];
            BlankModel bm = b == null ? null : LoadBlank(b, slotIdx, out partsAdded);
            if (bm != null) bm.FileName = file;
            return bm;
        }

        private BlankModel LoadBlank(XElement b, long slotIdx, out NestedPart[] partsAdded) {
            BlankType type = BlankTypeSet.All.FirstOrDefault(t => t.Name == (string)b.Attribute("type"));
            BlankModel bm = CreateBlankAt(slotIdx, type);
            Blank blank = bm.GetBlank();
            blank.DisplayName = (string)b.Attribute("name");
            blank.Charge = (string)b.Attribute("charge");
            blank.ScalingX = (double?)b.Attribute("sx") ?? 1; blank.ScalingY = (double?)b.Attribute("sy") ?? 1; blank.ScalingZ = (double?)b.Attribute("sz") ?? 1;
            blank.ZRotation = (double?)b.Attribute("rotation") ?? 0;
            blank.ExternalID = (string)b.Attribute("extid");
            bm.SinterFrame = ProjectXml.LoadFrame(bm, b.Element("frame"));
            var added = new List<NestedPart>();
            foreach (XElement p in b.Elements("part")) {
                var part = new Part((string)p.Attribute("file")) { Name = (string)p.Attribute("name"), IntendedColor = (string)p.Attribute("color") };
                part.Type = PartTypeSet.FromIdentifier((string)p.Attribute("type"));
                NestedPart np = bm.AddPart(part);
                np.NestedPartToWorldTransformation = ParseMatrix((string)p.Attribute("trafo"));
                np.SetUserLocked((bool?)p.Attribute("locked") ?? false);
                ProjectXml.LoadPartContent(np, p);
                added.Add(np);
            }
            partsAdded = added.ToArray();
            return bm;
        }

        internal static string FormatMatrix(Matrix3d m) {
            var v = new List<string>();
            for (int r = 0; r < 4; r++) for (int c = 0; c < 4; c++) v.Add(m[r, c].ToString("R", CultureInfo.InvariantCulture));
            return string.Join(" ", v);
        }

        internal static Matrix3d ParseMatrix(string s) {
            var m = new Matrix3d();
            string[] t = (s ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (t.Length == 16) for (int i = 0; i < 16; i++) m[i / 4, i % 4] = double.Parse(t[i], CultureInfo.InvariantCulture);
            return m;
        }
    }
}
