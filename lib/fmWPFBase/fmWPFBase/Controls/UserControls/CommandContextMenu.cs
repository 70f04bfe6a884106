using System.Windows;
using System.Windows.Controls;

namespace fmWPFBase.Controls.UserControls
{
    /// <summary>Context menu of commands that can open its first level of sub menus when it opens.</summary>
    public class CommandContextMenu : ContextMenu
    {
        public static readonly DependencyProperty FirstGroupLevelOpenedProperty =
            DependencyProperty.Register("FirstGroupLevelOpened", typeof(bool), typeof(CommandContextMenu), new PropertyMetadata(false));

        private bool mOpenFirstLevel;

        /// <summary>True when the sub menus of the first level are to be shown open.</summary>
        public bool FirstGroupLevelOpened {
            get => (bool)GetValue(FirstGroupLevelOpenedProperty);
            set => SetValue(FirstGroupLevelOpenedProperty, value);
        }

        /// <summary>Opens the first level of sub menus whenever the menu opens.</summary>
        public void SetFirstGroupLevelOpened() {
            mOpenFirstLevel = true;
        }

        protected override void OnOpened(RoutedEventArgs e) {
            base.OnOpened(e);
            if (!mOpenFirstLevel)
                return;
            foreach (object item in Items)
                if (item is MenuItem menuItem && menuItem.HasItems) {
                    menuItem.IsSubmenuOpen = true;
                    break;
                }
        }
    }
}
