// Stand-in for the file dialog's view model (Gat.Controls): lists a folder's entries by filter and keeps the files chosen.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace Gat.Controls {
    /// <summary>Folder, filters, listed entries and the chosen files of an OpenDialogView.</summary>
    public class OpenDialogViewModel : INotifyPropertyChanged {
        private ObservableCollection<FileFilterItem> mFileFilterExtensions = new ObservableCollection<FileFilterItem>();
        private FileFilterItem mSelectedFileFilterExtension;
        private string mFolderPath = string.Empty;
        private List<string> mSelectedFiles = new List<string>();

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<FileFilterItem> FileFilterExtensions {
            get => mFileFilterExtensions;
            set { mFileFilterExtensions = value ?? new ObservableCollection<FileFilterItem>(); Notify(nameof(FileFilterExtensions)); }
        }

        public FileFilterItem SelectedFileFilterExtension {
            get => mSelectedFileFilterExtension;
            set { mSelectedFileFilterExtension = value; Notify(nameof(SelectedFileFilterExtension)); Refresh(); }
        }

        public string FolderPath {
            get => mFolderPath;
            set { mFolderPath = value ?? string.Empty; Notify(nameof(FolderPath)); Refresh(); }
        }

        /// <summary>Sub folders (ending with a separator) and matching files of FolderPath.</summary>
        public ObservableCollection<string> Entries { get; } = new ObservableCollection<string>();

        /// <summary>The full paths the user chose last.</summary>
        public List<string> SelectedFiles {
            get => mSelectedFiles;
            set { mSelectedFiles = value ?? new List<string>(); Notify(nameof(SelectedFiles)); }
        }

        /// <summary>Reads the folder again.</summary>
        public void Refresh() {
            Entries.Clear();
            if (!Directory.Exists(mFolderPath))
                return;
            try {
                foreach (string dir in Directory.GetDirectories(mFolderPath).OrderBy(d => d))
                    Entries.Add(Path.GetFileName(dir) + Path.DirectorySeparatorChar);
                foreach (string file in Directory.GetFiles(mFolderPath).OrderBy(f => f))
                    if (mSelectedFileFilterExtension == null || mSelectedFileFilterExtension.Matches(file))
                        Entries.Add(Path.GetFileName(file));
            } catch (IOException) {
            } catch (System.UnauthorizedAccessException) {
            }
        }

        private void Notify(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
