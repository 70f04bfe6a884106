using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ComboBoxTree;
using fmWPFBase.Controls.CustomControls;

namespace fmWPFBase.Controls.UserControls
{
    /// <summary>
    /// A row of filters (text, check box, choice, multiple choice, tree choice), each with a title and
    /// id. Changing a value raises FilterValuesUpdatedEvent; the clear button puts the clearable filters
    /// back to their clear value and raises FilterValuesClearedEvent. ViewModel holds the values.
    /// </summary>
    public class FilterPanel : UserControl
    {
        public delegate void FilterValuesUpdatedEventHandler();
        public delegate void FilterValuesClearedEventHandler();

        private readonly WrapPanel mFilters = new WrapPanel();
        private readonly TextBlock mCount = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };
        /// <summary>
        /// One action per clearable filter, run in the order added. Text and multiple choice
        /// filters are always clearable.
        /// </summary>
        private readonly List<Action> mClearActions = new List<Action>();
        /// <summary>
        /// Set while clear actions run, so their value changes reach ViewModel without each raising
        /// FilterValuesUpdatedEvent. One FilterValuesClearedEvent follows instead.
        /// </summary>
        private bool mClearing;

        public event FilterValuesUpdatedEventHandler FilterValuesUpdatedEvent;
        public event FilterValuesClearedEventHandler FilterValuesClearedEvent;

        public FilterPanel() {
            ViewModel = new FilterPanelViewModel();
            ViewModel.PropertyChanged += (s, e) => {
                // The count shown follows ViewModel.ItemCount.
                if (e.PropertyName == nameof(FilterPanelViewModel.ItemCount))
                    mCount.Text = ViewModel.ItemCount.ToString();
            };
            var clear = new Button { Content = Utilities.MultiLanguageUtil.TranslateStringID("General_Reset", "Reset"), Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Bottom };
            clear.Click += (s, e) => ClearFilterValues();
            var root = new DockPanel();
            DockPanel.SetDock(clear, Dock.Right);
            DockPanel.SetDock(mCount, Dock.Right);
            root.Children.Add(clear);
            root.Children.Add(mCount);
            root.Children.Add(mFilters);
            Content = root;
        }

        public FilterPanelViewModel ViewModel { get; }

        /// <summary>Removes all filters.</summary>
        public void ClearFilterElementContent() {
            mFilters.Children.Clear();
            mClearActions.Clear();
            // ViewModel is cleared too, so removed filters leave no values behind.
            ViewModel.Clear();
        }

        /// <summary>Puts the clearable filters back to their clear values.</summary>
        public void ClearFilterValues() {
            // The finally block ends the suppression even if an action throws. In that case
            // FilterValuesClearedEvent is not raised.
            mClearing = true;
            try {
                foreach (Action clear in mClearActions)
                    clear();
            } finally {
                mClearing = false;
            }
            FilterValuesClearedEvent?.Invoke();
        }

        /// <summary>A text filter (contains-search); cleared to empty.</summary>
        public void AddFilter(string id, string title, string description, string text) {
            var box = new TextBox { Text = text ?? string.Empty, MinWidth = 120 };
            // Add runs before the handler is attached, so the starting value is recorded without
            // raising an update.
            Add(id, title, description, box, box.Text);
            box.TextChanged += (s, e) => Changed(id, box.Text);
            // ViewModel is also set here directly, since TextChanged does not fire when the text
            // is already empty.
            mClearActions.Add(() => { box.Text = string.Empty; ViewModel.SetFilterValue(id, string.Empty); });
        }

        /// <summary>A check box filter; when clearable it is cleared to unchecked.</summary>
        public void AddFilter(string id, string title, bool? isChecked, bool clearable) {
            AddFilter(id, title, string.Empty, isChecked, clearable);
        }

        public void AddFilter(string id, string title, string description, bool? isChecked, bool clearable) {
            // Null counts as unchecked. The check box shows the title itself, so no separate title
            // is passed to Add.
            var box = new CheckBox { Content = title, IsChecked = isChecked == true, VerticalAlignment = VerticalAlignment.Bottom };
            Add(id, null, description, box, box.IsChecked == true);
            box.Checked += (s, e) => Changed(id, true);
            box.Unchecked += (s, e) => Changed(id, false);
            if (clearable)
                mClearActions.Add(() => { box.IsChecked = false; ViewModel.SetFilterValue(id, false); });
        }

        /// <summary>A choice among the items; when clearable it is cleared to no choice.</summary>
        public void AddFilter(string id, string title, string description, object selected, IEnumerable items, bool clearable) {
            // A null clear value clears the box to no selection.
            AddFilter(id, title, description, selected, null, items, null, clearable);
        }

        /// <summary>A choice among the items; when clearable it is cleared to clearValue.</summary>
        public void AddFilter(string id, string title, string description, object selected, object clearValue, IEnumerable items, bool clearable) {
            AddFilter(id, title, description, selected, clearValue, items, null, clearable);
        }

        public void AddFilter(string id, string title, string description, object selected, object clearValue, IEnumerable items,
            DataTemplateSelector itemTemplateSelector, bool clearable) {
            var combo = new ComboBox { ItemsSource = items, ItemTemplateSelector = itemTemplateSelector, SelectedItem = selected, MinWidth = 120 };
            Add(id, title, description, combo, combo.SelectedItem);
            combo.SelectionChanged += (s, e) => Changed(id, combo.SelectedItem);
            if (clearable)
                mClearActions.Add(() => { combo.SelectedItem = clearValue; ViewModel.SetFilterValue(id, combo.SelectedItem); });
        }

        /// <summary>A choice of several items; the value is the list of chosen items. Cleared to none.</summary>
        public void AddFilterMultiSelection(string id, string title, string description, IEnumerable selected, object clearValue,
            IEnumerable items, DataTemplateSelector itemTemplateSelector) {
            var combo = new CustomCheckComboBox { ItemTemplateSelector = itemTemplateSelector, MinWidth = 120 };
            // Null items or selections count as empty.
            foreach (object item in items ?? new object[0])
                combo.Items.Add(item);
            foreach (object item in selected ?? new object[0])
                combo.SelectedItems.Add(item);
            // Each value is a fresh list, so compare contents, not references.
            Add(id, title, description, combo, combo.SelectedItems.Cast<object>().ToList());
            combo.CheckedItemsChanged += (s, e) => Changed(id, combo.SelectedItems.Cast<object>().ToList());
            mClearActions.Add(() => {
                combo.SelectedItems.Clear();
                // clearValue lists the items to check after clearing. Anything else, null
                // included, clears to none.
                if (clearValue is IEnumerable values)
                    foreach (object v in values)
                        combo.SelectedItems.Add(v);
                ViewModel.SetFilterValue(id, combo.SelectedItems.Cast<object>().ToList());
            });
        }

        /// <summary>A choice in a tree of ITreeViewItemModel entries; when clearable it is cleared to clearValue.</summary>
        public void AddFilterComboTree(string id, string title, string description, ITreeViewItemModel selected, ITreeViewItemModel clearValue,
            IEnumerable items, DataTemplate itemTemplate, bool clearable, object tag = null) {
            var tree = new ComboBoxTreeView { ItemTemplate = itemTemplate, ItemsSource = items, SelectedItem = selected, MinWidth = 150, Tag = tag };
            Add(id, title, description, tree, tree.SelectedItem);
            // The value is the item passed by the event.
            tree.SelectedItemChanged += (s, item) => Changed(id, item);
            if (clearable)
                mClearActions.Add(() => { tree.SelectedItem = clearValue; ViewModel.SetFilterValue(id, clearValue); });
        }

        private void Add(string id, string title, string description, FrameworkElement element, object value) {
            // The description becomes a tooltip covering both title and element.
            var panel = new StackPanel { Margin = new Thickness(4), ToolTip = string.IsNullOrEmpty(description) ? null : description };
            if (!string.IsNullOrEmpty(title))
                panel.Children.Add(new TextBlock { Text = title });
            panel.Children.Add(element);
            mFilters.Children.Add(panel);
            // The starting value is recorded without raising FilterValuesUpdatedEvent.
            ViewModel.SetFilterValue(id, value);
        }

        private void Changed(string id, object value) {
            ViewModel.SetFilterValue(id, value);
            // While clearing, values still reach ViewModel; only the event is held back.
            if (!mClearing)
                FilterValuesUpdatedEvent?.Invoke();
        }
    }
}
