using System.Collections.Generic;
using System.Linq;
using ComboBoxTree;
using Sylenix.Dental;

namespace bridaLia.DataBinding
{
    /// <summary>
    /// Entry of the material tree: a material group with its materials, a material, or the group of the ungrouped materials.
    /// </summary>
    public class MaterialHierarchyViewModel : ITreeViewItemModel
    {
        public MaterialHierarchyViewModel(Material material, List<MaterialHierarchyViewModel> children, MaterialHierarchyViewModel parent)
        {
            Material = material;
            Children = children ?? new List<MaterialHierarchyViewModel>();
            Parent = parent;
            foreach (MaterialHierarchyViewModel child in Children)
                child.Parent = this;
        }

        public Material Material { get; }
        public List<MaterialHierarchyViewModel> Children { get; }
        public MaterialHierarchyViewModel Parent { get; private set; }

        /// <summary>The domain object of the entry (the material).</summary>
        public object DataModel => Material;

        /// <summary>True for the group holding the materials that belong to no group.</summary>
        public bool IsUngroupedGroup { get; set; }

        public bool CanBeSelected { get; set; } = true;

        public string DisplayText => Material?.Name
            ?? (IsUngroupedGroup ? fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("General_Ungrouped", "Ungrouped") : string.Empty);

        public IEnumerable<ITreeViewItemModel> GetChildren() => Children.Cast<ITreeViewItemModel>();

        public override string ToString() => DisplayText;
    }
}
