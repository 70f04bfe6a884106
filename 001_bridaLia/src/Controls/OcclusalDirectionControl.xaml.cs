/*
 * Wraps an OcclusalDirectionViewModel and forwards the control's lifecycle to it. OnLoadedFirst
 * runs on the first load only, OnLoaded on every load, OnUnloaded on every unload, and OnClosing
 * from Destroy. The Adjust button asks the view model to take the occlusal direction from the
 * current view.
 */
using System.Windows;
using System.Windows.Controls;

using Sylenix.Utils;         // Logger
using fmWPFBase.Interfaces;

using UtilitiesMultiLanguage = fmWPFBase.Utilities.MultiLanguageUtil;

namespace bridaLia.Controls
{
  /// <summary>
  /// Interaction logic for OcclusalDirectionControl.xaml
  /// </summary>
  public partial class OcclusalDirectionControl : UserControl, IDestroyable
  {
    public OcclusalDirectionControl()
    {
      InitializeComponent();
      DataContext = new OcclusalDirectionViewModel();
      Loaded += OnLoadedFirst;
      // Added after OnLoadedFirst, so on the first load the part and view are prepared before
      // OnLoaded starts the command.
      Loaded += OnLoaded;
      Unloaded += OnUnloaded;
    }

    public OcclusalDirectionViewModel ViewModel
    {
      get { return DataContext as OcclusalDirectionViewModel; }
    }

    #region Event handling

    private void OnLoadedFirst(object sender, RoutedEventArgs e)
    {
      Loaded -= OnLoadedFirst;

      if (ViewModel != null)
        ViewModel.OnLoadedFirst();
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // Removing before adding keeps exactly one Unloaded subscription across repeated loads.
      Unloaded -= OnUnloaded;
      Unloaded += OnUnloaded;

      if (ViewModel != null)
        ViewModel.OnLoaded();
    }

    /// <summary>
    /// Detaches itself; OnLoaded attaches it again, so the view model's OnUnloaded runs on every unload.
    /// </summary>
    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
      Unloaded -= OnUnloaded;

      if (ViewModel != null)
        ViewModel.OnUnloaded();
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      if (scrollViewer != null)
      {
        // The template is applied before the helper receives the scroll viewer, so its template
        // parts already exist.
        scrollViewer.ApplyTemplate();
        fmWPFBase.Themes.StyleGlobals.HandleScrollViewer(scrollViewer);
      }
    }

    private void OnAdjustClick(object sender, RoutedEventArgs e)
    {
      if (sender == null) return;

      if (ViewModel != null)
        ViewModel.SetOccDirFromView();
    }

    #endregion End Event handling

    #region IDestroyable Members

    public void Destroy()
    {
      Loaded -= OnLoadedFirst;
      Loaded -= OnLoaded;
      Unloaded -= OnUnloaded;

      // The Unloaded handler is already removed, so a control destroyed while still loaded gets
      // its OnUnloaded call here.
      if (ViewModel != null && IsLoaded)
        ViewModel.OnUnloaded();

      if (ViewModel != null)
        ViewModel.OnClosing();
    }

    #endregion
  }
}
