using Sylenix.Utils;
using bridaLia.AppLogic;
using fmInterfaceBase.Commands;

namespace bridaLia.Commands
{
    /// <summary>
    /// Calculates the slicing of the parts for the laser sintering machine of a hybrid process;
    /// runs like the toolpath calculation (the calculator writes the parts' layers instead of
    /// toolpaths), but only when the model has a sintering machine.
    /// </summary>
    public class RunCalculateSlicing : RunCalculateToolpaths
    {
        private static LocString mLabel;

        public new static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null) mLabel = new LocString("Form_Output_CalcSlicing", "Calculate slicing");
            return mLabel;
        }

        public new static bool CanBeExecuted(CommandContext cc)
        {
            return cc?.Model?.GetLSMachine() != null && RunCalculateToolpaths.CanBeExecuted(cc);
        }

        /// <summary>Runs the calculation of the toolpath command with the calculator slicing the parts.</summary>
        public override bool Execute(CommandContext cc)
        {
            CalculationHandler.Instance.Slicing = true;
            try
            {
                return base.Execute(cc);
            }
            finally
            {
                CalculationHandler.Instance.Slicing = false;
            }
        }
    }

    /// <summary>
    /// Hands the toolpath calculation of the parts to the calculation queue and returns at once.
    /// </summary>
    public class RunCalculateToolpathsInBatchManager : RunCalculateToolpaths
    {
        private static LocString mLabel;

        public RunCalculateToolpathsInBatchManager()
        {
            RunSynchron = false;
        }

        public new static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null) mLabel = new LocString("Form_Output_CalcToolPathsInBatch", "Send to batch calculation");
            return mLabel;
        }

        /// <summary>
        /// The batch calculation is the Production Center's: like the check-up, only with its
        /// licence ("productionCenter").
        /// </summary>
        public new static bool CanBeExecuted(CommandContext cc)
        {
            return Sylenix.Dental.hyperDENT.cl("productionCenter") && RunCalculateToolpaths.CanBeExecuted(cc);
        }
    }
}
