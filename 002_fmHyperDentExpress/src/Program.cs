using System;

namespace fmHyperDentExpress
{
    /// <summary>
    /// Start of the Express program: creates its globals and main window and runs the application.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Globals.Create();
            new fmWPFApp.UserInterface.ApplicationWPF().Run(new fmHyperDentExpressWindow());
            Globals.GetInstance()?.Destroy();
        }
    }
}
