/*
 * A WPF user control that shows an implant interface selection view, builds its toolbar strip for
 * one page ID and follows commands that start and end while it is loaded. The constructor builds
 * the toolbars and sets the view model as DataContext. Each load subscribes to the command handler
 * and rebuilds the toolbars if the builder reports changes. Each running command is tracked until
 * it ends, and both events are passed to the view model. Unloading and OnClosing remove these
 * subscriptions, and model updates and button clicks are passed straight to the view model.
 */
using Sylenix.Dental;

using bridaLia.Operation;

using fmInterfaceBase.Commands;

using fmWPFApp.Controls;
using fmWPFApp.UserInterface;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace bridaLia.Controls
{
public partial class ImplantInterfaceSelectionControl : UserControl, IToolbarProvider
{
  #region privates
  /// <summary>
  /// One key for the builder's page toolbars, change check and basic toolbar, so all three refer to
  /// the same page.
  /// </summary>
  private const String SEL_ID = "ImplantInterfaceSelection";
  private FrameworkElement mToolbar;
  /// <summary>
  /// Commands reported as running whose CommandEnded event this control has subscribed to;
  /// OnCommandEnded removes each one when it finishes.
  /// </summary>
  private List<Command> commandRunning = new List<Command>();
  #endregion privates

  #region override methods
  public ImplantInterfaceSelectionControl(DomainModel model, List<object> selectedObjects)
  {
    this.InitializeComponent();
    this.InitializeToolbars();
    this.DataContext = new ImplantInterfaceSelectionViewModel(model, selectedObjects);
    // OnLoadedFirst unsubscribes itself, so the view model's OnLoaded runs only on the first load,
    // while OnLoaded below runs on every load.
    this.Loaded += this.OnLoadedFirst;
    this.Loaded += this.OnLoaded;
    this.Unloaded += this.OnUnloaded;
  }

  public void UpdateFromModel(DomainModel model, List<object> selectedObjects)
  {
    this.ViewModel?.UpdateFromModel(model, selectedObjects);
  }
#endregion override methods

#region events
  private void OnLoadedFirst(object sender, RoutedEventArgs e)
  {
    this.Loaded -= this.OnLoadedFirst;
    this.ViewModel?.OnLoaded();
  }

  private void OnLoaded(object sender, RoutedEventArgs e)
  {
    CommandHandler handler = CommandHandler.GetInstance();
    if (handler != null)
    {
      // Paired with the removal in OnUnloaded so the handler is attached only while the control is
      // loaded.
      handler.CommandRunningEvent += this.OnCommandRunning;
    }

    this.CheckToolbarChanges();
  }

  private void OnUnloaded(object sender, RoutedEventArgs e)
  {
    CommandHandler handler = CommandHandler.GetInstance();
    if (handler != null)
    {
      handler.CommandRunningEvent -= this.OnCommandRunning;
    }

    // Detaches the end handler from every tracked command so that commands ending after unload do
    // not call back into this control.
    if (this.commandRunning != null)
    {
      foreach (Command command in this.commandRunning)
      {
        if (command != null)
        {
          command.CommandEnded -= this.OnCommandEnded;
        }
      }
    }
  }
  #endregion events

  #region publics
  public ImplantInterfaceSelectionViewModel ViewModel
  {
    get
    {
      return this.DataContext as ImplantInterfaceSelectionViewModel;
    }
  }

  public FrameworkElement Toolbar
  {
    get
    {
      if (this.mToolbar == null)
      {
        // Built on first access and cached; if no builder instance exists, null is returned and
        // the lookup is tried again on the next access.
        this.mToolbar = UserInterfaceBuilder.GetInstance()?.GetBasicToolbar(SEL_ID);
      }

      return this.mToolbar;
    }
  }
#endregion publics

#region privates
  /// <summary>
  /// Rebuilds the top toolbar strip from the page's configured toolbars; only ToolbarGroupBox
  /// elements are considered, and only those with visible items are added. The strip is collapsed
  /// only while no group has been added.
  /// </summary>
  private void InitializeToolbars()
  {
    UserInterfaceBuilder builder = UserInterfaceBuilder.GetInstance();
    if (builder != null)
    {
      List<UIElement> toolbars = builder.GetToolbarsForPage(ImplantInterfaceSelectionControl.SEL_ID);
      if (toolbars != null)
      {
        foreach (UIElement element in toolbars)
        {
          if (element is ToolbarGroupBox group)
          {
            if (group.CheckHasVisibleElements() == true)
            {
              this.toolbarContainer.Visibility = Visibility.Visible;
              this.toolbarContainer.Children.Add(element);
            }
            else if (this.toolbarContainer.Children.Count == 0)
            {
              this.toolbarContainer.Visibility = Visibility.Collapsed;
            }
          }
        }
      }
    }
  }

  private void CheckToolbarChanges()
  {
    UserInterfaceBuilder builder = UserInterfaceBuilder.GetInstance();
    if (builder != null && builder.HasChangesToolbarsForPage(ImplantInterfaceSelectionControl.SEL_ID) == true)
    {
      // InitializeToolbars only appends, so the old groups must be cleared first or they would
      // appear twice.
      this.toolbarContainer.Children.Clear();
      this.InitializeToolbars();
    }
  }
#endregion privates

#region privates: commands
  private void OnCommandRunning(Command command)
  {
    if (command == null)
    {
      return;
    }

    // Tracked before subscribing so OnUnloaded can detach the handler even if the command has not
    // ended yet.
    this.commandRunning.Add(command);
    command.CommandEnded += this.OnCommandEnded;

    this.ViewModel?.OnCommandRunning(command);
  }

  private void OnCommandEnded(Command which)
  {
    if (which == null)
    {
      return;
    }

    // Unsubscribes before removing the command, so a command that has ended no longer calls this
    // control.
    which.CommandEnded -= this.OnCommandEnded;
    this.commandRunning.Remove(which);

    this.ViewModel?.OnCommandEnded(which);
  }
#endregion privates: commands

#region privates: events

  private void OnCADInfoCopyToClipboardClick(object sender, RoutedEventArgs e)
  {
    this.ViewModel?.OnCADInfoCopyToClipboard();
  }

  public void OnViewFileClick(object sender, RoutedEventArgs e)
  {
    this.ViewModel?.ViewExternalFile();
  }
#endregion privates: events

#region IClosing
  public void OnClosing()
  {
    // Load handlers are removed first so a later load after closing cannot subscribe to the
    // command handler again.
    this.Loaded -= this.OnLoadedFirst;
    this.Loaded -= this.OnLoaded;
    this.Unloaded -= this.OnUnloaded;
    // Reuses the unload cleanup; passing null is harmless because OnUnloaded does not read its
    // arguments.
    this.OnUnloaded(this, null);

    this.ViewModel?.OnClosing();
  }

  public void OnRelease()
  {
    this.ViewModel?.OnRelease();
  }
  #endregion IClosing
}
}
