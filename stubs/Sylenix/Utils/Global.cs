// Stand-in for the CAM kernel's system helpers (Sylenix.Utils): temp folder, exit code, log folder.
using System;
using System.IO;

namespace Sylenix.Utils {
    /// <summary>System folders.</summary>
    public static class Global {
        public static string SystemTempDir() => Path.GetTempPath();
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
