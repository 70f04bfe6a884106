using System;
using Sylenix.Dental;

namespace fmHyperDent.AppLogic {
    /// <summary>Application responses to environment changes (laser sintering machine, project type view).</summary>
    public static class EventResponses {
        /// <summary>Raised when the current project type view must be updated.</summary>
        public static event EventHandler ProjectTypeViewChanged;

        private static LSMachine mCurrentLSMachine;

        /// <summary>The laser sintering machine of the current hybrid process; setting it also gives it to the current project.</summary>
        public static LSMachine CurrentLSMachine {
            get { return mCurrentLSMachine; }
            set {
                mCurrentLSMachine = value;
                fmInterfaceBase.Globals.GetCommandContext()?.Model?.SetLSMachine(value);
            }
        }

        /// <summary>Prepares a laser sintering machine for use.</summary>
        public static void InitializeSLM(LSMachine machine) {
            if (machine != null) machine.IsInitialized = true;
        }

        /// <summary>Asks the views to show the current project type again.</summary>
        public static void ReupdateCurrentProjectTypeView() {
            ProjectTypeViewChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
