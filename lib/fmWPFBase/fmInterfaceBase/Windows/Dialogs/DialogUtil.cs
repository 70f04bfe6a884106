/*
 * Restores and saves Windows Forms dialog bounds under a caller-chosen key, and shows dialogs over
 * a Forms or WPF owner. The bounds are read once, lazily, from a text file of lines
 * "key=left,top,width,height". That file sits in the application-data folder, under the entry
 * assembly's name. Each Store updates the in-memory dictionary and then rewrites the whole file.
 * InitDialogPosition and InitDialogPositionAndSize take stored values over the given ones. Place
 * then centers the dialog or clamps it into a screen's working area.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace fmInterfaceBase.Windows.Dialogs {
    /// <summary>Shows Windows Forms dialogs and keeps their position and size between runs (in the user's settings folder).</summary>
    public static class DialogUtil {
        /// <summary>
        /// Null until Bounds first reads the file, then kept for the life of the process.
        /// </summary>
        private static Dictionary<string, int[]> sBounds;

        private static string StoreFile {
            get {
                // GetEntryAssembly can return null; the folder is then named by the fixed
                // fallback.
                string app = Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly()?.Location ?? "fmInterfaceBase");
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), app, "dialogs.txt");
            }
        }

        /// <summary>The stored bounds (left, top, width, height) by dialog key, read once from the store file.</summary>
        private static Dictionary<string, int[]> Bounds {
            get {
                if (sBounds != null)
                    return sBounds;
                // Assigned before reading, so a failed or missing file still leaves an empty cache
                // and is not read again.
                sBounds = new Dictionary<string, int[]>();
                try {
                    if (File.Exists(StoreFile)) {
                        foreach (string line in File.ReadAllLines(StoreFile)) {
                            // Lines that do not split into one key and four integers are skipped;
                            // e.g. "Opts=10,20,300" is dropped.
                            string[] parts = line.Split('=');
                            string[] v = parts.Length == 2 ? parts[1].Split(',') : new string[0];
                            if (v.Length == 4 && int.TryParse(v[0], out int l) && int.TryParse(v[1], out int t) && int.TryParse(v[2], out int w) && int.TryParse(v[3], out int h))
                                sBounds[parts[0]] = new[] { l, t, w, h };
                        }
                    }
                } catch (IOException) {
                }
                return sBounds;
            }
        }

        private static void Store(string key, Form dlg) {
            // Only a dialog in Normal window state is recorded, so maximized or minimized bounds
            // never replace the last normal ones.
            if (string.IsNullOrEmpty(key) || dlg == null || dlg.WindowState != FormWindowState.Normal)
                return;
            // The cache is updated before the write, so the value lasts for this process even when
            // writing the file fails.
            Bounds[key] = new[] { dlg.Left, dlg.Top, dlg.Width, dlg.Height };
            try {
                Directory.CreateDirectory(Path.GetDirectoryName(StoreFile));
                var lines = new List<string>();
                foreach (var kv in Bounds)
                    lines.Add(kv.Key + "=" + string.Join(",", kv.Value));
                // Writes every cached entry, not only this key.
                File.WriteAllLines(StoreFile, lines);
            } catch (IOException) {
            } catch (UnauthorizedAccessException) {
            }
        }

        /// <summary>Places the dialog where it was last, else at top/left (-1: centered on the screen).</summary>
        public static void InitDialogPosition(string key, Form dlg, int top, int left) {
            if (dlg == null)
                return;
            // A null key is looked up as the empty key, because TryGetValue throws on null.
            if (Bounds.TryGetValue(key ?? string.Empty, out int[] b)) {
                left = b[0];
                top = b[1];
            }
            Place(dlg, top, left);
        }

        /// <summary>Places and sizes the dialog as it was last, else as given (-1 position: centered on the screen).</summary>
        public static void InitDialogPositionAndSize(string key, Form dlg, int top, int left, int width, int height) {
            if (dlg == null)
                return;
            if (Bounds.TryGetValue(key ?? string.Empty, out int[] b)) {
                left = b[0];
                top = b[1];
                width = b[2];
                height = b[3];
            }
            // A width or height of zero or less keeps the dialog's current size.
            if (width > 0 && height > 0)
                dlg.Size = new System.Drawing.Size(width, height);
            Place(dlg, top, left);
        }

        private static void Place(Form dlg, int top, int left) {
            // The point is clamped to non-negative coordinates, so a -1 position still picks a
            // screen.
            System.Drawing.Rectangle area = Screen.FromPoint(new System.Drawing.Point(Math.Max(left, 0), Math.Max(top, 0))).WorkingArea;
            // Centers when either coordinate is negative, or when the dialog's rectangle at that
            // position misses the chosen screen's working area.
            if (top < 0 || left < 0 || !area.IntersectsWith(new System.Drawing.Rectangle(left, top, dlg.Width, dlg.Height))) {
                dlg.StartPosition = FormStartPosition.CenterScreen;
                return;
            }
            dlg.StartPosition = FormStartPosition.Manual;
            // Moves the dialog left and up until its right and bottom edges fit. E.g. area right
            // 1920, width 600 and left 1500 give left 1320. A dialog wider than the area goes no
            // further right than the area's left edge.
            dlg.Location = new System.Drawing.Point(Math.Min(left, area.Right - Math.Min(dlg.Width, area.Width)), Math.Min(top, area.Bottom - Math.Min(dlg.Height, area.Height)));
        }

        /// <summary>
        /// Both save methods store the full bounds; InitDialogPosition just ignores the stored
        /// size.
        /// </summary>
        public static void SaveDialogPosition(string key, Form dlg) { Store(key, dlg); }
        public static void SaveDialogPositionAndSize(string key, Form dlg) { Store(key, dlg); }

        /// <summary>Makes the given size the minimum size, limited to the screen.</summary>
        public static void SetScreenCheckedMinimumSize(Form dlg, int width, int height) {
            if (dlg == null)
                return;
            System.Drawing.Rectangle area = Screen.FromControl(dlg).WorkingArea;
            // E.g. a request of 1200x900 on a 1024x768 working area gives a minimum of 1024x768.
            dlg.MinimumSize = new System.Drawing.Size(Math.Min(width, area.Width), Math.Min(height, area.Height));
        }

        /// <summary>Fixes the dialog to the given size (as minimum and maximum), limited to the screen.</summary>
        public static void SetScreenCheckedMinimumMaximumSize(Form dlg, int width, int height) {
            SetScreenCheckedMinimumSize(dlg, width, height);
            // The maximum copies the clamped minimum, so the dialog cannot be resized.
            if (dlg != null)
                dlg.MaximumSize = dlg.MinimumSize;
        }

        public static DialogResult ShowModalDialog(Form dlg) { return ShowModalDialog(dlg, null); }

        /// <summary>Shows the dialog modally over the owner (a Windows Forms window or a WPF window; null: the main window).</summary>
        public static DialogResult ShowModalDialog(Form dlg, object owner) {
            // A null dialog is not shown and gives DialogResult.None.
            if (dlg == null)
                return DialogResult.None;
            return dlg.ShowDialog(ToOwner(owner));
        }

        /// <summary>Shows the dialog without blocking, over the owner.</summary>
        public static void ShowNonModalDialog(Form dlg, object owner) {
            if (dlg == null)
                return;
            dlg.Show(ToOwner(owner));
        }

        private static IWin32Window ToOwner(object owner) {
            if (owner is IWin32Window w)
                return w;
            // An owner that is neither a Forms window nor a WPF window falls back to the WPF
            // application's main window, when there is one.
            System.Windows.Window window = owner as System.Windows.Window ?? System.Windows.Application.Current?.MainWindow;
            if (window == null)
                return null;
            // The handle is zero until the WPF window's native window exists; the dialog then gets
            // no owner.
            IntPtr handle = new System.Windows.Interop.WindowInteropHelper(window).Handle;
            return handle == IntPtr.Zero ? null : new OwnerHandle(handle);
        }

        /// <summary>
        /// Wraps a raw window handle so that ShowDialog and Show accept a WPF window as owner.
        /// </summary>
        private sealed class OwnerHandle : IWin32Window {
            public OwnerHandle(IntPtr handle) { Handle = handle; }
            public IntPtr Handle { get; }
        }
    }
}
