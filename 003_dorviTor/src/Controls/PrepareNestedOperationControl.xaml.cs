/*
 * Hosts a preparation panel that shows one tool control at a time, either for the mode picked in a
 * strip of round toggle buttons or, in free mode, for whatever the current selection calls for.
 * Picking a mode sets the view model's SelectedPrepareMode, and its PropertyChanged event leads
 * back into OnSelectedPrepareModeChanged, which tears down the old tool and builds the new one
 * into operationGrid. When no mode key is set, OnFreeModeActive subscribes to the initial
 * selection and lets SelectionOperationManager supply a control on each change. Two flags guard
 * against re-entry while buttons and view model update each other, and a third, mIsFreeModeActive,
 * decides whether a replaced control is destroyed or only removed. Destroy, reached through
 * Unload, detaches every handler that OnLoaded and the mode switches attach.
 */
using bridaLia.Controls;
using bridaLia.DataBinding;
using bridaLia.Operation;
using fmInterfaceBase.Commands;
using fmWPFApp.Interaction.WPF;
using fmWPFApp.UserInterface;
using fmWPFBase.Controls.UserControls;
using fmWPFBase.Image;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace dorviTor.Controls
{
  /// <summary>
  /// Provides a generic selection operation. This can be several different tool guided workflows
  /// or a 'free' mode where the current selected mode is used as 'preselection' and the operations
  /// are run worth the current selection.
  /// </summary>
  public sealed partial class PrepareNestedOperationControl : UserControl, IDestroyable
  {
    #region Private Readonly attributes
    /// <summary>
    /// Page key passed to UserInterfaceBuilder.GetToolbarsForPage to fetch the panel's own toolbar
    /// in OnLoaded.
    /// </summary>
    private const string SEL_ID = "PrepareSet";
    #endregion


    #region Private attributes   
    /// <summary>
    /// Mode key in effect before the latest SelectedPrepareMode change, so the transparency button
    /// can be shown again when leaving "mainDir".
    /// </summary>
    private string mLastPrepareModeKey;
    /// <summary>
    /// Re-entry guard shared by OnModeChoiceChecked and SynchronizeSelectedPrepareModeToCarousel:
    /// while one of them sets IsChecked on buttons, the Checked/Unchecked events this raises return
    /// at once instead of changing the selection again.
    /// </summary>
    private bool mIsPrepareModeElementSelected;
    /// <summary>
    /// Re-entry guard for OnSelectedPrepareModeChanged, so a change raised while a tool is being
    /// swapped does not start a second swap.
    /// </summary>
    private bool mIsSelectedPrepareModeChanged;

    /// <summary>
    /// Selection is set to 'free' mode. If no mode is selected, the 'free' mode is active 
    /// with a standard wizard operation. If a mode is selected, the wizard with this mode 
    /// is not activated and the operation is only executed on the current selection.
    /// </summary>
    private bool mIsFreeModeActive;
    #endregion


    #region Construtor, destructor
    /// <summary>
    /// The view model is created here and set as DataContext; ViewModel reads it back by casting,
    /// so it becomes null if DataContext is replaced by another type.
    /// </summary>
    public PrepareNestedOperationControl()
    {
      InitializeComponent();

      // set current view model
      DataContext = new PrepareOperationViewModel();

      // subscribe to load, unload events
      Loaded += OnLoaded;
      Unloaded += OnUnloaded;
    }


    /// <summary>
    /// Runs the start-up sequence: view model events and load hook, mode buttons built from
    /// PrepareModes, panel toolbar added to the main window, post-load hook, then free mode if no
    /// mode key is set.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // initialize view model
      if (ViewModel != null)
      {
        // Subscribed before OnLoaded so property changes raised during loading already reach
        // OnPropertyChanged.
        ViewModel.PropertyChanged += OnPropertyChanged;
        ViewModel.OnLoaded();
      }


      // initialize all available modes
      InitializeModeToolbars();

      // final init view model data 
      Window lWindow = Globals.GetInstance().GetMainAppWindow();
      // The toolbar is only fetched and added when the main window is a dorviTorWindow; otherwise
      // Toolbar stays null and Unload has nothing to remove.
      if (lWindow is dorviTorWindow lMainWindow)
      {
        // get the toolbars
        UserInterfaceBuilder lUI = UserInterfaceBuilder.GetInstance();
        if (lUI != null)
        {
          List<UIElement> lSet1Toolbars = lUI.GetToolbarsForPage(SEL_ID);
          if (lSet1Toolbars != null)
          {
            foreach (var lToolbar in lSet1Toolbars)
            {
              if (lToolbar != null)
              {
                // Each non-null entry overwrites Toolbar, so the last one in the list wins; if
                // that entry is not a FrameworkElement the cast leaves Toolbar null.
                Toolbar = lToolbar as FrameworkElement;
              }
            }
          }
        }

        // add toolbars
        if (Toolbar != null)
        {
          lMainWindow.AddVolatileToolbar(Toolbar);
        }
      }

      ViewModel?.OnLoadedPost();


      // An empty or missing key after OnLoadedPost means no wizard mode is chosen, so the panel
      // opens in free mode.
      if (string.IsNullOrEmpty(ViewModel?.SelectedPrepareMode?.ModeKey ?? string.Empty))
      {
        // start free mode
        OnFreeModeActive();
      }

      // attach events
      PartTypeControl.PartTypeUserDecisionEvent += OnPartTypeUserDecision;

      // attach key events
      AppNavigations.Instance.RegisterKeyDown(AppKeyDown);

      // Focus and activation go to the main window, where the Escape handling registered just
      // above through AppNavigations is reached.
      Window lMainHost = Globals.GetInstance().GetMainAppWindow();
      if (lMainHost != null)
      {
        lMainHost.Focus();
        lMainHost.Activate();
      }
    }


    /// <summary>
    /// Only the view model is notified; handlers stay attached until Destroy or Unload runs.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      ViewModel?.OnUnloaded();
    }


    /// <summary>
    /// This is the teardown path for the panel's owner. It removes the toolbar added in OnLoaded
    /// before Destroy, because Destroy removes only the current tool's toolbar.
    /// </summary>
    public void Unload()
    {
      // Detaching both load handlers first keeps a later Loaded/Unloaded pass from running the
      // set-up again after teardown.
      Loaded -= OnLoaded;
      Unloaded -= OnUnloaded;

      Window lWindow = Globals.GetInstance().GetMainAppWindow();
      if (lWindow is dorviTorWindow lMainWindow)
      {
        if (Toolbar != null)
        {
          lMainWindow.RemoveVolatileToolbar(Toolbar);
        }
      }

      Destroy();
    }

    #endregion


    #region Public properties
    /// <summary>
    /// Null whenever DataContext is not a PrepareOperationViewModel; most members below use ?. for
    /// this, though some dereference it directly.
    /// </summary>
    public PrepareOperationViewModel ViewModel => DataContext as PrepareOperationViewModel;

    /// <summary>
    /// The tool shown in operationGrid, stored on the view model; null in free mode when no control
    /// fits the selection, after "checkOK" and for unknown keys.
    /// </summary>
    public FrameworkElement CurrentControl => ViewModel?.CurrentControl;

    public FrameworkElement Toolbar { get; private set; }
    #endregion


    #region Private methods


    /// <summary>
    /// Rebuilds the button strip from PrepareModes. Handlers are removed from the old buttons
    /// before the panel is cleared, so discarded buttons no longer call into this control.
    /// </summary>
    private void InitializeModeToolbars()
    {
      foreach (ModeChoiceButton lItem in GetModeButtons())
      {
        if (lItem != null)
        {
          lItem.Checked -= OnModeChoiceChecked;
          lItem.Unchecked -= OnModeChoiceChecked;
        }
      }

      toolbarStackPanel.Children.Clear();

      var lObservableModes = ViewModel.PrepareModes;
      if (lObservableModes != null)
      {
        foreach (var lItem in lObservableModes)
        {
          if (lItem != null)
          {
            InsertModeButton(lItem);
          }
        }
      }
    }


    /// <summary>
    /// Maps view model property changes to UI updates; the SelectedPrepareMode branch is the main
    /// path that swaps the tool control.
    /// </summary>
    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(PrepareOperationViewModel.SelectedPrepareMode))
      {
        // synchronize selected prepare mode to toolbar strip
        SynchronizeSelectedPrepareModeToCarousel();
        OnSelectedPrepareModeChanged();

        // change the direction transparency toolbar item
        if (Toolbar != null)
        {
          // The transparency buttons are only touched when entering or leaving "mainDir":
          // collapsed while it is selected, visible again once another mode replaces it.
          if (ViewModel.SelectedPrepareMode?.ModeKey == "mainDir" || mLastPrepareModeKey == "mainDir")
          {
            foreach (CommandButton lItem in VisualUtil.FindChildren<CommandButton>(Toolbar).WhereNotNull())
            {
              if (lItem != null && lItem.CommandName == "SetPartTransparency")
              {
                lItem.Visibility = (ViewModel.SelectedPrepareMode?.ModeKey == "mainDir") ? Visibility.Collapsed : Visibility.Visible;
              }
            }
          }
        }
        // Saved after the toolbar update so the next change can see that "mainDir" was the
        // previous mode.
        mLastPrepareModeKey = ViewModel.SelectedPrepareMode?.ModeKey;

      }

      else if (e.PropertyName == nameof(PrepareOperationViewModel.PrepareModes))
      {
        // get selected mode 
        string lMarkedPrepareModeKey = string.Empty;

        // The checked button's key is remembered before the strip is rebuilt, because rebuilding
        // creates new, unchecked buttons.
        foreach (ModeChoiceButton lChoice in GetModeButtons())
        {
          if (lChoice != null)
          {
            if (lChoice.IsChecked.HasValue)
            {
              if (lChoice.IsChecked.Value)
              {
                lMarkedPrepareModeKey = lChoice.ModeKey;
                break;
              }
            }
          }
        }

        // initialize modes
        InitializeModeToolbars();

        // select again prepare mode 
        if (!string.IsNullOrEmpty(lMarkedPrepareModeKey))
        {
          foreach (ModeChoiceButton lItem in GetModeButtons())
          {
            if (lItem != null && lItem.ModeKey == lMarkedPrepareModeKey)
            {
              // Checking the new button raises Checked, and OnModeChoiceChecked then sets
              // SelectedPrepareMode to the matching mode; if the key is no longer in PrepareModes,
              // no button matches and nothing is rechecked.
              lItem.IsChecked = true;

              break;
            }
          }

        }
      }

      else if (e.PropertyName == nameof(PrepareOperationViewModel.PreviousPrepareModeLabel))
      {
        // set tooltip of previous mode button
        prevModeButton.ToolTip = ViewModel.PreviousPrepareModeLabel;
      }

      else if (e.PropertyName == nameof(PrepareOperationViewModel.NextPrepareModeLabel))
      {
        // set tooltip of next mode button
        nextModeButton.ToolTip = ViewModel.NextPrepareModeLabel;
      }

      else if (e.PropertyName == nameof(PrepareOperationViewModel.NextPrepareModeItem))
      {
        // check if we are on last mode and set "OK" text to next mode button
        string lNextModeKey = ViewModel?.NextPrepareModeItem != null ? ViewModel.NextPrepareModeItem.ModeKey : string.Empty;
        // "checkOK" marks the last step; the next button then shows that item's label instead of
        // "Next".
        if (!string.IsNullOrEmpty(lNextModeKey) && lNextModeKey == "checkOK")
        {
          string lCompleteLabel = (ViewModel?.NextPrepareModeItem != null) ? ViewModel.NextPrepareModeItem.Label :
            MultiLanguageUtil.TranslateStringID("Compact_Wizard_Complete", "Complete wizard");
          nextModeButtonTextBlock.Text = lCompleteLabel;
        }
        else
        {
          nextModeButtonTextBlock.Text = MultiLanguageUtil.TranslateStringID("Practicelab_Prepare_Next", "Next");
        }
      }


      else if (e.PropertyName == nameof(PrepareOperationViewModel.IsModeOrSelectionActiveSelected))
      {
        // activate 'Next' button style if a mode or a selection is active
        startWizardButton.Style = FindResource(ViewModel.IsModeOrSelectionActiveSelected ? "BorderButtonStyle" : "HighlightButtonStyle") as Style;
        // The second argument is the negation of the style flag, so the icon variant follows the
        // same active/inactive state as the button style.
        startWizardIcon.Source = ImageHandler.GetImage("next_24", !ViewModel.IsModeOrSelectionActiveSelected);
      }

      else if (e.PropertyName == nameof(PrepareOperationViewModel.IsWizardEnabled))
      {
        // start 'free mode' if the load operation done without wizard control and no operations are selected
        if (!ViewModel.IsWizardEnabled)
        {
          // Free mode starts when the wizard is switched off and either no mode is chosen or the
          // wizard stands on its "checkOK" step.
          if (
            (ViewModel.SelectedPrepareMode == null) || (ViewModel.SelectedPrepareMode.ModeKey == "checkOK")
            )
          {
            OnFreeModeActive();
          }
        }
      }
    }


    /// <summary>
    /// Clearing the mode raises SelectedPrepareMode, which unchecks all buttons and leads into free
    /// mode through OnSelectedPrepareModeChanged.
    /// </summary>
    public void SetNoMode()
    {
      if (ViewModel != null)
      {
        ViewModel.SelectedPrepareMode = null;
      }
    }


    private void OnPrevModeClick(object sender, RoutedEventArgs e)
    {
      ViewModel?.ChangeToPreviousPrepareMode();
    }


    private void OnNextModeClick(object sender, RoutedEventArgs e)
    {
      ViewModel?.ChangeToNextPrepareMode();
    }


    private void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {

    }



    /// <summary>
    /// Re-runs the height calculation each time the current tool finishes a layout pass, so the
    /// panel follows the tool's size.
    /// </summary>
    private void OnControl_LayoutUpdated(object sender, EventArgs e)
    {
      // update height of selection back grid 
      UpdateSelBackGrid();
    }


    /// <summary>
    /// Sizes operationGrid and its background to the tool's desired height plus whichever button
    /// row is visible, capped by operRow. Example: tool 200 and OKGrid 40 give 240 and a background
    /// need of 250; with operRow at 300 the grid gets 250 and the background 270, with operRow at
    /// 220 both are capped to 220 and 240.
    /// </summary>
    private void UpdateSelBackGrid()
    {
      if (CurrentControl != null)
      {
        // Detaching here and reattaching at the end keeps exactly one LayoutUpdated subscription
        // on the current tool, however often this runs.
        CurrentControl.LayoutUpdated -= OnControl_LayoutUpdated;
      }

      // get height of control
      double lRequiredHeight = (CurrentControl != null) ? CurrentControl.DesiredSize.Height : 0.0;

      // OKGrid takes precedence; EditAcceptGrid's height is only added when OKGrid is not visible.
      if (OKGrid.Visibility == Visibility.Visible)
      {
        lRequiredHeight += OKGrid.DesiredSize.Height;
      }
      else if (EditAcceptGrid.Visibility == Visibility.Visible)
      {
        lRequiredHeight += EditAcceptGrid.DesiredSize.Height;
      }

      double lBackRequiredHeight = lRequiredHeight + 10.0;


      // A zero height, such as a tool not yet measured, hides the background just as a missing
      // tool does.
      if (CurrentControl == null || lRequiredHeight == 0.0)
      {
        // no height required, remove the background
        selBackGrid.Visibility = Visibility.Collapsed;
      }
      else
      {
        selBackGrid.Visibility = Visibility.Visible;

        // set operation grid and selection background 
        if (lBackRequiredHeight < operRow.ActualHeight)
        {
          operationGrid.Height = lRequiredHeight + 10.0;
          selBackGrid.Height = lBackRequiredHeight + 20.0;
        }
        else
        {
          operationGrid.Height = operRow.ActualHeight;
          selBackGrid.Height = operRow.ActualHeight + 20.0;
        }
      }


      if (CurrentControl != null)
      {
        CurrentControl.LayoutUpdated += OnControl_LayoutUpdated;
      }
    }


    /// <summary>
    /// Handles both Checked and Unchecked of every mode button. In wizard mode a button cannot be
    /// unchecked by the user; otherwise it turns off the other buttons and sets SelectedPrepareMode
    /// to the checked mode, or to null on uncheck.
    /// </summary>
    private void OnModeChoiceChecked(object sender, RoutedEventArgs e)
    {
      // Skips events raised by this class's own IsChecked changes while a selection is being
      // applied.
      if (mIsPrepareModeElementSelected)
      {
        // set every selection to false, if not done
        return;
      }

      if (sender == null)
      {
        return;
      }

      try
      {
        // set mode flag
        mIsPrepareModeElementSelected = true;

        ModeChoiceButton lElement = sender as ModeChoiceButton;
        if (lElement != null)
        {
          if (lElement.IsChecked.HasValue)
          {
            if (!lElement.IsChecked.Value)
            {
              // do not set another mode element, deselect current element
              if (ViewModel.IsWizardEnabled)
              {
                // at least one mode element must be selected in wizard mode, this is the current element
                lElement.IsChecked = true;
                // Re-checking raises Checked again, but the flag is already set, so that event
                // returns at the guard above.
                return;
              }
            }
          }

          // set all mode elements to non selected state
          foreach (ModeChoiceButton lItem in GetModeButtons())
          {
            if (lItem != null && lItem != lElement)
            {
              // Unchecking the other buttons raises their Unchecked events, which the set flag
              // turns into no-ops.
              lItem.IsChecked = false;
            }
          }

          // find related modeItem 
          if (ViewModel != null)
          {
            foreach (var lMode in ViewModel.PrepareModes)
            {
              if (lMode != null && lMode.ModeKey == lElement.ModeKey)
              {
                // Unchecking in non-wizard mode yields null here, which leads into free mode. If
                // the view model raises PropertyChanged synchronously, the carousel
                // synchronisation returns early because the flag is still set.
                ViewModel.SelectedPrepareMode = (lElement.IsChecked.HasValue && lElement.IsChecked.Value) ? lMode : null;
                return;
              }
            }
          }
        }
      }
      finally
      {
        // reset mode flag
        mIsPrepareModeElementSelected = false;
      }
    }


    /// <summary>
    /// Mirrors SelectedPrepareMode onto the buttons: only the button with the same key stays
    /// checked, and all are unchecked when no mode is selected.
    /// </summary>
    private void SynchronizeSelectedPrepareModeToCarousel()
    {
      if (mIsPrepareModeElementSelected)
      {
        // set every selection to false, if not done
        return;
      }

      try
      {
        // set mode flag
        mIsPrepareModeElementSelected = true;

        // set all 
        foreach (ModeChoiceButton lItem in GetModeButtons())
        {
          if (lItem != null)
          {
            lItem.IsChecked = ViewModel?.SelectedPrepareMode != null && lItem.ModeKey == ViewModel.SelectedPrepareMode.ModeKey;
          }
        }
      }
      finally
      {
        // reset mode flag
        mIsPrepareModeElementSelected = false;
      }
    }


    /// <summary>
    /// Swaps the tool in operationGrid for the new SelectedPrepareMode: the old tool is detached
    /// and removed, then an empty key enters free mode, a known key builds its tool, and "checkOK"
    /// completes the wizard without a tool.
    /// </summary>
    private void OnSelectedPrepareModeChanged()
    {
      if (mIsSelectedPrepareModeChanged)
      {
        return;
      }

      try
      {
        // set mode flag
        mIsSelectedPrepareModeChanged = true;

        // Check if grid element has already been deleted from windows view
        if (operationGrid == null)
        {
          return;
        }


        // remove existing control
        if (CurrentControl != null)
        {
          // Teardown mirrors set-up below: the layout handler, the tool's own toolbar and the
          // IsApplyEnabled handlers of the four tool types that subscribe to it.
          CurrentControl.LayoutUpdated -= OnControl_LayoutUpdated;

          if (CurrentControl is IToolbarProvider lToolToolbarProvider)
          {
            (Globals.GetInstance()?.GetMainAppWindow() as dorviTorWindow)?.RemoveVolatileToolbar(lToolToolbarProvider.Toolbar);
          }

          if (CurrentControl is MillingDirectionControl lMillDirectionControl)
          {
            if (lMillDirectionControl.ViewModel != null)
            {
              lMillDirectionControl.ViewModel.IsApplyEnabled -= OnIsApplyEnabled;
            }
          }
          else if (CurrentControl is OcclusalDirectionControl lOccDirectionControl)
          {
            if (lOccDirectionControl.ViewModel != null)
            {
              lOccDirectionControl.ViewModel.IsApplyEnabled -= OnIsApplyEnabled;
            }
          }
          else if (CurrentControl is PreparationLineControl lPrepLineControl)
          {
            if (lPrepLineControl.ViewModel != null)
            {
              lPrepLineControl.ViewModel.IsApplyEnabled -= OnIsApplyEnabled;
            }
          }
          else if (CurrentControl is FeatureCurveControl lFeatureCurveControl)
          {
            if (lFeatureCurveControl.ViewModel != null)
            {
              lFeatureCurveControl.ViewModel.IsApplyEnabled -= OnIsApplyEnabled;
            }
          }

          operationGrid.Children.Remove(CurrentControl);

          // With the old tool gone, OK is re-enabled, since an IsApplyEnabled handler may have
          // disabled it.
          ViewModel?.SetOKEnabled(true);
        }


        // mIsFreeModeActive still holds the previous state here, so a control supplied in free
        // mode is only removed, never destroyed, when a wizard mode replaces it.
        if (!mIsFreeModeActive && CurrentControl != null)
        {
          // destroy control
          Destroyable.DestroyElement(CurrentControl);
        }


        // init prepare processing flag
        ViewModel.IsNewPrepareModeInit = true;


        // get new prepare mode
        string lPrepareModeKey = (ViewModel?.SelectedPrepareMode != null)
                                  ? ViewModel.SelectedPrepareMode.ModeKey
                                  : string.Empty;

        // check 'free mode'
        if (string.IsNullOrEmpty(lPrepareModeKey))
        {
          // Free mode builds its own control from the selection, so the method ends here; the
          // finally block still clears both flags.
          OnFreeModeActive();
          return;
        }
        mIsFreeModeActive = false;
        ViewModel.IsFreeModeSelected = false;

        if (ViewModel.InitialSelection != null)
        {
          // Leaving free mode stops selection changes from replacing the wizard tool.
          ViewModel.InitialSelection.Changed -= OnFreeModeSelectionChanged;
        }


        // set new prepare operation mode user interface
        FrameworkElement lTool = null;
        // Each known key builds its tool; most receive the view model's FeatureDataObjects, and
        // the four types with IsApplyEnabled are wired to OnIsApplyEnabled.
        if (lPrepareModeKey == "partType")
        {
          lTool = new PartTypeControl();

          (lTool as PartTypeControl).ViewModel.FeatureDataObjects = ViewModel?.FeatureDataObjects;
        }
        else if (lPrepareModeKey == "partProps")
        {
          lTool = new PartPropertiesControl();
        }
        else if (lPrepareModeKey == "mainDir")
        {
          lTool = new MillingDirectionControl();

          (lTool as MillingDirectionControl).ViewModel.IsApplyEnabled += OnIsApplyEnabled;
        }
        else if (lPrepareModeKey == "occDir")
        {
          lTool = new OcclusalDirectionControl();

          (lTool as OcclusalDirectionControl).ViewModel.IsApplyEnabled += OnIsApplyEnabled;
        }
        else if (lPrepareModeKey == "prepLine")
        {
          lTool = new PreparationLineControl();

          (lTool as PreparationLineControl).ViewModel.FeatureDataObjects = ViewModel?.FeatureDataObjects;

          (lTool as PreparationLineControl).ViewModel.IsApplyEnabled += OnIsApplyEnabled;
        }
        else if (lPrepareModeKey == "pontic")
        {
          lTool = new PonticControl();

          (lTool as PonticControl).ViewModel.FeatureDataObjects = ViewModel?.FeatureDataObjects;
        }
        else if (lPrepareModeKey == "implantInterface")
        {
          lTool = new ImplantInterface();

          (lTool as ImplantInterface).ViewModel.FeatureDataObjects = ViewModel?.FeatureDataObjects;
        }
        else if (lPrepareModeKey == "hole")
        {
          lTool = new HoleControl();

          (lTool as HoleControl).ViewModel.FeatureDataObjects = ViewModel?.FeatureDataObjects;
        }
        else if (lPrepareModeKey == "featureCurve")
        {
          lTool = new FeatureCurveControl();

          (lTool as FeatureCurveControl).ViewModel.FeatureDataObjects = ViewModel?.FeatureDataObjects;

          // The sub-key is parsed case-insensitively into a curve type; if parsing fails, the
          // control keeps its own default type.
          if (Enum.TryParse(ViewModel?.TakePrepareModeSubKey(), true, out Sylenix.Dental.FeatureCurveType lCurveType))
            (lTool as FeatureCurveControl).ViewModel.SelectedFeatureCurveType = lCurveType;

          (lTool as FeatureCurveControl).ViewModel.IsApplyEnabled += OnIsApplyEnabled;
        }
        else if (lPrepareModeKey == "locator")
        {
          lTool = new LocatorControl();

          (lTool as LocatorControl).ViewModel.FeatureDataObjects = ViewModel?.FeatureDataObjects;
        }
        else if (lPrepareModeKey == "checkOK")
        {
          // No tool is built for "checkOK", so CurrentControl becomes null below and the
          // background is hidden.
          ViewModel?.CompleteWizard();

          // setting done, handle event 'CompleteWizard' in parent control
        }

        // Set new operation 
        if (lTool != null)
        {
          lTool.HorizontalAlignment = HorizontalAlignment.Stretch;
          lTool.VerticalAlignment = VerticalAlignment.Stretch;
          operationGrid.Children.Add(lTool);
        }

        // Set even when lTool is null, as it is for "checkOK" or an unknown key, which clears
        // CurrentControl.
        ViewModel.CurrentControl = lTool;


        if (CurrentControl != null)
        {
          CurrentControl.LayoutUpdated += OnControl_LayoutUpdated;
        }
        else
        {
          selBackGrid.Visibility = Visibility.Collapsed;
        }
      }
      finally
      {
        mIsSelectedPrepareModeChanged = false;

        // IsNewPrepareModeInit stays true only for the duration of the swap, including early
        // returns.
        ViewModel.IsNewPrepareModeInit = false;
      }
    }


    /// <summary>
    /// Ends all running commands, marks free mode on the control and view model, and binds the
    /// initial selection so its changes rebuild the tool control.
    /// </summary>
    private void OnFreeModeActive()
    {
      CommandHandler.GetInstance()?.EndAllCommands();

      mIsFreeModeActive = true;
      ViewModel.IsFreeModeSelected = true;


      if (ViewModel?.InitialSelection != null)
      {
        // The selection is opened for changes and change events, which free mode relies on to
        // follow the user's picks.
        ViewModel.InitialSelection.DisableChanges = false;
        ViewModel.InitialSelection.EnableSelectionChangedEvent = true;

        // Removing before adding keeps a single subscription when free mode is entered more than
        // once.
        ViewModel.InitialSelection.Changed -= OnFreeModeSelectionChanged;
        ViewModel.InitialSelection.Changed += OnFreeModeSelectionChanged;

        // immediatly call the changed objects (if any are selected)
        OnFreeModeSelectionChanged(ViewModel.InitialSelection);
      }
    }


    /// <summary>
    /// Replaces the current tool with the control SelectionOperationManager supplies for the
    /// selected objects, moving the main-window toolbar along with it.
    /// </summary>
    private void OnFreeModeSelectionChanged(object pSender)
    {
      if (operationGrid == null)
      {
        // grid might no longer available
        return;
      }

      // While the implant interface control is selecting its sub-items, selection changes belong
      // to that control, so it is kept in place.
      if (IsSubItemsSelecting(CurrentControl))
      {
        return;
      }


      // remove current operation control
      dorviTorWindow lMainWindow = Globals.GetInstance()?.GetMainAppWindow() as dorviTorWindow;


      if (CurrentControl is IToolbarProvider lCurrentMainToolbar)
      {
        lMainWindow?.RemoveVolatileToolbar(lCurrentMainToolbar.Toolbar);
      }

      if (CurrentControl != null)
      {
        CurrentControl.LayoutUpdated -= OnControl_LayoutUpdated;
        operationGrid.Children.Remove(CurrentControl);
      }

      // In free mode the control is only removed, not destroyed.
      if (!mIsFreeModeActive && CurrentControl != null)
      {
        // destroy control
        Destroyable.DestroyElement(CurrentControl);
      }


      // ----------------------------------
      // get control for current selection 
      // ----------------------------------
      object[] lObjects = ViewModel.InitialSelection.GetObjects();
      // A null object array is passed on as an empty list, so the manager always receives a list.
      FrameworkElement lTool = SelectionOperationManager.Instance?.GetSelectionPrepareControl(ViewModel?.InitialModel, lObjects != null ? new List<object>(lObjects) : new List<object>(0));
      ViewModel.CurrentControl = lTool;
      if (lTool != null)
      {
        // add new control
        lTool.HorizontalAlignment = HorizontalAlignment.Stretch;
        lTool.VerticalAlignment = VerticalAlignment.Stretch;
        operationGrid.Children.Add(lTool);
        // IsFreeModeSelected is true only while the manager supplies a control; with none, it is
        // false and the background is hidden.
        ViewModel.IsFreeModeSelected = true;

        lTool.LayoutUpdated += OnControl_LayoutUpdated;
      }
      else
      {
        ViewModel.IsFreeModeSelected = false;
        selBackGrid.Visibility = Visibility.Collapsed;
      }

      // modify toolbars
      if (CurrentControl is IToolbarProvider lToolbarProvider)
      {
        // Adding the new control's toolbar here pairs with its removal at the start of the next
        // selection change or mode switch.
        lMainWindow?.AddVolatileToolbar(lToolbarProvider.Toolbar);
      }
    }


    /// <summary>
    /// True only for an ImplantInterfaceSelectionPrepareControl whose view model reports sub-item
    /// selection; null view models count as false.
    /// </summary>
    private bool IsSubItemsSelecting(FrameworkElement control)
    {
      // Implant Connection type shall be modified by using the 'SubItems' selection 
      if (control is ImplantInterfaceSelectionPrepareControl lImplConnection)
      {
        if (lImplConnection?.ViewModel?.IsSubItemsSelecting ?? false)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Handles the static PartTypeControl event; null decisions are ignored.
    /// </summary>
    private void OnPartTypeUserDecision(PartTypeItem pType)
    {
      if (pType == null)
      {
        return;
      }

      // inform view model
      ViewModel?.OnPartTypeDecision();
    }


    /// <summary>
    /// Outside free mode the whole operationGrid is destroyed before the view model closes the
    /// panel; in free mode only the view model is told.
    /// </summary>
    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
      if (operationGrid != null && !mIsFreeModeActive)
      {
        // destroy control
        Destroyable.DestroyElement(operationGrid);
      }


      // inform view model
      ViewModel?.OnOKClose();
    }


    /// <summary>
    /// OK is enabled while the tool's apply action is not, and disabled while it is, so the two are
    /// never active together.
    /// </summary>
    private void OnIsApplyEnabled(bool enabled)
    {
      ViewModel?.SetOKEnabled(!enabled);
    }


    /// <summary>
    /// Escape with a mode selected confirms through Execute_OK; without a mode it closes as
    /// OnCloseClick does. Events already handled are ignored.
    /// </summary>
    private void AppKeyDown(KeyEventArgs e)
    {
      if (e.Handled)
      {
        return;
      }


      if (e.Key == Key.Escape)
      {
        // check selected mode
        if (ViewModel?.SelectedPrepareMode != null)
        {
          if (ViewModel != null)
          {
            ViewModel.Execute_OK();
            e.Handled = true;
          }
        }
        else
        {
          if (operationGrid != null && !mIsFreeModeActive)
          {
            // destroy control
            Destroyable.DestroyElement(operationGrid);
          }


          // inform view model
          if (ViewModel != null)
          {
            ViewModel.OnOKClose();
            e.Handled = true;
          }
        }
      }
    }
    #endregion


    #region Structure helper methods
    /// <summary>
    /// Builds one strip entry: a 58-wide vertical panel holding a 54x54 round toggle and a centred
    /// label below. GetModeButtons depends on this StackPanel-inside-StackPanel layout.
    /// </summary>
    private void InsertModeButton(PrepareModeItem item)
    {
      StackPanel lStackPanel = new StackPanel()
      {
        Orientation = Orientation.Vertical,
        Width = 58,
        Margin = new Thickness(5, 5, 5, 8)
      };

      ModeChoiceButton lToggle = new ModeChoiceButton()
      {
        ModeKey = item.ModeKey,
        IsToggable = true,
        ItemWidth = 54,
        ItemHeight = 54,
        VerticalAlignment = VerticalAlignment.Top,
        ImageVisible = true,
        LabelVisible = false,
        ImageSrc = item.ImageSrc,
        ToolTipLabel = item.Label,
        IsCircleStyle = true,
        Margin = new Thickness(0)
      };

      // Both transitions go to one handler, which reads IsChecked to tell them apart.
      lToggle.Checked += OnModeChoiceChecked;
      lToggle.Unchecked += OnModeChoiceChecked;
      lStackPanel.Children.Add(lToggle);

      TextBlock lLabel = new TextBlock()
      {
        Style = FindResource("Body_10_Medium_Black") as Style,
        Margin = new Thickness(0, 4, 0, 0),
        TextAlignment = TextAlignment.Center,
        TextWrapping = TextWrapping.NoWrap,
        Text = item.Label
      };
      TextBlockUtils.SetAutoTooltip(lLabel, true);
      lStackPanel.Children.Add(lLabel);

      toolbarStackPanel.Children.Add(lStackPanel);
    }


    /// <summary>
    /// Collects the mode toggles in strip order by looking one level into each StackPanel; other
    /// children are skipped.
    /// </summary>
    private List<ModeChoiceButton> GetModeButtons()
    {
      List<ModeChoiceButton> lList = new List<ModeChoiceButton>(toolbarStackPanel.Children.Count);

      foreach (var lItem in toolbarStackPanel.Children)
      {
        if (lItem is StackPanel lStackPanel)
        {
          foreach (var lChild in lStackPanel.Children)
          {
            if (lChild is ModeChoiceButton lToggle)
            {
              lList.Add(lToggle);
            }
          }
        }
      }

      return lList;
    }

    #endregion


    #region IDestroyable interface implementation
    /// <summary>
    /// Undoes what OnLoaded and the mode switches attached: key and part-type handlers, the current
    /// tool's layout, toolbar and IsApplyEnabled handlers, the mode buttons, the selection handler
    /// and finally the view model's PropertyChanged, followed by OnClosing.
    /// </summary>
    public void Destroy()
    {
      // detach events
      Loaded -= OnLoaded;
      SizeChanged -= OnSizeChanged;

      // detach key events
      AppNavigations.Instance.DeregisterKeyDown(AppKeyDown);

      // detach events
      PartTypeControl.PartTypeUserDecisionEvent -= OnPartTypeUserDecision;

      if (CurrentControl != null)
      {
        CurrentControl.LayoutUpdated -= OnControl_LayoutUpdated;

        if (CurrentControl is IToolbarProvider lToolToolbarProvider)
        {
          (Globals.GetInstance()?.GetMainAppWindow() as dorviTorWindow)?.RemoveVolatileToolbar(lToolToolbarProvider.Toolbar);
        }

        if (CurrentControl is MillingDirectionControl lMillDirectionControl)
        {
          if (lMillDirectionControl.ViewModel != null)
          {
            lMillDirectionControl.ViewModel.IsApplyEnabled -= OnIsApplyEnabled;
          }
        }
        else if (CurrentControl is OcclusalDirectionControl lOccDirectionControl)
        {
          if (lOccDirectionControl.ViewModel != null)
          {
            lOccDirectionControl.ViewModel.IsApplyEnabled -= OnIsApplyEnabled;
          }
        }
        else if (CurrentControl is PreparationLineControl lPrepLineControl)
        {
          if (lPrepLineControl.ViewModel != null)
          {
            lPrepLineControl.ViewModel.IsApplyEnabled -= OnIsApplyEnabled;
          }
        }
        else if (CurrentControl is FeatureCurveControl lFeatureCurveControl)
        {
          if (lFeatureCurveControl.ViewModel != null)
          {
            lFeatureCurveControl.ViewModel.IsApplyEnabled -= OnIsApplyEnabled;
          }
        }

        ViewModel?.SetOKEnabled(true);
      }

      foreach (ModeChoiceButton lItem in GetModeButtons())
      {
        if (lItem != null)
        {
          lItem.Checked -= OnModeChoiceChecked;
          lItem.Unchecked -= OnModeChoiceChecked;
        }
      }

      // Both panels are cleared after the handlers are removed, so the discarded buttons and tool
      // no longer call into this control.
      toolbarStackPanel?.Children?.Clear();
      operationGrid?.Children?.Clear();


      if (ViewModel.InitialSelection != null)
      {
        ViewModel.InitialSelection.Changed -= OnFreeModeSelectionChanged;
      }

      if (ViewModel != null)
      {
        // Detached last, so the teardown steps above cannot trigger another tool swap through
        // property changes.
        ViewModel.PropertyChanged -= OnPropertyChanged;
        ViewModel.OnClosing();
      }
    }
    #endregion
  }
}
