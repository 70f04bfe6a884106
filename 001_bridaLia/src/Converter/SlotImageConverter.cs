/*
 * Turns a bound FixtureSlotItemExt into a brush that paints its thumbnail. Null, any other type,
 * or an item without a thumbnail falls back to a transparent brush.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using System.Windows.Media;
using bridaLia.DataBinding;

namespace bridaLia.Converter
{
    public class SlotImageConverter : IValueConverter
    {
        #region IValueConverter members

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Brushes.Transparent;
            }

            FixtureSlotItemExt tFixtureSlotItemExt = value as FixtureSlotItemExt;

            if (tFixtureSlotItemExt == null)
            {
                return Brushes.Transparent;
            }

            ImageSource tImageSource = tFixtureSlotItemExt.Thumbnail;

            if (tImageSource != null)
            {
                // Each call wraps the thumbnail in a new ImageBrush, so no brush instance is
                // shared between slots.
                return new ImageBrush(tImageSource);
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
