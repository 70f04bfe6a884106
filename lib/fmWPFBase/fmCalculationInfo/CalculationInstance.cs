using System;
using System.Collections.Generic;
using System.Drawing;

namespace fmCalculationInfo {
    /// <summary>One finished calculation as described by its info file: machine, fixture, blanks, parts, tools, toolpaths, NC files.</summary>
    public class CalculationInstance {
        protected List<FixtureSlotCalcInfo> mFixtureSlots = new List<FixtureSlotCalcInfo>();
        protected List<BlankCalcInfo> mBlanks = new List<BlankCalcInfo>();
        protected List<PartCalcInfo> mParts = new List<PartCalcInfo>();
        protected List<ToolCalcInfo> mTools = new List<ToolCalcInfo>();
        protected List<ToolpathCalcInfo> mToolpaths = new List<ToolpathCalcInfo>();
        protected List<string> mNCfiles = new List<string>();
        protected List<string> mNCSS = new List<string>();
        protected Dictionary<string, string> mStatistics = new Dictionary<string, string>();

        public MachinetoolCalcInfo Machinetool { get; set; }
        /// <summary>Name of the fixture.</summary>
        public string Fixture { get; set; }
        public List<FixtureSlotCalcInfo> FixtureSlots => mFixtureSlots;
        public List<BlankCalcInfo> Blanks => mBlanks;
        public List<PartCalcInfo> Parts => mParts;
        public List<ToolCalcInfo> Tools => mTools;
        public List<ToolpathCalcInfo> Toolpaths => mToolpaths;
        /// <summary>The NC programs written.</summary>
        public List<string> NCfiles => mNCfiles;
        /// <summary>The NC sub programs (setup sheets) written.</summary>
        public List<string> NCSS => mNCSS;
        /// <summary>Named statistic values (e.g. runtime).</summary>
        public Dictionary<string, string> Statistics => mStatistics;
        public string StatSummary { get; set; }
        /// <summary>Project sketches by file name.</summary>
        public Dictionary<string, Image> ProjectImages { get; set; } = new Dictionary<string, Image>();
        public DateTime TimeStamp { get; set; }
        /// <summary>Folder holding the calculation's output.</summary>
        public string DateDirectory { get; set; }
        /// <summary>Folder the NC programs were written to.</summary>
        public string NCOutput { get; set; }
        public int JobCount { get; set; }
        /// <summary>The info file read.</summary>
        public string InfoFilePath { get; set; }
    }
}
