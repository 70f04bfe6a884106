/*
 * Owns the application's scene views and switches which of them is current. Each Use...View method
 * creates its view on first use or resets it otherwise, unloads the previous current view, makes
 * the new one current, loads it and raises ModelViewChangedEvent. That event carries a flag that
 * says whether the view was just built. Several views are constructed from the tray and nesting
 * views' selections, models and model views, so those two are created on demand where needed.
 * Intialize raises ModelViewIntializeEvent, obtains the synchronization listener and marks the
 * handler initialized. Dispose pre-releases every view that exists and then destroys them.
 */
using System;
using System.Collections.Generic;
using fmWPFApp.Interaction.WPF;
using fmWPFBase.Utilities;

namespace bridaLia.AppLogic
{
    public class ModelViewHandler : IDisposable
    {
        #region definitions
        /// <summary>
        /// isFirstUse is true when the view was constructed during the call that raised the event.
        /// The prepare-collection and prepare-part switches always pass true.
        /// </summary>
        public delegate void ModelViewChangedHandler(SceneView sceneView, bool isFirstUse);
        public delegate void ModelViewIntializeHandler();
        #endregion definitions

        #region members
        /// <summary>
        /// Held so that the listener singleton is created during Intialize; this handler's Dispose
        /// does not touch it.
        /// </summary>
        private ModelSynchronizationListener mModelSynchronizationListener = null;
        public event ModelViewIntializeHandler ModelViewIntializeEvent;
        public event ModelViewChangedHandler ModelViewChangedEvent;
        private static ModelViewHandler mInstance;
        /// <summary>
        /// Public field behind IsInitialized. Writing it directly bypasses the setter, so
        /// mFirstPrepareView is not re-armed.
        /// </summary>
        public bool mIsInitialized = false;
        /// <summary>
        /// When true, the next UsePrepareView does a full switch even if the tray view is already
        /// current. The IsInitialized setter sets it, and UsePrepareView clears it.
        /// </summary>
        private bool mFirstPrepareView = false;
        private bool disposed = false;
        #endregion members

        #region properties
        public TraySceneView TraySceneView { get; private set; } = null;
        public PrepareNestedSceneView PrepareCollectionSceneView { get; private set; } = null;
        public PrepareInqueueSceneView PreparePartSceneView { get; private set; } = null;
        public BlankSceneView BlankSceneView { get; private set; } = null;
        public NestingSceneView NestingSceneView { get; private set; } = null;
        public ConnectorSceneView ConnectorSceneView { get; private set; } = null;
        public LoadPartSceneView LoadPartSceneView { get; private set; } = null;
        public CheckUpSceneView CheckUpSceneView { get; private set; } = null;
        public CalculationSceneView CalculationSceneView { get; private set; } = null;
        /// <summary>
        /// The view most recently loaded; every switch unloads it before loading the next one.
        /// </summary>
        public SceneView CurrentSceneView { get; private set; } = null;

        /// <summary>
        /// Created on first access. The constructor does nothing, so views appear only through the
        /// Use...View methods.
        /// </summary>
        public static ModelViewHandler Instance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new ModelViewHandler();
                return mInstance;
            }
        }
        #endregion properties

        #region constructor
        /// <summary>
        /// Public backing field of UseValidateInfoMessage; it defaults to showing validation
        /// messages.
        /// </summary>
        public bool mUseValidateInfoMessage = true;

        private ModelViewHandler()
        {
        }
        #endregion constructor

        #region public methods
        /// <summary>
        /// Subscribers to ModelViewIntializeEvent run before the listener is obtained. Any tray or
        /// nesting view they create therefore exists when the listener's constructor subscribes to
        /// the models.
        /// </summary>
        public void Intialize()
        {
            if (ModelViewIntializeEvent != null)
                ModelViewIntializeEvent();
            mModelSynchronizationListener = ModelSynchronizationListener.Instance;
            IsInitialized = true;
        }

        /// <summary>
        /// Any write, true or false, re-arms mFirstPrepareView, so the following UsePrepareView
        /// reloads the tray view.
        /// </summary>
        public bool IsInitialized
        {
            get { return mIsInitialized; }
            set
            {
                // set member
                mIsInitialized = value;
                // reset automatic view update member
                mFirstPrepareView = true;                
            }
        }

        /// <summary>
        /// Checked by the load-part, check-up and calculation switches before they call
        /// ValidateInfoMessage.
        /// </summary>
        public bool UseValidateInfoMessage
        {
            get { return mUseValidateInfoMessage; }
            set
            {
                // set member
                mUseValidateInfoMessage = value;
            }
        }

        /// <summary>
        /// Gathers the model views of the tray, prepare-collection, prepare-part and nesting views,
        /// skipping views that are not yet created or have no model view. The blank, connector,
        /// load-part, check-up and calculation views are not included. An entry is null when its
        /// model view is not a WPFOpenGLModelView, because of the as cast.
        /// </summary>
        public List<WPFOpenGLModelView> ModelViewInstances
        {
            get
            {
                List<WPFOpenGLModelView> resultList = new List<WPFOpenGLModelView>();
                if (TraySceneView != null)
                {
                    var mv = TraySceneView.ModelView;
                    if (mv != null)
                        resultList.Add(mv as WPFOpenGLModelView);
                }
                if (PrepareCollectionSceneView != null)
                {
                    var mv = PrepareCollectionSceneView.ModelView;
                    if (mv != null)
                        resultList.Add(mv as WPFOpenGLModelView);
                }
                if (PreparePartSceneView != null)
                {
                    var mv = PreparePartSceneView.ModelView;
                    if (mv != null)
                        resultList.Add(mv as WPFOpenGLModelView);
                }
                if (NestingSceneView != null)
                {
                    var mv = NestingSceneView.ModelView;
                    if (mv != null)
                        resultList.Add(mv as WPFOpenGLModelView);
                }
                return resultList;                
            }
        }

        public void UsePrepareView()
        {
            new Sylenix.Utils.Logger("bridaLia.AppLogic.ModelViewHandler.UsePrepareView").Log_Trace("UsePrepareView", "ModelViewHandler.cs", 139, "bridaLia.AppLogic.ModelViewHandler.UsePrepareView");
            // The call returns early only when the handler is initialized, the first-prepare flag
            // is cleared and the tray view is already current. Example: after Intialize, the first
            // call passes through and clears the flag, and a second call while the tray view is
            // still current returns here.
            if (IsInitialized && !mFirstPrepareView)
            {
                if (TraySceneView != null && CurrentSceneView == TraySceneView)
                    return;
            }
            mFirstPrepareView = false;
            bool isFirstUse = false;
            // The tray view is created or reset before the old view is unloaded, which differs
            // from the collection and part switches.
            if (TraySceneView == null)
            {
                TraySceneView = new TraySceneView();
                isFirstUse = true;
            }
            else
                TraySceneView.Reset();
            if (CurrentSceneView != null)
                CurrentSceneView.Unload();
            CurrentSceneView = TraySceneView;
            if (CurrentSceneView != null)
                CurrentSceneView.Load();
            ModelViewChangedEvent?.Invoke(CurrentSceneView, isFirstUse);
        }

        /// <summary>
        /// Unlike most switches, this one unloads the current view before creating or resetting its
        /// own. The feature data objects are assigned before Load, and HandlePartsToPrepareModel
        /// runs after Load.
        /// </summary>
        public void UsePrepareCollectionView(List<object> featureDataObjects)
        {
            new Sylenix.Utils.Logger("bridaLia.AppLogic.ModelViewHandler.UsePrepareCollectionView").Log_Trace("UsePrepareCollectionView", "ModelViewHandler.cs", 170, "bridaLia.AppLogic.ModelViewHandler.UsePrepareCollectionView");
            if (CurrentSceneView != null)
                CurrentSceneView.Unload();
            if (PrepareCollectionSceneView == null)
                PrepareCollectionSceneView = new PrepareNestedSceneView();
            else
                PrepareCollectionSceneView.Reset();
            CurrentSceneView = PrepareCollectionSceneView;
            PrepareCollectionSceneView.FeatureDataObjects = featureDataObjects;
            if (CurrentSceneView != null)
                CurrentSceneView.Load();
            PrepareCollectionSceneView.HandlePartsToPrepareModel();
            ModelViewChangedEvent?.Invoke(CurrentSceneView, true);
        }

        /// <summary>
        /// The change event always reports isFirstUse as true. After the switch, a translated
        /// notice with an English fallback is posted to the command info text.
        /// </summary>
        public void UsePreparePartView()
        {
            new Sylenix.Utils.Logger("bridaLia.AppLogic.ModelViewHandler.UsePreparePartView").Log_Trace("UsePreparePartView", "ModelViewHandler.cs", 200, "bridaLia.AppLogic.ModelViewHandler.UsePreparePartView");
            if (CurrentSceneView != null)
                CurrentSceneView.Unload();
            if (PreparePartSceneView == null)
                PreparePartSceneView = new PrepareInqueueSceneView();
            else
                PreparePartSceneView.Reset();
            CurrentSceneView = PreparePartSceneView;
            if (CurrentSceneView != null)
                CurrentSceneView.Load();
            ModelViewChangedEvent?.Invoke(CurrentSceneView, true);
            var txt = MultiLanguageUtil.TranslateStringID("ModelView_PreparePart_MissingInterfaceData", "Interface data is not available for part - Check and complete part preparation features. Continue part load, if all errors have been eliminated.");
            fmInterfaceBase.Commands.CommandContext.CommandInfoText.InsertInformation_NoStack(txt);
        }

        /// <summary>
        /// Copies parts from the tray model into the blank view's own tray model by calling AddPart
        /// with each underlying Part. Nothing happens when either view or model is missing, or when
        /// both are the same object. Null entries and entries without a Part are skipped.
        /// </summary>
        private void TransferPartsToBlankView()
        {
            if (BlankSceneView == null ||
                TraySceneView == null)
                return;
            var modelTray = TraySceneView.Model;
            var blankModelTray = BlankSceneView.ModelTray;
            if (modelTray == null || blankModelTray == null)
                return;
            // The blank view shows the tray model itself: its parts are there already.
            if (blankModelTray == modelTray)
                return;
            var nestedParts = modelTray.GetParts();
            if (nestedParts != null && nestedParts.Length > 0)
            {
                foreach (var nestedPart in nestedParts)
                {
                    if (nestedPart != null && nestedPart.Part != null)
                        blankModelTray.AddPart(nestedPart.Part);
                }
            }
        }

        /// <summary>
        /// The tray and nesting views are created if missing, because the blank view is built over
        /// their selections, models and model views. The tray background image is disabled before
        /// the blank view loads.
        /// </summary>
        public void UseBlankView()
        {
            new Sylenix.Utils.Logger("bridaLia.AppLogic.ModelViewHandler.UseBlankView").Log_Trace("UseBlankView", "ModelViewHandler.cs", 249, "bridaLia.AppLogic.ModelViewHandler.UseBlankView");
            bool isFirstUse = false;
            if (BlankSceneView == null)
            {
                if (TraySceneView == null)
                    TraySceneView = new TraySceneView();
                if (NestingSceneView == null)
                    NestingSceneView = new NestingSceneView();
                BlankSceneView = new BlankSceneView(TraySceneView.ObjectSelection, TraySceneView.Model, TraySceneView.ModelView,
                    NestingSceneView.ObjectSelection, NestingSceneView.Model, NestingSceneView.ModelView);
                isFirstUse = true;
            }
            else
                BlankSceneView.Reset();
            // Runs on every switch to the blank view, after the create-or-reset step and before
            // the previous view is unloaded.
            TransferPartsToBlankView();
            if (CurrentSceneView != null)
                CurrentSceneView.Unload();
            BlankSceneView.DisableTrayBackgroundImage();
            CurrentSceneView = BlankSceneView;
            if (CurrentSceneView != null)
                CurrentSceneView.Load();
            ModelViewChangedEvent?.Invoke(CurrentSceneView, isFirstUse);
        }

        public void UseNestingView()
        {
            new Sylenix.Utils.Logger("bridaLia.AppLogic.ModelViewHandler.UseNestingView").Log_Trace("UseNestingView", "ModelViewHandler.cs", 297, "bridaLia.AppLogic.ModelViewHandler.UseNestingView");
            bool isFirstUse = false;
            if (NestingSceneView == null)
            {
                NestingSceneView = new NestingSceneView();
                isFirstUse = true;
            }
            else
                NestingSceneView.Reset();
            if (CurrentSceneView != null)
                CurrentSceneView.Unload();
            CurrentSceneView = NestingSceneView;
            if (CurrentSceneView != null)
                CurrentSceneView.Load();
            ModelViewChangedEvent?.Invoke(CurrentSceneView, isFirstUse);
        }

        /// <summary>
        /// The connector view shares the nesting view's selection, model and model view, so the
        /// nesting view is created first when it is missing.
        /// </summary>
        public void UseConnectorView()
        {
            new Sylenix.Utils.Logger("bridaLia.AppLogic.ModelViewHandler.UseConnectorView").Log_Trace("UseConnectorView", "ModelViewHandler.cs", 328, "bridaLia.AppLogic.ModelViewHandler.UseConnectorView");
            bool isFirstUse = false;
            if (ConnectorSceneView == null)
            {
                if (NestingSceneView == null)
                    NestingSceneView = new NestingSceneView();
                ConnectorSceneView = new ConnectorSceneView(NestingSceneView.ObjectSelection, NestingSceneView.Model, NestingSceneView.ModelView);
                isFirstUse = true;
            }
            else
                ConnectorSceneView.Reset();
            if (CurrentSceneView != null)
                CurrentSceneView.Unload();
            CurrentSceneView = ConnectorSceneView;
            if (CurrentSceneView != null)
                CurrentSceneView.Load();
            ModelViewChangedEvent?.Invoke(CurrentSceneView, isFirstUse);
        }

        /// <summary>
        /// Built over the nesting view's objects like the connector view, and it can validate after
        /// the switch.
        /// </summary>
        public void UseLoadPartView()
        {
            new Sylenix.Utils.Logger("bridaLia.AppLogic.ModelViewHandler.UseLoadPartView").Log_Trace("UseLoadPartView", "ModelViewHandler.cs", 385, "bridaLia.AppLogic.ModelViewHandler.UseLoadPartView");
            bool isFirstUse = false;
            if (LoadPartSceneView == null)
            {
                if (NestingSceneView == null)
                    NestingSceneView = new NestingSceneView();
                LoadPartSceneView = new LoadPartSceneView(NestingSceneView.ObjectSelection, NestingSceneView.Model, NestingSceneView.ModelView);
                isFirstUse = true;
            }
            else
                LoadPartSceneView.Reset();
            if (CurrentSceneView != null)
                CurrentSceneView.Unload();
            CurrentSceneView = LoadPartSceneView;
            if (CurrentSceneView != null)
                CurrentSceneView.Load();
            ModelViewChangedEvent?.Invoke(CurrentSceneView, isFirstUse);
            // Validation runs after ModelViewChangedEvent, so subscribers have already reacted to
            // the switch. Setting UseValidateInfoMessage to false suppresses it.
            if (UseValidateInfoMessage && CurrentSceneView != null)
                CurrentSceneView.ValidateInfoMessage();
        }

        /// <summary>
        /// Takes its tray-side arguments from TraySceneView, which this method does not create, and
        /// creates the nesting view when it is missing.
        /// </summary>
        public void UseCheckUpView()
        {
            new Sylenix.Utils.Logger("bridaLia.AppLogic.ModelViewHandler.UseCheckUpView").Log_Trace("UseCheckUpView", "ModelViewHandler.cs", 382, "bridaLia.AppLogic.ModelViewHandler.UseCheckUpView");
            bool isFirstUse = false;
            if (CheckUpSceneView == null)
            {
                if (NestingSceneView == null)
                    NestingSceneView = new NestingSceneView();
                CheckUpSceneView = new CheckUpSceneView(TraySceneView.ObjectSelection, TraySceneView.Model, TraySceneView.ModelView,
                    NestingSceneView.ObjectSelection, NestingSceneView.Model, NestingSceneView.ModelView);
                isFirstUse = true;
            }
            else
                CheckUpSceneView.Reset();
            if (CurrentSceneView != null)
                CurrentSceneView.Unload();
            CurrentSceneView = CheckUpSceneView;
            if (CurrentSceneView != null)
                CurrentSceneView.Load();
            ModelViewChangedEvent?.Invoke(CurrentSceneView, isFirstUse);
            if (UseValidateInfoMessage && CurrentSceneView != null)
                CurrentSceneView.ValidateInfoMessage();
        }

        /// <summary>
        /// Constructed like the check-up view from the tray and nesting views' objects, and it
        /// validates after the change event when that is enabled.
        /// </summary>
        public void UseCalculationView()
        {
            new Sylenix.Utils.Logger("bridaLia.AppLogic.ModelViewHandler.UseCalculationView").Log_Trace("UseCalculationView", "ModelViewHandler.cs", 364, "bridaLia.AppLogic.ModelViewHandler.UseCalculationView");
            bool isFirstUse = false;
            if (CalculationSceneView == null)
            {
                if (NestingSceneView == null)
                    NestingSceneView = new NestingSceneView();
                CalculationSceneView = new CalculationSceneView(TraySceneView.ObjectSelection, TraySceneView.Model, TraySceneView.ModelView,
                    NestingSceneView.ObjectSelection, NestingSceneView.Model, NestingSceneView.ModelView);
                isFirstUse = true;
            }
            else
                CalculationSceneView.Reset();
            if (CurrentSceneView != null)
                CurrentSceneView.Unload();
            CurrentSceneView = CalculationSceneView;
            if (CurrentSceneView != null)
                CurrentSceneView.Load();
            ModelViewChangedEvent?.Invoke(CurrentSceneView, isFirstUse);
            if (UseValidateInfoMessage && CurrentSceneView != null)
                CurrentSceneView.ValidateInfoMessage();
        }

        #region dispose
        public void Destroy()
        {
            Dispose();
        }

        ~ModelViewHandler()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only explicit disposal releases the views, and every existing view gets PreRelease
        /// before any is destroyed. The finalizer path only sets the disposed flag, and repeated
        /// calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {   //  Clean up small unmanaged stuff that may interfere with other classes:
                    SceneViews_PreRelease();
                    SceneViews_Destroy();
                }
                disposed = true;
            }
        }
        #endregion dispose
        #endregion public methods

        #region private methods
        /// <summary>
        /// The nesting view comes last, after the views that were built from its selection, model
        /// and model view.
        /// </summary>
        private void SceneViews_PreRelease()
        {
            if (TraySceneView != null)
                TraySceneView.PreRelease();
            if (PrepareCollectionSceneView != null)
                PrepareCollectionSceneView.PreRelease();
            if (PreparePartSceneView != null)
                PreparePartSceneView.PreRelease();
            if (CalculationSceneView != null)
                CalculationSceneView.PreRelease();
            if (LoadPartSceneView != null)
                LoadPartSceneView.PreRelease();
            if (CheckUpSceneView != null)
                CheckUpSceneView.PreRelease();
            if (BlankSceneView != null)
                BlankSceneView.PreRelease();
            if (ConnectorSceneView != null)
                ConnectorSceneView.PreRelease();
            if (NestingSceneView != null)
                NestingSceneView.PreRelease();
        }

        /// <summary>
        /// Same order as SceneViews_PreRelease; each Destroy ends in that view's Dispose.
        /// </summary>
        private void SceneViews_Destroy()
        {   //  Destroy managed objects
            if (TraySceneView != null)
                TraySceneView.Destroy();
            if (PrepareCollectionSceneView != null)
                PrepareCollectionSceneView.Destroy();
            if (PreparePartSceneView != null)
                PreparePartSceneView.Destroy();
            if (CalculationSceneView != null)
                CalculationSceneView.Destroy();
            if (LoadPartSceneView != null)
                LoadPartSceneView.Destroy();
            if (CheckUpSceneView != null)
                CheckUpSceneView.Destroy();
            if (BlankSceneView != null)
                BlankSceneView.Destroy();
            if (ConnectorSceneView != null)
                ConnectorSceneView.Destroy();
            if (NestingSceneView != null)
                NestingSceneView.Destroy();
        }
        #endregion private methods
    }
}
