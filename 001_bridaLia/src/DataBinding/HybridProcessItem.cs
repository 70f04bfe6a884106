using fmHyperDent.AppLogic;

namespace bridaLia.DataBinding
{
    /// <summary>A hybrid (sinter and mill) process offered in the machine step.</summary>
    public class HybridProcessItem
    {
        public HybridProcessItem(LSMillHybridProcessType process)
        {
            Process = process;
        }

        public LSMillHybridProcessType Process { get; }

        public string Name => (Process?.LSMachineType?.ToString() ?? string.Empty) + " / " + (Process?.FixtureType?.Name ?? string.Empty);

        public override string ToString() => Name;
    }
}
