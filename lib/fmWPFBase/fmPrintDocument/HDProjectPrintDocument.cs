/*
 * Prints the print data's text lines first, then each non-null image on a page of its own.
 * BeginPrint snapshots both into queues, and each PrintPage call consumes from them until both are
 * empty.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;

namespace fmPrintDocument {
    /// <summary>Prints a project document: the lines of its print data, then the blank images, one page after another.</summary>
    public class HDProjectPrintDocument : PrintDocument {
        private Queue<string> mLines;
        private Queue<Image> mImages;

        /// <summary>The data printed.</summary>
        public DentalPrintData Data { get; set; } = new DentalPrintData();
        /// <summary>Blank images printed after the text, one per page.</summary>
        public List<Image> Images { get; } = new List<Image>();

        /// <summary>
        /// Refilling the queues here lets every print job, including a repeated one, start from the
        /// full content. Null Data gives no lines.
        /// </summary>
        protected override void OnBeginPrint(PrintEventArgs e) {
            base.OnBeginPrint(e);
            mLines = new Queue<string>(Data?.GetLines() ?? Enumerable.Empty<string>());
            mImages = new Queue<Image>(Images.Where(i => i != null));
        }

        /// <summary>
        /// A page carries either text or one image, never both.
        /// </summary>
        protected override void OnPrintPage(PrintPageEventArgs e) {
            base.OnPrintPage(e);
            Rectangle area = e.MarginBounds;
            if (mLines.Count > 0) {
                using (Font font = new Font(FontFamily.GenericSansSerif, 10)) {
                    float y = area.Top;
                    // A line is drawn only if it fits entirely above the bottom margin; the rest
                    // carry over to the next page.
                    while (mLines.Count > 0 && y + font.Height <= area.Bottom) {
                        e.Graphics.DrawString(mLines.Dequeue(), font, Brushes.Black, area.Left, y);
                        y += font.Height;
                    }
                }
            } else if (mImages.Count > 0) {
                Image img = mImages.Dequeue();
                // Fits the image inside the margins while keeping its aspect ratio, and may
                // enlarge it: a 2000×1000 image in a 600×800 area scales by min(0.3, 0.8) = 0.3 to
                // 600×300.
                float scale = System.Math.Min((float)area.Width / img.Width, (float)area.Height / img.Height);
                e.Graphics.DrawImage(img, area.Left, area.Top, img.Width * scale, img.Height * scale);
            }
            // Another page is requested while lines or images remain.
            e.HasMorePages = mLines.Count > 0 || mImages.Count > 0;
        }
    }
}
