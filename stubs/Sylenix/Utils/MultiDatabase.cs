// Stand-in for the CAM kernel's multi-project database (Sylenix.Utils): reads the slot list of a multi-project file.
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Sylenix.Utils {
    /// <summary>One slot of a multi-project: the project/blank file and its fixture slot.</summary>
    public class SlotDBData {
        public SlotDBData(string path, uint pos) { Path = path; Pos = pos; }
        public string Path { get; }
        public uint Pos { get; }
    }

    /// <summary>A multi-project file: &lt;multiproject&gt;&lt;slot path="file" pos="0"/&gt;...; relative paths start at the file's folder.</summary>
    public static class MultiDatabase {
        /// <summary>Reads the slots of file; slots is null when the file can't be read.</summary>
        public static bool LoadMultiModel(string file, out List<SlotDBData> slots) {
            slots = null;
            try {
                string dir = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(file));
                var list = new List<SlotDBData>();
                foreach (XElement e in XElement.Load(file).Elements("slot"))
                    list.Add(new SlotDBData(System.IO.Path.Combine(dir, (string)e.Attribute("path") ?? string.Empty), (uint?)e.Attribute("pos") ?? 0u));
                slots = list;
                return true;
            } catch (System.Exception ex) when (ex is IOException || ex is System.Xml.XmlException || ex is System.FormatException) {
                return false;
            }
        }
    }
}
