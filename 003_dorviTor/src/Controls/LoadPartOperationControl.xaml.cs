/*
 * Implements the panel of the load-parts wizard step: it hosts a part queue control and sends the
 * queue's selected parts to LoadObjectHandler, which places them into an existing blank or
 * suggests a new one. Parts arrive by the panel's buttons, by the queue's own commands, by picking
 * a blank in the queue control, or by dropping them on the load-part 3D scene, where the blank
 * drawn nearest the drop point is chosen. The queue view model's SelectedItems is the state all
 * these paths read, and its changes drive button enabling and the grid column layout. Events on
 * the inner view models are wired in the constructor and removed only in Destroy. Handlers on the
 * wizard manager, scene controller and queue control follow Loaded and Unloaded. The panel also
 * answers the wizard manager's request for focused parts by loading the selection into the tray
 * scene.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Sylenix.Dental;
using Sylenix.Geo;
using fmHyperDentExpress.Companion;
using bridaLia.AppLogic;
using bridaLia.Controls;
using bridaLia.DataBinding;
using fmInterfaceBase.Interaction.Graphics;
using fmWPFApp.Interaction.WPF;
using fmWPFBase.Interfaces;
using InfoBox;

namespace dorviTor.Controls
{
    /// <summary>
    /// Interaction logic for LoadPartOperationControl.xaml
    /// </summary>
    public sealed partial class LoadPartOperationControl : UserControl, IDestroyable, ILoadPartOperationControl
    {
        /// <summary>
        /// WPF calls Loaded handlers in the order they were added, so on the first load
        /// OnLoadedFirst runs before OnLoaded.
        /// </summary>
        public LoadPartOperationControl()
        {
            InitializeComponent();
            // The view model must be set before the PropertyChanged subscription below, because
            // the ViewModel property reads it back from DataContext.
            DataContext = new LoadPartOperationViewModel();
            Loaded += OnLoadedFirst;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            ViewModel.PropertyChanged += OnPropertyChanged;
            partInqueueControl.ViewModel.PropertyChanged += OnInqueueViewModelPropertyChanged;
            partInqueueControl.ViewModel.PartCmdTypeFired += OnPartCmdTypeFired;
            partInqueueControl.ViewModel.PartInBlankTypeFired += OnPartInBlankTypeFired;
        }

        /// <summary>
        /// Returns null if DataContext has since been set to another type. Most handlers below read
        /// it without a null check, so they rely on the constructor's instance staying in place.
        /// </summary>
        public LoadPartOperationViewModel ViewModel
        {
            get { return DataContext as LoadPartOperationViewModel; }
        }

        /// <summary>
        /// Removes itself so that user action recording starts only on the first Loaded, even if
        /// the control is loaded again after being re-attached.
        /// </summary>
        void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoadedFirst;
            InitUserActionRecordings();
        }

        /// <summary>
        /// Each subscription here is undone in OnUnloaded, so repeated load and unload cycles do
        /// not stack handlers. Drops are handled only when the scene controller is a
        /// WPFOpenGLController. The final button refresh covers selection or step changes that
        /// happened while unloaded.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnLoaded();
            WizardStepManager.Instance.WizardStepChangedEvent += OnWizardStepChanged;
            WizardStepManager.Instance.GetFocusedPartsInStep += OnGetFocusedPartsInStep;
            IController controller = ModelViewHandler.Instance?.LoadPartSceneView?.ModelView?.Controller;
            WPFOpenGLController wpfController = controller as WPFOpenGLController;
            if (wpfController != null)
                wpfController.DropOnController += OnDropOnMainController;
            if (partInqueueControl != null)
                partInqueueControl.BlankModelSelected += OnBlankModelSelected;
            UpdateButtonEnabledness();
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            WizardStepManager.Instance.WizardStepChangedEvent -= OnWizardStepChanged;
            WizardStepManager.Instance.GetFocusedPartsInStep -= OnGetFocusedPartsInStep;
            IController controller = ModelViewHandler.Instance?.LoadPartSceneView?.ModelView?.Controller;
            WPFOpenGLController wpfController = controller as WPFOpenGLController;
            if (wpfController != null)
                wpfController.DropOnController -= OnDropOnMainController;
            if (partInqueueControl != null)
                partInqueueControl.BlankModelSelected -= OnBlankModelSelected;
        }

        /// <summary>
        /// The step is matched by reference against the load-parts singleton, and a null step
        /// counts as inactive. Both this view model and the queue's view model get the same flag.
        /// </summary>
        void OnWizardStepChanged(WizardStep currentStep, List<WizardStep> prevSteps, List<WizardStep> nextSteps)
        {
            bool isLoadPartsActive = currentStep != null && currentStep == WizardStep_LoadParts.Instance;
            ViewModel.IsLoadPartsActive = isLoadPartsActive;
            partInqueueControl.ViewModel.IsLoadPartsActive = isLoadPartsActive;
        }

        /// <summary>
        /// Returns true with the loaded parts, or false when a load yields null or throws. Outside
        /// the load-parts step it returns true with an empty list. The list is pre-sized to the
        /// selection count, which is an upper bound because items can be skipped.
        /// </summary>
        bool OnGetFocusedPartsInStep(bool onlyValidParts, out List<NestedPart> focusedParts)
        {
            ObservableRangeCollection<PartItem> selectedItems = partInqueueControl?.ViewModel?.SelectedItems;
            focusedParts = new List<NestedPart>(selectedItems?.Count ?? 0);
            // The panel stays attached until WPF unloads it; only the load-parts step takes its parts from the queue.
            if (WizardStepManager.Instance.WizardStep_Current != WizardStep_LoadParts.Instance)
                return true;
            try
            {
                TraySceneView traySceneView = ModelViewHandler.Instance?.TraySceneView;
                IModelView modelView = traySceneView?.ModelView;
                // The tray is cleared before loading, so it ends up holding only this selection.
                // Clearing also happens when there is no model view, and then nothing is loaded
                // back.
                traySceneView?.ClearParts();
                if (modelView != null)
                {
                    // With a model view present but no selection collection, this loop throws, and
                    // the catch below turns that into false.
                    foreach (PartItem item in selectedItems)
                    {
                        if (item == null)
                            continue;
                        // When only valid parts are wanted, items without metadata are skipped
                        // rather than failing the whole request.
                        if (onlyValidParts && !item.HasMetaData)
                            continue;
                        NestedPart part = modelView.LoadObject(item.PartFile, null);
                        // The first failed load stops the loop. Parts loaded before it stay in the
                        // tray and in focusedParts, but the caller gets false.
                        if (part == null)
                            return false;
                        focusedParts.Add(part);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The direct cast throws if Data is not a List&lt;object&gt;, and a null list is rejected.
        /// Non-PartItem entries are ignored, and the drop is refused when no PartItem remains.
        /// </summary>
        bool OnDropOnMainController(object sender, fmInterfaceBase.Interaction.Events.DragEventArgs args)
        {
            List<object> droppedObjects = (List<object>)args.Data;
            if (droppedObjects == null)
                return false;

            List<PartItem> partItems = new List<PartItem>();
            foreach (object droppedObject in droppedObjects)
            {
                PartItem partItem = droppedObject as PartItem;
                if (partItem != null)
                    partItems.Add(partItem);
            }
            if (partItems.Count == 0)
                return false;

            BlankModel nearestBlank = null;
            double nearestDistance = double.MaxValue;
            LoadPartSceneView sceneView = ModelViewHandler.Instance?.LoadPartSceneView;
            DomainModel model = sceneView?.Model;
            // Looks for the blank whose projected position is closest to the drop point in window
            // pixels. If the model is missing or no blank qualifies, nearestBlank stays null and
            // is passed on as null.
            if (model != null)
            {
                for (uint i = 0; i < model.CountBlankmodels(); i++)
                {
                    BlankModel blankModel = model.GetBlankmodelAt(i);
                    if (blankModel == null)
                        continue;

                    BlankGeometry geometry = blankModel.GetBlank()?.Type?.Geom;
                    // Single-element and prefab-abutment blanks that already hold parts are not
                    // candidates, so a drop never picks a full blank of those kinds.
                    if (geometry != null && (geometry.IsSingleElementBlank || geometry.IsPrefabAbutmentBlank))
                    {
                        NestedPart[] parts = blankModel.GetParts();
                        if (parts != null && parts.Length != 0)
                            continue;
                    }

                    Presentation presentation = sceneView?.ModelView?.Controller?.Scene?.GetPresentation(blankModel);
                    if (presentation == null)
                        continue;

                    // Only the blank's local origin is used as its position: it is moved to world
                    // space, then projected into the view's window coordinates.
                    Point3d center = new Point3d(0, 0, 0);
                    center = presentation.ObjectToWorldTransformation * center;
                    Point3d winPos = sceneView?.ModelView?.WorldToWinCoordInView(center);
                    double dx = args.Position.X - winPos.X;
                    double dy = args.Position.Y - winPos.Y;
                    // Plain 2D distance. For example, a drop at (100, 50) and a blank at (103, 54)
                    // give dx = -3, dy = -4 and a distance of 5.
                    double distance = Math.Sqrt(dx * dx + dy * dy);
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearestBlank = blankModel;
                    }
                }
            }

            string message = string.Empty;
            LoadObjectHandler handler = LoadObjectHandler.Instance;
            // The part count limit check fills message when it fails. A null handler makes this
            // comparison false, so that case also goes to the error box.
            if (handler?.CanLoad_CheckForPartCountLimit(nearestBlank, partItems.Count, out message) == true)
            {
                bool allPartsValid = handler.AllPartsValid(partItems);
                bool forcePrepare = HasAutoFeatureDetectedParts(partItems);
                // Order of choice: the picked blank if it can take the parts, then existing blanks
                // when no new blank can be added, then a suggested new blank. If none applies, the
                // drop returns false even though the limit check passed.
                if (handler.CanLoadIntoExistingBlank(nearestBlank))
                {
                    handler.LoadIntoBlank(nearestBlank, partItems.Count, allPartsValid, forcePrepare);
                    return true;
                }
                if (handler.CanLoadIntoExistingBlanks(partItems.Count) && !handler.CanLoadMoreBlanks)
                {
                    handler.LoadIntoBlank(nearestBlank, partItems.Count, allPartsValid, forcePrepare);
                    return true;
                }
                if (handler.CanLoadMoreBlanks)
                {
                    handler.SuggestBlank(nearestBlank, partItems.Count, allPartsValid, forcePrepare);
                    return true;
                }
            }
            else
            {
                CustomMessageBox.ShowMessageBox(message, new object[] { ((fmWPFBase.Globals)Globals.GetInstance()).TranslatedAppName,
                                                                        InformationBoxButtons.OKCancel,
                                                                        InformationBoxIcon.Error });
            }
            return false;
        }

        /// <summary>
        /// Refreshes the queue when the step begins.
        /// </summary>
        public void StepBegin()
        {
            partInqueueControl?.Reupdate();
        }

        /// <summary>
        /// Null entries are skipped. Returns true on the first auto-feature-detected part, which
        /// makes callers force preparation.
        /// </summary>
        bool HasAutoFeatureDetectedParts(List<PartItem> parts)
        {
            if (parts == null)
                return false;
            foreach (PartItem part in parts.WhereNotNull())
            {
                if (part.IsAutoFeatureDetected)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A negative index means no blank was picked. After that check the cast to uint is exact,
        /// and the index is bounds-checked against the blank count. Unlike the drop path, this path
        /// refuses blocked parts and skips the count limit check. Every miss returns silently.
        /// </summary>
        void OnBlankModelSelected(int blankModelIdx, fmInterfaceBase.Interaction.Point cursorPos)
        {
            if (blankModelIdx < 0)
                return;

            List<PartItem> partItems = partInqueueControl?.ViewModel?.SelectedItems?.ToList();
            if (partItems == null || partItems.Count == 0)
                return;

            BlankModel selectedBlank = null;
            DomainModel model = ModelViewHandler.Instance?.LoadPartSceneView?.Model;
            if (model != null)
            {
                uint index = (uint)blankModelIdx;
                BlankModel blankModel = index < model.CountBlankmodels() ? model.GetBlankmodelAt(index) : null;
                if (blankModel != null)
                    selectedBlank = blankModel;
            }
            if (selectedBlank == null)
                return;

            LoadObjectHandler handler = LoadObjectHandler.Instance;
            if (handler == null)
                return;
            if (handler.CheckAnyPartsAreBlocked(partItems, new PartStatusManager()))
                return;

            bool allPartsValid = handler.AllPartsValid(partItems);
            bool forcePrepare = HasAutoFeatureDetectedParts(partItems);
            // Same order of choice as the drop path: picked blank, then existing blanks when no
            // new ones are allowed, then a suggestion.
            if (handler.CanLoadIntoExistingBlank(selectedBlank))
            {
                handler.LoadIntoBlank(selectedBlank, partItems.Count, allPartsValid, forcePrepare);
                return;
            }
            if (handler.CanLoadIntoExistingBlanks(partItems.Count) && !handler.CanLoadMoreBlanks)
            {
                handler.LoadIntoBlank(selectedBlank, partItems.Count, allPartsValid, forcePrepare);
                return;
            }
            if (handler.CanLoadMoreBlanks)
                handler.SuggestBlank(selectedBlank, partItems.Count, allPartsValid, forcePrepare);
        }

        /// <summary>
        /// Unload is a full teardown through Destroy, not a pause.
        /// </summary>
        public void Unload()
        {
            Destroy();
        }

        public void Reupdate()
        {
            partInqueueControl?.Reupdate();
        }

        void InitUserActionRecordings()
        {
            partInqueueControl?.InitUserActionRecordings();
        }

        void ReleaseUserActionRecordings()
        {
            partInqueueControl?.ReleaseUserActionRecordings();
        }

        void OnPreparePartButtonClick(object sender, RoutedEventArgs e)
        {
            CallPreparePart();
        }

        void OnLoadBlankButtonClick(object sender, RoutedEventArgs e)
        {
            CallLoadBlank();
        }

        /// <summary>
        /// Both blank buttons pass false. Auto-detected parts can still force preparation inside
        /// the called method.
        /// </summary>
        void OnSuggestBlankButtonClick(object sender, RoutedEventArgs e)
        {
            CallSuggestBlank(false);
        }

        void OnLoadIntoBlankButtonClick(object sender, RoutedEventArgs e)
        {
            CallLoadIntoBlank(false);
        }

        void OnOKClick(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnOK();
        }

        /// <summary>
        /// Moves the wizard to the prepare-inqueue step unless any selected part is blocked. A null
        /// handler counts as not blocked.
        /// </summary>
        void CallPreparePart()
        {
            if (LoadObjectHandler.Instance?.CheckAnyPartsAreBlocked(new List<PartItem>(partInqueueControl?.ViewModel.SelectedItems), new PartStatusManager()) ?? false)
                return;
            WizardStepManager.Instance.SetToWizardStep(WizardStep_PrepareInqueue.ID);
        }

        /// <summary>
        /// The target blank comes from the command context, not from the scene. This always
        /// suggests a blank, like CallSuggestBlank(false), with forcePrepare set only by
        /// auto-detected parts.
        /// </summary>
        void CallLoadBlank()
        {
            if (LoadObjectHandler.Instance?.CheckAnyPartsAreBlocked(new List<PartItem>(partInqueueControl?.ViewModel.SelectedItems), new PartStatusManager()) ?? false)
                return;
            List<PartItem> partItems = partInqueueControl?.ViewModel?.SelectedItems?.ToList();
            LoadObjectHandler handler = LoadObjectHandler.Instance;
            if (handler != null)
            {
                BlankModel blankModel = ((fmWPFApp.Globals)Globals.GetInstance())?.GetCommandContext()?.GetBlankModelFromContext(true);
                bool allPartsValid = handler.AllPartsValid(partItems);
                bool forcePrepare = HasAutoFeatureDetectedParts(partItems);
                handler.SuggestBlank(blankModel, partItems.Count, allPartsValid, forcePrepare);
            }
        }

        /// <summary>
        /// The argument is combined with OR, so a true from the caller is never cleared. It is only
        /// raised by auto-detected parts.
        /// </summary>
        void CallSuggestBlank(bool forcePrepare)
        {
            if (LoadObjectHandler.Instance?.CheckAnyPartsAreBlocked(new List<PartItem>(partInqueueControl?.ViewModel.SelectedItems), new PartStatusManager()) ?? false)
                return;
            List<PartItem> partItems = partInqueueControl?.ViewModel?.SelectedItems?.ToList();
            LoadObjectHandler handler = LoadObjectHandler.Instance;
            if (handler != null)
            {
                BlankModel blankModel = ((fmWPFApp.Globals)Globals.GetInstance())?.GetCommandContext()?.GetBlankModelFromContext(true);
                bool allPartsValid = handler.AllPartsValid(partItems);
                forcePrepare = forcePrepare || HasAutoFeatureDetectedParts(partItems);
                handler.SuggestBlank(blankModel, partItems.Count, allPartsValid, forcePrepare);
            }
        }

        /// <summary>
        /// Same as CallSuggestBlank, except the parts go into the context blank through
        /// LoadIntoBlank.
        /// </summary>
        void CallLoadIntoBlank(bool forcePrepare)
        {
            if (LoadObjectHandler.Instance?.CheckAnyPartsAreBlocked(new List<PartItem>(partInqueueControl?.ViewModel.SelectedItems), new PartStatusManager()) ?? false)
                return;
            List<PartItem> partItems = partInqueueControl?.ViewModel?.SelectedItems?.ToList();
            LoadObjectHandler handler = LoadObjectHandler.Instance;
            if (handler != null)
            {
                BlankModel blankModel = ((fmWPFApp.Globals)Globals.GetInstance())?.GetCommandContext()?.GetBlankModelFromContext(true);
                bool allPartsValid = handler.AllPartsValid(partItems);
                forcePrepare = forcePrepare || HasAutoFeatureDetectedParts(partItems);
                handler.LoadIntoBlank(blankModel, partItems.Count, allPartsValid, forcePrepare);
            }
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The string must match the view model's property name exactly, or the buttons stop
            // following the step state.
            if (e.PropertyName == "IsLoadPartsActive")
                UpdateButtonEnabledness();
        }

        void OnInqueueViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A selection change refreshes the buttons and lets the load-blank step update itself.
            if (e.PropertyName == "SelectedItems")
            {
                UpdateButtonEnabledness();
                UpdateSteps();
            }
        }

        /// <summary>
        /// Column 1 holds the prepare button alone when nothing is selected. Once parts are
        /// selected it collapses, and columns 2 (suggest) and 3 (load into) are shown according to
        /// the handler. Indexing assumes the XAML grid has at least four columns.
        /// </summary>
        void UpdateButtonEnabledness()
        {
            ObservableRangeCollection<PartItem> selectedItems = partInqueueControl?.ViewModel?.SelectedItems;
            PartItem firstItem = selectedItems != null && selectedItems.Count > 0 ? selectedItems[0] : null;
            LoadObjectHandler handler = LoadObjectHandler.Instance;

            preparePartButton.IsEnabled = firstItem != null && ViewModel.IsLoadPartsActive;
            loadBlankButton.IsEnabled = handler?.CanLoadMoreBlanks ?? false;
            // Suggesting or loading into a blank needs both an active load-parts step and a
            // project type that allows loading parts.
            ViewModel.CanSuggestOrLoadIntoBlank = ViewModel.IsLoadPartsActive && Globals.GetInstance().IsLoadPartsValidForProjectType;
            suggestBlankButton.IsEnabled = ViewModel.CanSuggestOrLoadIntoBlank;
            loadIntoBlankButton.IsEnabled = ViewModel.CanSuggestOrLoadIntoBlank;

            // Prepare is highlighted when a part is selected but blank placement is not allowed,
            // which makes it the suggested next action.
            bool highlightPrepare = firstItem != null && !ViewModel.CanSuggestOrLoadIntoBlank;
            preparePartButton.Style = ((fmWPFBase.Globals)Globals.GetInstance()).GetResource(highlightPrepare ? "HighlightButtonStyle" : "BorderButtonStyle") as Style;
            preparePartImage.Source = fmWPFBase.Image.ImageHandler.GetImage("wizard_prepare_48", highlightPrepare);

            if (firstItem == null)
            {
                ViewModel.SuggestBlankActive = false;
                ViewModel.LoadIntoBlankActive = false;
                buttonGrid.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);
                buttonGrid.ColumnDefinitions[2].Width = new GridLength(0, GridUnitType.Pixel);
                buttonGrid.ColumnDefinitions[3].Width = new GridLength(0, GridUnitType.Pixel);
                return;
            }

            ViewModel.SuggestBlankActive = handler?.CanLoadMoreBlanks ?? false;
            // A missing selection is checked as a count of 0.
            ViewModel.LoadIntoBlankActive = handler?.CanLoadIntoExistingBlanks(selectedItems?.Count ?? 0) ?? false;
            buttonGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);

            bool showSuggest = ViewModel.SuggestBlankActive;
            bool showLoadInto = ViewModel.LoadIntoBlankActive;
            // When neither action is available, the suggest column is still shown, but disabled,
            // so the row is not left empty. Example: one selected part, CanLoadMoreBlanks false
            // and CanLoadIntoExistingBlanks(1) true gives column 2 width 0 and column 3 one star.
            if (!showSuggest && !showLoadInto)
            {
                showSuggest = true;
                suggestBlankButton.IsEnabled = false;
            }
            buttonGrid.ColumnDefinitions[2].Width = showSuggest ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Pixel);
            buttonGrid.ColumnDefinitions[3].Width = showLoadInto ? new GridLength(1, GridUnitType.Star) : new GridLength(0, GridUnitType.Pixel);
        }

        void UpdateSteps()
        {
            WizardStep currentStep = WizardStepManager.Instance.WizardStep_CurrentInclusive;
            // Only the load-blank step is told to update, and only when it is the current
            // inclusive step.
            if (currentStep != null && currentStep == WizardStep_LoadBlank.Instance)
                currentStep.UpdateNeeded();
        }

        /// <summary>
        /// The passed items are only checked for emptiness. The called methods read the queue's
        /// SelectedItems themselves.
        /// </summary>
        void OnPartCmdTypeFired(PartInqueueViewModel.PartCmdType cmdType, List<PartItem> pItems)
        {
            if (pItems == null || pItems.Count == 0)
                return;

            switch (cmdType)
            {
                case PartInqueueViewModel.PartCmdType.Prepare:
                    CallPreparePart();
                    break;
                // Suggesting is preferred over loading into an existing blank. If neither is
                // active, it still suggests, with preparation forced.
                case PartInqueueViewModel.PartCmdType.PrepareInBlank:
                    if (ViewModel.SuggestBlankActive)
                        CallSuggestBlank(true);
                    else if (ViewModel.LoadIntoBlankActive)
                        CallLoadIntoBlank(true);
                    else
                        CallSuggestBlank(true);
                    break;
                // Unlike PrepareInBlank, this does nothing when neither action is active.
                case PartInqueueViewModel.PartCmdType.InBlank:
                    if (ViewModel.SuggestBlankActive)
                        CallSuggestBlank(false);
                    else if (ViewModel.LoadIntoBlankActive)
                        CallLoadIntoBlank(false);
                    break;
            }
        }

        /// <summary>
        /// Uses the same preference as the command handler: suggest, then load into, with suggest
        /// as the fallback. The item list is not consulted.
        /// </summary>
        PartInqueueViewModel.PartInBlankType OnPartInBlankTypeFired(List<PartItem> pItems)
        {
            if (ViewModel.SuggestBlankActive)
                return PartInqueueViewModel.PartInBlankType.SuggestBlank;
            if (ViewModel.LoadIntoBlankActive)
                return PartInqueueViewModel.PartInBlankType.LoadIntoBlank;
            return PartInqueueViewModel.PartInBlankType.SuggestBlank;
        }

        public PartInqueueControl PartInqueue => partInqueueControl;

        /// <summary>
        /// Adds the focused-parts handler outside the Loaded cycle. DetachFromFocusedParts removes
        /// it.
        /// </summary>
        public void AttachToFocusedParts()
        {
            WizardStepManager.Instance.GetFocusedPartsInStep += OnGetFocusedPartsInStep;
        }

        public void DetachFromFocusedParts()
        {
            WizardStepManager.Instance.GetFocusedPartsInStep -= OnGetFocusedPartsInStep;
        }

        /// <summary>
        /// Removes the handlers added in the constructor and the Loaded cycle, and the
        /// focused-parts handler. The step-changed, drop and blank-selected handlers are left to
        /// OnUnloaded. Recording release pairs with the start in OnLoadedFirst. The view model is
        /// told it is closing last.
        /// </summary>
        public void Destroy()
        {
            Loaded -= OnLoadedFirst;
            Loaded -= OnLoaded;
            Unloaded -= OnUnloaded;
            if (WizardStepManager.Instance != null)
                WizardStepManager.Instance.GetFocusedPartsInStep -= OnGetFocusedPartsInStep;
            if (ViewModel != null)
                ViewModel.PropertyChanged -= OnPropertyChanged;
            if (partInqueueControl?.ViewModel != null)
            {
                partInqueueControl.ViewModel.PropertyChanged -= OnInqueueViewModelPropertyChanged;
                partInqueueControl.ViewModel.PartCmdTypeFired -= OnPartCmdTypeFired;
                partInqueueControl.ViewModel.PartInBlankTypeFired -= OnPartInBlankTypeFired;
            }
            ReleaseUserActionRecordings();
            ViewModel?.OnClosing();
        }
    }
}
