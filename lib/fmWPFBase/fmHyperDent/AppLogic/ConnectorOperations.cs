using System.Collections.Generic;
using Sylenix.Dental;
using fmHyperDent.Commands;

namespace fmHyperDent.AppLogic {
    /// <summary>Connector generation outside of commands.</summary>
    public static class ConnectorOperations {
        /// <summary>Gives new parts of a blank connectors with the default connector profile (only parts that need connectors).</summary>
        public static void DoConnectorSuggestion(BlankModel blankModel, List<NestedPart> parts) {
            if (blankModel == null || parts == null) return;
            SuggestConnectorsParams p = new SuggestConnectorsParams(new ConnectorProfileSet().GetDefaultConnectorProfile());
            foreach (NestedPart np in parts)
                if (np != null && np.ConnectorsNeeded && !np.GetSystemLocked()) SuggestConnectors.Generate(np, p, true);
        }
    }
}
