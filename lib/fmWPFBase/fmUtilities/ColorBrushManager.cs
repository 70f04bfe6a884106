/*
 * Turns tooth color names into WPF brushes and caches them by name. The first letter selects a
 * base tint, and the number in the name darkens it. Scheme brushes are built from these single
 * brushes as an evenly spaced horizontal gradient.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Sylenix.Dental;

namespace fmUtilities
{
    /// <summary>Brushes showing tooth colors (shade guide names such as "A2") and color schemes.</summary>
    public static class ColorBrushManager
    {
        /// <summary>
        /// Brushes are frozen before caching, so they can be shared as is.
        /// </summary>
        private static readonly Dictionary<string, Brush> mBrushes = new Dictionary<string, Brush>();

        /// <summary>A brush of the tooth color: hue from the shade letter, darkness from its number.</summary>
        public static Brush SolidColorToBrush(Sylenix.Dental.Color color) {
            // The name is used, with the ID as fallback. An empty result yields Transparent, which
            // is not cached.
            string name = color?.Name ?? color?.ID;
            if (string.IsNullOrEmpty(name))
                return Brushes.Transparent;
            if (mBrushes.TryGetValue(name, out Brush brush))
                return brush;
            System.Windows.Media.Color baseColor;
            switch (char.ToUpperInvariant(name[0])) {
                case 'A': baseColor = System.Windows.Media.Color.FromRgb(238, 222, 196); break;
                case 'B': baseColor = System.Windows.Media.Color.FromRgb(240, 228, 190); break;
                case 'C': baseColor = System.Windows.Media.Color.FromRgb(222, 214, 198); break;
                case 'D': baseColor = System.Windows.Media.Color.FromRgb(230, 214, 200); break;
                default: baseColor = System.Windows.Media.Color.FromRgb(242, 238, 228); break;
            }
            double shade = 0;
            // Digits and dots are taken from the whole name: "A3.5" gives 3.5, so shade = 0.21 and
            // each channel is multiplied by 0.79. With no digits or several dots, parsing fails
            // and shade stays 0. Values above 5 are capped, so shade is at most 0.3.
            string digits = new string(name.Where(c => char.IsDigit(c) || c == '.').ToArray());
            if (double.TryParse(digits, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double n))
                shade = System.Math.Min(5, n) * 0.06;
            // The cast truncates, so 238 × 0.88 = 209.44 becomes 209.
            byte Dark(byte v) => (byte)(v * (1 - shade));
            brush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(Dark(baseColor.R), Dark(baseColor.G), Dark(baseColor.B)));
            brush.Freeze();
            mBrushes[name] = brush;
            return brush;
        }

        /// <summary>A gradient of the scheme's tooth colors (one color: plain brush).</summary>
        public static Brush ColorSchemeToBrush(BlankColorScheme scheme) {
            // A null scheme and an empty color list both give Transparent.
            Sylenix.Dental.Color[] colors = scheme?.GetToothColors() ?? new Sylenix.Dental.Color[0];
            if (colors.Length == 0)
                return Brushes.Transparent;
            if (colors.Length == 1)
                return SolidColorToBrush(colors[0]);
            var stops = new GradientStopCollection();
            for (int i = 0; i < colors.Length; i++)
                stops.Add(new GradientStop(((SolidColorBrush)SolidColorToBrush(colors[i])).Color, i / (double)(colors.Length - 1)));
            // An angle of 0 runs the gradient horizontally, left to right.
            var brush = new LinearGradientBrush(stops, 0);
            brush.Freeze();
            return brush;
        }
    }
}
