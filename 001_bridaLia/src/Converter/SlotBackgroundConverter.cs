/*
 * Converts a bound fixture slot item into a background brush. A slot that holds a blank instance
 * gets a translucent grey fill. Null, any other value type, or an empty slot gives a transparent
 * brush.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using System.Windows.Media;

namespace bridaLia.Converter
{
    public class SlotBackgroundConverter : IValueConverter
    {
        #region IValueConverter members

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Brushes.Transparent;
            }

            
            fmHyperDent.AppLogic.FixtureSlotItem tFixtureSlotItem = value as fmHyperDent.AppLogic.FixtureSlotItem;

            if (tFixtureSlotItem == null)
            {
                return Brushes.Transparent;
            }

            if (tFixtureSlotItem.BlankInst != null)
            {
                // A new brush is built on each call. Alpha 64 of 255 keeps the grey light enough
                // for the slot content to show through.
                return new SolidColorBrush(Color.FromArgb(64, 128, 128, 128));
            }

            return Brushes.Transparent;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // There is no inverse mapping, so the target value is passed back unchanged.
            return value;
        }

        #endregion IValueConverter members
    }
}
