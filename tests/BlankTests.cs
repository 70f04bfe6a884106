using System.Collections.Generic;
using System.Linq;
using bridaLia.DataBinding;
using ComboBoxTree;
using Sylenix.Dental;
using Xunit;

namespace Tests {
    public class BlankTests {
        [Fact]
        public void MaterialChoiceGroupsMaterials() {
            var zr = new Material { Name = "Zirconia", IsAGroup = true };
            var zr98 = new Material { Name = "Zr 98", BelongsToGroup = zr };
            var pmma = new Material { Name = "PMMA" };
            MaterialHierarchyManager.BuildMaterialHierarchies(new[] { zr, zr98, pmma }, zr98, false,
                out List<ITreeViewItemModel> groups, out ITreeViewItemModel intended);

            Assert.Equal(2, groups.Count);
            var ungrouped = (MaterialHierarchyViewModel)groups[0];
            Assert.True(ungrouped.IsUngroupedGroup);
            Assert.False(ungrouped.CanBeSelected);
            Assert.Equal(new[] { pmma }, ungrouped.Children.Select(c => c.Material));
            Assert.Equal(new[] { zr98 }, ((MaterialHierarchyViewModel)groups[1]).Children.Select(c => c.Material));
            Assert.Same(zr98, ((MaterialHierarchyViewModel)intended).Material);
        }

        [Fact]
        public void MaterialChoiceWithoutUngroupedOrIntended() {
            var zr = new Material { Name = "Zirconia", IsAGroup = true };
            MaterialHierarchyManager.BuildMaterialHierarchies(new[] { zr, null }, new Material { Name = "Other" }, true,
                out List<ITreeViewItemModel> groups, out ITreeViewItemModel intended);
            Assert.Single(groups);
            Assert.Empty(groups[0].GetChildren());
            Assert.Null(intended);
        }
    }
}
