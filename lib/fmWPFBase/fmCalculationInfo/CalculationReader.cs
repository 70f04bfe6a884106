using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;

namespace fmCalculationInfo {
    /// <summary>
    /// Reads a calculation's info file (calcinfo.xml in the calculation's date directory):
    /// &lt;calculation timestamp machinetool fixture jobcount ncoutput&gt; with &lt;fixtureslot index name/&gt;,
    /// &lt;blank index name fixtureslot/&gt;, &lt;part name blank type/&gt;, &lt;tool index id name type/&gt;,
    /// &lt;toolpath tool g0 g1/&gt; (seconds), &lt;ncfile&gt;, &lt;ncss&gt;, &lt;statistic name&gt;, &lt;summary&gt;; the PNG files beside it are the project images.
    /// </summary>
    public static class CalculationReader {
        /// <summary>Name of the info file in a date directory.</summary>
        public const string InfoFileName = "calcinfo.xml";

        /// <summary>Reads the calculation stored in the directory; null if there is none (or an exception if throwOnError).</summary>
        public static CalculationInstance ReadCalculationFromDateDirectory(string dateDirectory, bool throwOnError) {
            if (string.IsNullOrEmpty(dateDirectory)) return null;
            CalculationInstance inst = Read(Path.Combine(dateDirectory, InfoFileName), throwOnError);
            if (inst != null) inst.DateDirectory = dateDirectory;
            return inst;
        }

        /// <summary>Reads the calculation described by an NC status file (same format); false if it can't be read.</summary>
        public static bool ReadNCOutput(string statusFile, out CalculationInstance calcInst, bool throwOnError) {
            calcInst = Read(statusFile, throwOnError);
            if (calcInst != null && string.IsNullOrEmpty(calcInst.DateDirectory)) calcInst.DateDirectory = Path.GetDirectoryName(statusFile);
            return calcInst != null;
        }

        private static CalculationInstance Read(string file, bool throwOnError) {
            try {
                XmlDocument doc = new XmlDocument { XmlResolver = null };
                doc.Load(file);
                XmlElement root = doc.DocumentElement;
                string dir = Path.GetDirectoryName(Path.GetFullPath(file));
                CalculationInstance inst = new CalculationInstance {
                    InfoFilePath = file,
                    Fixture = Attr(root, "fixture"),
                    NCOutput = Attr(root, "ncoutput"),
                    JobCount = Int(root, "jobcount"),
                    TimeStamp = DateTime.TryParse(Attr(root, "timestamp"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime t) ? t : File.GetLastWriteTime(file)
                };
                string machine = Attr(root, "machinetool");
                if (!string.IsNullOrEmpty(machine)) inst.Machinetool = new MachinetoolCalcInfo(machine);
                foreach (XmlElement e in root.ChildNodes.OfType<XmlElement>()) {
                    switch (e.Name) {
                        case "fixtureslot": inst.FixtureSlots.Add(new FixtureSlotCalcInfo(Int(e, "index"), Attr(e, "name"))); break;
                        case "blank": inst.Blanks.Add(new BlankCalcInfo(Int(e, "index"), Attr(e, "name"), Int(e, "fixtureslot"))); break;
                        case "part": inst.Parts.Add(new PartCalcInfo(Attr(e, "name"), Int(e, "blank"), Attr(e, "type"))); break;
                        case "tool": inst.Tools.Add(new ToolCalcInfo(Int(e, "index"), Int(e, "id"), Attr(e, "name"), Int(e, "type"))); break;
                        case "toolpath": inst.Toolpaths.Add(new ToolpathCalcInfo(Int(e, "tool"), Seconds(e, "g0"), Seconds(e, "g1"))); break;
                        case "ncfile": inst.NCfiles.Add(e.InnerText); break;
                        case "ncss": inst.NCSS.Add(e.InnerText); break;
                        case "statistic": inst.Statistics[Attr(e, "name")] = e.InnerText; break;
                        case "summary": inst.StatSummary = e.InnerText; break;
                    }
                }
                foreach (string img in Directory.GetFiles(dir, "*.png")) inst.ProjectImages[Path.GetFileName(img)] = Image.FromFile(img);
                return inst;
            } catch (Exception) {
                if (throwOnError) throw;
                return null;
            }
        }

        private static string Attr(XmlElement e, string name) {
            return e.HasAttribute(name) ? e.GetAttribute(name) : null;
        }

        private static int Int(XmlElement e, string name) {
            return int.TryParse(Attr(e, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : -1;
        }

        private static TimeSpan Seconds(XmlElement e, string name) {
            return double.TryParse(Attr(e, name), NumberStyles.Float, CultureInfo.InvariantCulture, out double s) ? TimeSpan.FromSeconds(s) : TimeSpan.Zero;
        }
    }
}
