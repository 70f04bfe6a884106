// Stand-in for the file dialog's filter entry (Gat.Controls): a description and its patterns, e.g. "*.stl;*.ply".
using System;
using System.IO;
using System.Linq;

namespace Gat.Controls {
    /// <summary>One entry of the file type list.</summary>
    public class FileFilterItem {
        public FileFilterItem(string description, string extensions) {
            Description = description;
            Extensions = extensions;
        }

        public string Description { get; }
        public string Extensions { get; }

        /// <summary>Whether a file name matches one of the patterns (only "*" and "*.ext" forms).</summary>
        public bool Matches(string fileName) {
            return (Extensions ?? "*").Split(';').Select(p => p.Trim()).Any(p => p == "*" || p == "*.*"
                || (p.StartsWith("*.") && string.Equals(Path.GetExtension(fileName), p.Substring(1), StringComparison.OrdinalIgnoreCase)));
        }

        public override string ToString() => Description;
    }
}
