/*
 * Keeps string values by key in an XML file under the local application data folder, in a
 * subfolder named after the entry assembly. Values loads the file into a dictionary on first use.
 * Each Set changes the dictionary and rewrites the whole file. Typed getters and setters for bools
 * and numbers, window placement and list view state all go through GetAsString and SetFromString,
 * and they write numbers in the invariant culture so the file reads back the same under any
 * locale.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using fmWPFBase.Controls.CustomControls;

namespace fmWPFBase.Settings
{
    /// <summary>
    /// What the user last did in the interface (window placements, list view columns and sorting,
    /// view modes, panel sizes), kept by key in UserActionRecordings.xml in the user's local
    /// application data folder.
    /// </summary>
    public static class UserActionRecordings
    {
        /// <summary>
        /// Null until the first read; afterwards this is the copy that every get and set uses.
        /// </summary>
        private static Dictionary<string, string> mValues;

        /// <summary>The file the recordings are kept in.</summary>
        public static string FileName {
            get {
                string app = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "fmWPFBase";
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), app, "UserActionRecordings.xml");
            }
        }

        private static Dictionary<string, string> Values {
            get {
                if (mValues != null)
                    return mValues;
                mValues = new Dictionary<string, string>();
                try {
                    // A missing, unreadable or malformed file leaves an empty dictionary, so every
                    // getter returns its default. The file is not read again because mValues is
                    // already set. When a key appears twice, the later element wins.
                    if (File.Exists(FileName))
                        foreach (XElement e in XDocument.Load(FileName).Root.Elements("value"))
                            mValues[(string)e.Attribute("key")] = e.Value;
                } catch (Exception ex) when (ex is IOException || ex is System.Xml.XmlException || ex is UnauthorizedAccessException) {
                }
                return mValues;
            }
        }

        private static void Set(string key, string value) {
            // The dictionary changes before the file is written, so the value lasts for this run
            // even when saving fails.
            Values[key] = value;
            try {
                Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                var root = new XElement("UserActionRecordings");
                foreach (var kv in Values)
                    root.Add(new XElement("value", new XAttribute("key", kv.Key), kv.Value));
                // Writes every value again, so the file always mirrors the whole dictionary.
                new XDocument(root).Save(FileName);
            } catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) {
            }
        }

        /// <summary>The recorded text; the default when none (recorded as well when storeDefault).</summary>
        public static string GetAsString(string key, string defaultValue, bool storeDefault) {
            if (key != null && Values.TryGetValue(key, out string value))
                return value;
            // A missing value is recorded only when storeDefault is set and neither the key nor
            // the default is null.
            if (storeDefault && key != null && defaultValue != null)
                Set(key, defaultValue);
            return defaultValue;
        }

        public static void SetFromString(string key, string value) {
            if (key != null)
                Set(key, value ?? string.Empty);
        }

        public static bool GetAsBool(string key, bool defaultValue) {
            // A missing key gives null, which fails to parse, so the default is returned.
            // bool.ToString writes True or False, and TryParse reads these back.
            return bool.TryParse(GetAsString(key, null, false), out bool b) ? b : defaultValue;
        }

        public static void SetFromBool(string key, bool value) {
            SetFromString(key, value.ToString());
        }

        public static double GetAsFloating(string key, double defaultValue) {
            // Parses with the invariant culture that SetFromFloating writes with, so "1.5" stays
            // 1.5 under any locale.
            return double.TryParse(GetAsString(key, null, false), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : defaultValue;
        }

        /// <summary>Records the number rounded to the given count of decimal digits.</summary>
        public static void SetFromFloating(string key, double value, int digits) {
            // Digits are limited to 0 through 15, the range Math.Round accepts. For example,
            // 3.14159 with 2 digits is stored as "3.14", and with -1 digits as "3".
            SetFromString(key, Math.Round(value, Math.Max(0, Math.Min(15, digits))).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>Puts the window where it was last (when that place is on the screen).</summary>
        public static void InitWindowPlacement(string key, System.Windows.Window window) {
            // The value has the form left;top;width;height;state, as ReleaseWindowPlacement writes
            // it. Fewer than five parts, or a number that does not parse, leaves the window
            // unchanged.
            string[] p = GetAsString(key + "_placement", string.Empty, false)?.Split(';');
            if (window == null || p == null || p.Length < 5)
                return;
            var v = new double[4];
            for (int i = 0; i < 4; i++)
                if (!double.TryParse(p[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                    return;
            // Widths and heights below 1 are raised to 1.
            var rect = new Rect(v[0], v[1], Math.Max(1, v[2]), Math.Max(1, v[3]));
            var screen = new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop, SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            // A place entirely outside the virtual screen is ignored, so the window opens where it
            // otherwise would.
            if (!screen.IntersectsWith(rect))
                return;
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = rect.Left;
            window.Top = rect.Top;
            // Only resizable windows get back their size and maximized state; other windows take
            // just the position.
            if (window.ResizeMode == ResizeMode.CanResize || window.ResizeMode == ResizeMode.CanResizeWithGrip) {
                window.Width = rect.Width;
                window.Height = rect.Height;
                if (p[4] == WindowState.Maximized.ToString())
                    window.WindowState = WindowState.Maximized;
            }
        }

        /// <summary>Records where the window is.</summary>
        public static void ReleaseWindowPlacement(string key, System.Windows.Window window) {
            if (window == null)
                return;
            // When the window is not in the normal state, RestoreBounds gives its normal-state
            // bounds, so a window restored as maximized still has a proper normal size.
            Rect r = window.WindowState == WindowState.Normal ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight) : window.RestoreBounds;
            // Empty bounds or a NaN position are not recorded, which keeps the last good
            // placement.
            if (r.IsEmpty || double.IsNaN(r.Left))
                return;
            // For example, a maximized window records "100;50;800;600;Maximized" with its normal
            // bounds.
            SetFromString(key + "_placement", string.Join(";", r.Left.ToString(CultureInfo.InvariantCulture), r.Top.ToString(CultureInfo.InvariantCulture),
                r.Width.ToString(CultureInfo.InvariantCulture), r.Height.ToString(CultureInfo.InvariantCulture), window.WindowState));
        }

        /// <summary>Restores the recorded columns and sorting of a list view (the defaults when none).</summary>
        public static void InitListViewState(string key, CustomListView listView, GridView gridView, string defaultSortColumn, ListSortDirection defaultDirection) {
            listView?.SetStateFromString(GetAsString(key, string.Empty, false), gridView, defaultSortColumn, defaultDirection);
        }

        /// <summary>The recorded sorting of a list view; the given values stay when none is recorded.</summary>
        public static void GetListViewSorting(string key, ref string sortColumn, ref ListSortDirection direction) {
            CustomListView.ParseSorting(GetAsString(key, string.Empty, false), ref sortColumn, ref direction);
        }

        /// <summary>Records the columns of a list view and the given sorting.</summary>
        public static void ReleaseListViewState(string key, CustomListView listView, GridView gridView, SortNameItem sortItem, ListSortDirection direction) {
            if (listView == null)
                return;
            // The list view's own sort column is used when sortItem is null; the direction always
            // comes from the caller.
            listView.GetSorting(out string column, out ListSortDirection _);
            listView.SetSorting(sortItem?.ID ?? column, direction);
            // Saves the columns together with the sorting set just above.
            SetFromString(key, listView.GetStateAsString(gridView));
        }
    }
}
