/*
 * IValueConverters that size a slot list. Two of them multiply a slot count by a fixed tile size
 * and, when the parameter is "True", cap the result at the size of the main window's top control
 * container minus a margin. The other two return that container's width or height. Each lookup
 * goes Globals, then the main window, then fmAppWindow, then the top container, and returns NaN at
 * the first missing step.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;
using bridaLia.Controls.SlotSelection;
using fmWPFApp;

namespace bridaLia.Controls.SlotSelection
{
    public class SlotCountToWidthConverter : IValueConverter
    {
        /// <summary>
        /// Pixel sizes of one tile and of the extra space added to the list and around the control.
        /// </summary>
        private const double tileWidth = 412;
        private const double addListWidth = 21;
        private const double addControlWidth = 64;

        #region Data Conversion
        // Converts from Slot count (source type) to List width
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must be a boxed int. Three slots give 3 × 412 + 21 = 1257; zero slots give 21,
            // which the floor raises to 415.
            double width = Math.Max((int)value * tileWidth + addListWidth, 415);

            // parameter must be the string "True" or "False" (case-insensitive). Other text throws
            // FormatException, and a non-string throws InvalidCastException. With "True" and a
            // container 1000 wide, 1257 is capped to 1000 − 64 = 936. A NaN cap makes Math.Min
            // return NaN.
            if ((parameter != null) ? Boolean.Parse((string)parameter) : false)
                return Math.Min(width, this.MaxWidth);
            else
                return width;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must be a boxed double. The division truncates, so 1257 / 412 ≈ 3.05 gives 3.
            return (int)((double)value / tileWidth);
        }
        #endregion

        private double MaxWidth
        {
            get
            {
                if (Globals.GetInstance() == null) return double.NaN;
                Window appWindow = Globals.GetInstance().GetMainAppWindow();
                if (appWindow == null) return double.NaN;
                fmAppWindow mainWindow = appWindow as fmAppWindow;
                if (mainWindow == null) return double.NaN;
                UIElement topPanel = mainWindow.GetTopControlContainer();
                if (topPanel == null) return double.NaN;
                FrameworkElement container = topPanel as FrameworkElement;
                if (container == null) return double.NaN;
                // ActualWidth is 0 before layout, which gives a cap of −64.
                return container.ActualWidth - addControlWidth;
            }
        }
    }


    public class SlotCountToHeightConverter : IValueConverter
    {
        private const double tileHeight = 260;
        private const double addControlHeight = 100 + 27;

        #region Data Conversion
        // Converts from Slot count (source type) to List height
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Height has no floor: two slots give 520, and zero slots give 0.
            double height = (int)value * tileHeight;

            // With "True" and a container 900 high, 520 stays below 900 − 127 = 773, so 520 is
            // returned.
            if ((parameter != null) ? Boolean.Parse((string)parameter) : false)
                return Math.Min(height, this.MaxHeight);
            else
                return height;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (int)((double)value / tileHeight);
        }
        #endregion

        private double MaxHeight
        {
            get
            {
                if (Globals.GetInstance() == null) return double.NaN;
                Window appWindow = Globals.GetInstance().GetMainAppWindow();
                if (appWindow == null) return double.NaN;
                fmAppWindow mainWindow = appWindow as fmAppWindow;
                if (mainWindow == null) return double.NaN;
                UIElement topPanel = mainWindow.GetTopControlContainer();
                if (topPanel == null) return double.NaN;
                FrameworkElement container = topPanel as FrameworkElement;
                if (container == null) return double.NaN;
                return container.ActualHeight - addControlHeight;
            }
        }
    }


    public class SlotMaxWidthConverter : IValueConverter
    {
        #region Data Conversion
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value is ignored; only the container's current width is returned, or NaN
            // if the lookup fails.
            if (Globals.GetInstance() == null) return double.NaN;
            Window appWindow = Globals.GetInstance().GetMainAppWindow();
            if (appWindow == null) return double.NaN;
            fmAppWindow mainWindow = appWindow as fmAppWindow;
            if (mainWindow == null) return double.NaN;
            UIElement topPanel = mainWindow.GetTopControlContainer();
            if (topPanel == null) return double.NaN;
            FrameworkElement container = topPanel as FrameworkElement;
            if (container == null) return double.NaN;
            return container.ActualWidth;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter, because converting back always throws.
            throw new NotImplementedException("SlotMaxWidthConverter");
        }
        #endregion
    }

    public class SlotMaxHeightConverter : IValueConverter
    {
        #region Data Conversion
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value is ignored; only the container's current height is returned, or NaN
            // if the lookup fails.
            if (Globals.GetInstance() == null) return double.NaN;
            Window appWindow = Globals.GetInstance().GetMainAppWindow();
            if (appWindow == null) return double.NaN;
            fmAppWindow mainWindow = appWindow as fmAppWindow;
            if (mainWindow == null) return double.NaN;
            UIElement topPanel = mainWindow.GetTopControlContainer();
            if (topPanel == null) return double.NaN;
            FrameworkElement container = topPanel as FrameworkElement;
            if (container == null) return double.NaN;
            return container.ActualHeight;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("SlotMaxWidthConverter");
        }
        #endregion
    }
}
