/*
 * Maps a converter parameter that names a preparation line kind to a WPF Color taken from the
 * global settings; the bound value itself is never read. The parameter picks a settings key, the
 * entry stored under that key must be an RgbColor, and its red, green and blue bytes become an
 * opaque Color. Every failure path gives black: no parameter, a non-string or empty parameter, or
 * no settings instance.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using Sylenix.Dental;
using Sylenix.Utils;

using Color = System.Windows.Media.Color;
namespace bridaLia.Converter
{
    public class PrepColorConverter : IValueConverter
    {
        #region IValueConverter members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null parameter is caught here. A parameter that is not a string becomes null in
            // the next cast and is caught by the empty check.
            if (parameter == null)
            {
                return Colors.Black;
            }

            string type = parameter as string;

            if (string.IsNullOrEmpty(type))
            {
                return Colors.Black;
            }

            AppGlobals tGlobals = AppGlobals.Instance();

            if (tGlobals == null)
            {
                return Colors.Black;
            }

            RgbColor tColor = null;

            switch (type)
            {
                case "coping":
                    {
                        tColor = tGlobals.GetValue("mlinecolor") as RgbColor;
                        break;
                    }
                case "onlay":
                    {
                        tColor = tGlobals.GetValue("mlinecolor_onlay") as RgbColor;
                        break;
                    }
                case "abutbase":
                    {
                        tColor = tGlobals.GetValue("mlinecolor_abutbase") as RgbColor;
                        break;
                    }
                case "emergence":
                    {
                        tColor = tGlobals.GetValue("mlinecolor_emergence") as RgbColor;
                        break;
                    }
                case "toothpocket":
                    {
                        tColor = tGlobals.GetValue("mlinecolor_pocket") as RgbColor;
                        break;
                    }
                case "userdef":
                    {
                        tColor = tGlobals.GetValue("mlinecolor_userDefArea") as RgbColor;
                        break;
                    }
                // An unrecognised name gets a fixed colour built in place. It is never read from
                // settings, so that branch can't fall through to black.
                default:
                    {
                        tColor = new RgbColor(0, 0, 255);
                        break;
                    }
            }

            // A missing or non-colour settings entry gives black.
            if (tColor == null)
            {
                return Colors.Black;
            }

            // Color.FromRgb sets alpha to 255, so the returned colour is fully opaque whatever the
            // settings hold.
            return Color.FromRgb(tColor.Red, tColor.Green, tColor.Blue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // There is no inverse mapping, so the target value is passed back unchanged.
            return value;
        }

        #endregion IValueConverter members
    }
}
