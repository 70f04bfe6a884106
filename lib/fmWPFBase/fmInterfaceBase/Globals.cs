using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using InfoBox;
using fmInterfaceBase.Commands;

namespace fmInterfaceBase {
    /// <summary>
    /// Framework-wide globals: the active command context, message boxes, dialog sizes, image lookup. The
    /// application's globals derive from this class and hand in what only they know (the command context).
    /// </summary>
    public class Globals {
        /// <summary>Standard sizes of the settings dialogs and data panels, in pixels.</summary>
        public static int StandardBigDialogWidth = 1000;
        public static int StandardBigDialogHeight = 700;
        public static double StandardDataPanelWidth = 420;
        public static double StandardDataPanelLabelColumnWidth = 160;
        public static int StandardCustomTableLayoutPanelRowHeight = 28;

        /// <summary>Supplies the command context of the active model view; set by the application.</summary>
        public static Func<CommandContext> CommandContextProvider { get; set; }

        /// <summary>Asks the user interface to refresh the commands it shows; set by the application.</summary>
        public static event Action UIBuilderUpdateRequested;

        /// <summary>The folders image files are looked up in.</summary>
        public static List<string> ImagePaths { get; } = new List<string>();

        /// <summary>The file errors are logged to, or null.</summary>
        public static string LogFile { get; private set; }

        /// <summary>Supplies the program's copyright notice ("Copyright ©years by holder"); set by the application.</summary>
        public static Func<string> CopyrightProvider { get; set; }

        /// <summary>
        /// The copyright line of the program after "Copyright ©", which the About box writes itself: from the
        /// program's notice, else from its assembly.
        /// </summary>
        public static string Copyright {
            get {
                const string lead = "Copyright \u00A9";
                string notice = CopyrightProvider?.Invoke();
                if (!string.IsNullOrEmpty(notice))
                    return notice.StartsWith(lead, StringComparison.Ordinal) ? notice.Substring(lead.Length) : notice;
                Assembly asm = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                var attr = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(asm, typeof(AssemblyCopyrightAttribute));
                return attr?.Copyright ?? string.Empty;
            }
        }

        public static CommandContext GetCommandContext() {
            return CommandContextProvider?.Invoke();
        }

        public static void UIBuilderUpdate() {
            UIBuilderUpdateRequested?.Invoke();
        }

        /// <summary>The main window of the application.</summary>
        public static System.Windows.Window GetApplicationForm() {
            return System.Windows.Application.Current?.MainWindow;
        }

        /// <summary>Percentage of the nth of all steps, 0..100.</summary>
        public static int GetProgressBarValue(int nth, int nall) {
            if (nall <= 0)
                return 0;
            return Math.Max(0, Math.Min(100, (int)Math.Round(100.0 * nth / nall)));
        }

        /// <summary>Shows a message box. The arguments after the text are the caption (string), buttons and icon, in any order.</summary>
        public static InformationBoxResult ShowMessageBox(string text, params object[] args) {
            string caption = string.Empty;
            InformationBoxButtons buttons = InformationBoxButtons.OK;
            InformationBoxIcon icon = InformationBoxIcon.Information;
            foreach (object a in args ?? new object[0]) {
                if (a is string s) caption = s;
                else if (a is InformationBoxButtons b) buttons = b;
                else if (a is InformationBoxIcon i) icon = i;
                else if (a is System.Windows.Forms.MessageBoxButtons mb) buttons = ToButtons(mb);
                else if (a is System.Windows.Forms.MessageBoxIcon mi) icon = ToIcon(mi);
            }
            if (icon == InformationBoxIcon.Error && LogFile != null)
                Log(text);
            return CustomMessageBox.ShowMessageBox(text, caption, buttons, icon);
        }

        private static InformationBoxButtons ToButtons(System.Windows.Forms.MessageBoxButtons b) {
            switch (b) {
                case System.Windows.Forms.MessageBoxButtons.OKCancel: return InformationBoxButtons.OKCancel;
                case System.Windows.Forms.MessageBoxButtons.YesNo: return InformationBoxButtons.YesNo;
                case System.Windows.Forms.MessageBoxButtons.YesNoCancel: return InformationBoxButtons.YesNoCancel;
                default: return InformationBoxButtons.OK;
            }
        }

        private static InformationBoxIcon ToIcon(System.Windows.Forms.MessageBoxIcon i) {
            switch (i) {
                case System.Windows.Forms.MessageBoxIcon.Hand: return InformationBoxIcon.Error;
                case System.Windows.Forms.MessageBoxIcon.Question: return InformationBoxIcon.Question;
                case System.Windows.Forms.MessageBoxIcon.Exclamation: return InformationBoxIcon.Warning;
                case System.Windows.Forms.MessageBoxIcon.Asterisk: return InformationBoxIcon.Information;
                default: return InformationBoxIcon.Information;
            }
        }

        /// <summary>Logs errors, and the kernel logger's messages (written to the trace), to the given file from now on.</summary>
        public static void SetLogFile(string fileName) {
            LogFile = string.IsNullOrEmpty(fileName) ? null : fileName;
            if (LogFile != null) {
                System.Diagnostics.Trace.Listeners.Add(new System.Diagnostics.TextWriterTraceListener(LogFile));
                System.Diagnostics.Trace.AutoFlush = true;
            }
        }

        private static void Log(string text) {
            System.Diagnostics.Trace.WriteLine(DateTime.Now.ToString("s") + " " + text);
        }

        /// <summary>
        /// The file name of the first of the given image names found in the paths (name.png), so an overlay
        /// image given first wins over the plain one; the first name when none is found.
        /// </summary>
        public static string GetOverlayImageName(List<string> paths, params string[] names) {
            if (names == null || names.Length == 0)
                return string.Empty;
            foreach (string name in names) {
                string file = Path.HasExtension(name) ? name : name + ".png";
                if (FindImage(paths, file) != null)
                    return file;
            }
            return Path.HasExtension(names[0]) ? names[0] : names[0] + ".png";
        }

        /// <summary>Loads an image by name from ImagePaths; a blank 24x24 image when it is missing (or asked for none).</summary>
        public static System.Drawing.Bitmap GetOverlayBitmap(string name, bool loadFromFile) {
            string file = loadFromFile ? FindImage(ImagePaths, Path.HasExtension(name) ? name : name + ".png") : null;
            if (file != null) {
                using (var img = System.Drawing.Image.FromFile(file))
                    return new System.Drawing.Bitmap(img);
            }
            return new System.Drawing.Bitmap(24, 24);
        }

        private static string FindImage(List<string> paths, string file) {
            var dirs = new List<string>(paths ?? new List<string>());
            dirs.AddRange(ImagePaths);
            foreach (string dir in dirs) {
                string full = Path.Combine(Path.IsPathRooted(dir) ? dir : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dir), file);
                if (File.Exists(full))
                    return full;
            }
            return null;
        }

        /// <summary>Gives a dialog (Windows Forms or WPF) the named icon; the returned icon is disposed after the dialog.</summary>
        public static IDisposable SetFormIcon(object dialog, string iconName) {
            System.Drawing.Icon icon;
            using (System.Drawing.Bitmap bmp = GetOverlayBitmap(iconName, true)) {
                IntPtr handle = bmp.GetHicon();
                using (var shared = System.Drawing.Icon.FromHandle(handle))
                    icon = (System.Drawing.Icon)shared.Clone();
                DestroyIcon(handle);
            }
            if (dialog is System.Windows.Forms.Form form) {
                form.Icon = icon;
            } else if (dialog is System.Windows.Window window) {
                window.Icon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty,
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            return icon;
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr handle);

        /// <summary>Gives a Windows Forms control and its labels the standard dialog font.</summary>
        public static void SetLabelFont(object control) {
            if (control is System.Windows.Forms.Control c) {
                c.Font = System.Drawing.SystemFonts.MessageBoxFont;
                foreach (System.Windows.Forms.Control child in c.Controls)
                    if (child is System.Windows.Forms.Label)
                        child.Font = c.Font;
            }
        }
    }
}
