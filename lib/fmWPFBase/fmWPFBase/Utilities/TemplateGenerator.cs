using System;
using System.Windows;
using System.Windows.Controls;

namespace fmWPFBase.Utilities
{
    /// <summary>Builds data templates from code: each templated item gets the element the factory creates.</summary>
    public static class TemplateGenerator
    {
        public static DataTemplate CreateDataTemplate(Func<object> factory) {
            // FrameworkElementFactory can only set dependency properties, so the delegate travels
            // through FactoryProperty.
            var element = new FrameworkElementFactory(typeof(GeneratedContent));
            element.SetValue(GeneratedContent.FactoryProperty, factory);
            return new DataTemplate(typeof(DependencyObject)) { VisualTree = element };
        }

        private sealed class GeneratedContent : ContentControl
        {
            internal static readonly DependencyProperty FactoryProperty = DependencyProperty.Register("Factory", typeof(Func<object>),
                typeof(GeneratedContent), new PropertyMetadata(null, (d, e) => ((GeneratedContent)d).Content = ((Func<object>)e.NewValue)?.Invoke()));
        }
    }
}
