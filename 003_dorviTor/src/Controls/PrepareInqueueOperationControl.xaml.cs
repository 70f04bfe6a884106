/*
 * Hosts a prepare workflow as a WPF control: a row of mode buttons built from the view model's
 * PrepareModes, an operationGrid holding one operation control at a time, and a free mode in which
 * the hosted control follows the current selection. PropertyChanged events from the view model
 * drive the UI: a new SelectedPrepareMode re-checks the buttons and swaps the control in
 * operationGrid. Button Checked and Unchecked events write SelectedPrepareMode back, and reentry
 * flags stop the two paths from feeding each other. Loading subscribes the handlers, builds the
 * buttons and adds a page toolbar to the main window. Unload removes the toolbars and calls
 * Destroy, which detaches everything and ends with ViewModel.OnClosing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using dorviTor;
using bridaLia.Controls;
using bridaLia.DataBinding;
using bridaLia.Operation;
using fmInterfaceBase;
using fmInterfaceBase.Commands;
using fmWPFApp.Interaction.WPF;
using fmWPFApp.UserInterface;
using fmWPFBase.Controls.UserControls;
using fmWPFBase.Image;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;
using Globals = fmWPFBase.Globals;

namespace dorviTor.Controls
{
  /// <summary>
  /// Interaction logic for PrepareInqueueOperationControl.xaml
  /// </summary>
  public sealed partial class PrepareInqueueOperationControl : UserControl, IDestroyable
  {
    #region constants

    /// <summary>
    /// Key passed to UserInterfaceBuilder.GetToolbarsForPage in OnLoaded to find this page's
    /// toolbar.
    /// </summary>
    private const string SEL_ID = "PrepareSet";

    #endregion

    #region members

    /// <summary>
    /// Mode key of the previous selection, so OnPropertyChanged can tell when the user leaves
    /// "mainDir". Example: going from "mainDir" to "prepLine" matches through this field, and the
    /// SetPartTransparency button becomes visible again.
    /// </summary>
    private string mLastPrepareModeKey;
    /// <summary>
    /// Reentry guard shared by OnModeChoiceChecked and SynchronizeSelectedPrepareModeToCarousel.
    /// Setting IsChecked raises Checked or Unchecked, and setting SelectedPrepareMode raises
    /// PropertyChanged, so without this guard each handler would trigger the other.
    /// </summary>
    private bool mIsPrepareModeElementSelected;
    /// <summary>
    /// Reentry guard for OnSelectedPrepareModeChanged, which sets view model properties while it
    /// swaps the hosted control.
    /// </summary>
    private bool mIsSelectedPrepareModeChanged;
    /// <summary>
    /// True while the hosted control comes from the selection rather than a mode. A control created
    /// in that state is removed from the grid but not passed to Destroyable.DestroyElement, and
    /// close, cancel and Escape skip destroying operationGrid.
    /// </summary>
    private bool mIsFreeModeActive;

    #endregion

    #region constructor

    /// <summary>
    ///   The constructor.
    /// </summary>
    public PrepareInqueueOperationControl()
    {
      InitializeComponent();

      // The control creates its own view model, and ViewModel casts DataContext back to it, so
      // giving DataContext another type makes ViewModel null.
      DataContext = new PrepareOperationViewModel();
      ViewModel.StartWithAutomaticWizard = true;

      // Setup waits for Loaded, when the named XAML elements and the main window exist. Unloaded
      // only notifies the view model; the full teardown is in Unload and Destroy.
      Loaded += OnLoaded;
      Unloaded += OnUnloaded;
    }

    #endregion

    #region methods

    /// <summary>
    ///   OnLoaded EventHandler.
    /// </summary>
    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      if (ViewModel != null)
      {
        // Subscribing before ViewModel.OnLoaded means any PropertyChanged raised inside OnLoaded
        // is already handled here.
        ViewModel.PropertyChanged += OnPropertyChanged;

        ViewModel.OnLoaded();
        // noSpaceButton stays hidden unless this is the load-part workflow and CanLoadInBlank is
        // false.
        noSpaceButton.Visibility = Visibility.Hidden;

        // In the load-part workflow the close button is highlighted and reads "Continue to blank";
        // otherwise it is a bordered "Close" button.
        if (ViewModel.IsLoadPartWorkflow)
        {
          closeButton.Style = TryFindResource("HighlightButtonStyle") as Style;
          closeText.Text = MultiLanguageUtil.TranslateStringID("Compact_ContinueToBlank", "Continue to blank");

          if (!ViewModel.CanLoadInBlank)
          {
            noSpaceButton.Visibility = Visibility.Visible;
          }
        }
        else
        {
          closeButton.Style = TryFindResource("BorderButtonStyle") as Style;
          closeText.Text = MultiLanguageUtil.TranslateStringID("General_Close", "Close");
        }
      }

      // Runs after ViewModel.OnLoaded, so the buttons are built from PrepareModes as they stand
      // after that call.
      InitializeModeToolbars();

      var vAppWindow = Globals.GetInstance().GetMainAppWindow();
      var vCompactWindow = vAppWindow as dorviTorWindow;
      if (vCompactWindow != null)
      {
        var vBuilder = UserInterfaceBuilder.GetInstance();
        if (vBuilder != null)
        {
          var vToolbars = vBuilder.GetToolbarsForPage(SEL_ID);
          if (vToolbars != null)
          {
            // Each non-null entry overwrites Toolbar, so only the last one is kept. If that entry
            // is not a FrameworkElement, Toolbar ends up null and no toolbar is added.
            foreach (var vToolbar in vToolbars)
            {
              if (vToolbar != null)
              {
                Toolbar = vToolbar as FrameworkElement;
              }
            }
          }
        }

        if (Toolbar != null)
        {
          // Added as a volatile toolbar on the main window; Unload removes it again.
          vCompactWindow.AddVolatileToolbar(Toolbar);
        }
      }

      // Called after the buttons and the toolbar exist.
      ViewModel?.OnLoadedPost();

      // With no view model, no selected mode or an empty mode key, the control starts in free mode
      // and shows the selection-driven control at once.
      if (string.IsNullOrEmpty(ViewModel?.SelectedPrepareMode?.ModeKey ?? string.Empty))
      {
        OnFreeModeActive();
      }

      // A static event holds a reference to this control until Destroy removes the handler.
      PartTypeControl.PartTypeUserDecisionEvent += OnPartTypeUserDecision;
      // Key navigation handler; Destroy deregisters it.
      AppNavigations.Instance.RegisterKeyDown(AppKeyDown);

      var vWindow = Globals.GetInstance().GetMainAppWindow();
      if (vWindow != null)
      {
        vWindow.Focus();
        vWindow.Activate();
      }
    }

    /// <summary>
    ///   OnUnloaded EventHandler.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      // Only forwards to the view model. Event subscriptions, buttons and toolbars stay in place
      // until Unload or Destroy runs.
      ViewModel?.OnUnloaded();
    }

    /// <summary>
    /// Explicit teardown for the owner: detaches the load events and removes the page toolbar from
    /// the main window. It also removes the hosted control's own toolbar, which free mode may have
    /// added, and then calls Destroy.
    /// </summary>
    public void Unload()
    {
      Loaded -= OnLoaded;
      Unloaded -= OnUnloaded;

      var vAppWindow = Globals.GetInstance().GetMainAppWindow();
      var vCompactWindow = vAppWindow as dorviTorWindow;
      if (vCompactWindow != null && Toolbar != null)
      {
        vCompactWindow.RemoveVolatileToolbar(Toolbar);
      }

      if (vCompactWindow != null && CurrentControl is IToolbarProvider vOpToolbarProvider)
      {
        vCompactWindow.RemoveVolatileToolbar(vOpToolbarProvider.Toolbar);
      }

      Destroy();
    }

    /// <summary>
    ///   Gets the ViewModel instance.
    /// </summary>
    public PrepareOperationViewModel ViewModel => DataContext as PrepareOperationViewModel;

    /// <summary>
    /// The hosted operation control lives in the view model; this class writes it through
    /// ViewModel.CurrentControl and reads it back here.
    /// </summary>
    public FrameworkElement CurrentControl => ViewModel?.CurrentControl;

    /// <summary>
    /// Gets an operation toolbar control (for the main window).
    /// </summary>
    public FrameworkElement Toolbar { get; private set; }

    /// <summary>
    /// Initializes mode toolbars.
    /// </summary>
    private void InitializeModeToolbars()
    {
      // Handlers are detached from the old buttons before the panel is cleared. One button is then
      // added per non-null mode, in PrepareModes order, and an empty or null list leaves the row
      // empty.
      var vModeButtons = GetModeButtons();
      foreach (var vModeButton in vModeButtons)
      {
        if (vModeButton != null)
        {
          vModeButton.Checked -= OnModeChoiceChecked;
          vModeButton.Unchecked -= OnModeChoiceChecked;
        }
      }
      toolbarStackPanel.Children.Clear();

      var vPrepareModes = ViewModel.PrepareModes;
      if (!vPrepareModes.IsNullOrEmpty())
      {
        foreach (var vMode in vPrepareModes)
        {
          if (vMode != null)
          {
            InsertModeButton(vMode);
          }
        }
      }
    }

    /// <summary>
    /// Handles property changes from ViewModel.
    /// </summary>
    private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Order matters: the buttons are re-checked first, then the hosted control is swapped, and
      // only then is mLastPrepareModeKey updated for the next change.
      if (e.PropertyName == nameof(PrepareOperationViewModel.SelectedPrepareMode))
      {
        SynchronizeSelectedPrepareModeToCarousel();
        OnSelectedPrepareModeChanged();

        if (Toolbar != null)
        {
          // Only entering or leaving "mainDir" touches the toolbar: entering collapses
          // SetPartTransparency, leaving shows it again. A switch between two other modes leaves
          // it as it is.
          if (ViewModel.SelectedPrepareMode?.ModeKey == "mainDir"
          || mLastPrepareModeKey == "mainDir")
          {
            var vCommandButtons = VisualUtil.FindChildren<CommandButton>(Toolbar).WhereNotNull();
            foreach (var vButton in vCommandButtons)
            {
              if (vButton != null
              && vButton.CommandName == "SetPartTransparency")
              {
                vButton.Visibility = ViewModel.SelectedPrepareMode?.ModeKey == "mainDir"
                                   ? Visibility.Collapsed
                                   : Visibility.Visible;
              }
            }
          }
        }

        mLastPrepareModeKey = ViewModel.SelectedPrepareMode?.ModeKey;
      }
      else if (e.PropertyName == nameof(PrepareOperationViewModel.PrepareModes))
      {
        // PrepareModes changed: the key of the checked button is remembered, the buttons are
        // rebuilt, and the button with the same key is checked again.
        var vOldModeKey = string.Empty;
        var vModeButtons = GetModeButtons();
        foreach (var vButton in vModeButtons)
        {
          if (vButton != null)
          {
            if (vButton.IsChecked.HasValue)
            {
              if (vButton.IsChecked.Value)
              {
                vOldModeKey = vButton.ModeKey;
                break;
              }
            }
          }
        }

        InitializeModeToolbars();

        if (!string.IsNullOrEmpty(vOldModeKey))
        {
          foreach (var vButton in GetModeButtons())
          {
            if (vButton != null
            && vButton.ModeKey == vOldModeKey)
            {
              // Checking the button raises Checked, and OnModeChoiceChecked selects the matching
              // mode. If the key no longer exists, no button is checked.
              vButton.IsChecked = true;
              return;
            }
          }
        }
      }
      else if (e.PropertyName == nameof(PrepareOperationViewModel.PreviousPrepareModeLabel))
      {
        prevModeButton.ToolTip = ViewModel.PreviousPrepareModeLabel;
      }
      else if (e.PropertyName == nameof(PrepareOperationViewModel.NextPrepareModeLabel))
      {
        nextModeButton.ToolTip = ViewModel.NextPrepareModeLabel;
      }
      else if (e.PropertyName == nameof(PrepareOperationViewModel.NextPrepareModeItem))
      {
        // When the next mode is "checkOK", the next button shows that item's label; any other next
        // mode shows "Next".
        var vModeKey = ViewModel?.NextPrepareModeItem?.ModeKey ?? string.Empty;
        if (!string.IsNullOrEmpty(vModeKey)
        && vModeKey == "checkOK")
        {
          var vLabelNextModeItem = ViewModel?.NextPrepareModeItem != null ? ViewModel.NextPrepareModeItem.Label : MultiLanguageUtil.TranslateStringID("Compact_Wizard_Complete", "Complete wizard");
          nextModeButtonTextBlock.Text = vLabelNextModeItem;
        }
        else
        {
          nextModeButtonTextBlock.Text = MultiLanguageUtil.TranslateStringID("Practicelab_Prepare_Next", "Next");
        }
      }
      else if (e.PropertyName == nameof(PrepareOperationViewModel.IsModeOrSelectionActiveSelected))
      {
        // While a mode or selection is active, the start-wizard button is bordered; otherwise it
        // is highlighted. GetImage receives the inverse of that flag.
        startWizardButton.Style = FindResource(ViewModel.IsModeOrSelectionActiveSelected ? "BorderButtonStyle" : "HighlightButtonStyle") as Style;
        startWizardIcon.Source = ImageHandler.GetImage("next_24", !ViewModel.IsModeOrSelectionActiveSelected);

        if (ViewModel.IsLoadPartWorkflow)
        {
          closeButton.Style = FindResource(ViewModel.IsModeOrSelectionActiveSelected ? "BorderButtonStyle" : "HighlightButtonStyle") as Style;
        }
      }
      else if (e.PropertyName == nameof(PrepareOperationViewModel.IsWizardEnabled))
      {
        // When the wizard is turned off while no mode is selected or "checkOK" is selected, the
        // control falls back to free mode.
        if (!ViewModel.IsWizardEnabled)
        {
          if (ViewModel.SelectedPrepareMode == null 
          ||  ViewModel.SelectedPrepareMode.ModeKey == "checkOK")
          {
            OnFreeModeActive();
          }
        }
      }
    }

    public void SetNoMode()
    {
      if (ViewModel != null)
      {
        // When the view model raises PropertyChanged for this, the empty key leads through
        // OnSelectedPrepareModeChanged into free mode.
        ViewModel.SelectedPrepareMode = null;
      }
    }

    /// <summary>
    ///   OnPrevMode EventHandler.
    /// </summary>
    private void OnPrevModeClick(object sender, RoutedEventArgs e)
    {      
      // Navigation is left to the view model; the resulting SelectedPrepareMode change updates
      // this UI through OnPropertyChanged.
      ViewModel?.ChangeToPreviousPrepareMode();    
    }

    /// <summary>
    ///   OnNextMode EventHandler.
    /// </summary>
    private void OnNextModeClick(object sender, RoutedEventArgs e)
    { 
      ViewModel?.ChangeToNextPrepareMode();      
    }

    private void OnControl_LayoutUpdated(object sender, EventArgs e)
    {
      UpdateSelBackGrid();
    }

    /// <summary>
    /// Sizes operationGrid and selBackGrid to the hosted control plus the visible OK or edit-accept
    /// grid, capped at operRow's height. The handler is detached while heights are set, because
    /// that starts another layout pass that would call back here, and it is attached again at the
    /// end.
    /// </summary>
    private void UpdateSelBackGrid()
    {
      if (CurrentControl != null)
      {
        CurrentControl.LayoutUpdated -= OnControl_LayoutUpdated;
      }

      var vMainHeight = CurrentControl?.DesiredSize.Height ?? 0;
      // Only one footer height is added, and the OK grid takes precedence.
      if (OKGrid.Visibility == Visibility.Visible)
      {
        vMainHeight += OKGrid.DesiredSize.Height;
      }
      else if (EditAcceptGrid.Visibility == Visibility.Visible)
      {
        vMainHeight += EditAcceptGrid.DesiredSize.Height;
      }

      var vBackHeight = vMainHeight + 10;
      // Example: a control of 200 plus an OK grid of 40 gives 240 and a back height of 250. With
      // operRow at 300, operationGrid becomes 250 and selBackGrid 270. With operRow at 220, they
      // become 220 and 240. A zero height hides the background.
      if (CurrentControl == null
      || vMainHeight == 0)
      {
        selBackGrid.Visibility = Visibility.Hidden;
      }
      else
      {
        selBackGrid.Visibility = Visibility.Visible;
        if (vBackHeight < operRow.ActualHeight)
        {
          operationGrid.Height = vMainHeight + 10;
          selBackGrid.Height = vBackHeight + 20;
        }
        else
        {
          operationGrid.Height = operRow.ActualHeight;
          selBackGrid.Height = operRow.ActualHeight + 20;
        }
      }

      if (CurrentControl != null)
      {
        CurrentControl.LayoutUpdated += OnControl_LayoutUpdated;
      }
    }

    /// <summary>
    /// Handles checked and unchecked event for mode buttons.
    /// </summary>
    private void OnModeChoiceChecked(object sender, RoutedEventArgs e)
    {
      // avoid interlooping
      if (mIsPrepareModeElementSelected)
      {
        return;
      }

      if (sender == null)
      {
        return;
      }

      try
      {
        mIsPrepareModeElementSelected = true;

        // The guard flag is already set, so the IsChecked writes below raise events that return at
        // once.
        if (sender is ModeChoiceButton vCurrButton)
        {
          // force the clicked button to stay checked
          if (vCurrButton.IsChecked.HasValue)
          {
            // While the wizard is enabled, clicking a checked button again cannot uncheck it; it
            // is checked again and nothing else changes.
            if (!vCurrButton.IsChecked.Value
            && ViewModel.IsWizardEnabled)
            {
              vCurrButton.IsChecked = true;
              return;
            }
          }

          // Keeps the selection exclusive by unchecking every other button.
          var vModeButtons = GetModeButtons();
          foreach (var vModeButton in vModeButtons)
          {
            if (vModeButton != null
            && vModeButton != vCurrButton)
            {
              vModeButton.IsChecked = false;
            }
          }

          // Looks up the first mode whose key matches the button. A checked button selects that
          // mode; an unchecked one (wizard disabled) clears the selection, which leads to free
          // mode. With no match, the selection stays as it is.
          if (ViewModel != null)
          {
            foreach (var vItem in ViewModel.PrepareModes)
            {
              if (vItem != null
              && vItem.ModeKey == vCurrButton.ModeKey)
              {
                ViewModel.SelectedPrepareMode = vCurrButton.IsChecked.HasValue && vCurrButton.IsChecked.Value ? vItem : null;
                break;
              }
            }
          }
        }
      }
      finally
      {
        // Reset in finally so that the early return above also releases the guard.
        mIsPrepareModeElementSelected = false;
      }
    }

    /// <summary>
    /// Checks exactly the button whose key equals the selected mode's key, or none when nothing is
    /// selected. When OnModeChoiceChecked itself caused the change, the guard is already set, so
    /// this returns at once and leaves the buttons as that handler set them.
    /// </summary>
    private void SynchronizeSelectedPrepareModeToCarousel()
    {
      // avoid interlooping
      if (mIsPrepareModeElementSelected)
      {
        return;
      }

      try
      {
        mIsPrepareModeElementSelected = true;

        var vModeButtons = GetModeButtons();

        foreach (var vModeButton in vModeButtons)
        {
          if (vModeButton != null)
          {
            vModeButton.IsChecked = ViewModel.SelectedPrepareMode != null && vModeButton.ModeKey == ViewModel.SelectedPrepareMode.ModeKey;
          }
        }
      }
      finally
      {
        mIsPrepareModeElementSelected = false;
      }
    }

    /// <summary>
    /// Fills the operation grid with commands controls.
    /// </summary>
    private void OnSelectedPrepareModeChanged()
    {
      // Guards against nested calls while the hosted control is being swapped.
      if (mIsSelectedPrepareModeChanged)
      {
        return;
      }

      try
      {
        mIsSelectedPrepareModeChanged = true;

        if (operationGrid == null)
        {
          return;
        }

        var vModeKey = ViewModel?.SelectedPrepareMode != null ? ViewModel.SelectedPrepareMode.ModeKey : string.Empty;
        // Selecting "partType" or "partProps" again while a control of that type is hosted keeps
        // the existing control. Every other key builds a new one.
        if (!string.IsNullOrEmpty(vModeKey))
        {
          if (vModeKey == "partType")
          {
            if (CurrentControl is PartTypeControl)
            {
              return;
            }
          }
          else if (vModeKey == "partProps")
          {
            if (CurrentControl is PartPropertiesControl)
            {
              return;
            }
          }
        }

        // Tears down the old control: removes the LayoutUpdated handler, the IsApplyEnabled
        // handler that the four apply-aware control types received, and its toolbar. It then takes
        // the control out of the grid and turns OK back on, since OnIsApplyEnabled may have
        // disabled it.
        if (CurrentControl != null)
        {
          CurrentControl.LayoutUpdated -= OnControl_LayoutUpdated;

          if (CurrentControl is MillingDirectionControl)
          {
            if ((CurrentControl as MillingDirectionControl).ViewModel != null)
            {
              (CurrentControl as MillingDirectionControl).ViewModel.IsApplyEnabled -= OnIsApplyEnabled;
            }
          }
          else if (CurrentControl is OcclusalDirectionControl)
          {
            if ((CurrentControl as OcclusalDirectionControl).ViewModel != null)
            {
              (CurrentControl as OcclusalDirectionControl).ViewModel.IsApplyEnabled -= OnIsApplyEnabled;
            }
          }
          else if (CurrentControl is PreparationLineControl)
          {
            if ((CurrentControl as PreparationLineControl).ViewModel != null)
            {
              (CurrentControl as PreparationLineControl).ViewModel.IsApplyEnabled -= OnIsApplyEnabled;
            }
          }
          else if (CurrentControl is FeatureCurveControl)
          {
            if ((CurrentControl as FeatureCurveControl).ViewModel != null)
            {
              (CurrentControl as FeatureCurveControl).ViewModel.IsApplyEnabled -= OnIsApplyEnabled;
            }
          }

          if (CurrentControl is IToolbarProvider vOldToolbarProvider)
          {
            (Globals.GetInstance()?.GetMainAppWindow() as dorviTorWindow)?.RemoveVolatileToolbar(vOldToolbarProvider.Toolbar);
          }

          operationGrid.Children.Remove(CurrentControl);
          ViewModel?.SetOKEnabled(true);
        }

        // Only controls created outside free mode are destroyed here; mIsFreeModeActive still
        // describes the state before this switch.
        if (!mIsFreeModeActive)
        {
          if (CurrentControl != null)
          {
            Destroyable.DestroyElement(CurrentControl);
          }
        }

        // Marks the view model as initializing a new mode for the duration of the switch; finally
        // clears the flag.
        ViewModel.IsNewPrepareModeInit = true;

        // An empty key means no mode is selected, so the control goes to free mode.
        if (string.IsNullOrEmpty(vModeKey))
        {
          OnFreeModeActive();
        }
        else
        {
          // Leaving free mode: the selection no longer replaces the hosted control.
          mIsFreeModeActive = false;
          ViewModel.IsFreeModeSelected = false;

          if (ViewModel.InitialSelection != null)
          {
            ViewModel.InitialSelection.Changed -= OnFreeModeSelectionChanged;
          }

          FrameworkElement vNewControl = null;
          // Each known key creates its own control, and an unknown key creates none. "checkOK"
          // completes the wizard and hosts nothing.
          switch (vModeKey)
          {
            case "partType":
              vNewControl = new PartTypeControl();
              break;
            case "partProps":
              vNewControl = new PartPropertiesControl();
              break;
            case "mainDir":
              // The four apply-aware controls report through IsApplyEnabled, which drives the OK
              // state through OnIsApplyEnabled.
              vNewControl = new MillingDirectionControl();
              (vNewControl as MillingDirectionControl).ViewModel.IsApplyEnabled += OnIsApplyEnabled;
              break;
            case "occDir":
              vNewControl = new OcclusalDirectionControl();
              (vNewControl as OcclusalDirectionControl).ViewModel.IsApplyEnabled += OnIsApplyEnabled;
              break;
            case "prepLine":
              vNewControl = new PreparationLineControl();
              (vNewControl as PreparationLineControl).ViewModel.IsApplyEnabled += OnIsApplyEnabled;
              break;
            case "pontic":
              vNewControl = new PonticControl();
              break;

            case "implantInterface":
              vNewControl = new ImplantInterface();
              break;

            case "hole":
              vNewControl = new HoleControl();
              break;
            case "featureCurve":
              vNewControl = new FeatureCurveControl();
              (vNewControl as FeatureCurveControl).ViewModel.IsApplyEnabled += OnIsApplyEnabled;
              // The sub key from the view model is parsed case-insensitively as a feature curve
              // type. If parsing fails, the control keeps its default curve type.
              if (Enum.TryParse(ViewModel?.TakePrepareModeSubKey(), true, out Sylenix.Dental.FeatureCurveType vCurveType))
                (vNewControl as FeatureCurveControl).ViewModel.SelectedFeatureCurveType = vCurveType;
              break;
            case "locator":
              vNewControl = new LocatorControl();
              break;
            case "checkOK":
              ViewModel?.CompleteWizard();
              break;
          }

          if (vNewControl != null)
          {
            vNewControl.HorizontalAlignment = HorizontalAlignment.Stretch;
            vNewControl.VerticalAlignment = VerticalAlignment.Stretch;
            operationGrid.Children.Add(vNewControl);
          }

          // Stored even when null, so later code sees that no control is hosted. The background is
          // then hidden, and layout updates drive UpdateSelBackGrid otherwise.
          ViewModel.CurrentControl = vNewControl;
          if (CurrentControl != null)
          {
            CurrentControl.LayoutUpdated += OnControl_LayoutUpdated;
          }
          else
          {
            selBackGrid.Visibility = Visibility.Hidden;
          }
        }
      }
      finally
      {
        // Reset in finally, so an early return or an exception still releases the guard and the
        // init flag.
        mIsSelectedPrepareModeChanged = false;
        ViewModel.IsNewPrepareModeInit = false;
      }
    }

    /// <summary>
    /// Activates the free mode, in which the operation controls follow the current selection.
    /// </summary>
    private void OnFreeModeActive()
    {
      // Ends running commands, turns on selection change events and builds the control for the
      // current selection right away. Removing the handler before adding it keeps it from being
      // attached twice.
      var vCommandHandler = CommandHandler.GetInstance();
      vCommandHandler?.EndAllCommands();

      mIsFreeModeActive = true;
      ViewModel.IsFreeModeSelected = true;

      if (ViewModel.InitialSelection != null)
      {
        ViewModel.InitialSelection.DisableChanges = false;
        ViewModel.InitialSelection.EnableSelectionChangedEvent = true;
        ViewModel.InitialSelection.Changed -= OnFreeModeSelectionChanged;
        ViewModel.InitialSelection.Changed += OnFreeModeSelectionChanged;
        OnFreeModeSelectionChanged(ViewModel.InitialSelection);
      }
    }

    /// <summary>
    /// Replaces the hosted control with the one SelectionOperationManager returns for the current
    /// selection, and moves the volatile toolbar from the old control to the new one.
    /// </summary>
    private void OnFreeModeSelectionChanged(object pSender)
    {
      if (operationGrid == null)
      {
        return;
      }

      // While the implant interface control is selecting sub items, selection changes leave that
      // control in place.
      if (IsSubItemsSelecting(CurrentControl))
        return;

      var vWindow = Globals.GetInstance()?.GetMainAppWindow();
      var vCompactWindow = vWindow as dorviTorWindow;

      var vOpToolbarProvider = CurrentControl as IToolbarProvider;
      if (vOpToolbarProvider != null)
      {
        vCompactWindow?.RemoveVolatileToolbar(vOpToolbarProvider.Toolbar);
      }

      if (CurrentControl != null)
      {
        CurrentControl.LayoutUpdated -= OnControl_LayoutUpdated;
        operationGrid.Children.Remove(CurrentControl);
      }

      // Not destroyed while free mode is active: a free-mode control is only taken out of the
      // grid.
      if (!mIsFreeModeActive)
      {
        if (CurrentControl != null)
        {
          Destroyable.DestroyElement(CurrentControl);
        }
      }

      var vSelectedObjets = ViewModel.InitialSelection.GetObjects();
      // A null object list becomes an empty list; otherwise a copy of the selected objects is
      // passed.
      var vNewControl = SelectionOperationManager.Instance?.GetSelectionPrepareControl(ViewModel?.InitialModel,
                                                                                       vSelectedObjets !=null ? new List<object>(vSelectedObjets) : new List<object>(0)
                                                                                       );
      ViewModel.CurrentControl = vNewControl;

      // Without a matching control, free mode stays active but IsFreeModeSelected is false and the
      // background is hidden.
      if (vNewControl != null)
      {
        vNewControl.HorizontalAlignment = HorizontalAlignment.Stretch;
        vNewControl.VerticalAlignment = VerticalAlignment.Stretch;
        operationGrid.Children.Add(vNewControl);
        ViewModel.IsFreeModeSelected = true;
        vNewControl.LayoutUpdated += OnControl_LayoutUpdated;
      }
      else
      {
        ViewModel.IsFreeModeSelected = false;
        selBackGrid.Visibility = Visibility.Hidden;
      }

      var vOpToolbarProvider2 = CurrentControl as IToolbarProvider;
      if (vOpToolbarProvider2 != null)
      {
        vCompactWindow?.AddVolatileToolbar(vOpToolbarProvider2.Toolbar);
      }
    }

    /// <summary>
    /// True only for an implant interface selection control whose view model reports sub-item
    /// selection; every other control or a null control gives false.
    /// </summary>
    private bool IsSubItemsSelecting(FrameworkElement control)
    {
      if (control is ImplantInterfaceSelectionPrepareControl vIntfCtrl)
      {
        if (vIntfCtrl.ViewModel?.IsSubItemsSelecting ?? false)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Handles the user selection of part type.
    /// </summary>
    private void OnPartTypeUserDecision(PartTypeItem pType)
    {
      // A null decision is ignored; any other decision is handed to the view model.
      if (pType == null)
      {
        return;
      }

      ViewModel?.OnPartTypeDecision();
    }

    /// <summary>
    ///   OnClose EventHandler.
    /// </summary>
    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
      // Outside free mode the operation grid is destroyed before the view model closes; in free
      // mode it is left alone.
      if (operationGrid != null
      && !mIsFreeModeActive)
      {
        Destroyable.DestroyElement(operationGrid);
      }

      ViewModel?.OnClose();
    }

    private void OnCancelClick(object sender, RoutedEventArgs e)
    {
      // Same rule as closing, but ends with OnCancel.
      if (operationGrid != null
      && !mIsFreeModeActive)
      {
        Destroyable.DestroyElement(operationGrid);
      }

      ViewModel?.OnCancel();
    }

    private void OnIsApplyEnabled(bool enabled)
    {
      // Inverted: while the hosted control reports apply enabled, OK is disabled, and the reverse.
      ViewModel?.SetOKEnabled(!enabled);
    }

    /// <summary>
    /// Handles AppKey press event fired from key navigation.
    /// </summary>
    /// <param name="e"></param>
    private void AppKeyDown(KeyEventArgs e)
    {
      // Keys already handled elsewhere are ignored.
      if (e.Handled)
      {
        return;
      }

      // Escape with a selected mode runs OK. Without one it acts like cancel and is marked handled
      // only when a view model exists. Other keys are never handled here.
      if (e.Key == Key.Escape)
      {
        if (ViewModel?.SelectedPrepareMode != null)
        {
          ViewModel?.Execute_OK();
          e.Handled = true;
        }
        else
        {
          if (operationGrid != null
          && !mIsFreeModeActive)
          {
            Destroyable.DestroyElement(operationGrid);
          }

          if (ViewModel != null)
          {
            ViewModel?.OnCancel();
            e.Handled = true;
          }
        }
      }
    }

    /// <summary>
    /// Builds a 58-wide vertical panel holding a 54 by 54 circular button (image only, with the
    /// label as tooltip) and a centered label below it. GetModeButtons relies on this
    /// panel-inside-toolbarStackPanel layout.
    /// </summary>
    private void InsertModeButton(PrepareModeItem item)
    {
      var vStackPanel = new StackPanel
      {
        Orientation = Orientation.Vertical,
        Width = 58,
        Margin = new Thickness(5, 5, 5, 8)
      };

      var vModeButton = new ModeChoiceButton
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
      vModeButton.Checked += OnModeChoiceChecked;
      vModeButton.Unchecked += OnModeChoiceChecked;
      vStackPanel.Children.Add(vModeButton);

      var vTextBlock = new TextBlock
      {
        Style = FindResource("Body_10_Medium_Black") as Style,
        Margin = new Thickness(0, 4, 0, 0),
        TextAlignment = TextAlignment.Center,
        TextWrapping = TextWrapping.NoWrap,
        Text = item.Label,
      };
      TextBlockUtils.SetAutoTooltip(vTextBlock, true);
      vStackPanel.Children.Add(vTextBlock);

      toolbarStackPanel.Children.Add(vStackPanel);
    }

    /// <summary>
    /// Gets all mode choice buttons.
    /// </summary>
    private List<ModeChoiceButton> GetModeButtons()
    {
      // Walks one level of panels, so the capacity matches the usual one button per panel.
      var vList = new List<ModeChoiceButton>(toolbarStackPanel.Children.Count);

      foreach (var vChild in toolbarStackPanel.Children)
      {
        var vStackPanel = vChild as StackPanel;
        if (vStackPanel != null)
        {
          foreach (var vMadeChildren in vStackPanel.Children)
          {
            var vModeButton = vMadeChildren as ModeChoiceButton;
            if (vModeButton != null)
            {
              vList.Add(vModeButton);
            }
          }
        }
      }

      return vList;
    }

    /// <summary>
    ///   Destroy method to release resources.
    /// </summary>
    public void Destroy()
    {
      Loaded -= OnLoaded;

      AppNavigations.Instance.DeregisterKeyDown(AppKeyDown);

      PartTypeControl.PartTypeUserDecisionEvent -= OnPartTypeUserDecision;

      // Undoes the same handlers that OnSelectedPrepareModeChanged attaches to the hosted control,
      // then turns OK back on.
      if (CurrentControl != null)
      {
        CurrentControl.LayoutUpdated -= OnControl_LayoutUpdated;

        if (CurrentControl is MillingDirectionControl)
        {
          if ((CurrentControl as MillingDirectionControl).ViewModel != null)
          {
            (CurrentControl as MillingDirectionControl).ViewModel.IsApplyEnabled -= OnIsApplyEnabled;
          }
        }
        else if (CurrentControl is OcclusalDirectionControl)
        {
          if ((CurrentControl as OcclusalDirectionControl).ViewModel != null)
          {
            (CurrentControl as OcclusalDirectionControl).ViewModel.IsApplyEnabled -= OnIsApplyEnabled;
          }
        }
        else if (CurrentControl is PreparationLineControl)
        {
          if ((CurrentControl as PreparationLineControl).ViewModel != null)
          {
            (CurrentControl as PreparationLineControl).ViewModel.IsApplyEnabled -= OnIsApplyEnabled;
          }
        }
        else if (CurrentControl is FeatureCurveControl)
        {
          if ((CurrentControl as FeatureCurveControl).ViewModel != null)
          {
            (CurrentControl as FeatureCurveControl).ViewModel.IsApplyEnabled -= OnIsApplyEnabled;
          }
        }

        ViewModel?.SetOKEnabled(true);
      }

      // Button handlers are detached before the row is cleared.
      var vModeButtons = GetModeButtons();
      foreach (var vModeButton in vModeButtons)
      {
        if (vModeButton != null)
        {
          vModeButton.Checked -= OnModeChoiceChecked;
          vModeButton.Unchecked -= OnModeChoiceChecked;
        }
      }
      toolbarStackPanel?.Children?.Clear();

      operationGrid?.Children?.Clear();

      if (ViewModel.InitialSelection != null)
      {
        ViewModel.InitialSelection.Changed -= OnFreeModeSelectionChanged;
      }

      // The view model is told it is closing only after every handler on this control has been
      // detached.
      if (ViewModel != null)
      {
        ViewModel.PropertyChanged -= OnPropertyChanged;
        ViewModel.OnClosing();
      }
    }

    #endregion
  }
}
