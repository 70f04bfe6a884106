using Sylenix.Dental;

namespace fmHyperDent.Settings.Dialogs {
    /// <summary>Edits the building element profiles: connectors, screw channel connectors, sinter pins, sinter frames, part tags.</summary>
    public class BuildingElementSettingsDialog : ItemSettingsDialog {
        /// <summary>The dialog's tabs (Undefined keeps the first one).</summary>
        public enum Page { Undefined = -1, Connector = 0, ScrewchannelConnector = 1, Sinterpin = 2, Sinterframe = 3, Tag = 4 }

        public BuildingElementSettingsDialog(bool readOnly) : base("Building elements", readOnly) {
            ConnectorProfileSet connectors = new ConnectorProfileSet();
            TagProfileSet tags = new TagProfileSet();
            AddPage("Connectors", connectors.GetAll(), () => connectors.SaveAll());
            AddPage("Screw channel connectors", connectors.GetAll(), null);
            AddPage("Sinter pins", new SinterPinProfileSet().GetAll(), null);
            AddPage("Sinter frames", new SinterFrameProfileSet().GetAll(), null);
            AddPage("Part tags", tags.GetAll(), () => tags.SaveAll());
        }

        /// <summary>The shown tab.</summary>
        public Page SelectedPage {
            get { return (Page)SelectedPageIndex; }
            set { SelectedPageIndex = (int)value; }
        }
    }
}
