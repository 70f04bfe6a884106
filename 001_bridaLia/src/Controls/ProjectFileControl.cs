using System.Windows.Controls;

namespace bridaLia.Controls
{
    /// <summary>Shows the header and the chosen file of a ProjectFileViewModel.</summary>
    public partial class ProjectFileControl : UserControl
    {
        public ProjectFileControl()
        {
            InitializeComponent();
            DataContext = new ProjectFileViewModel();
        }
    }
}
