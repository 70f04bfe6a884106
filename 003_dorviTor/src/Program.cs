using System;

namespace dorviTor
{
    /// <summary>
    /// Start of the compact program: creates its globals and main window and runs the application.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // The overlay named on the command line selects the overlay's shortcuts and images.
            CommandLineOptions options = new CommandLineOptions();
            if (options.Parse(args) && options.Overlay != null)
            {
                Sylenix.Dental.AppGlobals.Instance().SetValue("overlayid", options.Overlay);
            }
            Globals.Create();
            new fmWPFApp.UserInterface.ApplicationWPF().Run(new dorviTorWindow());
            Globals.GetInstance()?.Destroy();
        }
    }
}
