using System.Windows;

namespace fmWPFBase.Converter
{
    /// <summary>Keeps a text property of an element in the current language.</summary>
    public static class LanguageConverter
    {
        /// <summary>Sets the property to the text of the id now and again after each language change.</summary>
        public static void SetLanguageBinding(DependencyObject target, DependencyProperty property, string id, string defaultText) {
            if (target == null || property == null)
                return;
            void Update() => target.SetValue(property, Utilities.MultiLanguageUtil.TranslateStringID(id, defaultText));
            Update();
            fmWPFBase.Globals globals = fmWPFBase.Globals.GetInstance();
            if (globals == null)
                return;
            System.Action handler = () => target.Dispatcher.Invoke(Update);
            globals.LanguageChangedEvent += handler;
            if (target is System.Windows.Window window)
                window.Closed += (s, e) => globals.LanguageChangedEvent -= handler;
            else if (target is FrameworkElement element)
                element.Unloaded += (s, e) => globals.LanguageChangedEvent -= handler;
        }
    }
}
