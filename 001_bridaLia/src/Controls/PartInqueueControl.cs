using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Sylenix.Dental;
using bridaLia.DataBinding;
using fmWPFBase.Interfaces;

namespace bridaLia.Controls
{
    /// <summary>
    /// In-queue of the part files waiting to be loaded: a part manager list whose selection the
    /// load operation acts on.
    /// </summary>
    public class PartInqueueControl : UserControl, IDestroyable
    {
        public delegate void BlankModelSelectedHandler(int blankModelIdx, fmInterfaceBase.Interaction.Point cursorPos);

        /// <summary>Raised when the selected parts are put onto a blank of the view.</summary>
        public event BlankModelSelectedHandler BlankModelSelected;

        private readonly PartManagerControl mPartManager = new PartManagerControl();
        private Point? mDragStart;

        public PartInqueueControl()
        {
            DataContext = new PartInqueueViewModel();
            Content = mPartManager;
            // Apply and Cancel are those of the part manager step; the load-part panel's own buttons act on the in-queue.
            ((Panel)mPartManager.applyButton.Parent).Visibility = Visibility.Collapsed;
            mPartManager.ViewModel.PropertyChanged += OnPartManagerPropertyChanged;
            mPartManager.PartItemDoubleClickEvent += OnPartItemDoubleClick;
            mPartManager.partsLV.PreviewMouseLeftButtonDown += (s, e) =>
                mDragStart = ItemsControl.ContainerFromElement(mPartManager.partsLV, e.OriginalSource as DependencyObject) is ListViewItem ? e.GetPosition(this) : (Point?)null;
            mPartManager.partsLV.PreviewMouseMove += OnListMouseMove;
        }

        /// <summary>
        /// Dragging the selected parts out of the list lets the user pick their blank in the view
        /// (BlankModelSelect from a drag: an empty slot for a new blank, else a blank to load them
        /// into); the picked slot is reported by BlankModelSelected.
        /// </summary>
        private void OnListMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || mDragStart == null || ViewModel.SelectedItems.Count == 0)
                return;
            Vector moved = e.GetPosition(this) - mDragStart.Value;
            if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            mDragStart = null;
            List<PartItem> items = ViewModel.SelectedItems.ToList();
            bool intoBlank = ViewModel.FirePartInBlankType(items) == PartInqueueViewModel.PartInBlankType.LoadIntoBlank;
            var select = new bridaLia.Commands.BlankModelSelect(true, intoBlank ? BlankModelChooseMode.Color : BlankModelChooseMode.Empty, new List<Part>(), (uint)items.Count);
            select.CommandEnded += cmd =>
            {
                if (select.HotModelIdx >= 0)
                    BlankModelSelected?.Invoke(select.HotModelIdx, select.CursorPos);
            };
            fmInterfaceBase.Commands.CommandHandler.GetInstance()?.CommandExe(select);
        }

        public PartInqueueViewModel ViewModel => DataContext as PartInqueueViewModel;

        private void OnPartManagerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem")
                ViewModel?.SetSelectedItem(mPartManager.ViewModel.SelectedItem);
        }

        /// <summary>A double-clicked part is prepared.</summary>
        private void OnPartItemDoubleClick(PartItem pItem)
        {
            ViewModel?.SetSelectedItem(pItem);
            ViewModel?.FirePartCmd(PartInqueueViewModel.PartCmdType.Prepare);
        }

        public bool AddPartsToInqueue(List<string> partFilePaths)
        {
            return mPartManager.AddPartsToInqueue(partFilePaths);
        }

        /// <summary>Starts or stops watching the in-queue folder for new parts.</summary>
        public void HandleInqueueWatcher(bool watch)
        {
            PartInqueueWatcher watcher = watch ? mPartManager.ViewModel?.CreateInqueueWatcher() : mPartManager.ViewModel?.InqueueWatcher;
            if (watch)
                watcher?.StartWatcher();
            else
                watcher?.StopWatcher();
        }

        /// <summary>Reads the in-queue folder again.</summary>
        public void Reupdate()
        {
            mPartManager.ViewModel?.OnInqueueManualManipulation();
        }

        public void InitUserActionRecordings()
        {
            mPartManager.InitUserActionRecordings();
        }

        public void ReleaseUserActionRecordings()
        {
            mPartManager.ReleaseUserActionRecordings();
        }

        public void Destroy()
        {
            mPartManager.PartItemDoubleClickEvent -= OnPartItemDoubleClick;
            if (mPartManager.ViewModel != null)
                mPartManager.ViewModel.PropertyChanged -= OnPartManagerPropertyChanged;
            mPartManager.OnClosing();
            mPartManager.OnRelease();
        }
    }

    /// <summary>
    /// View model of the part in-queue: the selected parts and the requests made for them.
    /// </summary>
    public class PartInqueueViewModel : INotifyPropertyChanged
    {
        /// <summary>What is to be done with the selected parts.</summary>
        public enum PartCmdType { Prepare, PrepareInBlank, InBlank }

        /// <summary>How parts go into a blank.</summary>
        public enum PartInBlankType { SuggestBlank, LoadIntoBlank }

        public delegate void PartCmdTypeFiredHandler(PartCmdType cmdType, List<PartItem> pItems);
        public delegate PartInBlankType PartInBlankTypeFiredHandler(List<PartItem> pItems);

        public event PartCmdTypeFiredHandler PartCmdTypeFired;
        public event PartInBlankTypeFiredHandler PartInBlankTypeFired;

        private bool mIsLoadPartsActive = true;

        public ObservableRangeCollection<PartItem> SelectedItems { get; } = new ObservableRangeCollection<PartItem>();

        /// <summary>Whether parts may be loaded in the current step.</summary>
        public bool IsLoadPartsActive
        {
            get => mIsLoadPartsActive;
            set
            {
                mIsLoadPartsActive = value;
                Notify("IsLoadPartsActive");
            }
        }

        public void SetSelectedItem(PartItem pItem)
        {
            SelectedItems.Clear();
            if (pItem != null)
                SelectedItems.Add(pItem);
            Notify("SelectedItems");
        }

        /// <summary>Requests the command for the selected parts.</summary>
        public void FirePartCmd(PartCmdType cmdType)
        {
            if (SelectedItems.Count > 0)
                PartCmdTypeFired?.Invoke(cmdType, SelectedItems.ToList());
        }

        /// <summary>How the parts would go into a blank (a new blank is suggested when nobody answers).</summary>
        public PartInBlankType FirePartInBlankType(List<PartItem> pItems)
        {
            return PartInBlankTypeFired?.Invoke(pItems) ?? PartInBlankType.SuggestBlank;
        }

        private void Notify(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
