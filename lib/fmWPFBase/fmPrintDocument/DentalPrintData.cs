using System;
using System.Collections.Generic;

namespace fmPrintDocument {
    /// <summary>What a project document prints: project, machine, date and the part names.</summary>
    public class DentalPrintData {
        /// <summary>Which parts the document lists.</summary>
        public enum PrintPartMode { Printpartmode_all, Printpartmode_onlyselected }

        public PrintPartMode PartMode { get; set; } = PrintPartMode.Printpartmode_all;
        public string ProjectName { get; set; }
        public string Machine { get; set; }
        public DateTime Date { get; set; } = DateTime.Now;
        public List<string> PartNames { get; } = new List<string>();

        /// <summary>The document's text lines.</summary>
        public IEnumerable<string> GetLines() {
            yield return "Project: " + ProjectName;
            yield return "Machine: " + Machine;
            yield return "Date: " + Date.ToString("g");
            yield return string.Empty;
            foreach (string name in PartNames) yield return name;
        }
    }
}
