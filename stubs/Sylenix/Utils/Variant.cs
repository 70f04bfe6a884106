// Stand-in for the CAM kernel's variant setting value (Sylenix.Utils): holds one value of a simple type.
using System;
using System.Globalization;

namespace Sylenix.Utils {
    /// <summary>A setting value of any simple type.</summary>
    public class Variant {
        public Variant(object value) { Value = value; }

        public object Value { get; }

        public static implicit operator Variant(bool v) => new Variant(v);
        public static implicit operator Variant(int v) => new Variant(v);
        public static implicit operator Variant(double v) => new Variant(v);
        public static implicit operator Variant(string v) => v == null ? null : new Variant(v);
        public static explicit operator bool(Variant v) => Convert.ToBoolean(v.Value, CultureInfo.InvariantCulture);
        public static explicit operator int(Variant v) => Convert.ToInt32(v.Value, CultureInfo.InvariantCulture);

        public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture);
    }
}
