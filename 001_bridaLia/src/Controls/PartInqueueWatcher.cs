using System.Collections.Generic;
using System.IO;
using System.Linq;
using Sylenix.Dental;
using bridaLia.DataBinding;

namespace bridaLia.Controls
{
    /// <summary>
    /// Watches the part in-queue folder and reports when its files differ from the ones the part
    /// list was last filled from.
    /// </summary>
    public class PartInqueueWatcher
    {
        public delegate void PartFilterResultChangedHandler(object sender);

        /// <summary>Raised on the UI thread when the in-queue changed since the last SetPartItems.</summary>
        public event PartFilterResultChangedHandler PartFilterResultChanged;

        private readonly PartStatusManager mManager;
        private FileSystemWatcher mWatcher;
        private HashSet<string> mFilesAtFill = new HashSet<string>();

        public PartInqueueWatcher(PartStatusManager manager)
        {
            mManager = manager;
        }

        /// <summary>Filter the part list was filled with.</summary>
        public FilterPartParams FilterValues { get; private set; }

        public void SetFilterValues(FilterPartParams filterValues)
        {
            FilterValues = filterValues;
        }

        /// <summary>Remembers the in-queue state the given list was filled from.</summary>
        public void SetPartItems(List<PartItem> partItems)
        {
            mFilesAtFill = CurrentFiles();
        }

        public void StartWatcher()
        {
            StopWatcher();
            string folder = PartStatusManager.Folder;
            if (string.IsNullOrEmpty(folder))
                return;
            // The folder is watched before anything was put into it.
            Directory.CreateDirectory(folder);
            mWatcher = new FileSystemWatcher(folder) { IncludeSubdirectories = true };
            mWatcher.Created += OnFolderChanged;
            mWatcher.Deleted += OnFolderChanged;
            mWatcher.Renamed += OnFolderChanged;
            mWatcher.EnableRaisingEvents = true;
        }

        public void StopWatcher()
        {
            mWatcher?.Dispose();
            mWatcher = null;
        }

        /// <summary>Checks the in-queue after the user changed it in the list.</summary>
        public void OnInqueueManualManipulation()
        {
            CheckForChanges();
        }

        public void Destroy()
        {
            StopWatcher();
            PartFilterResultChanged = null;
        }

        private void OnFolderChanged(object sender, FileSystemEventArgs e)
        {
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(new System.Action(CheckForChanges));
        }

        private void CheckForChanges()
        {
            if (!CurrentFiles().SetEquals(mFilesAtFill))
                PartFilterResultChanged?.Invoke(this);
        }

        private static HashSet<string> CurrentFiles()
        {
            string folder = PartStatusManager.Folder;
            return string.IsNullOrEmpty(folder) || !Directory.Exists(folder)
                ? new HashSet<string>()
                : new HashSet<string>(Directory.GetFiles(folder, "*", SearchOption.AllDirectories));
        }
    }
}
