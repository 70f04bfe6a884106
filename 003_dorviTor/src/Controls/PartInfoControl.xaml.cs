/*
 * Code-behind for TiltPartInfoControl, which owns a TiltPartInfoViewModel as its DataContext and
 * forwards lifecycle calls to it. If Destroy runs before the first Loaded event, the handler is
 * already removed, so the view model gets OnClosing but never OnLoaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Xceed.Wpf.Toolkit;
using Sylenix.Dental;
using fmWPFBase.Interfaces;

namespace dorviTor.Controls
{
  /// <summary>
  /// Interaction logic for TiltPartInfoControl.xaml
  /// </summary>
  public sealed partial class TiltPartInfoControl : UserControl, IDestroyable
  {
    public TiltPartInfoControl()
    {
      InitializeComponent();
      DataContext = new TiltPartInfoViewModel();
      Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      Loaded -= OnLoaded;
      ViewModel?.OnLoaded();
    }

    public void Destroy()
    {
      Loaded -= OnLoaded;
      ViewModel?.OnClosing();
    }

    /// <summary>
    /// This gives null if DataContext has been replaced by another type, and the ?. calls then do
    /// nothing.
    /// </summary>
    public TiltPartInfoViewModel ViewModel => DataContext as TiltPartInfoViewModel;

    public void Attach()
    {
      ViewModel?.Attach();
    }

    public void Detach()
    {
      ViewModel?.Detach();
    }
  }
}
