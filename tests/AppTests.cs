using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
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

        /// <summary>Every key that the code looks up by name stands in the theme (FindResource throws on a missing one).</summary>
        [Fact]
        public void ThemeDefinesEveryKeyLookedUp() {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "bridaLia.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            var keys = XDocument.Load(Path.Combine(dir, "lib", "fmWPFApp", "Themes", "Theme.xaml")).Descendants().Select(e => (string)e.Attribute(x + "Key"));
            var lookup = new Regex(@"(?:FindResource|GetResource)\((?:[\w.]+ \? )?""(\w+)""(?: : ""(\w+)"")?\)");
            var looked = new[] { "001_bridaLia", "002_fmHyperDentExpress", "003_dorviTor", "lib" }
                .SelectMany(d => Directory.GetFiles(Path.Combine(dir, d), "*.cs", SearchOption.AllDirectories))
                .SelectMany(f => lookup.Matches(File.ReadAllText(f)).Cast<Match>())
                .SelectMany(m => new[] { m.Groups[1].Value, m.Groups[2].Value }).Where(k => k != "").Distinct().ToList();
            Assert.Contains("HighlightButtonStyle", looked);
            Assert.Empty(looked.Except(keys));
        }
    }
}
