using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Sylenix.Dental;
using Sylenix.Geo;
using fmPrintDocument;

namespace fmHyperDent.AppLogic {
    /// <summary>Draws a top view of blanks: each part as its numbered outline box, the selected parts filled.</summary>
    public class BlankImageCreator : IDisposable {
        private const int ImageSize = 800;
        private readonly DentalPrintData mPrintData;
        private readonly BlankImageData mData;
        private readonly List<BlankModel> mBlankModels;
        private readonly List<NestedPart> mSelected;

        public BlankImageCreator(DentalPrintData printData, BlankImageData data, List<BlankModel> blankModels, List<NestedPart> selectedParts) {
            mPrintData = printData;
            mData = data ?? new BlankImageData();
            mBlankModels = blankModels ?? new List<BlankModel>();
            mSelected = selectedParts ?? new List<NestedPart>();
        }

        /// <summary>The drawn parts in numbering order (top to bottom, left to right).</summary>
        public List<NestedPart> PartsOrdered { get; private set; }

        /// <summary>Draws the image; the caller disposes it.</summary>
        public Bitmap CreateBlankImage() {
            List<NestedPart> parts = mBlankModels.Where(b => b != null).SelectMany(b => b.GetParts() ?? new NestedPart[0])
                .Where(p => p != null && p.BoundingBox != null && !p.BoundingBox.IsEmpty)
                .Where(p => mPrintData == null || mPrintData.PartMode == DentalPrintData.PrintPartMode.Printpartmode_all || mSelected.Contains(p)).ToList();
            PartsOrdered = parts.OrderByDescending(p => Math.Round(p.BoundingBox.Maximum.Y)).ThenBy(p => p.BoundingBox.Minimum.X).ToList();

            double w = Math.Max(1, mData.MaxX - mData.MinX), h = Math.Max(1, mData.MaxY - mData.MinY);
            float scale = (float)(ImageSize * 0.9 / Math.Max(w, h));
            Bitmap bmp = new Bitmap(ImageSize, ImageSize);
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 14))
            using (Brush fill = new SolidBrush(System.Drawing.Color.FromArgb(120, System.Drawing.Color.SteelBlue))) {
                g.Clear(System.Drawing.Color.White);
                g.DrawEllipse(Pens.Gray, ImageSize * 0.05f, ImageSize * 0.05f, ImageSize * 0.9f, ImageSize * 0.9f);
                for (int i = 0; i < PartsOrdered.Count; i++) {
                    BoundingBox3d bb = PartsOrdered[i].BoundingBox;
                    RectangleF r = new RectangleF(ToX(bb.Minimum.X, scale), ToY(bb.Maximum.Y, scale),
                        (float)(bb.Maximum.X - bb.Minimum.X) * scale, (float)(bb.Maximum.Y - bb.Minimum.Y) * scale);
                    if (mSelected.Contains(PartsOrdered[i])) g.FillRectangle(fill, r);
                    g.DrawRectangle(Pens.Black, r.X, r.Y, r.Width, r.Height);
                    g.DrawString((i + 1).ToString(), font, Brushes.Black, r.X + 2, r.Y + 2);
                }
            }
            return bmp;
        }

        private float ToX(double x, float scale) {
            return (float)(ImageSize / 2 + (x - (mData.MinX + mData.MaxX) / 2) * scale);
        }

        private float ToY(double y, float scale) {
            return (float)(ImageSize / 2 - (y - (mData.MinY + mData.MaxY) / 2) * scale);
        }

        public void Dispose() {
        }
    }
}
