using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace fmWPFBase.Utilities
{
    /// <summary>
    /// Translation of texts by their id. The translations of the current language are read from a
    /// text file with lines "id=text"; ids without a translation give the default text.
    /// </summary>
    public static class MultiLanguageUtil
    {
        private static readonly Dictionary<string, string> mTexts = new Dictionary<string, string>();

        /// <summary>The current language (e.g. "en"); empty while none is loaded.</summary>
        public static string Language { get; private set; } = string.Empty;

        /// <summary>
        /// Loads the translations of a language from folder/language/fileName (or folder/fileName
        /// with a ".language" suffix before the extension) and tells the application about the change.
        /// </summary>
        public static void SetLanguage(string folder, string fileName, string language) {
            Language = language ?? string.Empty;
            mTexts.Clear();
            string dir = Path.GetFullPath(folder ?? ".");
            string[] candidates = {
                Path.Combine(dir, Language, fileName),
                Path.Combine(dir, Path.GetFileNameWithoutExtension(fileName) + "." + Language + Path.GetExtension(fileName)),
                Path.Combine(dir, fileName)
            };
            foreach (string file in candidates) {
                if (!File.Exists(file))
                    continue;
                foreach (string line in File.ReadAllLines(file)) {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && !line.StartsWith("#"))
                        mTexts[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
                }
                break;
            }
            try {
                CultureInfo.CurrentUICulture = new CultureInfo(Language);
            } catch (CultureNotFoundException) {
            } catch (ArgumentException) {
            }
            fmWPFBase.Globals.GetInstance()?.RaiseLanguageChanged();
        }

        /// <summary>The text of the id; the default text when there is no translation.</summary>
        public static string TranslateStringID(string id, string defaultText) {
            if (id != null && mTexts.TryGetValue(id, out string text))
                return text;
            return defaultText ?? id ?? string.Empty;
        }

        /// <summary>The text of "id|default" (or of a bare id).</summary>
        public static string TranslateStringID(string idAndDefault) {
            if (idAndDefault == null)
                return string.Empty;
            int bar = idAndDefault.IndexOf('|');
            return bar < 0 ? TranslateStringID(idAndDefault, idAndDefault)
                : TranslateStringID(idAndDefault.Substring(0, bar), idAndDefault.Substring(bar + 1));
        }

        /// <summary>The number with the given count of decimal digits, in the current culture.</summary>
        public static string FormatDecimalNumber(double value, int digits) {
            return value.ToString("F" + Math.Max(0, digits), CultureInfo.CurrentCulture);
        }

        public static string FormatDecimalNumber(decimal value, int digits) {
            return value.ToString("F" + Math.Max(0, digits), CultureInfo.CurrentCulture);
        }

        /// <summary>Translates a Windows Forms control and its children: a Text that is a known id becomes its text.</summary>
        public static void TranslateCtrl(System.Windows.Forms.Control control) {
            if (control == null)
                return;
            if (!string.IsNullOrEmpty(control.Text) && mTexts.TryGetValue(control.Text, out string text))
                control.Text = text;
            foreach (System.Windows.Forms.Control child in control.Controls)
                TranslateCtrl(child);
        }
    }
}
