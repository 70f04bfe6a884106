using Sylenix.Dental;

namespace fmHyperDent.AppLogic {
    /// <summary>One slot of a fixture with the blank model placed in it.</summary>
    public class FixtureSlotItem {
        public FixtureSlotItem(FixtureSlotInfo slotInfo, BlankModel blankModel) {
            SlotInfo = slotInfo;
            BlankModel = blankModel;
        }

        /// <summary>The slot description (index, name).</summary>
        public FixtureSlotInfo SlotInfo { get; }
        /// <summary>The blank model in the slot (null if empty).</summary>
        public BlankModel BlankModel { get; }
        /// <summary>The blank in the slot (null if empty).</summary>
        public Blank BlankInst => BlankModel?.GetBlank();
        /// <summary>The type of the blank in the slot.</summary>
        public BlankType BlankInstType => BlankInst?.Type;
        /// <summary>Text shown for fields of an empty slot.</summary>
        public string EmptyFieldValue => "-";

        public override string ToString() {
            return SlotInfo?.Name ?? string.Empty;
        }
    }
}
