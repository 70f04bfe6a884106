/*
 * View-model state for a part-loading operation: four boolean flags that raise PropertyChanged
 * whenever they are set, plus a read-only flag taken once from application settings. OnLoaded
 * re-activates part loading, and OnOK moves the wizard on to the check-up step.
 */
using Sylenix.Dental;
using fmHyperDentExpress.Companion;
using Sylenix.AppBase;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace dorviTor.Controls
{
    public sealed class LoadPartOperationViewModel : INotifyPropertyChanged
    {

        /// <summary>
        /// All four flags start true, so bindings read true before anything assigns them.
        /// </summary>
        bool mIsLoadPartsActive = true;
        bool mCanSuggestOrLoadIntoBlank = true;
        bool mSuggestBlankActive = true;
        bool mLoadIntoBlankActive = true;
        /// <summary>
        /// Null means the setting has not been read yet; the getter fills and caches it on first
        /// access.
        /// </summary>
        bool? mIsPreparePartShown;
        public bool IsLoadPartsActive
        {
            get
            {
                return mIsLoadPartsActive;
            }
            set
            {
                mIsLoadPartsActive = value;
                // Every assignment raises PropertyChanged, even when the new value equals the old
                // one.
                NotifyPropertyChanged();
            }
        }
        public bool CanSuggestOrLoadIntoBlank
        {
            get
            {
                return mCanSuggestOrLoadIntoBlank;
            }
            set
            {
                mCanSuggestOrLoadIntoBlank = value;
                NotifyPropertyChanged();
            }
        }
        public bool SuggestBlankActive
        {
            get
            {
                return mSuggestBlankActive;
            }
            set
            {
                mSuggestBlankActive = value;
                NotifyPropertyChanged();
            }
        }
        public bool LoadIntoBlankActive
        {
            get
            {
                return mLoadIntoBlankActive;
            }
            set
            {
                mLoadIntoBlankActive = value;
                NotifyPropertyChanged();
            }
        }
        public bool IsPreparePartShown
        {
            get
            {
                if(!mIsPreparePartShown.HasValue)
                {
                    // Reads the "showPrepareForLoadingParts" value from the application's settings
                    // object.
                    var obj = ((Sylenix.Dental.Properties)Sylenix.AppBase.Application.Instance?.AppSettings).GetValue("showPrepareForLoadingParts");
                    // A missing setting counts as shown; otherwise the boxed value is unboxed to
                    // bool and cached, so later setting changes are not seen.
                    mIsPreparePartShown = obj != null ? (bool)obj : true;
                }
                return mIsPreparePartShown.Value;
            }
        }

        public LoadPartOperationViewModel()
        {
        }


        public void OnLoaded()
        {
            // Sets the flag back to true each time the view loads.
            IsLoadPartsActive = true;

        }


        public void OnClosing()
        {


        }
        public void OnOK()
        {
            WizardStepManager.Instance.SetToWizardStep(WizardStep_CheckUp.ID);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The name normally comes from CallerMemberName; a null or empty name raises nothing.
            if (string.IsNullOrEmpty(propertyName))
                return;
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }

}
