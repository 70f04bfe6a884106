using System.Windows;

namespace fmWPFBase.Controls.CustomControls
{
    /// <summary>The name (id) of a list view column, e.g. "col_name", used for sorting and column state.</summary>
    public static class ListViewUtil
    {
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.RegisterAttached("Name", typeof(string), typeof(ListViewUtil), new PropertyMetadata(null));

        public static string GetName(DependencyObject column) => (string)column.GetValue(NameProperty);

        public static void SetName(DependencyObject column, string value) => column.SetValue(NameProperty, value);
    }
}
