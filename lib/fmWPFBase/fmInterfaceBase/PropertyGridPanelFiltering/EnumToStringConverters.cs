using System;
using System.Globalization;
using System.Windows.Data;

namespace fmInterfaceBase.PropertyGridPanelFiltering {
    /// <summary>Converts an enum value (a view or grouping mode) to its name and back, for storing it as text.</summary>
    public abstract class EnumToStringConverter : IValueConverter {
        public static object ConvertValue(object value, Type targetType, object parameter, CultureInfo culture) {
            return value?.ToString() ?? string.Empty;
        }

        /// <summary>The enum value of targetType named by the text; the type's default value for an unknown name.</summary>
        public static object ConvertValueBack(object value, Type targetType, object parameter, CultureInfo culture) {
            if (targetType == null || !targetType.IsEnum)
                return value;
            string text = value as string;
            if (!string.IsNullOrEmpty(text) && Enum.GetNames(targetType) is string[] names && Array.IndexOf(names, text) >= 0)
                return Enum.Parse(targetType, text);
            return Activator.CreateInstance(targetType);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return ConvertValue(value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return ConvertValueBack(value, targetType, parameter, culture);
        }
    }

    /// <summary>Converts a grouping mode to its name and back.</summary>
    public class GroupingModeToStringConverter : EnumToStringConverter { }

    /// <summary>Converts a view mode to its name and back.</summary>
    public class ViewModeToStringConverter : EnumToStringConverter { }
}
