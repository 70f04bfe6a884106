/*
 * Turns a flat list of dental materials into a two-level tree of view models for a tree-style
 * combo box. Materials with no group are collected under one synthetic group node, which is added
 * first. Each material flagged as a group gets its own node, whose children are the non-group
 * materials that belong to it. The tree item that wraps the intended material is returned through
 * an out parameter.
 */
using System.Collections.Generic;

using fmWPFBase.Utilities;
using ComboBoxTree;

namespace bridaLia.DataBinding
{
	public class MaterialHierarchyManager
	{
        /// <summary>
        /// Both out parameters are assigned before any work, so a null materials sequence yields an
        /// empty list and a null intended item. The input is scanned once for groups, once for
        /// ungrouped materials and once more for each group, so the cost grows with groups times
        /// materials.
        /// </summary>
        public static void BuildMaterialHierarchies(IEnumerable<Sylenix.Dental.Material> materials,
                                                     Sylenix.Dental.Material intendedMaterial,
                                                     bool ungroupedGroupCanBeSelected,
                                                     out List<ITreeViewItemModel> materialGroupItems,
                                                     out ITreeViewItemModel           intendedMaterialTreeItem
                                                        )
        {
            intendedMaterialTreeItem = null;
            materialGroupItems = new List<ITreeViewItemModel>();

            //First, need to split materials into two groups - those that are in a group and those that are not
            List<Sylenix.Dental.Material> materialGroups = new List<Sylenix.Dental.Material>();
            if (materials != null)
            {
                foreach (Sylenix.Dental.Material mat in materials)
                {
                    if ((mat != null) && (mat.IsAGroup == true))
                    {
                        materialGroups.Add(mat);
                    }
                }
            }

            //Handle materials that are not in a group
            List<MaterialHierarchyViewModel> materialItems = new List<MaterialHierarchyViewModel>();
            if (materials != null)
            {
                foreach (Sylenix.Dental.Material material in materials)
                {
                    // A material counts as ungrouped only when it is not itself a group and has no
                    // BelongsToGroup, so group entries never land here.
                    if ((material != null) && (material.IsAGroup == false) && (material.BelongsToGroup == null))
                    {
                        MaterialHierarchyViewModel item = new MaterialHierarchyViewModel(material, null, null);
                        materialItems.Add(item);

                        if ((intendedMaterial != null) && (intendedMaterial == material))
                        {
                            intendedMaterialTreeItem = item;
                        }
                    }
                }
            }

            //If there are materials that are not in a group, create a group for them
            if (materialItems.Count > 0)
            {
                // The synthetic group wraps no material (null) and is added only when at least one
                // ungrouped material exists. Whether it can be selected comes from the caller's
                // flag.
                MaterialHierarchyViewModel groupItem = new MaterialHierarchyViewModel(null, materialItems, null)
                {
                    IsUngroupedGroup = true,
                    CanBeSelected    = ungroupedGroupCanBeSelected,
                };

                materialGroupItems.Add(groupItem);
            }

            //Handle materials groups, and the materials that belong to them
            foreach (Sylenix.Dental.Material group in materialGroups)
            {
                if (group != null)
                {
                    List<MaterialHierarchyViewModel> groupMaterialItems = new List<MaterialHierarchyViewModel>();
                    if (materials != null)
                    {
                        foreach (Sylenix.Dental.Material groupMaterial in materials)
                        {
                            if ((groupMaterial != null) && (groupMaterial.IsAGroup == false) &&
                                (groupMaterial.BelongsToGroup != null) && (groupMaterial.BelongsToGroup.CompareTo(group) == 0))
                            {
                                MaterialHierarchyViewModel item = new MaterialHierarchyViewModel(groupMaterial, null, null);
                                groupMaterialItems.Add(item);

                                if ((intendedMaterial != null) && (intendedMaterial == groupMaterial))
                                {
                                    intendedMaterialTreeItem = item;
                                }
                            }
                        }
                    }

                    // A group node is added even when no material belongs to it, leaving it with
                    // an empty child list.
                    MaterialHierarchyViewModel groupItem = new MaterialHierarchyViewModel(group, groupMaterialItems, null);
                    materialGroupItems.Add(groupItem);

                    // This is checked after the children, so if the intended material matches both
                    // a child and its group, the group node wins. Across the whole method, the
                    // last match found is the one returned.
                    if ((intendedMaterial != null) && (intendedMaterial == group))
                    {
                        intendedMaterialTreeItem = groupItem;
                    }
                }
            }
        }

    }
}
