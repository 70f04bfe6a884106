using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using fmInterfaceBase.Commands;

namespace fmHyperDent.Commands {
    /// <summary>Imports application settings from an XML file as SaveAppSettings writes it (&lt;settings&gt;&lt;value name="key" type="Boolean"&gt;text&lt;/value&gt;...) and saves them.</summary>
    public class ImportSettings : Command {
        public ImportSettings() {
            mCanBeInterrupted = false;
            mCancelOnInterrupt = true;
        }

        /// <summary>Number of values taken over by the last import.</summary>
        public int ImportedCount { get; private set; }

        public override bool Execute(CommandContext cc) {
            using (OpenFileDialog dlg = new OpenFileDialog { Filter = "Settings (*.xml)|*.xml|All files (*.*)|*.*" }) {
                if (dlg.ShowDialog() == DialogResult.OK) Import(dlg.FileName);
            }
            FireCommandEnded();
            return true;
        }

        private void Import(string file) {
            var app = Sylenix.AppBase.Application.Instance;
            if (app?.AppSettings == null) return;
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            doc.Load(file);
            foreach (XmlNode node in doc.SelectNodes("/settings/value")) {
                string key = node.Attributes?["name"]?.Value;
                if (string.IsNullOrEmpty(key)) continue;
                // Each value is stored in the type written beside it (a value without a type stays text).
                string type = node.Attributes["type"]?.Value;
                Type t = type == nameof(Sylenix.Utils.RgbColor) ? typeof(Sylenix.Utils.RgbColor) : type != null ? Type.GetType("System." + type) : null;
                app.AppSettings.SetValue(key, t != null ? TypeDescriptor.GetConverter(t).ConvertFromInvariantString(node.InnerText) : node.InnerText);
                ImportedCount++;
            }
            app.SaveAppSettings();
        }
    }
}
