using Sylenix.Utils;

namespace fmWPFBase.Controls.CustomControls
{
    /// <summary>A sort choice of a list: column id, the item property sorted by, and its label.</summary>
    public class SortNameItem
    {
        public SortNameItem(string id, string property, LocString label) {
            ID = id;
            Property = property;
            Label = label;
        }

        public string ID { get; }
        public string Property { get; }
        public LocString Label { get; }

        public override string ToString() {
            return Label?.GetString() ?? ID;
        }
    }
}
