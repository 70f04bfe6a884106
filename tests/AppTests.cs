using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using bridaLia.Commands;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using Xunit;

namespace Tests {
    public class AppTests {
        [Fact]
        public void CommandLineOverlayIsLowerCased() {
            var options = new dorviTor.CommandLineOptions();
            Assert.True(options.Parse(new[] { "-overlay", "DarkBlue" }));
            Assert.Equal("darkblue", options.Overlay);
            Assert.False(new dorviTor.CommandLineOptions().Parse(new[] { "-nosuch", "x" }));
        }

        [Fact]
        public void CloseAppRaisesEvent() {
            View.Context(new BlankModel());
            int closed = 0;
            CloseApp.CloseAppHandler h = () => closed++;
            CloseApp.CloseAppEvent += h;
            try {
                Assert.True(CommandHandler.GetInstance().CommandExe(new CloseApp()));
            } finally {
                CloseApp.CloseAppEvent -= h;
            }
            Assert.Equal(1, closed);
        }

        /// <summary>Express offers the application commands in its menu bars, the compact program in its start
        /// view's context menu: each one named there is a command that the menu can create.</summary>
        [Theory]
        [InlineData("Express", "Toolbar", "MainMenuBar", "CloseMenuBar")]
        [InlineData("Compact", "ContextMenu", "checkupContextMenu")]
        public void ApplicationCommandsAreOffered(string product, string kind, params string[] menus) {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "config", "UIComponents")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            var ids = XDocument.Load(Path.Combine(dir, "config", "UIComponents", product, "fmUserInterface.xml")).Root.Elements(kind)
                .Where(e => menus.Contains((string)e.Attribute("id")))
                .Descendants("Command").Select(c => (string)c.Attribute("id")).ToList();
            foreach (string app in new[] { "CloseApp", "MinimizeApp", "SwitchFullscreen", "ShowAboutInfo", "SettingsDialog",
                    "ShowCommandBrowser", "ShowModelViewBrowser", "ShowCommandTriggerDialogWPF" }) {
                Assert.Contains(app, ids);
                Type type = typeof(CloseApp).Assembly.GetType("bridaLia.Commands." + app);
                Assert.True(typeof(Command).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null, app);
            }
        }
    }
}
