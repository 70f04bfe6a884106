using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace fmWPFBase.Controls.CustomControls
{
    public delegate void CheckedItemsUpdatedHandler(object sender, List<object> uncheckedItems, List<object> checkedItems);
    public delegate void CheckedItemsChangedHandler(object sender, List<object> checkedItems);

    /// <summary>
    /// Drop-down of items of which several can be checked. Each change first raises
    /// CheckedItemsUpdated (items unchecked, items newly checked), then CheckedItemsChanged (all checked items).
    /// </summary>
    public class CustomCheckComboBox : UserControl
    {
        private readonly ToggleButton mHeader = new ToggleButton { HorizontalContentAlignment = HorizontalAlignment.Left, Padding = new Thickness(4, 0, 4, 0) };
        /// <summary>
        /// With Multiple mode a click toggles an item, and that toggle serves as its check mark.
        /// </summary>
        private readonly ListBox mList = new ListBox { SelectionMode = SelectionMode.Multiple, MaxHeight = 300, MinWidth = 120 };
        private readonly StackPanel mAllClear = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly Popup mPopup = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom };

        public event CheckedItemsUpdatedHandler CheckedItemsUpdated;
        public event CheckedItemsChangedHandler CheckedItemsChanged;

        public CustomCheckComboBox() {
            var all = new Button { Content = Utilities.MultiLanguageUtil.TranslateStringID("General_All", "All"), Margin = new Thickness(2) };
            var clear = new Button { Content = Utilities.MultiLanguageUtil.TranslateStringID("General_Clear", "Clear"), Margin = new Thickness(2) };
            // SelectAll and UnselectAll go through SelectionChanged, so both events fire with the
            // whole change.
            all.Click += (s, e) => mList.SelectAll();
            clear.Click += (s, e) => mList.UnselectAll();
            mAllClear.Children.Add(all);
            mAllClear.Children.Add(clear);
            var popupPanel = new DockPanel();
            DockPanel.SetDock(mAllClear, Dock.Top);
            popupPanel.Children.Add(mAllClear);
            popupPanel.Children.Add(mList);
            mPopup.Child = new Border { Child = popupPanel, BorderThickness = new Thickness(1), BorderBrush = System.Windows.Media.Brushes.Gray, Background = System.Windows.SystemColors.WindowBrush };
            mPopup.PlacementTarget = mHeader;
            mHeader.Checked += (s, e) => mPopup.IsOpen = true;
            mHeader.Unchecked += (s, e) => mPopup.IsOpen = false;
            // The popup closes itself on an outside click. Unchecking the header here keeps header
            // and popup in step.
            mPopup.Closed += (s, e) => mHeader.IsChecked = false;
            mList.SelectionChanged += OnSelectionChanged;
            var grid = new Grid();
            grid.Children.Add(mHeader);
            grid.Children.Add(mPopup);
            Content = grid;
        }

        /// <summary>All items.</summary>
        public ItemCollection Items => mList.Items;

        /// <summary>The checked items.</summary>
        public IList SelectedItems => mList.SelectedItems;

        public DataTemplateSelector ItemTemplateSelector {
            get => mList.ItemTemplateSelector;
            set => mList.ItemTemplateSelector = value;
        }

        /// <summary>Shows buttons that check all or no items.</summary>
        public bool UseAllClear {
            // The buttons are visible until this is set to false.
            get => mAllClear.Visibility == Visibility.Visible;
            set => mAllClear.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
            // The header lists the checked items joined by ", ", and is empty when none are
            // checked.
            mHeader.Content = string.Join(", ", mList.SelectedItems.Cast<object>().Select(i => i?.ToString()));
            // Both lists are new copies, so handlers may keep them.
            CheckedItemsUpdated?.Invoke(this, e.RemovedItems.Cast<object>().ToList(), e.AddedItems.Cast<object>().ToList());
            CheckedItemsChanged?.Invoke(this, mList.SelectedItems.Cast<object>().ToList());
        }
    }
}
