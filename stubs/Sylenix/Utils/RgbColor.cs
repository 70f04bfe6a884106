// Stand-in for the CAM kernel's RGB color (Sylenix.Utils): holds its three channels; its text is "red,green,blue".
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Sylenix.Utils {
    [TypeConverter(typeof(RgbColorConverter))]
    public class RgbColor {
        public RgbColor(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }

        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }

        public override string ToString() => $"{Red},{Green},{Blue}";
    }

    /// <summary>Reads a color from its text "red,green,blue", as the settings file and ToString write it.</summary>
    public class RgbColorConverter : TypeConverter {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
            if (!(value is string text)) return base.ConvertFrom(context, culture, value);
            byte[] rgb = text.Split(',').Select(p => byte.Parse(p.Trim(), CultureInfo.InvariantCulture)).ToArray();
            if (rgb.Length != 3) throw new FormatException("A color is written as red,green,blue.");
            return new RgbColor(rgb[0], rgb[1], rgb[2]);
        }
    }
}
