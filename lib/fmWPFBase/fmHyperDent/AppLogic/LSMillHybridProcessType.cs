using Sylenix.Dental;

namespace fmHyperDent.AppLogic {
    /// <summary>A hybrid process: a laser sintering machine type and the fixture type used for milling.</summary>
    public class LSMillHybridProcessType {
        public object LSMachineType { get; set; }
        public FixtureType FixtureType { get; set; }
    }
}
