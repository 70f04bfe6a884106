/*
 * Checks application-wide behaviour and how the source tree agrees with its own description files:
 * command-line parsing, the close-application event, theme keys, and the commands the UI
 * descriptions name. The file-based tests climb parent folders from the test output folder until
 * they reach a marker (the solution file or config/UIComponents), so they only work when run
 * inside the source tree. The command check reads type metadata with PEReader and does not load
 * the assemblies.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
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
            // Parse is expected to lower the overlay value ("DarkBlue" becomes "darkblue") and to
            // return false for a switch it does not know.
            var options = new dorviTor.CommandLineOptions();
            Assert.True(options.Parse(new[] { "-overlay", "DarkBlue" }));
            Assert.Equal("darkblue", options.Overlay);
            Assert.False(new dorviTor.CommandLineOptions().Parse(new[] { "-nosuch", "x" }));
        }

        [Fact]
        public void CloseAppRaisesEvent() {
            // A context over an empty blank model is set up before the command runs; its return
            // value is not used.
            View.Context(new BlankModel());
            int closed = 0;
            CloseApp.CloseAppHandler h = () => closed++;
            // The event is static, so the handler is removed in finally; a leftover subscriber
            // would keep counting in later tests.
            CloseApp.CloseAppEvent += h;
            try {
                Assert.True(CommandHandler.GetInstance().CommandExe(new CloseApp()));
            } finally {
                CloseApp.CloseAppEvent -= h;
            }
            // One execution must raise the event exactly once.
            Assert.Equal(1, closed);
        }

        /// <summary>Every key that the code looks up by name stands in the theme (FindResource throws on a missing one).</summary>
        [Fact]
        public void ThemeDefinesEveryKeyLookedUp() {
            // With no bridaLia.sln above, dir eventually becomes null and Path.Combine throws, so
            // the test fails with an exception rather than an assertion.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "bridaLia.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            // Collects the x:Key of every element in the theme; elements without one give null,
            // which cannot match a looked-up key because empty keys are filtered out below.
            var keys = XDocument.Load(Path.Combine(dir, "lib", "fmWPFApp", "Themes", "Theme.xaml")).Descendants().Select(e => (string)e.Attribute(x + "Key"));
            // Matches a literal key and also a two-way conditional:
            // FindResource("HighlightButtonStyle") gives group 1 "HighlightButtonStyle", while
            // GetResource(dark ? "DarkBg" : "LightBg") gives "DarkBg" and "LightBg". An unmatched
            // group 2 is an empty string, which the Where below drops.
            var lookup = new Regex(@"(?:FindResource|GetResource)\((?:[\w.]+ \? )?""(\w+)""(?: : ""(\w+)"")?\)");
            var looked = new[] { "001_bridaLia", "002_fmHyperDentExpress", "003_dorviTor", "lib" }
                .SelectMany(d => Directory.GetFiles(Path.Combine(dir, d), "*.cs", SearchOption.AllDirectories))
                .SelectMany(f => lookup.Matches(File.ReadAllText(f)).Cast<Match>())
                .SelectMany(m => new[] { m.Groups[1].Value, m.Groups[2].Value }).Where(k => k != "").Distinct().ToList();
            // Guards against a scan that matches nothing, which would let the Empty check below
            // pass vacuously.
            Assert.Contains("HighlightButtonStyle", looked);
            // Set difference: any key that is looked up but not defined in the theme fails the
            // test, and the message lists those keys.
            Assert.Empty(looked.Except(keys));
        }

        /// <summary>Express offers the application commands in its menu bars, the compact program in its start
        /// view's context menu.</summary>
        [Theory]
        [InlineData("Express", "Toolbar", "MainMenuBar", "CloseMenuBar")]
        [InlineData("Compact", "ContextMenu", "checkupContextMenu")]
        public void ApplicationCommandsAreOffered(string product, string kind, params string[] menus) {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "config", "UIComponents")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            // Takes the top-level elements of the given kind whose id is one of the named menus,
            // then the id of every Command nested anywhere inside them. For Express, that means
            // Toolbar elements with the id MainMenuBar or CloseMenuBar.
            var ids = XDocument.Load(Path.Combine(dir, "config", "UIComponents", product, "fmUserInterface.xml")).Root.Elements(kind)
                .Where(e => menus.Contains((string)e.Attribute("id")))
                .Descendants("Command").Select(c => (string)c.Attribute("id")).ToList();
            // Each of the eight application commands has to appear at least once among those ids.
            foreach (string app in new[] { "CloseApp", "MinimizeApp", "SwitchFullscreen", "ShowAboutInfo", "SettingsDialog",
                    "ShowCommandBrowser", "ShowModelViewBrowser", "ShowCommandTriggerDialogWPF" })
                Assert.Contains(app, ids);
        }

        /// <summary>Every command that a program's description names (toolbars, menus, links) is a class of the program's command
        /// assemblies that the builder can create (not abstract, with a public parameterless constructor); read from the
        /// assemblies' metadata, since most commands can't be loaded without WPF.</summary>
        [Theory]
        [InlineData("Express", "fmHyperDentExpress.exe")]
        [InlineData("Compact", "dorviTor.exe")]
        public void EveryDescribedCommandCanBeCreated(string product, string exe) {
            // The assemblies are read from the output folder itself; dir climbs to the source tree
            // only afterwards.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            var creatable = new[] { exe, "bridaLia.dll", "fmWPFApp.dll", "fmWPFBase.dll" }.SelectMany(file => {
                // The inner ToList runs inside the using block, so the lazy query is fully read
                // before the reader and its stream are disposed.
                using (var pe = new PEReader(File.OpenRead(Path.Combine(dir, file)))) {
                    MetadataReader md = pe.GetMetadataReader();
                    // Keeps the simple names of types without the Abstract flag that declare a
                    // parameterless .ctor. Static classes carry the Abstract flag in metadata, so
                    // they drop out; namespaces play no part in the later match.
                    return md.TypeDefinitions.Select(h => md.GetTypeDefinition(h))
                        .Where(t => (t.Attributes & System.Reflection.TypeAttributes.Abstract) == 0
                            && t.GetMethods().Select(m => md.GetMethodDefinition(m)).Any(m => md.GetString(m.Name) == ".ctor"
                                && (m.Attributes & System.Reflection.MethodAttributes.Public) != 0 && m.GetParameters().Count == 0))
                        .Select(t => md.GetString(t.Name)).ToList();
                }
            }).ToList();
            while (!Directory.Exists(Path.Combine(dir, "config", "UIComponents")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            XElement ui = XElement.Load(Path.Combine(dir, "config", "UIComponents", product, "fmUserInterface.xml"));
            // Command ids from anywhere in the description, plus the command attribute of each
            // top-level Link element.
            var named = ui.Descendants("Command").Select(c => (string)c.Attribute("id")).Concat(ui.Elements("Link").Select(l => (string)l.Attribute("command")));
            // The comparison ignores case, so an id "closeapp" in the XML counts as the class
            // CloseApp.
            Assert.Empty(named.Distinct().Except(creatable, StringComparer.OrdinalIgnoreCase));
        }
    }
}
