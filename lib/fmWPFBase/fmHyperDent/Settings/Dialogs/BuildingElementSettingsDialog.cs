using System.Linq;
using Sylenix.Dental;

namespace fmHyperDent.Settings.Dialogs {
    /// <summary>Edits the building element profiles: connectors, screw channel connectors, sinter pins, sinter frames, part tags.</summary>
    public class BuildingElementSettingsDialog : ItemSettingsDialog {
        /// <summary>The dialog's tabs (Undefined keeps the first one).</summary>
        public enum Page { Undefined = -1, Connector = 0, ScrewchannelConnector = 1, Sinterpin = 2, Sinterframe = 3, Tag = 4 }

        public BuildingElementSettingsDialog(bool readOnly) : base("Building elements", readOnly) {
            ConnectorProfileSet connectors = new ConnectorProfileSet();
            TagProfileSet tags = new TagProfileSet();
            SinterPinProfileSet pins = new SinterPinProfileSet();
            SinterFrameProfileSet frames = new SinterFrameProfileSet();
            // Connector profiles are told apart by UseForScrewchannel, as the connector panel lists them.
            AddPage("Connectors", connectors.GetAll().Where(p => !p.UseForScrewchannel), () => connectors.SaveAll(), () => NewConnector(connectors, false), p => connectors.RemoveConnectorProfile((ConnectorProfile)p));
            AddPage("Screw channel connectors", connectors.GetAll().Where(p => p.UseForScrewchannel), null, () => NewConnector(connectors, true), p => connectors.RemoveConnectorProfile((ConnectorProfile)p));
            AddPage("Sinter pins", pins.GetAll(), () => pins.SaveAll());
            AddPage("Sinter frames", frames.GetAll(), () => frames.SaveAll());
            AddPage("Part tags", tags.GetAll(), () => tags.SaveAll());
        }

        /// <summary>The shown tab.</summary>
        public Page SelectedPage {
            get { return (Page)SelectedPageIndex; }
            set { SelectedPageIndex = (int)value; }
        }

        /// <summary>A new user profile for the material selected in the current context (the one the connector panel lists).</summary>
        private static ConnectorProfile NewConnector(ConnectorProfileSet connectors, bool forScrewchannel) {
            return connectors.CreateNewConnectorProfile("New profile", fmInterfaceBase.Globals.GetCommandContext()?.Material_Selected(), new ConnectorProfileParams(), forScrewchannel);
        }
    }
}
