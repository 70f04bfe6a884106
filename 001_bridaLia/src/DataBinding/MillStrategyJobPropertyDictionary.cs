/*
 * Adapts the dental property dictionary to milling strategy job parameters. It hides the job name,
 * reads and writes values in the current overwrite mode, and gives coolant properties a
 * multi-select check combo box as their editor. A coolant value is a bit combination. It is
 * decoded into checked items when the editor is built, when an original value is restored and when
 * the value is formatted as text, and it is encoded back in OnCheckComboBox_CheckedItemsChanged.
 * OnCheckComboBox_CheckedItemsUpdated keeps the Unused and NoCoolant items apart from the other
 * choices. The constructor hooks a static formatting event that Destroy must unhook.
 */
using System.Collections.Generic;
using System.Windows;

using fmWPFApp.DataBinding;
using fmWPFBase.Controls;
using fmWPFBase.Controls.CustomControls;
using fmHyperDent;
using Sylenix.Dental;
using System;
using System.Text;
using System.Windows.Media;

namespace bridaLia.DataBinding
{
    public class MillStrategyJobPropertyDictionary : DentalPropertyDictionary
    {
        /// <summary>
        /// Re-entrancy guard for OnCheckComboBox_CheckedItemsUpdated. That handler edits
        /// SelectedItems itself, and any nested call arriving while the flag is set returns at
        /// once.
        /// </summary>
        private bool mCheckedEvaluation = false;

        /// <summary>
        /// The handler is added to a static event, so that event keeps a reference to this instance
        /// until Destroy removes it.
        /// </summary>
        public MillStrategyJobPropertyDictionary(Properties properties, bool overwrite) :
            base(properties, overwrite)
        {
            fmWPFApp.Controls.OverwritePropertyViewModel.ExtValueToString += OnExtValueToString;
        }

        protected override bool IsPropertyVisible(string key, PropertyInfo propInfo)
        {
            if (string.IsNullOrEmpty(key) == true) return false;
            // The key is compared in lower case, so jobname is hidden in any letter case before
            // the base rules are consulted.
            if (key.ToLower() == "jobname") return false;

            //Check if base class determines that it's visible
            return base.IsPropertyVisible(key, propInfo);
        }
        
        /// <summary>
        /// Reads in the current overwrite mode first and falls back to the opposite mode when that
        /// yields null. A missing name or missing Properties returns null.
        /// </summary>
        protected override object GetValue(string name)
        {
            if (Properties == null || string.IsNullOrEmpty(name)) return null;

            //first: try get calc properties
            object val = Properties.GetValue(name, Overwrite, false);

            //If not succeeded and property is overwritten: get normal property
            if (val == null) val = Properties.GetValue(name, !Overwrite, false);

            return val;
        }

        protected override bool SetValue(string name, object val)
        {
            if (Properties == null || string.IsNullOrEmpty(name))
                return false;

            // Writes only in the current overwrite mode, with no fallback, and returns the store's
            // success flag.
            return Properties.SetValue(name, val, Overwrite, false);
        }

        protected override FrameworkElement GetCustomEditor(PropertyInfo propInfo, object value, bool isReadOnly)
        {
            if (propInfo == null) return null;

            // Only coolant and job coolant properties get the check combo; every other property
            // goes to the base editor. The PropertyInfo is kept in Tag so the event handlers can
            // recover which property the combo edits.
            if (propInfo.IsCoolant || propInfo.IsJobCoolant)
            {
                CustomCheckComboBox checkComboBox = new CustomCheckComboBox()
                {
                    Height = 28,
                    FontSize = 12,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalContentAlignment = VerticalAlignment.Center,
                    UseAllClear = false,
                    ItemTemplateSelector = GetDataTemplate(propInfo) as System.Windows.Controls.DataTemplateSelector,
                    Tag = propInfo,
                };

                // The value must be a boxed int. Coolant properties use the general coolant list
                // and job coolant properties use the job list.
                int coolantIndex = (int)value;
                List<EnumItem> coolantItems = null;
                if (propInfo.IsCoolant) coolantItems = CoolantDescriptor.CoolantItems;
                else if (propInfo.IsJobCoolant) coolantItems = CoolantDescriptor.JobCoolantItems;

                List<EnumItem> selected = new List<EnumItem>();
                if (coolantItems != null)
                {
                    foreach (EnumItem coolantItem in coolantItems)
                    {
                        if (coolantItem != null)
                        {
                            int coolant = (int)coolantItem.Value;
                            bool sel = false;
                            // Decoding rules: -1 checks only the Unused item and 0 checks only the
                            // NoCoolant item. Otherwise, Water is checked when its bit is set
                            // without all DepositSuck bits, or when the whole
                            // DepositSuckThoroughBub mask is set. DepositSuck is checked when its
                            // own mask or the combined mask is set. Any other item is checked when
                            // all its bits are present, and Unused and NoCoolant stay unchecked.
                            // So Water plus one other flag X checks Water and X.
                            if (coolantIndex == -1)
                                sel = (coolant == (int)CoolantValue.Unused);
                            else if (coolantIndex == 0)
                                sel = (coolant == (int)CoolantValue.NoCoolant);
                            else if (coolant == (int)CoolantValue.Water)
                                sel = ((coolantIndex & (int)CoolantValue.Water) == (int)CoolantValue.Water && (coolantIndex & (int)CoolantValue.DepositSuck) != (int)CoolantValue.DepositSuck) || ((coolantIndex & (int)CoolantValue.DepositSuckThoroughBub) == (int)CoolantValue.DepositSuckThoroughBub);
                            else if (coolant == (int)CoolantValue.DepositSuck)
                                sel = ((coolantIndex & (int)CoolantValue.DepositSuck) == (int)CoolantValue.DepositSuck) || ((coolantIndex & (int)CoolantValue.DepositSuckThoroughBub) == (int)CoolantValue.DepositSuckThoroughBub);
                            else if (coolant != (int)CoolantValue.Unused && coolant != (int)CoolantValue.NoCoolant)
                                sel = (coolantIndex & coolant) == coolant;
                            // Every item is listed in source order, and the checked ones are
                            // applied only after the whole list is built.
                            checkComboBox.Items.Add(coolantItem);
                            if (sel) selected.Add(coolantItem);
                        }
                    }
                }
                foreach (EnumItem enumItem in selected)
                    checkComboBox.SelectedItems.Add(enumItem);

                // Constant or read-only properties get a disabled combo with no handlers attached,
                // so nothing the control does is written back.
                if (propInfo.IsConstant || isReadOnly == true)
                {
                    checkComboBox.IsEnabled = false;
                }
                else
                {
                    checkComboBox.CheckedItemsUpdated += OnCheckComboBox_CheckedItemsUpdated;
                    checkComboBox.CheckedItemsChanged += OnCheckComboBox_CheckedItemsChanged;
                }

                return checkComboBox;
            }

            return base.GetCustomEditor(propInfo, value, isReadOnly);
        }

        private void OnCheckComboBox_CheckedItemsUpdated(object sender, List<object> oldCheckedItems, List<object> newCheckedItems)
        {
            // Nested calls caused by the selection edits below return here. The finally block
            // clears the flag on every exit path, including the early returns.
            if (mCheckedEvaluation == true) return;

            try
            {
                mCheckedEvaluation = true;
                if (sender == null) return;

                CustomCheckComboBox checkComboBox = null;
                if ((checkComboBox = sender as CustomCheckComboBox) == null) return;

                PropertyInfo propInfo = checkComboBox.Tag != null ? checkComboBox.Tag as PropertyInfo : null;
                if (propInfo == null) return;

                if (propInfo.IsCoolant || propInfo.IsJobCoolant)
                {
                    bool added = false;
                    bool containsUnused = false;
                    bool containsNoCoolant = false;

                    // added ends true whenever the second list holds any EnumItem, because that
                    // loop sets it for each item. It stays false when only the first list has
                    // items. Each loop stops at its first Unused or NoCoolant item, and a hit in
                    // either list sets the matching flag.
                    foreach (object item in oldCheckedItems)
                    {
                        EnumItem enumItem = null;
                        if ((enumItem = item as EnumItem) != null)
                        {
                            added = false;
                            int value = (int)enumItem.Value;
                            if (value == (int)CoolantValue.Unused)
                            {
                                containsUnused = true;
                                break;
                            }
                            if (value == (int)CoolantValue.NoCoolant)
                            {
                                containsNoCoolant = true;
                                break;
                            }
                        }
                    }

                    foreach (object item in newCheckedItems)
                    {
                        EnumItem enumItem = null;
                        if ((enumItem = item as EnumItem) != null)
                        {
                            added = true;
                            int value = (int)enumItem.Value;
                            if (value == (int)CoolantValue.Unused)
                            {
                                containsUnused = true;
                                break;
                            }
                            if (value == (int)CoolantValue.NoCoolant)
                            {
                                containsNoCoolant = true;
                                break;
                            }
                        }
                    }

                    // Unused case: when the second list has items, every selected item that
                    // appears in neither list is unselected, leaving only the items of this
                    // update. Otherwise NoCoolant is selected immediately.
                    if (containsUnused == true)
                    {
                        if (added == true)
                        {
                            foreach (object item in checkComboBox.Items)
                            {
                                if (item != null && oldCheckedItems.Contains(item) == false && newCheckedItems.Contains(item) == false && checkComboBox.SelectedItems.Contains(item) == true)
                                    checkComboBox.SelectedItems.Remove(item);
                            }
                            return;
                        }
                        foreach (object item in checkComboBox.Items)
                        {
                            EnumItem enumItem = item as EnumItem;
                            if (enumItem != null)
                            {
                                if ((int)enumItem.Value == (int)CoolantValue.NoCoolant)
                                {
                                    if (checkComboBox.SelectedItems.Contains(enumItem) == false)
                                        checkComboBox.SelectedItems.Add(enumItem);
                                    break;
                                }
                            }
                        }
                        return;
                    }

                    // The NoCoolant case mirrors the Unused one, except that re-selecting
                    // NoCoolant is deferred to a one-shot LayoutUpdated handler. That handler
                    // unsubscribes itself before adding the item, so it runs after this method has
                    // returned and the guard flag is cleared.
                    if (containsNoCoolant == true)
                    {
                        if (added == true)
                        {
                            foreach (object item in checkComboBox.Items)
                            {
                                if (item != null && oldCheckedItems.Contains(item) == false && newCheckedItems.Contains(item) == false && checkComboBox.SelectedItems.Contains(item) == true)
                                    checkComboBox.SelectedItems.Remove(item);
                            }
                            return;
                        }
                        foreach (object item in checkComboBox.Items)
                        {
                            EnumItem enumItem = null;
                            if ((enumItem = item as EnumItem) != null)
                            {
                                if ((int)enumItem.Value == (int)CoolantValue.NoCoolant)
                                {
                                    EventHandler layoutUpdatedHandler = null;
                                    layoutUpdatedHandler = (ds, de) =>
                                    {
                                        checkComboBox.LayoutUpdated -= layoutUpdatedHandler;
                                        if (checkComboBox.SelectedItems.Contains(enumItem) == false)
                                            checkComboBox.SelectedItems.Add(enumItem);
                                    };
                                    checkComboBox.LayoutUpdated += layoutUpdatedHandler;
                                    break;
                                }
                            }
                        }
                        return;
                    }
                    else
                    {
                        // Neither special item is involved here. An update with items in the
                        // second list unselects Unused and NoCoolant. A selection left empty gets
                        // NoCoolant through the same deferred LayoutUpdated step, after the next
                        // layout pass.
                        if (added == true)
                        {
                            foreach (object item in checkComboBox.Items)
                            {
                                EnumItem enumItem;
                                if ((enumItem = item as EnumItem) != null)
                                {
                                    if ((int)enumItem.Value == (int)CoolantValue.Unused || (int)enumItem.Value == (int)CoolantValue.NoCoolant)
                                        checkComboBox.SelectedItems.Remove(enumItem);
                                }
                            }
                        }

                        if (checkComboBox.SelectedItems.Count == 0)
                        {
                            foreach (object item in checkComboBox.Items)
                            {
                                EnumItem enumItem = null;
                                if ((enumItem = item as EnumItem) != null)
                                {
                                    if ((int)enumItem.Value == (int)CoolantValue.NoCoolant)
                                    {
                                        EventHandler layoutUpdatedHandler = null;
                                        layoutUpdatedHandler = (ds, de) =>
                                        {
                                            checkComboBox.LayoutUpdated -= layoutUpdatedHandler;
                                            if (checkComboBox.SelectedItems.Contains(enumItem) == false)
                                                checkComboBox.SelectedItems.Add(enumItem);
                                        };
                                        checkComboBox.LayoutUpdated += layoutUpdatedHandler;
                                        break;
                                    }
                                }
                            }
                            return;
                        }
                    }
                }
            }
            finally
            {
                mCheckedEvaluation = false;
            }
        }

        /// <summary>
        /// Encodes the checked items back into one coolant value and writes it with SetValue.
        /// Precedence is Unused first, then NoCoolant, then the bitwise OR of the remaining item
        /// values.
        /// </summary>
        private void OnCheckComboBox_CheckedItemsChanged(object sender, List<object> checkedItems)
        {
            if (sender == null) return;

            CustomCheckComboBox checkComboBox = null;
            if ((checkComboBox = sender as CustomCheckComboBox) == null) return;

            PropertyInfo propInfo = checkComboBox.Tag != null ? checkComboBox.Tag as PropertyInfo : null;
            if (propInfo == null) return;

            if (propInfo.IsCoolant || propInfo.IsJobCoolant)
            {
                bool hasUnused = false;
                bool hasNoCoolant = false;

                int newCoolantIndex = 0;

                //first iterate through list to see which coolant types are contained
                if (checkedItems != null)
                {
                    bool hasWater = false;
                    bool hasDepositSuck = false;
                    foreach (object item in checkedItems)
                    {
                        EnumItem enumItem = null;
                        if ((enumItem = item as EnumItem) != null)
                        {
                            int enumItemValue = (int)enumItem.Value;

                            if (enumItemValue == (int)CoolantValue.Water)
                                hasWater = true;
                            else if (enumItemValue == (int)CoolantValue.DepositSuck)
                                hasDepositSuck = true;
                        }
                    }

                    // When both Water and DepositSuck are checked, their individual values are
                    // dropped and the DepositSuckThoroughBub mask is used instead. For example,
                    // Water, DepositSuck and another item X encode as DepositSuckThoroughBub | X.
                    bool waterPlusDepSuck = hasWater && hasDepositSuck;
                    if (waterPlusDepSuck)
                        newCoolantIndex |= (int)CoolantValue.DepositSuckThoroughBub;

                    foreach (object item in checkedItems)
                    {
                        EnumItem enumItem = null;
                        if ((enumItem = item as EnumItem) != null)
                        {
                            int enumItemValue = (int)enumItem.Value;
                            if (enumItemValue == (int)CoolantValue.Unused)
                                hasUnused = true;
                            else if (enumItemValue == (int)CoolantValue.NoCoolant)
                                hasNoCoolant = true;
                            else
                            {
                                if (waterPlusDepSuck && (enumItemValue == (int)CoolantValue.Water || enumItemValue == (int)CoolantValue.DepositSuck))
                                    continue;
                                
                                newCoolantIndex |= enumItemValue;
                            }
                        }
                    }
                }

                //evaluate
                if (hasUnused == true)
                {
                    SetValue(propInfo.Name, (int)CoolantValue.Unused);
                }
                else if (hasNoCoolant == true)
                {
                    SetValue(propInfo.Name, (int)CoolantValue.NoCoolant);
                }
                else
                {
                    // A null list, or one with no other values, writes 0, which GetCustomEditor
                    // decodes as the NoCoolant selection.
                    SetValue(propInfo.Name, newCoolantIndex);
                }
            }
        }

        /// <summary>
        /// Formats a coolant value as its item labels joined by a semicolon and a space, using the
        /// job coolant list for both coolant kinds. A value that checks items labelled A and B
        /// gives "A; B", and one checking nothing gives an empty string. Non-coolant properties
        /// return null.
        /// </summary>
        private string OnExtValueToString(object obj, PropertyInfo propInfo)
        {
            if (propInfo == null) return null;

            if (propInfo.IsCoolant || propInfo.IsJobCoolant)
            {
                // obj must be a boxed int. Unlike GetCustomEditor, the special cases here compare
                // against CoolantValue.Unused and CoolantValue.NoCoolant rather than -1 and 0.
                int coolantIndex = (int)obj;


                List<EnumItem> coolantItems = CoolantDescriptor.JobCoolantItems;
                List<EnumItem> selected = new List<EnumItem>();
                if (coolantItems != null)
                {
                    foreach (EnumItem coolantItem in coolantItems)
                    {
                        if (coolantItem != null)
                        {
                            int coolant = (int)coolantItem.Value;
                            bool sel = false;
                            if (coolantIndex == (int)CoolantValue.Unused)
                                sel = (coolant == (int)CoolantValue.Unused);
                            else if (coolantIndex == (int)CoolantValue.NoCoolant)
                                sel = (coolant == (int)CoolantValue.NoCoolant);
                            else if (coolant == (int)CoolantValue.Water)
                                sel = (coolantIndex & (int)CoolantValue.Water) == (int)CoolantValue.Water && (coolantIndex & (int)CoolantValue.DepositSuck) != (int)CoolantValue.DepositSuck || ((coolantIndex & (int)CoolantValue.DepositSuckThoroughBub) == (int)CoolantValue.DepositSuckThoroughBub);
                            else if (coolant == (int)CoolantValue.DepositSuck)
                                sel = ((coolantIndex & (int)CoolantValue.DepositSuck) == (int)CoolantValue.DepositSuck) || ((coolantIndex & (int)CoolantValue.DepositSuckThoroughBub) == (int)CoolantValue.DepositSuckThoroughBub);
                            else if (coolant != (int)CoolantValue.Unused && coolant != (int)CoolantValue.NoCoolant && ((int)CoolantValue.Unused) != (int)CoolantValue.NoCoolant)
                                sel = (coolantIndex & coolant) == coolant;
                            if (sel) selected.Add(coolantItem);
                        }
                    }
                }

                StringBuilder str = new StringBuilder();
                foreach (EnumItem item in selected)
                {
                    if (str.Length > 0) str.Append("; ");
                    // A missing label contributes an empty segment rather than failing.
                    str.Append(item.Label?.GetString() ?? string.Empty);
                }
                return str.ToString();
            }

            return null;
        }

        /// <summary>
        /// Restores a coolant combo to an original value, using the same decoding as
        /// OnExtValueToString. Both selection handlers are detached during the rebuild, so clearing
        /// and re-checking items neither runs the exclusivity rules nor writes the value back. The
        /// finally block reattaches them even if the cast of origVal throws. Returns true only when
        /// it handled a coolant combo.
        /// </summary>
        protected override bool OnSetOriginalValue(FrameworkElement valueElement, PropertyInfo propInfo, object origVal)
        {
            if (valueElement == null || propInfo == null) return false;

            CustomCheckComboBox checkComboBox = null;
            if ((checkComboBox = valueElement as CustomCheckComboBox) != null)
            {
                if (propInfo.IsCoolant || propInfo.IsJobCoolant)
                {
                    try
                    {
                        checkComboBox.CheckedItemsUpdated -= OnCheckComboBox_CheckedItemsUpdated;
                        checkComboBox.CheckedItemsChanged -= OnCheckComboBox_CheckedItemsChanged;
                        int coolantIndex = (int)origVal;
                        // Cleared first, so items not implied by the original value end up
                        // unchecked.
                        checkComboBox.SelectedItems.Clear();
                        if (checkComboBox.Items != null)
                        {
                            foreach (object item in checkComboBox.Items)
                            {
                                EnumItem enumItem;
                                if ((enumItem = item as EnumItem) != null)
                                {
                                    int coolant = (int)enumItem.Value;
                                    bool sel = false;
                                    if (coolantIndex == (int)CoolantValue.Unused)
                                        sel = (coolant == (int)CoolantValue.Unused);
                                    else if (coolantIndex == (int)CoolantValue.NoCoolant)
                                        sel = (coolant == (int)CoolantValue.NoCoolant);
                                    else if (coolant == (int)CoolantValue.Water)
                                        sel = (coolantIndex & (int)CoolantValue.Water) == (int)CoolantValue.Water && (coolantIndex & (int)CoolantValue.DepositSuck) != (int)CoolantValue.DepositSuck || ((coolantIndex & (int)CoolantValue.DepositSuckThoroughBub) == (int)CoolantValue.DepositSuckThoroughBub);
                                    else if (coolant == (int)CoolantValue.DepositSuck)
                                        sel = ((coolantIndex & (int)CoolantValue.DepositSuck) == (int)CoolantValue.DepositSuck) || ((coolantIndex & (int)CoolantValue.DepositSuckThoroughBub) == (int)CoolantValue.DepositSuckThoroughBub);
                                    else if (coolant != (int)CoolantValue.Unused && coolant != (int)CoolantValue.NoCoolant)
                                        sel = (coolantIndex & coolant) == coolant;
                                    if (sel) checkComboBox.SelectedItems.Add(enumItem);
                                }
                            }
                        }
                    }
                    finally
                    {
                        checkComboBox.CheckedItemsUpdated += OnCheckComboBox_CheckedItemsUpdated;
                        checkComboBox.CheckedItemsChanged += OnCheckComboBox_CheckedItemsChanged;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Base cleanup runs first; then the coolant combo's handlers are removed so the released
        /// editor no longer writes to the properties.
        /// </summary>
        protected override void ReleaseCustomEditor(object obj)
        {
            base.ReleaseCustomEditor(obj);
            if (obj == null) return;

            CustomCheckComboBox checkComboBox = null;
            if ((checkComboBox = obj as CustomCheckComboBox) != null)
            {
                checkComboBox.CheckedItemsUpdated -= OnCheckComboBox_CheckedItemsUpdated;
                checkComboBox.CheckedItemsChanged -= OnCheckComboBox_CheckedItemsChanged;
            }
        }

        public override void Destroy()
        {
            // Unhooks the static formatting event so it no longer references this instance, then
            // lets the base class finish.
            fmWPFApp.Controls.OverwritePropertyViewModel.ExtValueToString -= OnExtValueToString;
            base.Destroy();
        }
    }
}
