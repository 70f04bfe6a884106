/*
 * Shows a toggle-button header that opens a popup tree of entries, and keeps the chosen entry in
 * the SelectedItem dependency property, which binds two-way by default. Setting ItemsSource or
 * ItemTemplate rebuilds every tree node from the models, recursing through ITreeViewItemModel
 * children, and then reselects the current SelectedItem. A click in the tree writes that node's
 * model to SelectedItem. The property callback then updates the header text, marks the matching
 * node and raises SelectedItemChanged, so code and user changes take the same path. The mUpdating
 * flag keeps that programmatic node selection from feeding back into SelectedItem.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ComboBoxTree
{
    /// <summary>
    /// Receives the control and the new SelectedItem value, which may be null.
    /// </summary>
    public delegate void SelectedItemChangedHandler(object sender, object selectedItem);

    /// <summary>
    /// A drop-down whose list is a tree of ITreeViewItemModel entries (e.g. material groups and their
    /// materials). Choosing a selectable entry closes the tree and raises SelectedItemChanged.
    /// </summary>
    public class ComboBoxTreeView : UserControl
    {
        /// <summary>
        /// A new source discards all nodes and builds them again, so changes inside the same
        /// collection object show only after the property is set again.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable),
            typeof(ComboBoxTreeView), new PropertyMetadata(null, (d, e) => ((ComboBoxTreeView)d).BuildTree()));

        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate),
            typeof(ComboBoxTreeView), new PropertyMetadata(null, (d, e) => ((ComboBoxTreeView)d).BuildTree()));

        /// <summary>
        /// The callback runs only when the value really changes, so choosing the already chosen
        /// entry raises no event.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object),
            typeof(ComboBoxTreeView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((ComboBoxTreeView)d).OnSelectedItemChanged(e.NewValue)));

        /// <summary>
        /// Checking the header opens the popup and unchecking closes it; the popup's Closed handler
        /// unchecks it again, so the two stay in step.
        /// </summary>
        private readonly ToggleButton mHeader = new ToggleButton { HorizontalContentAlignment = HorizontalAlignment.Left, Padding = new Thickness(4, 2, 4, 2) };
        private readonly TreeView mTree = new TreeView { MaxHeight = 400, MinWidth = 150 };
        /// <summary>
        /// With StaysOpen false, a click outside closes the popup, and its Closed handler resets
        /// the header.
        /// </summary>
        private readonly Popup mPopup = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom };
        /// <summary>
        /// True only while SelectInTree marks a node, so the tree's own selection event is ignored
        /// for that change.
        /// </summary>
        private bool mUpdating;

        /// <summary>Raised when the chosen entry changed (by the user or by code).</summary>
        public event SelectedItemChangedHandler SelectedItemChanged;

        public ComboBoxTreeView() {
            mPopup.Child = new Border { Child = mTree, BorderThickness = new Thickness(1), BorderBrush = System.Windows.Media.Brushes.Gray };
            mPopup.PlacementTarget = mHeader;
            mHeader.Checked += (s, e) => mPopup.IsOpen = true;
            mHeader.Unchecked += (s, e) => mPopup.IsOpen = false;
            mPopup.Closed += (s, e) => mHeader.IsChecked = false;
            mTree.SelectedItemChanged += OnTreeSelectedItemChanged;
            var grid = new Grid();
            grid.Children.Add(mHeader);
            grid.Children.Add(mPopup);
            Content = grid;
        }

        /// <summary>The root entries (ITreeViewItemModel).</summary>
        public IEnumerable ItemsSource {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        /// <summary>The template of an entry; its text when none.</summary>
        public DataTemplate ItemTemplate {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public object SelectedItem {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>The chosen entry (same as SelectedItem).</summary>
        public object SelectedValue {
            get => SelectedItem;
            set => SelectedItem = value;
        }

        /// <summary>
        /// Reselecting after the rebuild marks the node for a SelectedItem that was set before the
        /// items arrived.
        /// </summary>
        private void BuildTree() {
            mTree.Items.Clear();
            if (ItemsSource != null)
                foreach (object item in ItemsSource)
                    mTree.Items.Add(CreateItem(item));
            SelectInTree(SelectedItem);
        }

        /// <summary>
        /// Every node starts expanded, and its Tag holds the model so Find and the click handler
        /// can map a node back to its entry. Without a template the header is the DisplayText; a
        /// null child list gives a leaf.
        /// </summary>
        private TreeViewItem CreateItem(object model) {
            var item = new TreeViewItem { Header = model, HeaderTemplate = ItemTemplate, Tag = model, IsExpanded = true };
            if (ItemTemplate == null && model is ITreeViewItemModel m)
                item.Header = m.DisplayText;
            if (model is ITreeViewItemModel tm)
                foreach (ITreeViewItemModel child in tm.GetChildren() ?? new ITreeViewItemModel[0])
                    item.Items.Add(CreateItem(child));
            return item;
        }

        /// <summary>
        /// A non-selectable entry, such as a group, is skipped: SelectedItem stays as it was and
        /// the popup stays open. Entries that are not ITreeViewItemModel can always be chosen.
        /// </summary>
        private void OnTreeSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            if (mUpdating || !(e.NewValue is TreeViewItem item))
                return;
            if (item.Tag is ITreeViewItemModel m && !m.CanBeSelected)
                return;
            SelectedItem = item.Tag;
            mPopup.IsOpen = false;
        }

        /// <summary>
        /// Reached through the SelectedItem callback, whether a click or code set the value.
        /// </summary>
        private void OnSelectedItemChanged(object selected) {
            SelectInTree(selected);
            SelectedItemChanged?.Invoke(this, selected);
        }

        private void SelectInTree(object selected) {
            // The header text falls back from DisplayText to ToString(), and to an empty string
            // for null. If no node matches, the previously marked node stays marked.
            mHeader.Content = (selected as ITreeViewItemModel)?.DisplayText ?? selected?.ToString() ?? string.Empty;
            mUpdating = true;
            try {
                TreeViewItem item = Find(mTree.Items, selected);
                if (item != null)
                    item.IsSelected = true;
            } finally {
                mUpdating = false;
            }
        }

        /// <summary>
        /// Searches depth-first, each node before its children, comparing Tags with Equals and
        /// returning the first match; null when none matches.
        /// </summary>
        private static TreeViewItem Find(ItemCollection items, object model) {
            foreach (TreeViewItem item in items) {
                if (Equals(item.Tag, model))
                    return item;
                TreeViewItem found = Find(item.Items, model);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
