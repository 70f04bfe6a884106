// Stand-in for the CAM kernel's blank model (Sylenix.Dental): one blank in a fixture slot and the parts nested in it.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Sylenix.Dental {
    /// <summary>A blank with its nested parts; standalone it is a model of its own.</summary>
    public class BlankModel : DomainModel {
        private readonly List<NestedPart> mParts = new List<NestedPart>();
        private Blank mBlank;
        private SinterFrame mSinterFrame;

        public BlankModel(bool bSceneLight = false) : base(bSceneLight) { }

        public int FixtureSlotIdx { get; set; }
        /// <summary>The blank file the model was loaded from or saved to.</summary>
        public string FileName { get; internal set; }
        public BlankType IntendedBlankType => mBlank?.Type;
        public Material IntendedMaterial => mBlank?.Mat ?? GetParts().Select(p => p.Part.IntendedMaterial).FirstOrDefault(m => m != null);
        public string IntendedColor => GetParts().Select(p => p.Part.IntendedColor).FirstOrDefault(c => c != null);
        public Fixture Fixture => (DomainParent as DomainModel)?.GetFixture() ?? GetFixture();
        public SinterFrame SinterFrame { get => mSinterFrame; set => Set(mSinterFrame, value, v => mSinterFrame = v, "SinterFrame"); }

        public Blank GetBlank() => mBlank;
        public void SetBlank(Blank blank) {
            if (blank != null) blank.DomainParent = this;
            Set(mBlank, blank, v => mBlank = v, "Blank");
        }
        /// <summary>Rotation of the blank about z, degrees.</summary>
        public double GetBlankZRotation() => mBlank?.ZRotation ?? 0;
        public void SetBlankZRotation(double angle) { if (mBlank != null) mBlank.ZRotation = angle; }

        public override int CountBlankmodels() => DomainParent == null ? 1 : 0;
        public override BlankModel GetBlankmodelAt(long idx) => DomainParent == null && idx == 0 ? this : null;
        public override NestedPart[] GetParts() => mParts.Where(p => !p.IsDeleted()).ToArray();

        /// <summary>Places part in this blank.</summary>
        public NestedPart AddPart(Part part) => part == null ? null : AddChild(mParts, new NestedPart(part));

        /// <summary>Places a copy of np (same part and position) in this blank.</summary>
        public NestedPart AddNestedPart(NestedPart np) {
            if (np == null) return null;
            NestedPart copy = AddPart(np.Part);
            copy.CopyStateFrom(np);
            return copy;
        }

        /// <summary>Takes np out of this blank without deleting its part.</summary>
        public void UnlinkNestedPart(NestedPart np) {
            if (np == null || !mParts.Remove(np)) return;
            RecordUndo(() => { mParts.Add(np); np.DomainParent = this; RaiseObjectAdded(np); });
            np.DomainParent = null;
            RaiseObjectRemoved(np);
        }

        public void DeleteNestedPart(NestedPart np) { if (np != null && mParts.Contains(np)) np.SetDeleted(); }


        internal XElement ToXml() => new XElement("blank", new XAttribute("slot", FixtureSlotIdx),
            new XAttribute("type", mBlank?.Type?.Name ?? string.Empty), new XAttribute("name", mBlank?.DisplayName ?? string.Empty), new XAttribute("charge", mBlank?.Charge ?? string.Empty),
            new XAttribute("sx", mBlank?.ScalingX ?? 1), new XAttribute("sy", mBlank?.ScalingY ?? 1), new XAttribute("sz", mBlank?.ScalingZ ?? 1),
            new XAttribute("rotation", GetBlankZRotation()), new XAttribute("extid", mBlank?.ExternalID ?? string.Empty), ProjectXml.Frame(mSinterFrame),
            GetParts().Select(p => new XElement("part", new XAttribute("file", p.Part.ModelPath ?? string.Empty),
                new XAttribute("name", p.Part.Name ?? string.Empty), new XAttribute("type", p.Part.Type?.IdentifierString ?? string.Empty), new XAttribute("color", p.Part.IntendedColor ?? string.Empty),
                new XAttribute("trafo", FormatMatrix(p.NestedPartToWorldTransformation)), new XAttribute("locked", p.GetUserLocked()), ProjectXml.PartContent(p))));
    }
}
