using System.Windows.Media;

namespace fmWPFBase.Converter
{
    /// <summary>Turns an image name or image file path into an image.</summary>
    public static class ImageConverter
    {
        public static ImageSource ConvertImage(string nameOrPath) {
            if (string.IsNullOrEmpty(nameOrPath))
                return null;
            if (System.IO.Path.IsPathRooted(nameOrPath))
                return Image.ImageCache.GetImage(nameOrPath) ?? Image.ImageHandler.GetImage(nameOrPath);
            return Image.ImageHandler.GetImage(nameOrPath);
        }
    }
}
