using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using Sylenix.Dental;
using fmInterfaceBase.Commands;
using fmPrintDocument;

namespace fmHyperDent.Commands {
    /// <summary>Base of the print commands: lets the user choose a printer and prints the command's document.</summary>
    public abstract class PrintBase : Command {
        protected PrintBase() {
            mCanBeInterrupted = false;
            mDirectExec = true;
        }

        public override bool Execute(CommandContext cc) {
            bool printed = false;
            using (PrintDocument doc = CreateDocument(cc))
            using (PrintDialog dlg = new PrintDialog { Document = doc, UseEXDialog = true }) {
                if (doc != null && dlg.ShowDialog() == DialogResult.OK) {
                    doc.Print();
                    printed = true;
                }
            }
            FireCommandEnded();
            return printed;
        }

        /// <summary>The document to print.</summary>
        protected abstract PrintDocument CreateDocument(CommandContext cc);

        /// <summary>Lines listing the machine's tools (one per tool).</summary>
        internal static List<string> ToolMagazineLines(CommandContext cc) {
            List<string> lines = new List<string> { "Machine: " + (cc?.Model?.GetMachinetool()?.Name ?? "-") };
            object[] tools = cc?.Model == null ? null : new ToolSet().GetAll(cc.Model);
            if (tools != null) for (int i = 0; i < tools.Length; i++) lines.Add((i + 1) + ": " + tools[i]);
            return lines;
        }
    }

    /// <summary>Prints the tool magazine list of the machine.</summary>
    public class PrintDocToolMagazines : PrintBase {
        protected override PrintDocument CreateDocument(CommandContext cc) {
            HDProjectPrintDocument doc = new HDProjectPrintDocument();
            doc.Data.PartNames.AddRange(ToolMagazineLines(cc));
            doc.Data.Machine = cc?.Model?.GetMachinetool()?.Name;
            return doc;
        }
    }

    /// <summary>Writes the tool magazine list of the machine to a text file chosen by the user.</summary>
    public class ExportDocToolMagazines : Command {
        public ExportDocToolMagazines() {
            mDirectExec = true;
        }

        public override bool Execute(CommandContext cc) {
            bool written = false;
            using (SaveFileDialog dlg = new SaveFileDialog { Filter = "Text (*.txt)|*.txt", FileName = "ToolMagazines.txt" }) {
                if (dlg.ShowDialog() == DialogResult.OK) {
                    File.WriteAllLines(dlg.FileName, PrintBase.ToolMagazineLines(cc));
                    written = true;
                }
            }
            FireCommandEnded();
            return written;
        }
    }
}
