// Stand-in for the CAM kernel's application object (Sylenix.AppBase): settings file and licence warnings (the licence always counts as expired).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Sylenix.Dental;
using Sylenix.Utils;

namespace Sylenix.AppBase {
    /// <summary>The running kernel application; it loads the settings when they are first used and saves them on request.</summary>
    public class Application {
        private static Application sInstance;

        /// <summary>The application; created on first use unless a derived one was created before.</summary>
        public static Application Instance => sInstance ?? new Application();

        protected Application() {
            sInstance = this;
        }

        public AppGlobals AppSettings => AppGlobals.Instance();

        /// <summary>%APPDATA%\&lt;program&gt;: the program's data folder.</summary>
        private static string DataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly()?.Location ?? "Sylenix"));

        /// <summary>%APPDATA%\&lt;program&gt;\settings.xml</summary>
        private static string SettingsFile => Path.Combine(DataFolder, "settings.xml");

        /// <summary>The folder settings the application checks at start, and the folder of the data folder each gets when the user has none.</summary>
        private static readonly Dictionary<string, string> sFolders = new Dictionary<string, string> {
            { "fixturespath", "Fixtures" }, { "cyclelocalizationdirectory", "CycleLocalization" }, { "calculationpath", "Calculations" } };

        /// <summary>The names of the settings a default defines: those of defaultsettings.xml and the folders.</summary>
        private static readonly HashSet<string> sDefaultNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "configdbpath" };

        /// <summary>Writes the settings of simple types (bool, numbers, text, colors) to SettingsFile, as confirmed: while a
        /// transaction is open (a dialog opened from the settings dialog), its values are not written.</summary>
        public void SaveAppSettings() {
            var root = new XElement("settings");
            foreach (KeyValuePair<string, object> pair in AppSettings.CommittedValues) {
                string name = pair.Key;
                object v = pair.Value;
                string text = v is RgbColor c ? $"{c.Red},{c.Green},{c.Blue}" : v is IConvertible cv && !(v is Enum) ? cv.ToString(CultureInfo.InvariantCulture) : null;
                if (text != null) root.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", v.GetType().Name), text));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            root.Save(SettingsFile);
        }

        /// <summary>Loads the defaults shipped beside the program (defaultsettings.xml), then the user's SettingsFile
        /// over them; AppGlobals calls it when the settings are first used, so no setting is read before.</summary>
        internal static void LoadAppSettings(AppGlobals settings) {
            LoadAppSettings(settings, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "defaultsettings.xml"));
            sDefaultNames.UnionWith(settings.GetProperties().Concat(sFolders.Keys));
            LoadAppSettings(settings, SettingsFile);
            // The folders, where the user has none: the catalog's folder (see Catalog) and folders of the data folder.
            if (settings.GetValue("configdbpath", false, false) == null)
                settings.SetValue("configdbpath", settings.GetValue("catalogpath") as string ?? AppDomain.CurrentDomain.BaseDirectory);
            foreach (KeyValuePair<string, string> folder in sFolders.Where(f => settings.GetValue(f.Key, false, false) == null))
                settings.SetValue(folder.Key, Directory.CreateDirectory(Path.Combine(DataFolder, folder.Value)).FullName);
        }

        /// <summary>Clears the settings that no default defines and saves the others.</summary>
        public void ClearUndefinedProperties() {
            foreach (string name in AppSettings.GetProperties().Where(n => !sDefaultNames.Contains(n)))
                AppSettings.ClearValue(name);
            SaveAppSettings();
        }

        private static void LoadAppSettings(AppGlobals settings, string file) {
            if (!File.Exists(file)) return;
            try {
                foreach (XElement e in XElement.Load(file).Elements("value")) {
                    string type = (string)e.Attribute("type"), text = e.Value;
                    object v = text;
                    byte[] rgb = type == nameof(RgbColor) ? text.Split(',').Select(byte.Parse).ToArray() : null;
                    if (rgb != null && rgb.Length == 3) v = new RgbColor(rgb[0], rgb[1], rgb[2]);
                    else if (Type.GetType("System." + type) is Type t) v = Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
                    settings.SetValue((string)e.Attribute("name"), v);
                    if (e.Attribute("category") != null) settings.GetInfo((string)e.Attribute("name")).Category = (string)e.Attribute("category");
                }
            } catch (Exception ex) when (ex is IOException || ex is FormatException || ex is System.Xml.XmlException) {
                new Logger("Sylenix.AppBase.Application").Log_Debug("Settings not loaded: " + ex.Message);
            }
        }

        /// <summary>Warning about the licence expiry; the stand-in has no licence, so it always warns.</summary>
        public LocString LicenseExpirationWarning() => new LocString("Msg_LicenseExpired", "No valid licence was found, or the licence has expired.");

        /// <summary>Warning about the maintenance expiry; the stand-in has no maintenance contract, so it always warns.</summary>
        public LocString MaintenanceExpirationWarning() => new LocString("Msg_MaintenanceExpired", "No valid maintenance contract was found, or it has expired.");
    }
}
