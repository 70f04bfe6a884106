using System;
using Sylenix.Dental;
using bridaLia.AppLogic;

namespace dorviTor
{
    /// <summary>
    /// Start of the compact program: creates its globals and main window and runs the application.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            Globals.Create();
            // The command line goes over the settings the kernel has loaded. The overlay named on it
            // selects the overlay's shortcuts for this start only: it is set in the overwrite layer,
            // which is read but not saved; the other flags are the handler's, so the
            // overlay is taken whatever else is given.
            AppGlobals settings = hyperDENTApp.Instance.AppSettings;
            CommandLineOptions options = new CommandLineOptions();
            options.Parse(args);
            if (options.Overlay != null)
            {
                settings.SetValue("overlayid", options.Overlay, true, false);
            }
            CommandLineHandler.EvaluateCommandLineParameters(settings);
            new fmWPFApp.UserInterface.ApplicationWPF().Run(new dorviTorWindow());
            // The settings set while the program ran (e.g. the blank naming index, the filter states) are kept for the next start.
            hyperDENTApp.Instance.SaveAppSettings();
            Globals.GetInstance()?.Destroy();
            // A bad command line (see CommandLineHandler) ends the program with its exit code.
            return Sylenix.Utils.ExitCode.LastErrorCode;
        }
    }
}
