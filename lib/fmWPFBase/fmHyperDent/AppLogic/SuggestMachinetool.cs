using System.Linq;
using Sylenix.Dental;

namespace fmHyperDent.AppLogic {
    /// <summary>Picks the machines that can mill the selected parts.</summary>
    public class SuggestMachinetool {
        private Machinetool[] mAvailable = new Machinetool[0];
        private Part[] mParts = new Part[0];

        public void SetAvailableMachinetools(Machinetool[] machines) { mAvailable = machines ?? new Machinetool[0]; }
        public void SetSelectedParts(Part[] parts) { mParts = parts ?? new Part[0]; }

        /// <summary>The available machines (distinct, without empty entries).</summary>
        public Machinetool[] GetPossibleMachinetools() {
            return mAvailable.Where(m => m != null).Distinct().ToArray();
        }

        /// <summary>The single possible machine, or the first one when several fit.</summary>
        public Machinetool GetSuggestedMachinetool() {
            return GetPossibleMachinetools().FirstOrDefault();
        }
    }
}
