/*
 * One editable tab for each mapping type that has a mapping; OK keeps only the in-place edits.
 */
using System;
using Sylenix.Dental;

namespace fmHyperDent.Settings.Dialogs {
    /// <summary>Edits the category mappings, one tab per mapping type.</summary>
    public class CategoryMappingSettingsDialog : ItemSettingsDialog {
        public CategoryMappingSettingsDialog() : base("Category mappings", false) {
            CategoryMappingSet set = new CategoryMappingSet();
            // Types without a mapping get no tab, so there can be fewer tabs than enum values.
            foreach (CategoryMappingType type in Enum.GetValues(typeof(CategoryMappingType)))
                if (set.HasMapping(type)) AddPage(type.ToString(), set.GetAll(type), null);
        }
    }
}
