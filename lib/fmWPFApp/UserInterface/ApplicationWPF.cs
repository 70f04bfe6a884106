using fmInterfaceBase.Commands;

namespace fmWPFApp.UserInterface
{
    /// <summary>The WPF application of a framework program (the programs' starts run it with their main window).</summary>
    public class ApplicationWPF : System.Windows.Application
    {
        /// <summary>The running application when it is a framework application, else null.</summary>
        public static ApplicationWPF Instance => Current as ApplicationWPF;

        /// <summary>The command context of the main window's current view.</summary>
        public CommandContext GetCommandContext()
        {
            return Globals.GetInstance()?.GetCommandContext();
        }
    }
}
