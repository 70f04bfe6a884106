/*
 * Tests saving and reopening projects and the project lists. Each save test fills a DomainModel,
 * runs ProjectSave through the shared CommandHandler after View.Context, loads the file into a
 * fresh DomainModel and compares the result. Other tests check when saving is refused, how project
 * items sort by charge and which machine and fixture pairs a new project offers.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using bridaLia.Controls;
using bridaLia.DataBinding;
using bridaLia.Commands;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using Sylenix.Geo;
using Xunit;

namespace Tests {
    public class ProjectTests {
        [Fact]
        public void ProjectSaveWritesToProjectFile() {
            string file = Path.Combine(Path.GetTempPath(), "tests_save.hdproj");
            try {
                var model = new DomainModel();
                // CreateBlankAt(0, ...) puts a blank into slot 0 and returns its BlankModel, to
                // which the parts are then added.
                BlankModel bm = model.CreateBlankAt(0, new BlankType { ID = "zr98", Name = "Zr 98" });
                bm.AddPart(new Part("a.stl"));
                // After SaveProject the ProjectSave command is expected to write to this same
                // file, so the reloaded project must also hold b, added afterwards: 2 parts.
                model.SaveProject(file);
                bm.AddPart(new Part("b.stl"));
                View.Context(model);
                Assert.True(CommandHandler.GetInstance().CommandExe(new ProjectSave()));

                var loaded = new DomainModel();
                loaded.LoadProject(file);
                Assert.Equal(2, loaded.GetParts().Length);
            } finally {
                // File.Delete doesn't throw when the file was never written.
                File.Delete(file);
            }
        }

        [Fact]
        public void SavedProjectOpensWithElementsFeaturesStrategyFrameAndRotation() {
            string file = Path.Combine(Path.GetTempPath(), "tests_roundtrip.hdproj");
            try {
                var model = new DomainModel();
                model.SetLSMachine(new LSMachine("Sinter 100"));
                BlankModel bm = model.CreateBlankAt(0, new BlankType { Name = "Zr" });
                bm.SetBlankZRotation(30);
                bm.SinterFrame = new SinterFrame(bm) { WallThickness = 2.5 };
                NestedPart np = bm.AddPart(new Part("a.stl"));
                np.AddConnector(new Connector(np, new Point3d(1, 2, 3), new Vector3d(1, 0, 0)) { Diameter = 1.5 });
                np.MillStrategy.Jobs.Add(new MillStrategyJob { Name = "Finish" });
                // Turns calculation off for the job; after reload, GetCalculate(true, false) must
                // report false.
                np.MillStrategy.Jobs[0].SetCalculate(false, false, false);
                np.Part.AddPrepLine(new PrepLine(new Polyline3d(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 1, 0) }), PrepLineType.MarginLine));
                np.Part.AddScrewChannel(new ScrewChannel(ScrewChannelType.ScrewChannel, new Point3d(0, 0, 1), new Vector3d(0, 0, 1), 1.2)).AddCorner(new Point3d(1, 1, 1));
                // Here the file is set directly instead of through SaveProject.
                model.ProjectFile = file;
                View.Context(model);
                Assert.True(CommandHandler.GetInstance().CommandExe(new ProjectSave()));

                var loaded = new DomainModel();
                loaded.LoadProject(file);
                Assert.Equal("Sinter 100", loaded.GetLSMachine()?.Name);
                BlankModel lbm = loaded.GetBlankmodelAt(0);
                NestedPart lnp = lbm.GetParts().Single();
                Assert.Equal(30, lbm.GetBlankZRotation());
                Assert.Equal(2.5, lbm.SinterFrame.WallThickness);
                Connector c = lnp.GetConnectors().Single();
                // Diameter 1.5 and the position's y of 2 come back from the connector set at (1,
                // 2, 3); the screw channel keeps radius 1.2, centre z 1 and its one corner.
                Assert.Equal(new[] { 1.5, 2 }, new[] { c.Diameter, c.Position.Y });
                Assert.False(lnp.MillStrategy.Jobs.Single().GetCalculate(true, false));
                Assert.Equal(PrepLineType.MarginLine, lnp.Part.GetPrepLines().Single().Type);
                Assert.Equal(3, lnp.Part.GetPrepLines()[0].Curve.Points.Count);
                ScrewChannel sc = lnp.Part.GetAllScrewChannels().Single();
                Assert.Equal(new[] { 1.2, 1 }, new[] { sc.MaxRadius, sc.Center.Z });
                Assert.Single(sc.GetAllCorners());
            } finally {
                File.Delete(file);
            }
        }

        [Fact]
        public void SavedProjectKeepsPlacementLocks() {
            string file = Path.Combine(Path.GetTempPath(), "tests_locks.hdproj");
            try {
                var model = new DomainModel();
                NestedPart np = model.CreateBlankAt(0, new BlankType { Name = "Zr" }).AddPart(new Part("a.stl"));
                model.ProjectFile = file;
                var tilt = new TiltPartInBlankViewModel();
                // The tilt view model works on the selected part through this context; locking
                // rotation and z position must leave the xy lock off, hence true, false, true
                // after reload.
                tilt.SetCommandContext(View.SceneContext(model, np));
                tilt.LockPlacementRotation = true;
                tilt.LockPlacementZPosition = true;
                Assert.True(CommandHandler.GetInstance().CommandExe(new ProjectSave()));

                var loaded = new DomainModel();
                loaded.LoadProject(file);
                NestedPart lnp = loaded.GetParts().Single();
                Assert.Equal(new[] { true, false, true }, new[] { lnp.RotationUserLock, lnp.XYPositionUserLock, lnp.ZPositionUserLock });
            } finally {
                File.Delete(file);
            }
        }

        [Fact]
        public void ProjectSaveRefusedWithoutBlankOrUnderSystemLock() {
            // A model without any blank can't be saved.
            Assert.False(ProjectSave.CanBeExecuted(View.Context(new DomainModel())));
            var model = new DomainModel();
            NestedPart np = model.CreateBlankAt(0, new BlankType { Name = "Zr" }).AddPart(new Part("a.stl"));
            CommandContext cc = View.Context(model);
            // With a blank and a free part a copy may be saved; a system lock on the part refuses
            // both saving and saving a copy.
            Assert.True(ProjectSaveCopy.CanBeExecuted(cc));
            np.SetSystemLocked(true);
            Assert.False(ProjectSave.CanBeExecuted(cc));
            Assert.False(ProjectSaveCopy.CanBeExecuted(cc));
        }

        [Fact]
        public void ProjectListSortsByCharge() {
            View.UseCatalog();
            string dir = Path.Combine(Path.GetTempPath(), "tests_projects");
            Directory.CreateDirectory(dir);
            try {
                var items = new System.Collections.ArrayList();
                // Three blanks, each saved to its own file named after its charge, in the order
                // A1, C3, B2.
                foreach (string charge in new[] { "A1", "C3", "B2" }) {
                    var model = new DomainModel();
                    model.CreateBlankAt(0, new BlankType { Name = "Zr" }).GetBlank().Charge = charge;
                    string file = Path.Combine(dir, charge + ".xml");
                    // SaveBlankAt writes slot 0's blank to the file, which is then wrapped in a
                    // ModelDatabaseManagerItem for the list.
                    model.SaveBlankAt(file, 0);
                    items.Add(new ProjectItem(new ModelDatabaseManagerItem(file)));
                }
                // A null entry is added to see where the comparer puts it: first, ahead of C3, B2,
                // A1 in descending charge order.
                items.Add(null);
                items.Sort(new ProjectItemSortComparer { Column = ProjectManagerViewModel.Column_Charge, Direction = ListSortDirection.Descending });
                Assert.Null(items[0]);
                Assert.Equal(new[] { "C3", "B2", "A1" }, items.Cast<ProjectItem>().Skip(1).Select(i => i.BlankCharge).ToArray());
            } finally {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void NewProjectOffersMatchingMachineAndFixture() {
            View.UseCatalog();
            var vm = new NewProjectViewModel();
            vm.OnLoaded();
            // Entries are named machine - fixture; the expected list puts M5's two before K5's
            // three.
            Assert.Equal(new[] { "M5 - Disc", "M5 - Any", "K5 - Disc", "K5 - Block", "K5 - Any" }, vm.Collection.Select(i => i.Name).ToArray());
        }
    }
}
