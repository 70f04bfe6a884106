using System.Collections.Generic;
using System.Windows.Media;

namespace fmWPFBase.Image
{
    /// <summary>Images (thumbnails, screenshots) kept by their file path.</summary>
    public static class ImageCache
    {
        private static readonly Dictionary<string, ImageSource> mImages = new Dictionary<string, ImageSource>();

        /// <summary>The cached image of the path; loaded from the file when not cached; null when there is none.</summary>
        public static ImageSource GetImage(string path) {
            if (string.IsNullOrEmpty(path))
                return null;
            if (mImages.TryGetValue(path, out ImageSource img))
                return img;
            img = ImageHandler.Load(path);
            if (img != null)
                mImages[path] = img;
            return img;
        }

        /// <summary>Replaces the cached image of the path (null removes it).</summary>
        public static void ReplaceImage(string path, ImageSource image) {
            if (string.IsNullOrEmpty(path))
                return;
            if (image == null)
                mImages.Remove(path);
            else
                mImages[path] = image;
        }
    }
}
