// Stand-in for the CAM kernel's localizable string (Sylenix.Utils): an id, a default text and [name] parameters.
using System.Collections.Generic;

namespace Sylenix.Utils {
    /// <summary>Text with a translation id and named parameters written as [name].</summary>
    public class LocString {
        private readonly Dictionary<string, string> mParameters = new Dictionary<string, string>();
        private readonly string mDefaultText;

        /// <summary>Language and overlay (customer text variant) the texts are shown in.</summary>
        public static string DefaultLanguage { get; private set; }
        public static string OverlayId { get; private set; }
        public static void SetDefaultLanguage(string language) { DefaultLanguage = language; }
        public static void SetOverlayId(string overlayId) { OverlayId = overlayId; }

        /// <summary>Translation id.</summary>
        public string Id { get; }

        /// <summary>A string without translation id.</summary>
        public LocString(string text) : this(null, text) { }
        public LocString(string id, string defaultText) { Id = id; mDefaultText = defaultText; }

        /// <summary>Sets the value that replaces [name].</summary>
        public void InsertParameter(string name, object value) { mParameters[name] = value?.ToString() ?? string.Empty; }

        /// <summary>The text with all parameters filled in.</summary>
        public string GetString() {
            string s = mDefaultText ?? string.Empty;
            foreach (var p in mParameters) s = s.Replace("[" + p.Key + "]", p.Value);
            return s;
        }

        public override string ToString() => GetString();
    }
}
