using Sylenix.Dental;

namespace fmWPFApp.Controls
{
    /// <summary>Gives the text of a property value when the application formats it itself (null: the default text).</summary>
    public delegate string ExtValueToStringHandler(object value, PropertyInfo propInfo);

    /// <summary>A property value as a property grid shows it; the application may format the value's text.</summary>
    public class OverwritePropertyViewModel
    {
        /// <summary>Asked first for the text of a value.</summary>
        public static event ExtValueToStringHandler ExtValueToString;

        public OverwritePropertyViewModel(PropertyInfo propInfo, object value)
        {
            PropInfo = propInfo;
            Value = value;
        }

        public PropertyInfo PropInfo { get; }
        public object Value { get; }

        /// <summary>The value's text: from ExtValueToString when a handler gives one, else the value's own text.</summary>
        public string ValueText
        {
            get
            {
                if (ExtValueToString != null && PropInfo != null)
                {
                    foreach (ExtValueToStringHandler handler in ExtValueToString.GetInvocationList())
                    {
                        string text = handler(Value, PropInfo);
                        if (text != null)
                        {
                            return text;
                        }
                    }
                }
                return Value?.ToString() ?? string.Empty;
            }
        }
    }
}
