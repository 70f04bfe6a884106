/*
 * Shows the part names of four scene models in a debugging browser and keeps those lists current.
 * InitModelViews looks up the tray, prepare-part, prepare-collection and check-up scene views
 * through ModelViewHandler.Instance. For each model it finds, it hooks the ObjectAdded and
 * ObjectRemoved events and fills a matching string collection. Each event handler rebuilds its own
 * list and then calls InitModelViews again, so a model that was missing at load time gets hooked
 * on a later event. OnLoaded is the entry point and OnClosing unhooks whatever models the scene
 * views hold at that moment; the collection properties raise PropertyChanged when replaced, which
 * is how a bound view sees new names.
 */
using System;
using System.Collections.Generic;

using System.Collections.ObjectModel;
using Sylenix.Dental;
using System.Windows;
using bridaLia.AppLogic;
using InfoBox;

namespace bridaLia.Debugging.ModelView
{
    /// <summary>
    /// View model for the browser window; it keeps no model references of its own and reads them
    /// again from ModelViewHandler.Instance on every call.
    /// </summary>
    public class ModelViewBrowserViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// One flag per scene model, set only after that model's events are hooked, so repeated
        /// InitModelViews calls never subscribe the same handlers twice; a flag stays false while
        /// its scene view or model is null, which lets a later call retry.
        /// </summary>
        private bool mIsPrepareInitalized;
        private bool mIsPreparePartInitalized;
        private bool mIsPrepareCollectionInitalized;
        private bool mIsCheckUpInitalized;

        public ModelViewBrowserViewModel()
        {

        }

        /// <summary>
        /// Called from the window's Loaded handler; this is the first point at which the scene
        /// models are looked up.
        /// </summary>
        public void OnLoaded()
        {
            InitModelViews();
        }

        /// <summary>
        /// Called from the window's Closing handler so the scene models no longer call into this
        /// instance after the window is gone.
        /// </summary>
        public void OnClosing()
        {
            ReleaseModelViews();
        }

        /// <summary>
        /// Each of the four blocks runs in the same order: read the model, subscribe, fill the
        /// list, then set the flag. An exception in any block jumps to the catch and ends the pass,
        /// so later models are not hooked until the next call.
        /// </summary>
        private void InitModelViews()
        {
            try
            {
                if (!mIsPrepareInitalized)
                {
                    // A missing scene view and a view whose Model is null are treated alike: the
                    // block is skipped and tried again on the next call.
                    var pModel = ModelViewHandler.Instance.TraySceneView != null ? ModelViewHandler.Instance.TraySceneView.Model : null;
                    if (pModel != null)
                    {
                        pModel.ObjectAdded += OnPrepareModelObjectAdded;
                        pModel.ObjectRemoved += OnPrepareModelObjectRemoved;

                        UpdatePrepareModel();

                        mIsPrepareInitalized = true;
                    }
                }

                if (!mIsPreparePartInitalized)
                {
                    var pModel = ModelViewHandler.Instance.PreparePartSceneView != null ? ModelViewHandler.Instance.PreparePartSceneView.Model : null;
                    if (pModel != null)
                    {
                        pModel.ObjectAdded += OnPreparePartModelObjectAdded;
                        pModel.ObjectRemoved += OnPreparePartModelObjectRemoved;

                        UpdatePreparePartModel();

                        mIsPreparePartInitalized = true;
                    }
                }

                if (!mIsPrepareCollectionInitalized)
                {
                    var pModel = ModelViewHandler.Instance.PrepareCollectionSceneView != null ? ModelViewHandler.Instance.PrepareCollectionSceneView.Model : null;
                    if (pModel != null)
                    {
                        pModel.ObjectAdded += OnPrepareCollectionModelObjectAdded;
                        pModel.ObjectRemoved += OnPrepareCollectionModelObjectRemoved;

                        UpdatePrepareCollectionModel();

                        mIsPrepareCollectionInitalized = true;
                    }
                }

                if (!mIsCheckUpInitalized)
                {
                    var pModel = ModelViewHandler.Instance.CheckUpSceneView != null ? ModelViewHandler.Instance.CheckUpSceneView.Model : null;
                    if (pModel != null)
                    {
                        pModel.ObjectAdded += OnCheckUpModelObjectAdded;
                        pModel.ObjectRemoved += OnCheckUpModelObjectRemoved;

                        UpdateCheckUpModel();

                        mIsCheckUpInitalized = true;
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are shown to the user with the translated application name as title
                // rather than rethrown.
                CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance().TranslatedAppName, InformationBoxButtons.OK, InformationBoxIcon.Error);
            }
        }

        /// <summary>
        /// Unhooks each model the four scene views currently hold, without looking at the flags;
        /// for a standard event, removing a handler that was never added has no effect, so models
        /// that were never hooked need no special case.
        /// </summary>
        private void ReleaseModelViews()
        {
            try
            {
                var pModel = ModelViewHandler.Instance.TraySceneView != null ? ModelViewHandler.Instance.TraySceneView.Model : null;
                if (pModel != null)
                {
                    pModel.ObjectAdded -= OnPrepareModelObjectAdded;
                    pModel.ObjectRemoved -= OnPrepareModelObjectRemoved;
                }

                var pPartModel = ModelViewHandler.Instance.PreparePartSceneView != null ? ModelViewHandler.Instance.PreparePartSceneView.Model : null;
                if (pPartModel != null)
                {
                    pPartModel.ObjectAdded -= OnPreparePartModelObjectAdded;
                    pPartModel.ObjectRemoved -= OnPreparePartModelObjectRemoved;
                }

                var pModelCollection = ModelViewHandler.Instance.PrepareCollectionSceneView != null ? ModelViewHandler.Instance.PrepareCollectionSceneView.Model : null;
                if (pModelCollection != null)
                {
                    pModelCollection.ObjectAdded -= OnPrepareCollectionModelObjectAdded;
                    pModelCollection.ObjectRemoved -= OnPrepareCollectionModelObjectRemoved;
                }

                var pCheckUpModel = ModelViewHandler.Instance.CheckUpSceneView != null ? ModelViewHandler.Instance.CheckUpSceneView.Model : null;
                if (pCheckUpModel != null)
                {
                    pCheckUpModel.ObjectAdded -= OnCheckUpModelObjectAdded;
                    pCheckUpModel.ObjectRemoved -= OnCheckUpModelObjectRemoved;
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance().TranslatedAppName, InformationBoxButtons.OK, InformationBoxIcon.Error);
            }
        }

        /// <summary>
        /// The event arguments are ignored and the whole tray list is rebuilt; the InitModelViews
        /// call then hooks any model still unhooked, while the tray model itself is skipped because
        /// its flag is already set.
        /// </summary>
        private void OnPrepareModelObjectAdded(object sender, object obj)
        {
            UpdatePrepareModel();
            InitModelViews();
        }

        private void OnPrepareModelObjectRemoved(object sender, object obj)
        {
            UpdatePrepareModel();
            InitModelViews();
        }

        /// <summary>
        /// Builds PreparePartCollection from the tray scene model. Null entries and entries whose
        /// Part is null are skipped, so three parts where one has a null Part give two names. When
        /// the model or the result of GetParts is null, the previous list is kept.
        /// </summary>
        private void UpdatePrepareModel()
        {
            try
            {
                var pModel = ModelViewHandler.Instance.TraySceneView != null ? ModelViewHandler.Instance.TraySceneView.Model : null;
                if (pModel == null)
                {
                    return;
                }

                var pParts = pModel.GetParts();
                if (pParts != null)
                {
                    List<string> partNames = new List<string>();
                    foreach (var part in pParts)
                    {
                        if (part != null && part.Part != null)
                        {
                            partNames.Add(part.Part.Name);
                        }
                    }

                    // A new collection is assigned rather than the old one edited, so the setter's
                    // reference check passes and PropertyChanged fires for the binding.
                    PreparePartCollection = new ObservableCollection<string>(partNames);
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance().TranslatedAppName, InformationBoxButtons.OK, InformationBoxIcon.Error);
            }
        }

        #region Prepare Part Model
        /// <summary>
        /// Part names from the tray scene model; it starts empty so a binding has a list before the
        /// first update.
        /// </summary>
        private ObservableCollection<string> mPreparePartCollection = new ObservableCollection<string>();
        public ObservableCollection<string> PreparePartCollection
        {
            get { return mPreparePartCollection; }
            set
            {
                // Compared by reference: assigning the same instance raises nothing, while a new
                // instance with equal contents still raises PropertyChanged.
                if (mPreparePartCollection != value)
                {
                    mPreparePartCollection = value;
                    NotifyPropertyChanged("PreparePartCollection");
                }
            }
        }
        #endregion Prepare Part Model

        /// <summary>
        /// Same pattern as the tray handlers, applied to the prepare-part scene model.
        /// </summary>
        private void OnPreparePartModelObjectAdded(object sender, object obj)
        {
            UpdatePreparePartModel();
            InitModelViews();
        }

        private void OnPreparePartModelObjectRemoved(object sender, object obj)
        {
            UpdatePreparePartModel();
            InitModelViews();
        }

        /// <summary>
        /// Same filtering as UpdatePrepareModel, applied to the prepare-part scene model and stored
        /// in PreparePartPartCollection.
        /// </summary>
        private void UpdatePreparePartModel()
        {
            try
            {
                var pModel = ModelViewHandler.Instance.PreparePartSceneView != null ? ModelViewHandler.Instance.PreparePartSceneView.Model : null;
                if (pModel == null)
                {
                    return;
                }

                var pParts = pModel.GetParts();
                if (pParts != null)
                {
                    List<string> partNames = new List<string>();
                    foreach (var part in pParts)
                    {
                        if (part != null && part.Part != null)
                        {
                            partNames.Add(part.Part.Name);
                        }
                    }

                    PreparePartPartCollection = new ObservableCollection<string>(partNames);
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance().TranslatedAppName, InformationBoxButtons.OK, InformationBoxIcon.Error);
            }
        }

        #region Prepare Part model
        /// <summary>
        /// Part names from the prepare-part scene model.
        /// </summary>
        private ObservableCollection<string> mPreparePartPartCollection = new ObservableCollection<string>();
        public ObservableCollection<string> PreparePartPartCollection
        {
            get { return mPreparePartPartCollection; }
            set
            {
                if (mPreparePartPartCollection != value)
                {
                    mPreparePartPartCollection = value;
                    NotifyPropertyChanged("PreparePartPartCollection");
                }
            }
        }
        #endregion Prepare Part model


        /// <summary>
        /// Handlers for the prepare-collection model; the event arguments are ignored and the whole
        /// list is rebuilt before unhooked models are retried.
        /// </summary>
        private void OnPrepareCollectionModelObjectAdded(object sender, object obj)
        {
            UpdatePrepareCollectionModel();
            InitModelViews();
        }

        private void OnPrepareCollectionModelObjectRemoved(object sender, object obj)
        {
            UpdatePrepareCollectionModel();
            InitModelViews();
        }

        /// <summary>
        /// Reads the prepare-collection scene model and publishes its part names as
        /// PrepareCollectionPartCollection, with the same null handling as the other update
        /// methods.
        /// </summary>
        private void UpdatePrepareCollectionModel()
        {
            try
            {
                var pModel = ModelViewHandler.Instance.PrepareCollectionSceneView != null ? ModelViewHandler.Instance.PrepareCollectionSceneView.Model : null;
                if (pModel == null)
                {
                    return;
                }

                var pParts = pModel.GetParts();
                if (pParts != null)
                {
                    List<string> partNames = new List<string>();
                    foreach (var part in pParts)
                    {
                        if (part != null && part.Part != null)
                        {
                            partNames.Add(part.Part.Name);
                        }
                    }

                    PrepareCollectionPartCollection = new ObservableCollection<string>(partNames);
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance().TranslatedAppName, InformationBoxButtons.OK, InformationBoxIcon.Error);
            }
        }

        #region Prepare Collection Model
        /// <summary>
        /// Part names from the prepare-collection scene model.
        /// </summary>
        private ObservableCollection<string> mPrepareCollectionPartCollection = new ObservableCollection<string>();
        public ObservableCollection<string> PrepareCollectionPartCollection
        {
            get { return mPrepareCollectionPartCollection; }
            set
            {
                if (mPrepareCollectionPartCollection != value)
                {
                    mPrepareCollectionPartCollection = value;
                    NotifyPropertyChanged("PrepareCollectionPartCollection");
                }
            }
        }
        #endregion Prepare Collection Model

        /// <summary>
        /// Handlers for the check-up model, which rebuild its list and then retry any unhooked
        /// models.
        /// </summary>
        private void OnCheckUpModelObjectAdded(object sender, object obj)
        {
            UpdateCheckUpModel();
            InitModelViews();
        }

        private void OnCheckUpModelObjectRemoved(object sender, object obj)
        {
            UpdateCheckUpModel();
            InitModelViews();
        }

        /// <summary>
        /// Reads the check-up scene model into CheckUpPartCollection; a null model or a null part
        /// list leaves the current list in place.
        /// </summary>
        private void UpdateCheckUpModel()
        {
            try
            {
                var pModel = ModelViewHandler.Instance.CheckUpSceneView != null ? ModelViewHandler.Instance.CheckUpSceneView.Model : null;
                if (pModel == null)
                {
                    return;
                }

                var pParts = pModel.GetParts();
                if (pParts != null)
                {
                    List<string> partNames = new List<string>();
                    foreach (var part in pParts)
                    {
                        if (part != null && part.Part != null)
                        {
                            partNames.Add(part.Part.Name);
                        }
                    }

                    CheckUpPartCollection = new ObservableCollection<string>(partNames);
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance().TranslatedAppName, InformationBoxButtons.OK, InformationBoxIcon.Error);
            }
        }

        #region CheckUp model
        /// <summary>
        /// Part names from the check-up scene model.
        /// </summary>
        private ObservableCollection<string> mCheckUpPartCollection = new ObservableCollection<string>();
        public ObservableCollection<string> CheckUpPartCollection
        {
            get { return mCheckUpPartCollection; }
            set
            {
                if (mCheckUpPartCollection != value)
                {
                    mCheckUpPartCollection = value;
                    NotifyPropertyChanged("CheckUpPartCollection");
                }
            }
        }
        #endregion CheckUp model

        /// <summary>
        /// The name passed must match the property name exactly for WPF bindings to refresh;
        /// nothing is raised when there are no subscribers.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
