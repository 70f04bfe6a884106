/*
 * Exercises the blank-side logic: grouping materials into the selection tree, giving a milling
 * profile to parts from the template panel, nesting parts into a blank, and running move-panel
 * tools while a move is active. Some tests write tiny STL files to the temp folder so that the
 * parts have real geometry. Others build parts from bare file names, for tests that need no
 * geometry.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using bridaLia.Controls;
using bridaLia.DataBinding;
using ComboBoxTree;
using fmHyperDent.AppLogic;
using fmHyperDent.Commands;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using Xunit;

namespace Tests {
    public class BlankTests {
        [Fact]
        public void MaterialChoiceGroupsMaterials() {
            // Zirconia is a group, Zr 98 belongs to it, and PMMA has no group; Zr 98 is passed in
            // as the intended choice.
            var zr = new Material { Name = "Zirconia", IsAGroup = true };
            var zr98 = new Material { Name = "Zr 98", BelongsToGroup = zr };
            var pmma = new Material { Name = "PMMA" };
            MaterialHierarchyManager.BuildMaterialHierarchies(new[] { zr, zr98, pmma }, zr98, false,
                out List<ITreeViewItemModel> groups, out ITreeViewItemModel intended);

            // Expected: two top entries. The first is a non-selectable ungrouped bucket holding
            // only PMMA, then Zirconia's group holding Zr 98.
            Assert.Equal(2, groups.Count);
            var ungrouped = (MaterialHierarchyViewModel)groups[0];
            Assert.True(ungrouped.IsUngroupedGroup);
            Assert.False(ungrouped.CanBeSelected);
            Assert.Equal(new[] { pmma }, ungrouped.Children.Select(c => c.Material));
            Assert.Equal(new[] { zr98 }, ((MaterialHierarchyViewModel)groups[1]).Children.Select(c => c.Material));
            // The intended output is the tree item that wraps Zr 98 itself, not its group.
            Assert.Same(zr98, ((MaterialHierarchyViewModel)intended).Material);
        }

        /// <summary>A part file: a 10 x 10 x 4 mm box's corners as facets.</summary>
        private static Part BoxPart(string name) {
            string file = Path.Combine(Path.GetTempPath(), name + ".stl");
            // One facet with vertices (0,0,0), (10,10,0) and (0,10,4) already spans 10 x 10 x 4,
            // so the bounding box is that of the box. Each test uses its own file name, since the
            // same name would overwrite the file.
            File.WriteAllText(file, "solid b\nfacet normal 0 0 1\nouter loop\nvertex 0 0 0\nvertex 10 10 0\nvertex 0 10 4\nendloop\nendfacet\nendsolid b\n");
            return new Part(file);
        }

        /// <summary>The chosen profile goes to the selected parts that may take it, not to a locked one; parts with
        /// different profiles have none preselected.</summary>
        [Fact]
        public void TemplatePanelGivesChosenProfileToParts() {
            var model = new BlankModel();
            model.SetBlank(new Blank(new BlankType { Name = "Zr" }));
            NestedPart a = model.AddPart(new Part("a.stl") { Type = PartType.Crown() });
            NestedPart b = model.AddPart(new Part("b.stl") { Type = PartType.Crown() });
            NestedPart locked = model.AddPart(new Part("c.stl") { Type = PartType.Crown() });
            locked.SetUserLocked(true);
            var vm = new SetTemplateViewModel();
            // The context selects all three parts, including the locked one, before the panel
            // receives them.
            vm.SetCommandContext(View.Context(model, a, b, locked));
            vm.SetParts(new List<NestedPart> { a, b, locked });

            // The panel is expected to offer exactly one profile here.
            MillStrategyProfile profile = Assert.Single(vm.Profiles);
            Assert.Null(a.MillStrategy.BaseProfile);
            // Choosing a profile assigns it to a and b at once. b's jobs become the profile's
            // single "Roughing" job, while the locked part keeps no profile.
            vm.SelectedProfile = profile;
            Assert.All(new[] { a, b }, p => Assert.Same(profile, p.MillStrategy.BaseProfile));
            Assert.Equal(new[] { "Roughing" }, b.MillStrategy.Jobs.Select(j => j.Name));
            Assert.Null(locked.MillStrategy.BaseProfile);

            // Once b holds a different profile, a and b disagree, so the panel must show no
            // selection.
            b.MillStrategy.Assign(new MillStrategyProfile { Name = "Other" });
            vm.SetParts(new List<NestedPart> { a, b });
            Assert.Null(vm.SelectedProfile);
        }

        [Fact]
        public void NestingIntoABlankArrangesTheCopiesThere() {
            var tray = new BlankModel();
            var blank = new BlankModel();
            blank.SetBlank(new Blank(new BlankType { Name = "Zr" }));
            // The parts live in a separate tray model; nesting should place copies in the blank
            // model.
            List<NestedPart> parts = new List<NestedPart> { tray.AddPart(BoxPart("n1")), tray.AddPart(BoxPart("n2")) };
            View.Context(blank);

            Assert.True(AutoNester.NestPartsInBlank(blank, parts, NestingLocation.PartsInBlank, true, false));
            NestedPart[] nested = blank.GetParts();
            Assert.Equal(2, nested.Length);
            // The two copies must not overlap in XY: each is 10 x 10, so they have to be apart
            // along X or along Y.
            Assert.True(nested[0].BoundingBox.Maximum.X <= nested[1].BoundingBox.Minimum.X || nested[1].BoundingBox.Maximum.X <= nested[0].BoundingBox.Minimum.X
                || nested[0].BoundingBox.Maximum.Y <= nested[1].BoundingBox.Minimum.Y || nested[1].BoundingBox.Maximum.Y <= nested[0].BoundingBox.Minimum.Y);
            // The originals in the tray stay at minimum X 0, so nesting must leave the source
            // parts where they were.
            Assert.All(parts, p => Assert.Equal(0, p.BoundingBox.Minimum.X));
        }

        [Fact]
        public void MovePanelToolsRunWhileMovePartRuns() {
            var model = new DomainModel();
            // The blank is 20 high and the box 4 high, which the Z values below depend on.
            NestedPart np = model.CreateBlankAt(0, new BlankType { Name = "Zr", Height = 20 }).AddPart(BoxPart("m1"));
            View.SceneContext(model, np);
            CommandHandler handler = CommandHandler.GetInstance();
            var move = new MovePart();
            Assert.True(handler.CommandExe(move));
            handler.EndCommandsAllowed = false;   // as both programs do while the move panel is open
            // The finally block restores the flag and ends all commands, because the handler is a
            // shared singleton that would otherwise carry the open move into other tests.
            try {
                Assert.True(handler.CommandExe(new MovePartToBlankTop()));
                // With the box 4 high, a top at 10 puts it at Z 6..10. After centring, a minimum
                // of -2 means Z -2..2, centred on 0. Six decimals absorb float error.
                Assert.Equal(10, np.BoundingBox.Maximum.Z, 6);
                Assert.True(handler.CommandExe(new CenterPart()));
                Assert.Equal(-2, np.BoundingBox.Minimum.Z, 6);
                // The tools run alongside the move without replacing it as the current command.
                Assert.Same(move, handler.CurrentCommand);
            } finally {
                handler.EndCommandsAllowed = true;
                handler.EndAllCommands();
            }
        }

        [Fact]
        public void MaterialChoiceWithoutUngroupedOrIntended() {
            var zr = new Material { Name = "Zirconia", IsAGroup = true };
            // There is no ungrouped material (the null entry should be skipped), and the intended
            // material is not in the list. So a single empty Zirconia group and a null intended
            // item are expected.
            MaterialHierarchyManager.BuildMaterialHierarchies(new[] { zr, null }, new Material { Name = "Other" }, true,
                out List<ITreeViewItemModel> groups, out ITreeViewItemModel intended);
            Assert.Single(groups);
            Assert.Empty(groups[0].GetChildren());
            Assert.Null(intended);
        }
    }
}
