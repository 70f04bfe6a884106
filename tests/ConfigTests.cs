/*
 * Checks the shipped configuration against what the program reads, each check inside its own
 * AppDomain. A test creates the domain, hands inputs over with SetData, runs a static method there
 * through DoCallBack, reads the string arrays back with GetData and unloads the domain in finally.
 * The callbacks are static, so the delegate carries no test-class instance that would have to
 * cross the domain boundary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using bridaLia.Controls;
using Sylenix.Dental;
using Xunit;

namespace Tests {
    /// <summary>The shipped config/catalog.xml and defaultsettings.xml, read by the kernel in a fresh AppDomain (in
    /// this process the kernel keeps the tests' own catalog, and the tests change settings).</summary>
    public class ConfigTests {
        /// <summary>The source folder that holds config/.</summary>
        private static string RootDir() {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // At the root, GetDirectoryName returns null and the loop stops, so a missing config
            // shows up as the NotNull failure below.
            while (dir != null && !File.Exists(Path.Combine(dir, "config", "catalog.xml")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            Assert.NotNull(dir);
            return dir;
        }

        [Fact]
        public void ShippedCatalogOffersMachineFixtureAndBlank() {
            string dir = RootDir();

            // The new domain reuses the current setup information, so it probes the same folder
            // and finds the test assemblies.
            AppDomain domain = AppDomain.CreateDomain("shippedCatalog", null, AppDomain.CurrentDomain.SetupInformation);
            try {
                domain.SetData("catalogpath", Path.Combine(dir, "config"));
                domain.DoCallBack(ReadShippedCatalog);
                // Both arrays are compared in order, so the catalog's ordering is part of what is
                // checked.
                Assert.Equal(new[] { "Mill 5X - Disc holder", "Mill 5X - Three-slot holder" }, (string[])domain.GetData("newProjectItems"));
                Assert.Equal(new[] { "Zirconia 98 x 14 (Zirconia)", "Titanium abutment 14 (Titanium)" }, (string[])domain.GetData("blankTypes"));
            } finally {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>Every setting that the parts cast straight from GetValue to a value type or RgbColor has a
        /// default of that type, as the kernel loads the shipped defaultsettings.xml in a fresh AppDomain.</summary>
        [Fact]
        public void ShippedDefaultsServeEveryCastSetting() {
            // Maps C# keywords to CLR names because GetType().Name reports, for example, Int32.
            // Boolean and RgbColor are not in the map and pass through unchanged.
            var clrNames = new Dictionary<string, string> { ["int"] = "Int32", ["uint"] = "UInt32", ["short"] = "Int16", ["long"] = "Int64", ["float"] = "Single", ["double"] = "Double", ["bool"] = "Boolean" };
            // (int)AppGlobals.Instance().GetValue("nrundosteps") yields the groups "int" and
            // "nrundosteps", which become "nrundosteps Int32". Nullable casts such as (bool?)
            // match too, and only word characters, dots, ?, whitespace and parentheses may stand
            // between the cast and GetValue.
            var cast = new Regex(@"\((int|uint|short|long|float|double|bool|Boolean|RgbColor)\??\)[\w.?\s()]*?GetValue\(""(\w+)""\)");
            string[] reads = new[] { "001_bridaLia", "002_fmHyperDentExpress", "003_dorviTor", "lib" }
                .SelectMany(d => Directory.GetFiles(Path.Combine(RootDir(), d), "*.cs", SearchOption.AllDirectories))
                .SelectMany(f => cast.Matches(File.ReadAllText(f)).Cast<Match>())
                .Select(m => m.Groups[2].Value + " " + (clrNames.TryGetValue(m.Groups[1].Value, out string t) ? t : m.Groups[1].Value))
                .Distinct().ToArray();
            // Guards against a scan that finds nothing, which would make the check below pass
            // vacuously.
            Assert.Contains("nrundosteps Int32", reads);

            AppDomain domain = AppDomain.CreateDomain("shippedDefaults", null, AppDomain.CurrentDomain.SetupInformation);
            try {
                domain.SetData("reads", reads);
                domain.DoCallBack(ReadShippedDefaults);
                Assert.Empty((string[])domain.GetData("unserved"));
            } finally {
                AppDomain.Unload(domain);
            }
        }

        private static void ReadShippedDefaults() {
            AppDomain domain = AppDomain.CurrentDomain;
            // Each "name Type" pair fails when the default's runtime type name differs; a missing
            // default gives null through ?. and therefore also counts as unserved.
            domain.SetData("unserved", ((string[])domain.GetData("reads"))
                .Where(r => AppGlobals.Instance().GetValue(r.Split(' ')[0], false, false)?.GetType().Name != r.Split(' ')[1]).ToArray());
        }

        private static void ReadShippedCatalog() {
            AppDomain domain = AppDomain.CurrentDomain;
            // Points configdbpath at the shipped config folder before the view model and
            // BlankTypeSet read the catalog.
            AppGlobals.Instance().SetValue("configdbpath", (string)domain.GetData("catalogpath"));
            var vm = new NewProjectViewModel();
            vm.OnLoaded();
            domain.SetData("newProjectItems", vm.Collection.Select(i => i.Name).ToArray());
            // Blank types are rendered as "Name (Material)"; a type without a material gives "Name
            // ()".
            domain.SetData("blankTypes", new BlankTypeSet().GetAll().Select(t => t.Name + " (" + t.Mat?.Name + ")").ToArray());
        }
    }
}
