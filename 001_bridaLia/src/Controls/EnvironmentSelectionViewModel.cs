using Sylenix.AppBase;
using Sylenix.Dental;
using System.ComponentModel;

namespace bridaLia.Controls
{
    /// <summary>
    /// Provides a simplified and adapted interface required by the <see cref="EnvironmentSelectionView"/>.
    /// </summary>
    public class EnvironmentSelectionViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Initiates a new instance of <see cref="EnvironmentSelectionViewModel"/>.
        /// </summary>
        /// <param name="model">The domain model.</param>
        public EnvironmentSelectionViewModel(DomainModel model)
        {
            Model = model;
        }

        /// <summary>
        /// The domain model.
        /// </summary>
        public DomainModel Model { get; private set; }

        /// <summary>
        /// Update the properties from a <see cref="DomainModel"/>.
        /// </summary>
        /// <param name="model">The domain model.</param>
        public void UpdateFromModel(DomainModel model)
        {
            Model = model;
        }

        private bool? mUseSelectMachining;
        /// <summary>
        /// Returns whether surface machining info shall be show via select.
        /// </summary>
        public bool UseSelectMachining
        {
            get
            {
                // Read once and cached. Only connector highlighting is reset on a settings change,
                // so this value stays fixed for the life of the instance.
                if (!mUseSelectMachining.HasValue)
                {
                    int? machiningInfoMode = (int?)(Application.Instance?.AppSettings?.GetValue("environmentMachiningInfoMode"));
                    // A missing instance, settings or value counts as mode 0, giving true. Any
                    // other mode, such as 1, gives false.
                    mUseSelectMachining = (machiningInfoMode??0) == 0;
                }
                return mUseSelectMachining.Value;
            }
        }

        private bool? mIsConnectorHighlightingShown;
        /// <summary>
        /// Returns whether connector highlighting shall be shown.
        /// </summary>
        public bool IsConnectorHighlightingShown
        {
            get
            {
                if (!mIsConnectorHighlightingShown.HasValue)
                {
                    var value = Application.Instance?.AppSettings?.GetValue("useSetConnectorHighlighting");
                    // A missing setting defaults to showing the highlighting.
                    mIsConnectorHighlightingShown = (bool?)value ?? true;
                }
                return mIsConnectorHighlightingShown.Value;
            }
        }

        /// <summary>
        /// Executes code on the first loaded.
        /// </summary>
        public void OnLoadedFirst()
        {
        }

        /// <summary>
        /// Executes code when control has been loaded.
        /// </summary>
        public void OnLoaded()
        {
            if (Application.Instance?.AppSettings is AppGlobals appSettings)
            {
                // Each call adds one more handler. OnUnloaded must remove it, or the settings
                // object keeps this instance reachable and the handler runs again for each extra
                // subscription.
                appSettings.FieldChanged += OnFieldChanged;
            }
        }

        /// <summary>
        /// Executes code before the control will be unloaded.
        /// </summary>
        public void OnUnloaded()
        {
            if (Application.Instance?.AppSettings is AppGlobals appSettings)
            {
                appSettings.FieldChanged -= OnFieldChanged;
            }
        }

        /// <summary>
        /// Executes code when the control will be closed.
        /// </summary>
        public void OnClosing()
        {
        }

        /// <summary>
        /// Executes code when the control will be unloaded on last.
        /// </summary>
        public void OnRelease()
        {
        }

        private void OnFieldChanged(object sender, string name)
        {
            // The key is lowered before comparing, so only a field name reported in lower case
            // resets the cache.
            if (name == "useSetConnectorHighlighting".ToLower())
            {
                // Clear the cache before notifying, so the getter called by the binding re-reads
                // the setting instead of returning the old value.
                mIsConnectorHighlightingShown = null;
                NotifyPropertyChanged(nameof(IsConnectorHighlightingShown));
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
