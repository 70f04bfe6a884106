using System;
using Sylenix.Dental;
using bridaLia.AppLogic;

namespace fmHyperDentExpress
{
    /// <summary>
    /// Start of the Express program: creates its globals and main window and runs the application.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main()
        {
            Globals.Create();
            // The command line (read by the handler) goes over the settings the kernel has loaded.
            CommandLineHandler.EvaluateCommandLineParameters(hyperDENTApp.Instance.AppSettings);
            new fmWPFApp.UserInterface.ApplicationWPF().Run(new fmHyperDentExpressWindow());
            // The settings set while the program ran (e.g. the blank naming index, the filter states) are kept for the next start.
            hyperDENTApp.Instance.SaveAppSettings();
            Globals.GetInstance()?.Destroy();
            // A bad command line (see CommandLineHandler) ends the program with its exit code.
            return Sylenix.Utils.ExitCode.LastErrorCode;
        }
    }
}
