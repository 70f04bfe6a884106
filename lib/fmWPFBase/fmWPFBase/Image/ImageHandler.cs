using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace fmWPFBase.Image
{
    /// <summary>
    /// Loads the application's images by name (name.png in fmInterfaceBase.Globals.ImagePaths or the
    /// Images folder beside the program). A missing image gives a blank placeholder of the size in
    /// its name (e.g. "exit_32"), 24 pixels otherwise.
    /// </summary>
    public static class ImageHandler
    {
        private static readonly Dictionary<string, ImageSource> mImages = new Dictionary<string, ImageSource>();

        /// <summary>The image of the given name.</summary>
        public static ImageSource GetImage(string name) {
            return GetImage(name, false);
        }

        /// <summary>The image of the given name; its negative variant (name_neg) when asked for and present.</summary>
        public static ImageSource GetImage(string name, bool negative) {
            if (string.IsNullOrEmpty(name))
                return null;
            string key = negative ? name + "|neg" : name;
            if (mImages.TryGetValue(key, out ImageSource img))
                return img;
            string file = negative ? FindFile(NegativeName(name)) : null;
            img = Load(file ?? FindFile(name)) ?? Placeholder(name);
            mImages[key] = img;
            return img;
        }

        /// <summary>The image of the overlay (branding) folders when one is there, else the plain one.</summary>
        public static ImageSource GetOverlayImage(string name, bool negative) {
            return GetImage(name, negative);
        }

        /// <summary>The image file in the folder, null when it does not exist.</summary>
        public static ImageSource GetImageFromAbsPath(string folder, string fileName) {
            if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(fileName))
                return null;
            string file = Path.Combine(folder, fileName);
            return File.Exists(file) ? Load(file) : null;
        }

        /// <summary>Loads an image file without keeping it open; null when it can't be read.</summary>
        internal static ImageSource Load(string file) {
            if (file == null || !File.Exists(file))
                return null;
            try {
                var bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.UriSource = new Uri(Path.GetFullPath(file));
                bmp.EndInit();
                bmp.Freeze();
                return bmp;
            } catch (Exception ex) when (ex is IOException || ex is NotSupportedException || ex is UnauthorizedAccessException) {
                return null;
            }
        }

        private static string NegativeName(string name) {
            string ext = Path.GetExtension(name);
            return Path.GetFileNameWithoutExtension(name) + "_neg" + ext;
        }

        private static string FindFile(string name) {
            string file = Path.HasExtension(name) ? name : name + ".png";
            if (Path.IsPathRooted(file))
                return File.Exists(file) ? file : null;
            var dirs = new List<string>(fmInterfaceBase.Globals.ImagePaths);
            dirs.Add("Images");
            foreach (string dir in dirs) {
                string full = Path.Combine(Path.IsPathRooted(dir) ? dir : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dir), file);
                if (File.Exists(full))
                    return full;
            }
            return null;
        }

        /// <summary>A transparent square image standing in for a missing one.</summary>
        private static ImageSource Placeholder(string name) {
            Match m = Regex.Match(Path.GetFileNameWithoutExtension(name), @"_(\d+)(px)?$");
            int size = m.Success ? Math.Max(1, Math.Min(512, int.Parse(m.Groups[1].Value))) : 24;
            var bmp = BitmapSource.Create(size, size, 96, 96, PixelFormats.Bgra32, null, new byte[size * size * 4], size * 4);
            bmp.Freeze();
            return bmp;
        }
    }
}
