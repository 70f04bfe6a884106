// Stand-in for the CAM kernel's system helpers (Sylenix.Utils): temp folder, exit code, log folder.
using System;
using System.IO;

namespace Sylenix.Utils {
    /// <summary>System folders.</summary>
    public static class Global {
        /// <summary>The setting "temppath" (the command line's -temppath:) when set, else the system's temp folder.</summary>
        public static string SystemTempDir() {
            string path = Sylenix.Dental.AppGlobals.Instance().GetValue("temppath") as string;
            return string.IsNullOrEmpty(path) ? Path.GetTempPath() : path;
        }
    }

    /// <summary>The exit code the program ends with.</summary>
    public static class ExitCode {
        public static int LastErrorCode { get; set; }
        /// <summary>Exit code for a bad command line.</summary>
        public static int EXC_CMDLINE() => 2;
    }

    /// <summary>Where the program writes its logs.</summary>
    public static class LogSettings {
        /// <summary>Log folder of this program: %LOCALAPPDATA%\&lt;program name&gt;\Log.</summary>
        public static string GetLogAppModuleDirPath() {
            string app = Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly()?.Location ?? "Sylenix");
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), app, "Log");
        }
    }
}
