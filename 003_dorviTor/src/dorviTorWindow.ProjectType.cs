using Sylenix.Dental;

namespace dorviTor
{
    public sealed partial class dorviTorWindow
    {
        /// <summary>Rebuilds the user interface and the title for the model's new project type.</summary>
        public void ProjectTypeChanged(ProjectType type)
        {
            UpdateUIBuilder();
            SetTitle();
        }
    }
}
