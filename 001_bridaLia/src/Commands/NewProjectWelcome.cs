namespace bridaLia.Commands
{
    /// <summary>
    /// New project started from the welcome of the workflow (after a calculation); the same as NewProject.
    /// </summary>
    public class NewProjectWelcome : NewProject
    {
    }
}
