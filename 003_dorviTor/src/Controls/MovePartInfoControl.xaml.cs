/*
 * Code-behind for a user control that creates its own MovePartInfoViewModel as DataContext and
 * forwards lifecycle calls to it. The first Loaded event calls the view model's OnLoaded, Destroy
 * calls OnClosing, and Attach and Detach are passed straight through.
 */
using System.Windows;
using System.Windows.Controls;
using fmWPFBase.Interfaces;

namespace dorviTor.Controls
{
  /// <summary>
  /// Interaction logic for MovePartInfoControl.xaml
  /// </summary>
  public sealed partial class MovePartInfoControl : UserControl, IDestroyable
  {
    public MovePartInfoControl()
    {
      InitializeComponent();
      DataContext = new MovePartInfoViewModel();
      Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
      // Removing the handler first means the view model's OnLoaded runs at most once per control,
      // even if the control is loaded again.
      Loaded -= OnLoaded;
      ViewModel?.OnLoaded();
    }

    public void Destroy()
    {
      Loaded -= OnLoaded;
      ViewModel?.OnClosing();
    }

    public MovePartInfoViewModel ViewModel => DataContext as MovePartInfoViewModel;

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
