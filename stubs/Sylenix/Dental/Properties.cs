// Stand-in for the CAM kernel's property sets (Sylenix.Dental): named values with an overwrite layer and transactions.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Sylenix.Dental {
    public delegate void PropertyInfoChangedHandler(object sender, string infoName);

    /// <summary>Describes one property of a set.</summary>
    public class PropertyInfo {
        public string Name { get; }
        public bool IsConstant { get; set; }
        public bool IsCoolant { get; set; }
        public bool IsJobCoolant { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsOverwriteEnabled { get; set; } = true;
        /// <summary>The settings category the property is listed under (a category string id); null for none.</summary>
        public string Category { get; set; }
        /// <summary>The choices of an enumeration property; null for others.</summary>
        public List<EnumItem> EnumItems { get; set; }
        public PropertyInfo(string name) { Name = name; }
    }

    /// <summary>A set of named values; each may be overwritten by a second layer.</summary>
    public class Properties : DomainObject {
        private Dictionary<string, object> mValues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, object> mOverwrites = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, PropertyInfo> mInfos = new Dictionary<string, PropertyInfo>();
        private Dictionary<string, object>[] mSaved;
        /// <summary>The states saved by the transactions that enclose the current one (a dialog opened from a settings dialog).</summary>
        private readonly Stack<Dictionary<string, object>[]> mOuterSaved = new Stack<Dictionary<string, object>[]>();

        public event PropertyInfoChangedHandler PropertyInfoChanged;

        public string[] GetProperties() => mValues.Keys.Union(mOverwrites.Keys).ToArray();

        public PropertyInfo GetInfo(string name) {
            if (name == null) return null;
            if (!mInfos.TryGetValue(name, out PropertyInfo info)) mInfos[name] = info = new PropertyInfo(name);
            return info;
        }

        /// <summary>The value, typed at run time so that callers may take it as a Variant or as its own type.</summary>
        public dynamic GetValue(string name) => GetValue(name, true, false);

        /// <summary>The overwritten value when overwrite is true and one is set, else the base value.</summary>
        public object GetValue(string name, bool overwrite, bool inherit) {
            if (name == null) return null;
            if (overwrite && mOverwrites.TryGetValue(name, out object o)) return o;
            return (!overwrite || !mOverwrites.ContainsKey(name)) && mValues.TryGetValue(name, out object v) ? v : null;
        }

        public bool SetValue(string name, object value) => SetValue(name, value, false, false);

        public bool SetValue(string name, object value, bool overwrite, bool inherit) {
            if (name == null || (mInfos.TryGetValue(name, out PropertyInfo info) && info.IsConstant)) return false;
            // A text set over a value of another type (a command line's -s:name:value) is converted to that type; one that doesn't convert is refused.
            object old = GetValue(name, overwrite, inherit);
            if (value is string text && old != null && !(old is string)) {
                try { value = TypeDescriptor.GetConverter(old.GetType()).ConvertFromInvariantString(text); } catch (Exception) { return false; }
            }
            (overwrite ? mOverwrites : mValues)[name] = value;
            // Names are matched in any case and reported in lower case, as the listeners compare them.
            RaiseFieldChanged(name.ToLowerInvariant());
            return true;
        }

        /// <summary>Removes the value and its overwrite.</summary>
        public void ClearValue(string name) {
            if (name != null && mValues.Remove(name) | mOverwrites.Remove(name)) RaiseFieldChanged(name.ToLowerInvariant());
        }

        /// <summary>Sets the value only when it isn't set yet.</summary>
        public void SetUndefinedValue(string name, object value) {
            if (!mValues.ContainsKey(name)) SetValue(name, value);
        }

        public void SetPropertyDisabled(string name, bool disabled) {
            GetInfo(name).IsDisabled = disabled;
            PropertyInfoChanged?.Invoke(this, name);
        }

        public void StartTransaction() {
            if (mSaved != null) mOuterSaved.Push(mSaved);
            mSaved = new[] { new Dictionary<string, object>(mValues, StringComparer.OrdinalIgnoreCase), new Dictionary<string, object>(mOverwrites, StringComparer.OrdinalIgnoreCase) };
        }
        /// <summary>The base values as they stand outside every open transaction: those confirmed so far.</summary>
        public IReadOnlyDictionary<string, object> CommittedValues => (mOuterSaved.Count > 0 ? mOuterSaved.Last() : mSaved)?[0] ?? mValues;
        /// <summary>Confirms the transaction's values; the outermost commit of the application's settings saves them.</summary>
        public void CommitTransaction() {
            mSaved = mOuterSaved.Count > 0 ? mOuterSaved.Pop() : null;
            if (mSaved == null && this is AppGlobals) Sylenix.AppBase.Application.Instance.SaveAppSettings();
        }
        public void RollbackTransaction() {
            if (mSaved == null) return;
            Dictionary<string, object>[] before = { mValues, mOverwrites };
            mValues = mSaved[0]; mOverwrites = mSaved[1]; mSaved = null;
            // Each name whose value the rollback changes is reported once.
            foreach (string name in before[0].Keys.Union(before[1].Keys, StringComparer.OrdinalIgnoreCase).Union(GetProperties(), StringComparer.OrdinalIgnoreCase).ToList())
                if (!Same(before[0], mValues, name) || !Same(before[1], mOverwrites, name)) RaiseFieldChanged(name.ToLowerInvariant());
            if (mOuterSaved.Count > 0) mSaved = mOuterSaved.Pop();
        }

        private static bool Same(Dictionary<string, object> a, Dictionary<string, object> b, string name) =>
            a.TryGetValue(name, out object x) == b.TryGetValue(name, out object y) && Equals(x, y);
    }

    /// <summary>The application's settings.</summary>
    public class AppGlobals : Properties {
        private static AppGlobals sInstance;
        /// <summary>The settings; on first use the kernel's application loads the defaults and the user's settings into them.</summary>
        public static AppGlobals Instance() {
            if (sInstance == null) {
                sInstance = new AppGlobals();
                Sylenix.AppBase.Application.LoadAppSettings(sInstance);
            }
            return sInstance;
        }
        /// <summary>The application settings: this set.</summary>
        public AppGlobals AppSettings => this;

        public string AppName() => GetValue("appname") as string ?? System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "Sylenix";
        public string AppVersion() => System.Reflection.Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? string.Empty;
        public string OverlayId() => GetValue("overlayid") as string;
    }
}
