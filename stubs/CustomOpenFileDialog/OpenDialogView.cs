// Stand-in for the embeddable open-file view (Gat.Controls): folder box, entry list and filter box on WPF's own controls.
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Gat.Controls {
    /// <summary>Browses folders; selecting files puts their paths into ViewModel.SelectedFiles.</summary>
    public class OpenDialogView : UserControl {
        private readonly ListBox mList = new ListBox { SelectionMode = SelectionMode.Extended };
        private readonly TextBox mFolderBox = new TextBox();
        private bool mRecording;

        public OpenDialogView() {
            ViewModel = new OpenDialogViewModel();
            DataContext = ViewModel;
            var filters = new ComboBox();
            filters.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(OpenDialogViewModel.FileFilterExtensions)));
            filters.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding(nameof(OpenDialogViewModel.SelectedFileFilterExtension)) { Mode = BindingMode.TwoWay });
            mFolderBox.SetBinding(TextBox.TextProperty, new Binding(nameof(OpenDialogViewModel.FolderPath)) { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
            mList.ItemsSource = ViewModel.Entries;
            var panel = new DockPanel();
            DockPanel.SetDock(mFolderBox, Dock.Top);
            DockPanel.SetDock(filters, Dock.Bottom);
            panel.Children.Add(mFolderBox);
            panel.Children.Add(filters);
            panel.Children.Add(mList);
            Content = panel;
        }

        public OpenDialogViewModel ViewModel { get; }

        /// <summary>Shows the given folder.</summary>
        public void SetFolderPath(string path) {
            ViewModel.FolderPath = path;
        }

        /// <summary>Starts following the user's actions in the view (selection, opening folders).</summary>
        public void InitUserActionRecordings() {
            if (mRecording)
                return;
            mRecording = true;
            mList.SelectionChanged += OnSelectionChanged;
            mList.MouseDoubleClick += OnDoubleClick;
            ViewModel.Refresh();
        }

        /// <summary>Stops following the user's actions.</summary>
        public void ReleaseUserActionRecordings() {
            if (!mRecording)
                return;
            mRecording = false;
            mList.SelectionChanged -= OnSelectionChanged;
            mList.MouseDoubleClick -= OnDoubleClick;
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
            ViewModel.SelectedFiles = mList.SelectedItems.Cast<string>().Select(n => Path.Combine(ViewModel.FolderPath, n))
                .Where(File.Exists).ToList();
        }

        private void OnDoubleClick(object sender, MouseButtonEventArgs e) {
            string entry = mList.SelectedItem as string;
            string path = entry == null ? null : Path.Combine(ViewModel.FolderPath, entry.TrimEnd(Path.DirectorySeparatorChar));
            if (path != null && Directory.Exists(path))
                ViewModel.FolderPath = path;
        }
    }
}
