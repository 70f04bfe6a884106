using Sylenix.Dental;

namespace fmInterfaceBase.Components {
    /// <summary>A message shown in a message list: severity, text, an id to group by, and its color.</summary>
    public class MessageItem {
        public MessageItem(MessageSeverity severity, string text, string id, System.Drawing.Color color) {
            ItemSeverity = severity;
            ItemText = text ?? string.Empty;
            ItemID = id ?? string.Empty;
            ItemColor = color;
        }

        public MessageSeverity ItemSeverity { get; }
        public string ItemText { get; }
        public string ItemID { get; }
        public System.Drawing.Color ItemColor { get; }

        public override string ToString() { return ItemText; }
    }
}
