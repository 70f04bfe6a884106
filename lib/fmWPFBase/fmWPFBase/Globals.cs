using System;
using System.Windows;
using System.Windows.Media;

namespace fmWPFBase
{
    /// <summary>
    /// Globals of a WPF application: the one instance, the main window, resources, the translated
    /// application name and the language change notification. The application derives from it.
    /// </summary>
    public class Globals : fmInterfaceBase.Globals
    {
        private static Globals mInstance;

        /// <summary>Makes the new object the instance that GetInstance() returns.</summary>
        protected Globals() {
            mInstance = this;
        }

        public static Globals GetInstance() {
            return mInstance;
        }

        /// <summary>Raised after the user interface language changed.</summary>
        public event Action LanguageChangedEvent;

        /// <summary>Tells the listeners that the language changed.</summary>
        public void RaiseLanguageChanged() {
            LanguageChangedEvent?.Invoke();
        }

        /// <summary>The main window of the application.</summary>
        public virtual System.Windows.Window GetMainAppWindow() {
            return Application.Current?.MainWindow;
        }

        /// <summary>The active window of the application, else its main window.</summary>
        public System.Windows.Window GetActiveWindow() {
            return Utilities.WindowUtil.ActiveWindow;
        }

        /// <summary>A resource of the application (style, brush, template), null when missing.</summary>
        public object GetResource(string key) {
            return Application.Current?.TryFindResource(key);
        }

        /// <summary>The name of the application in the current language.</summary>
        public virtual string TranslatedAppName => Utilities.MultiLanguageUtil.TranslateStringID("AppName", System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? string.Empty);

        /// <summary>The icon of the application's windows.</summary>
        public virtual ImageSource AppIcon => Image.ImageHandler.GetImage("appIcon");
    }
}
