using System;
using System.Windows;
using fmInterfaceBase.Commands;

namespace fmWPFApp.UserInterface
{
    /// <summary>The WPF application of a framework program (the programs' starts run it with their main window).</summary>
    public class ApplicationWPF : System.Windows.Application
    {
        /// <summary>Merges the theme (Themes/Theme.xaml: every resource the programs look up by key) into the application's resources.
        /// The application ends when its main window closes, also while a created window was never shown.</summary>
        public ApplicationWPF()
        {
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/fmWPFApp;component/Themes/Theme.xaml", UriKind.Absolute) });
        }

        /// <summary>The running application when it is a framework application, else null.</summary>
        public static ApplicationWPF Instance => Current as ApplicationWPF;

        /// <summary>The command context of the main window's current view.</summary>
        public CommandContext GetCommandContext()
        {
            return Globals.GetInstance()?.GetCommandContext();
        }
    }
}
