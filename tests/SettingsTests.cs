using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using Xunit;

namespace Tests {
    public class SettingsTests {
        /// <summary>Both programs offer every settings page, the general settings first (in the compact program the
        /// main menu's entry that the settings menu stands in for); the licensed ones are refused at their check.</summary>
        [Fact]
        public void SettingsMenuOffersEveryPage() {
            string[] pages = { "SettingsDialog", "MachiningSettingsDialog", "ToolSettingsDialog", "BlankTypeSettingsDialog",
                "BuildingElementSettingsDialog", "PartIdentificationSettingsDialog", "PartSettingsDialog", "MillStrategySettingsDialog",
                "MillStrategyDefaultsSettingsDialog", "MillStrategyLiteSettingsDialog", "CategoryMappingSettingsDialog", "ImportSettingsDialog" };
            string[] licensed = { "ToolSettingsDialog", "MillStrategySettingsDialog", "CategoryMappingSettingsDialog", "ImportSettingsDialog" };
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (dir != null && !Directory.Exists(Path.Combine(dir, "config", "UIComponents")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            Assert.NotNull(dir);
            foreach (string product in new[] { "Compact", "Express" }) {
                XElement ui = XElement.Load(Path.Combine(dir, "config", "UIComponents", product, "fmUserInterface.xml"));
                // Express offers the pages in its main menu bar, the compact program in the settings menu of its context menus.
                XElement menu = product == "Express" ? ui.Elements("Toolbar").Single(m => (string)m.Attribute("id") == "MainMenuBar")
                    : ui.Elements("ContextMenu").Single(m => (string)m.Attribute("id") == "settingsMenu");
                string[] ids = menu.Descendants("Command").Select(c => (string)c.Attribute("id")).ToArray();
                Assert.Equal("SettingsDialog", ids[0]);
                Assert.Equal(pages.OrderBy(p => p), ids.Intersect(pages).OrderBy(p => p));
                if (product == "Compact")
                    Assert.Contains(ui.Elements("ContextMenu").Single(m => (bool?)m.Attribute("main") == true).Elements("Command"), c => (string)c.Attribute("id") == "SettingsDialog");
            }

            View.Context(new BlankModel());
            CommandHandler.GetInstance().EndAllCommands();
            foreach (string id in licensed)
                Assert.False(CommandHandler.GetInstance().CommandExe((Command)Activator.CreateInstance(typeof(bridaLia.Commands.SettingsDialog).Assembly.GetType("bridaLia.Commands." + id))));
            Assert.Null(CommandHandler.GetInstance().CurrentCommand);
        }
    }
}
