/*
 * Shows an open-file dialog filtered to project files and loads the chosen file into the current
 * model. The controller's selection is cleared before the load. Without a model, or when the user
 * cancels, nothing is loaded.
 */
using System.Windows.Forms;
using fmInterfaceBase.Commands;

namespace fmHyperDent.Commands {
    /// <summary>Opens a project file chosen by the user into the current model.</summary>
    public class ProjectOpenWorkflow : Command {
        public ProjectOpenWorkflow() {
            mDirectExec = true;
        }

        public override bool Execute(CommandContext cc) {
            bool opened = false;
            if (cc?.Model != null) {
                using (OpenFileDialog dlg = new OpenFileDialog { Filter = SaveProject.ProjectFileFilter }) {
                    if (dlg.ShowDialog() == DialogResult.OK) {
                        cc.Controller?.SelectObject(null);
                        cc.Model.LoadProject(dlg.FileName);
                        opened = true;
                    }
                }
            }
            // Reached on every path, so the command always ends. The returned value is true only
            // when a project was loaded.
            FireCommandEnded();
            return opened;
        }
    }
}
