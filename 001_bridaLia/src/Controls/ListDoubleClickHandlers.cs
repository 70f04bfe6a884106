using System.Windows.Input;

namespace bridaLia.Controls
{
    public partial class NewProjectControl
    {
        /// <summary>A double-clicked entry is chosen at once.</summary>
        private void newProjectLV_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel?.SelectedItem != null)
                NewProjectDoubleClickEvent?.Invoke(ViewModel.SelectedItem);
        }
    }

    public partial class ProjectManagerControl
    {
        /// <summary>A double-clicked project is chosen at once.</summary>
        private void projectsLV_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel?.SelectedItem != null)
                ProjectItemDoubleClickEvent?.Invoke(ViewModel.SelectedItem);
        }
    }

    public partial class RelocateControl
    {
        /// <summary>A double-clicked slot is chosen at once.</summary>
        private void slotItemsControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel?.SelectedItem != null)
                ProjectItemDoubleClickEvent?.Invoke(ViewModel.SelectedItem);
        }
    }
}
