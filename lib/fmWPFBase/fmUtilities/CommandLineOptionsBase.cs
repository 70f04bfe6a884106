using System;
using System.Reflection;

namespace fmUtilities
{
    /// <summary>Marks a command-line option whose value is taken in lower case.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class MakeValueLowerCaseAttribute : Attribute
    {
    }

    /// <summary>
    /// Command-line options: a derivation declares them as public properties (string, bool, int,
    /// double) that Parse fills from "-name value", "--name=value" or "/name:value" arguments.
    /// </summary>
    public abstract class CommandLineOptionsBase
    {
        /// <summary>Fills the options from the arguments; false when an argument names no option or has a bad value.</summary>
        public bool Parse(string[] args) {
            bool ok = true;
            for (int i = 0; args != null && i < args.Length; i++) {
                string arg = args[i];
                if (arg.Length < 2 || (arg[0] != '-' && arg[0] != '/'))
                    continue;
                string name = arg.TrimStart('-', '/');
                string value = null;
                int sep = name.IndexOfAny(new[] { '=', ':' });
                if (sep > 0) {
                    value = name.Substring(sep + 1);
                    name = name.Substring(0, sep);
                }
                PropertyInfo prop = GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (prop == null || !prop.CanWrite) {
                    ok = false;
                    continue;
                }
                if (value == null && prop.PropertyType != typeof(bool) && i + 1 < args.Length)
                    value = args[++i];
                if (prop.IsDefined(typeof(MakeValueLowerCaseAttribute)))
                    value = value?.ToLowerInvariant();
                try {
                    prop.SetValue(this, prop.PropertyType == typeof(bool) && value == null ? true
                        : Convert.ChangeType(value, prop.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
                } catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException) {
                    ok = false;
                }
            }
            return ok;
        }
    }
}
