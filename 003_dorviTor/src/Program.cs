using System;

namespace dorviTor
{
    /// <summary>
    /// Start of the compact program: creates its globals and main window and runs the application.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Globals.Create();
            new fmWPFApp.UserInterface.ApplicationWPF().Run(new dorviTorWindow());
            Globals.GetInstance()?.Destroy();
        }
    }
}
