/*
 * Holds a header, a selected file path and one ProjectItem for binding, and raises PropertyChanged
 * only when header or path really change. Setting SelectedFile rebuilds the ProjectItem created in
 * the constructor from a ModelDatabaseInfo for that path before notifying. SelectedItem never
 * raises a change because the same instance is reused.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using bridaLia.DataBinding;
using Sylenix.Dental;

using Color = System.Windows.Media.Color;
namespace bridaLia.Controls
{
    public class ProjectFileViewModel : DependencyObject, System.ComponentModel.INotifyPropertyChanged
    {
        public ProjectFileViewModel()
        {
            // Created once here so the SelectedFile setter can call ReinitFromInfo on it without a
            // null check.
            mSelectedItem = new ProjectItem();
        }

        public void OnClosing()
        {

        }

        #region Header
        public string Header
        {
            get
            {
                return mHeader;
            }
            set
            {
                if (mHeader != value)
                {
                    mHeader = value;
                    NotifyPropertyChanged("Header");
                }
            }
        }
        #endregion

        #region SelectedFile
        public string SelectedFile
        {
            get
            {
                return mSelectedFile;
            }
            set
            {
                if (mSelectedFile != value)
                {
                    mSelectedFile = value;
                    // Reinitializing before the notification means handlers reading SelectedItem
                    // already see the new file's data; assigning the same path again skips both
                    // steps.
                    mSelectedItem.ReinitFromInfo(new ModelDatabaseInfo(mSelectedFile), mSelectedFile);
                    NotifyPropertyChanged("SelectedFile");
                }
            }
        }
        #endregion

        #region SelectedItem
        public ProjectItem SelectedItem
        {
            get
            {
                return mSelectedItem;
            }
        }
        #endregion

        public SolidColorBrush Background
        {
            get
            {
                // Builds a new brush on every get: mid gray at alpha 24 of 255, about 9% opacity.
                SolidColorBrush brush = new SolidColorBrush(new Color() { R = 128, G = 128, B = 128, A= 24});
                return brush;
            }
        }
        private void NotifyPropertyChanged(String propertyName)
        {
            // With no subscribers the event is null, so nothing is raised.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private string mHeader;
        private string mSelectedFile;
        private ProjectItem mSelectedItem;
    }
}
