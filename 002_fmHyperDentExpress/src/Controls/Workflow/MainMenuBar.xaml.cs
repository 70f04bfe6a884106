using System.Windows.Controls;

namespace fmHyperDentExpress.Controls.Workflow
{
    /// <summary>
    ///     Interaction logic for MainMenuBar.xaml
    /// </summary>
    public sealed partial class MainMenuBar
    {
        /// <summary>
        /// Code-behind for the main menu bar; it adds nothing beyond loading the XAML through
        /// InitializeComponent.
        /// </summary>
        public MainMenuBar()
        {
            InitializeComponent();
        }
    }
}
