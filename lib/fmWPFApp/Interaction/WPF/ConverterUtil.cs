using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace fmWPFApp.Interaction.WPF
{
    /// <summary>Converts images for the model views.</summary>
    public static class ConverterUtil
    {
        /// <summary>
        /// Copies the image's pixels into a byte array in the given format (rows top down unless
        /// flipVertical, which stores them bottom up as OpenGL expects). Returns false without an image.
        /// </summary>
        public static bool ImageToData(Image image, PixelFormat format, bool flipVertical, out byte[] data)
        {
            data = null;
            if (image == null)
            {
                return false;
            }
            using (Bitmap bitmap = new Bitmap(image.Width, image.Height, format))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.DrawImage(image, 0, 0, image.Width, image.Height);
                }
                BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, format);
                try
                {
                    int rowLength = (Image.GetPixelFormatSize(format) * bitmap.Width + 7) / 8;
                    data = new byte[rowLength * bitmap.Height];
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        int row = flipVertical ? bitmap.Height - 1 - y : y;
                        Marshal.Copy(bits.Scan0 + y * bits.Stride, data, row * rowLength, rowLength);
                    }
                }
                finally
                {
                    bitmap.UnlockBits(bits);
                }
            }
            return true;
        }
    }
}
