using Sylenix.Dental;
using bridaLia.Controls;

namespace bridaLia.Commands
{
    /// <summary>
    /// New project for the machine and fixture chosen in the new project window (offered by the check-up and, after a
    /// calculation, by the workflow). Cancelling the window leaves the new project with an empty environment.
    /// </summary>
    public class NewProjectWelcome : NewProject
    {
        protected override void Step_PostModel()
        {
            NewProjectWindow window = new NewProjectWindow();
            DataBinding.NewProjectItem item = window.ShowDialog(Globals.GetInstance().GetMainAppWindow()) == true ? window.SelectedItem : null;
            DomainModel model = (Globals.GetInstance().GetMainAppWindow() as bridaLiaWindow)?.Model;
            if (item != null && model != null)
            {
                model.SetMachinetool(item.Machinetool);
                model.SetFixture(item.FixtureType != null ? new Fixture(item.FixtureType) : null);
            }
        }
    }
}
