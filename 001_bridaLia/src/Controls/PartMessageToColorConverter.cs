/*
 * Converts a MessageSeverity into the brush used to draw a part message. Error and Warning map to
 * the named theme brushes. Other severities, and a null value, fall back to the "foregrtextcolor"
 * setting, or to null when no application settings are available.
 */
using System;
using System.Windows.Media;
using System.Windows.Data;
using Sylenix.Dental;
using fmWPFBase.Utilities;
using Sylenix.AppBase;
using Sylenix.Utils;

using Color = System.Windows.Media.Color;
namespace  bridaLia.Controls
{
	public class PartMessageToColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value != null)
			{
				// The value is unboxed straight to MessageSeverity. None, and any severity not
				// listed here, fall through to the foreground-colour fallback.
				switch ((MessageSeverity)value)
				{
					case MessageSeverity.None:
						break;
					case MessageSeverity.Error:
						return Globals.GetInstance().GetResource("ErrorBrush") as Brush;
					case MessageSeverity.Warning:
						return Globals.GetInstance().GetResource("WarningBrush") as Brush;
				}
			}

			var appSettings = Sylenix.AppBase.Application.Instance?.AppSettings;
			if (appSettings != null)
			{
				object obj = appSettings.GetValue("foregrtextcolor");
				if (obj != null)
				{
					RgbColor color = obj as RgbColor;
					return new SolidColorBrush(Color.FromRgb(color.Red, color.Green, color.Blue));
				}
			}

			return null;
		}

		/// <summary>
		/// One-way only: converting back always throws.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
