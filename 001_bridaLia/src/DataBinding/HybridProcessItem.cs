using System.Collections.Generic;
using System.Linq;
using fmHyperDent.AppLogic;
using Sylenix.Dental;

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

        /// <summary>The hybrid processes: each laser sintering machine type with each fixture type of the milling machine (all for none).</summary>
        public static List<HybridProcessItem> GetAll(Machinetool machine) => LSMachineTypeSet.GetAll()
            .SelectMany(ls => FixtureTypeSet.GetAllMatching(machine, null).Select(f => new HybridProcessItem(new LSMillHybridProcessType { LSMachineType = ls, FixtureType = f }))).ToList();
    }
}
