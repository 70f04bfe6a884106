/*
 * Presents the new-project choice as a dialog: a toolbar content panel hosts a NewProjectControl
 * as its page, with Apply and Cancel buttons. Changes of the view model's SelectedItem switch
 * Apply on or off. Apply with a selection, or a double-clicked item, sets DialogResult to true and
 * closes; Cancel closes without setting it. Callers then read SelectedItem. IsInitialScreen
 * switches between a borderless, transparent start-screen look and an ordinary dialog, and also
 * turns off saving of the window placement. The Closing handler undoes the subscriptions and
 * destroys the hosted control.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Sylenix.Utils;

using SettingsUserActionRecordings = fmWPFBase.Settings.UserActionRecordings;
using System.Windows.Controls.Primitives;


namespace bridaLia.Controls
{
  /// <summary>
  /// Interaction logic for NewProjectWindow.xaml
  /// </summary>
  public partial class NewProjectWindow : fmWPFBase.Window.ExtendedWindow
  {
    protected fmWPFBase.Controls.UserControls.ModeChoiceButton mApplyButton;
    protected NewProjectControl mNewProjectControl;

    #region Construct/Init/Closing

    public NewProjectWindow()
    {
      InitializeComponent();

      NewProjectContentPanel.ToolbarPosition = System.Windows.Media.AlignmentY.Bottom;

      // Creates the buttons and the page before the toolbar click handler is attached, so
      // mApplyButton and mNewProjectControl exist when the first click arrives.
      InitPageContent();

      //connect to the toolbar button click event
      NewProjectContentPanel.ToolbarButtonClickEvent += OnToolbarButtonClickEvent;

      // Language binding relevant for Initial Screen
      fmWPFBase.Converter.LanguageConverter.SetLanguageBinding(this, Window.TitleProperty,
                                                              "Menu_File_New", "New project");
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        // Runs after the window handle exists. The IsInitialScreen value at that moment decides
        // whether placement is recorded, so it has to be set before the window is shown.
        InitUserActionRecordings();

        // Show taskbar on initial screen.
        // Note: This was suggested to be controlled by SetInitialScreenLayout().
        //       However this property cannot be changed after this method has been entered the first time.
        //       Weirdly enough it could potentially work if set again after this time, but it would not be clean enough.
        //       Just because the proper timing and the method name - which suggests the task related to application/login screen only.
        ShowInTaskbar = IsInitialScreen;
    }

    /// <summary>
    /// add pages to the panel
    /// </summary>
    private void InitPageContent()
    {
      if (NewProjectContentPanel == null) return;

      // button layout
      NewProjectContentPanel.AddToolBarItem(fmWPFBase.Controls.UserControls.ToolbarContentPanel.ToolbarSide.Right,
                                            "apply",
                                            new LocString("General_Apply", "Apply"),
                                            new LocString("General_Apply", "Apply"),
                                            new LocString("Form_MachConnect_LoadMachEnv", "Load machining environment from selected item."),
                                            "apply",
                                            fmWPFBase.Controls.UserControls.ToolbarContentPanel.InteractionType.Command);
      // Kept so UpdateApplyButtonState can toggle it. It stays disabled until an item is selected.
      mApplyButton = NewProjectContentPanel.GetToolbarButton("apply");
      mApplyButton.IsEnabled = false;

      NewProjectContentPanel.AddToolBarItem(fmWPFBase.Controls.UserControls.ToolbarContentPanel.ToolbarSide.Right,
                                            "cancel",
                                            new LocString("General_Cancel", "Cancel"),
                                            new LocString("General_Cancel", "Cancel"),
                                            new LocString("Form_MachConnect_LoadEmptyEnv", "Continue to application with an empty environment."),
                                            "exit",
                                            fmWPFBase.Controls.UserControls.ToolbarContentPanel.InteractionType.Command);

      // page layout
      mNewProjectControl = new NewProjectControl();
      // Both subscriptions are removed again in NewProjectWindow_Closing.
      mNewProjectControl.ViewModel.PropertyChanged += OnPropertyChanged;
      mNewProjectControl.NewProjectDoubleClickEvent += OnNewProjectDoubleClickEvent;
      NewProjectContentPanel.AddStaticPage(new LocString("...", Sylenix.Dental.AppGlobals.Instance().AppName()),
                                           new LocString("Form_MachConnect_LoadMach_Description", "Choose a new machining environment to begin with and press 'Open' or double-click directly on an item.\nIf you know, what you're doing, click on 'Cancel' to continue application boot with an empty environment."),
                                           "appLite_icon.ico",
                                           mNewProjectControl);
    }

    #endregion

    #region Event handling methods

    /// <summary>
    /// The identifiers match those given to AddToolBarItem. Setting DialogResult requires the
    /// window to have been opened with ShowDialog; otherwise WPF throws InvalidOperationException.
    /// Apply with no selection does nothing.
    /// </summary>
    protected virtual void OnToolbarButtonClickEvent(object sender, string identifier)
    {
      if (string.IsNullOrEmpty(identifier)) return;

      if (identifier.Equals("apply"))
      {
        if (SelectedItem == null) return;

        DialogResult = true;
        Close();
      }
      else if (identifier.Equals("cancel"))
      {
        // DialogResult stays unset, so the caller can tell Cancel apart from Apply.
        Close();
      }
    }

    private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "SelectedItem")
        UpdateApplyButtonState();
    }

    /// <summary>
    /// Any non-null item accepts the dialog; the item itself is not stored, and callers still read
    /// SelectedItem.
    /// </summary>
    private void OnNewProjectDoubleClickEvent(object pItem)
    {
      var logger = new Logger("bridaLia.Controls.NewProjectDoubleClickEvent");
      if (pItem == null) return;

      logger.Log_Debug("Trigger Window.Close()");
      
      DialogResult = true;
      Close();
    }

    protected override void OnLanguageChanged()
    {
      // The base class updates itself first, then the panel is told to refresh its texts.
      base.OnLanguageChanged();
      if (NewProjectContentPanel == null) return;

      NewProjectContentPanel.OnLanguageChanged();
    }

    #endregion

    void UpdateApplyButtonState()
    {
      if (mApplyButton == null) return;

      // Called on every SelectedItem change, so Apply follows whether anything is selected.
      mApplyButton.IsEnabled = SelectedItem != null;
    }

    /// <summary>
    /// Mirrors the constructor and InitPageContent. It detaches the toolbar, view-model and
    /// double-click handlers, destroys the control so its view model closes, and ends placement
    /// recording.
    /// </summary>
    private void NewProjectWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      if (NewProjectContentPanel != null)
        NewProjectContentPanel.ToolbarButtonClickEvent -= OnToolbarButtonClickEvent;

      if(mNewProjectControl != null)
      {
        mNewProjectControl.ViewModel.PropertyChanged -= OnPropertyChanged;
        mNewProjectControl.NewProjectDoubleClickEvent -= OnNewProjectDoubleClickEvent;
        mNewProjectControl.Destroy();
      }

      ReleaseUserActionRecordings();
    }

    #region Properties

    public virtual DataBinding.NewProjectItem SelectedItem
    {
      // Null before the control is created or while nothing is selected.
      get { return mNewProjectControl?.ViewModel?.SelectedItem; }
    }

    #endregion

    #region InitialScreen Handling

    /// <summary>
    /// The setter also calls the change handler itself, so assigning the current value still
    /// reapplies the layout, and a real change applies it twice. Values set through bindings or
    /// styles reach only the registered callback.
    /// </summary>
    public bool IsInitialScreen
    {
      get { return (bool)GetValue(IsInitialScreenProperty); }
      set
      {
        bool oldValue = IsInitialScreen;
        SetValue(IsInitialScreenProperty, value);
        OnIsInitialScreenChanged(this, new DependencyPropertyChangedEventArgs(IsInitialScreenProperty, oldValue, value));
      }
    }

    public static readonly DependencyProperty IsInitialScreenProperty =
      DependencyProperty.Register("IsInitialScreen", typeof(bool), typeof(NewProjectWindow),
      new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits,
                                    new PropertyChangedCallback(OnIsInitialScreenChanged)));

    private static void OnIsInitialScreenChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs eventArgs)
    {
      (depObj as NewProjectWindow)?.SetInitialScreenLayout((bool)eventArgs.NewValue);
    }

    /// <summary>
    /// AllowsTransparency can only be changed before the window is shown and needs WindowStyle
    /// None, so true has to be assigned before Show. Switching back to false leaves Title,
    /// AllowsTransparency and Background as the true branch set them.
    /// </summary>
    public void SetInitialScreenLayout(bool isInitialScreen)
    {
      if (isInitialScreen)
      {
        Icon = fmWPFBase.Converter.ImageConverter.ConvertImage("appLite_icon.ico");
        Title = Sylenix.Dental.AppGlobals.Instance().AppName();
        LogoImage.Visibility = Visibility.Visible;
        WindowStyle = WindowStyle.None;
        ShowInTaskbar = true;
        AllowsTransparency = true;
        Background = System.Windows.Media.Brushes.Transparent;
      }
      else
      {
        Icon = fmWPFBase.Converter.ImageConverter.ConvertImage("NewProject.bmp");
        LogoImage.Visibility = Visibility.Hidden;
        WindowStyle = WindowStyle.SingleBorderWindow;
        ShowInTaskbar = false;
      }
    }

    /// <summary>
    /// The initial screen keeps no saved placement. Every other instance stores its placement under
    /// the key NewProjectWindow.
    /// </summary>
    protected virtual void InitUserActionRecordings()
    {
      if (IsInitialScreen) return;

      SettingsUserActionRecordings.InitWindowPlacement("NewProjectWindow", this);
      mNewProjectControl?.InitUserActionRecordings();
    }

    /// <summary>
    /// Mirrors InitUserActionRecordings, with the same IsInitialScreen check and placement key.
    /// </summary>
    protected virtual void ReleaseUserActionRecordings()
    {
      if (IsInitialScreen) return;

      SettingsUserActionRecordings.ReleaseWindowPlacement("NewProjectWindow", this);
      mNewProjectControl?.ReleaseUserActionRecordings();
    }

    #endregion
  }
}
