using System;

namespace fmCalculationInfo {
    /// <summary>Base of the entries of a calculation's info file: a name and a description.</summary>
    public class CalcInfo {
        public CalcInfo(string name, string description) {
            Name = name;
            Description = description;
        }

        public string Name { get; set; }
        public string Description { get; set; }

        public override string ToString() {
            return Name ?? string.Empty;
        }
    }

    /// <summary>A fixture slot used by the calculation.</summary>
    public class FixtureSlotCalcInfo : CalcInfo {
        public FixtureSlotCalcInfo(int index, string name) : base(name, string.Empty) { Index = index; }
        public int Index { get; }
    }

    /// <summary>A blank of the calculation and the fixture slot it sits in.</summary>
    public class BlankCalcInfo : CalcInfo {
        public BlankCalcInfo(int index, string name, int fixtureSlotIndex) : base(name, string.Empty) {
            Index = index;
            FixtureSlotIndex = fixtureSlotIndex;
        }
        public int Index { get; }
        public int FixtureSlotIndex { get; }
    }

    /// <summary>A calculated part, the blank it is nested in and its part type.</summary>
    public class PartCalcInfo : CalcInfo {
        public PartCalcInfo(string name, int blankIndex, string typeIdentifier) : base(name, string.Empty) {
            BlankIndex = blankIndex;
            TypeIdentifier = typeIdentifier;
        }
        public int BlankIndex { get; }
        public string TypeIdentifier { get; }
    }

    /// <summary>A tool used by the calculation.</summary>
    public class ToolCalcInfo : CalcInfo {
        public ToolCalcInfo(int index, int id, string name, int type) : base(name, string.Empty) {
            Index = index;
            ID = id;
            Type = type;
        }
        public int Index { get; }
        /// <summary>Tool number (magazine position or tool id).</summary>
        public int ID { get; }
        /// <summary>Tool type code.</summary>
        public int Type { get; }
    }

    /// <summary>A toolpath: its tool and its rapid (G0) and feed (G1) times.</summary>
    public class ToolpathCalcInfo : CalcInfo {
        public ToolpathCalcInfo(int toolIndex, TimeSpan g0Time, TimeSpan g1Time) : base(string.Empty, string.Empty) {
            ToolIndex = toolIndex;
            G0Time = g0Time;
            G1Time = g1Time;
        }
        public int ToolIndex { get; }
        public TimeSpan G0Time { get; }
        public TimeSpan G1Time { get; }
    }

    /// <summary>The machine the calculation was made for.</summary>
    public class MachinetoolCalcInfo : CalcInfo {
        public MachinetoolCalcInfo(string name) : base(name, string.Empty) { }
    }
}
