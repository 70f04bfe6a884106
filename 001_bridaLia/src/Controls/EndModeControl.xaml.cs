using System.Windows;
using System.Windows.Controls;

namespace bridaLia.Controls
{
  /// <summary>
  /// Interaction logic for EndModeControl.xaml
  /// </summary>
  public partial class EndModeControl : UserControl
  {
    /// <summary>
    /// Only loads the empty markup. There is no view model or handler.
    /// </summary>
    public EndModeControl()
    {
      InitializeComponent();
    }
  }
}
