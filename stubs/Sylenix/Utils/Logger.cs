// Stand-in for the CAM kernel's logger (Sylenix.Utils): writes to System.Diagnostics.Trace.
using System.Diagnostics;

namespace Sylenix.Utils {
    /// <summary>Named logger; each line carries level, logger name and optional source position.</summary>
    public class Logger {
        public string Name { get; }

        public Logger(string name) { Name = name; }

        public void Log_Debug(string msg) => Write("DEBUG", msg, null, 0, null);
        public void Log_Debug(string msg, string file, int line, string method) => Write("DEBUG", msg, file, line, method);
        public void Log_Trace(string msg) => Write("TRACE", msg, null, 0, null);
        public void Log_Trace(string msg, string file, int line, string method) => Write("TRACE", msg, file, line, method);
        public void Log_UI(string msg, string file, int line, string method) => Write("UI", msg, file, line, method);

        private void Write(string level, string msg, string file, int line, string method) {
            string pos = file == null ? string.Empty : $" ({file}:{line} {method})";
            Trace.WriteLine($"{level} [{Name}] {msg}{pos}");
        }
    }
}
