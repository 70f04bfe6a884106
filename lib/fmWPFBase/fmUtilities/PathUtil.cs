using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace fmUtilities
{
    /// <summary>Path helpers.</summary>
    public static class PathUtil
    {
        /// <summary>The full path of the file in the folder; a relative folder counts from the program's folder.</summary>
        public static string GetAbsolutePath(string folder, string fileName) {
            string dir = string.IsNullOrEmpty(folder) ? AppDomain.CurrentDomain.BaseDirectory
                : Path.IsPathRooted(Normalize(folder)) ? Normalize(folder) : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Normalize(folder));
            return Path.GetFullPath(Path.Combine(dir, Normalize(fileName ?? string.Empty)));
        }

        /// <summary>The full path of the file in the first folder that holds it; in the first folder when none does.</summary>
        public static string GetAbsolutePath(List<string> folders, string fileName) {
            if (folders == null || folders.Count == 0)
                return GetAbsolutePath((string)null, fileName);
            foreach (string folder in folders) {
                string path = GetAbsolutePath(folder, fileName);
                if (File.Exists(path))
                    return path;
            }
            return GetAbsolutePath(folders[0], fileName);
        }

        /// <summary>The two paths joined and normalized (".." resolved).</summary>
        public static string GetCombinedPath(string path1, string path2) {
            return Path.GetFullPath(Path.Combine(Normalize(path1 ?? string.Empty), Normalize(path2 ?? string.Empty)));
        }

        /// <summary>The name without the characters a file name can't hold.</summary>
        public static string RemoveIllegalPathChars(string name) {
            if (name == null)
                return null;
            char[] invalid = Path.GetInvalidFileNameChars();
            return new string(name.Where(c => !invalid.Contains(c)).ToArray());
        }

        private static string Normalize(string path) {
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }
    }
}
