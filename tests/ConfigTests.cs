using System;
using System.IO;
using System.Linq;
using bridaLia.Controls;
using Sylenix.Dental;
using Xunit;

namespace Tests {
    /// <summary>The shipped config/catalog.xml, read by the kernel in a fresh AppDomain (the kernel keeps
    /// the catalog it read first, which in this process is the tests' own one).</summary>
    public class ConfigTests {
        [Fact]
        public void ShippedCatalogOffersMachineFixtureAndBlank() {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (dir != null && !File.Exists(Path.Combine(dir, "config", "catalog.xml")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            Assert.NotNull(dir);

            AppDomain domain = AppDomain.CreateDomain("shippedCatalog", null, AppDomain.CurrentDomain.SetupInformation);
            try {
                domain.SetData("catalogpath", Path.Combine(dir, "config"));
                domain.DoCallBack(ReadShippedCatalog);
                Assert.Equal(new[] { "Mill 5X - Disc holder" }, (string[])domain.GetData("newProjectItems"));
                Assert.Equal(new[] { "Zirconia 98 x 14 (Zirconia)" }, (string[])domain.GetData("blankTypes"));
            } finally {
                AppDomain.Unload(domain);
            }
        }

        private static void ReadShippedCatalog() {
            AppDomain domain = AppDomain.CurrentDomain;
            AppGlobals.Instance().SetValue("catalogpath", (string)domain.GetData("catalogpath"));
            var vm = new NewProjectViewModel();
            vm.OnLoaded();
            domain.SetData("newProjectItems", vm.Collection.Select(i => i.Name).ToArray());
            domain.SetData("blankTypes", new BlankTypeSet().GetAll().Select(t => t.Name + " (" + t.Mat?.Name + ")").ToArray());
        }
    }
}
