// Stand-in for the list view layout helper (Itenso.Windows.Controls.ListViewLayout): keeps a grid column at least its minimum width.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Itenso.Windows.Controls.ListViewLayout {
    public static class RangeColumn {
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.RegisterAttached("MinWidth", typeof(double),
            typeof(RangeColumn), new PropertyMetadata(double.NaN, OnMinWidthChanged));

        public static void SetMinWidth(DependencyObject column, double minWidth) {
            column.SetValue(MinWidthProperty, minWidth);
        }

        private static void OnMinWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (!(d is GridViewColumn column))
                return;
            var widthDescriptor = DependencyPropertyDescriptor.FromProperty(GridViewColumn.WidthProperty, typeof(GridViewColumn));
            widthDescriptor.RemoveValueChanged(column, OnWidthChanged);
            widthDescriptor.AddValueChanged(column, OnWidthChanged);
            OnWidthChanged(column, null);
        }

        private static void OnWidthChanged(object sender, System.EventArgs e) {
            var column = (GridViewColumn)sender;
            double min = (double)column.GetValue(MinWidthProperty);
            if (!double.IsNaN(column.Width) && column.Width < min)
                column.Width = min;
        }
    }
}
