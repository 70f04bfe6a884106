/*
 * Binding converter that ignores its input and always yields a bool. It returns false while the
 * application setting enableTouchManipulation holds true, and otherwise returns the PreferredValue
 * property, which the constructor sets to true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Media3D;
using Sylenix.Dental;

namespace bridaLia.Converter
{
    public class OpenDDAutoPrefConverter : IValueConverter
    {
        #region properties

        /// <summary>
        /// the value returned when touch manipulation is not enabled
        /// </summary>
        public bool PreferredValue { get; set; }

        #endregion properties

        #region constructor

        /// <summary>
        /// constructor
        /// </summary>
        public OpenDDAutoPrefConverter() 
        {
            PreferredValue = true;
        }

        #endregion constructor

        #region IValueConverter members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The null-conditional chain and the is-pattern send every other case to
            // PreferredValue: no application instance, no settings, a value that is not a bool, or
            // a false setting.
            if (Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("enableTouchManipulation") is bool tHasManipulation && tHasManipulation)
            {
                return false;
            }

            return this.PreferredValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // There is no inverse mapping, so the target value is passed back unchanged.
            return value;
        }

        #endregion IValueConverter members
    }
}
