namespace fmHyperDentExpress.Controls.Workflow
{
    /// <summary>
    ///     Interaction logic for CloseMenuBar.xaml
    /// </summary>
    public sealed partial class CloseMenuBar
    {
        /// <summary>
        /// Code-behind for the close menu bar; its content and behavior come entirely from the XAML
        /// that InitializeComponent loads.
        /// </summary>
        public CloseMenuBar()
        {
            InitializeComponent();
        }
    }
}
