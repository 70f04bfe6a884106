using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using fmWPFApp.Interaction.WPF;
using Sylenix.Dental;

namespace fmWPFApp.Controls
{
    /// <summary>Which size of the shown part is measured in a model view control.</summary>
    public enum MeasureDimension
    {
        None = 0,
        X = 1, PartWidth = X,
        Y = 2, PartDepth = Y,
        Z = 3, PartHeight = Z,
    }

    /// <summary>
    /// A small model view with its own blank model: previews one part file with an optional
    /// measurement, and renders screenshots of parts and building elements.
    /// </summary>
    public class ModelViewControl : UserControl, IDisposable
    {
        private const int sScreenshotSize = 256;
        private readonly BlankModel mModel = new BlankModel(false);
        private readonly WPFOpenGLModelView mView;
        private readonly TextBlock mCaption = new TextBlock { Margin = new Thickness(4), VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = HorizontalAlignment.Center };
        private readonly bool mOffscreen;
        private MeasureDimension mMeasure;
        private bool mDisposed;

        public ModelViewControl()
            : this(false)
        {
        }

        /// <summary>An offscreen control is never shown; it only renders screenshots.</summary>
        public ModelViewControl(bool offscreen)
        {
            mOffscreen = offscreen;
            mView = new WPFOpenGLModelView(mModel, new ObjectSelection());
            Grid grid = new Grid();
            grid.Children.Add(mView);
            grid.Children.Add(mCaption);
            Content = grid;
        }

        /// <summary>The part loaded by SetPart, or null.</summary>
        public NestedPart NestedPart { get; private set; }

        /// <summary>Shows the part file (nothing for an empty or null path).</summary>
        public void SetPart(string partFile)
        {
            ReleaseParts();
            NestedPart = string.IsNullOrEmpty(partFile) ? null : mView.LoadObject(partFile, null);
            mView.Controller.Scene?.ZoomOut();
            UpdateCaption(null);
        }

        /// <summary>Shows the given size of the part in the view.</summary>
        public void SetDrawModeBoundingBox(MeasureDimension dimension)
        {
            mMeasure = dimension;
            UpdateCaption(null);
        }

        /// <summary>Removes the shown part from the view's model.</summary>
        public void ReleaseParts()
        {
            foreach (NestedPart part in mModel.GetParts() ?? new NestedPart[0])
            {
                if (part != null)
                {
                    mModel.DeleteNestedPart(part);
                }
            }
            NestedPart = null;
        }

        #region Screenshots
        public ImageSource CreateScreenshotFromPartFile(string partFile)
        {
            SetPart(partFile);
            return NestedPart != null ? Screenshot() : null;
        }

        public ImageSource CreateScreenshotFromBlankType(object blankType)
        {
            return ScreenshotOf(blankType);
        }

        public ImageSource CreateScreenshotFromFixtureType(object fixtureType)
        {
            return ScreenshotOf(fixtureType);
        }

        public ImageSource CreateScreenshotFromConnector(object connectorParams, object material)
        {
            return ScreenshotOf(connectorParams, material);
        }

        public ImageSource CreateScreenshotFromScrewChannelConnector(object connectorParams, object material)
        {
            return ScreenshotOf(connectorParams, material);
        }

        public ImageSource CreateScreenshotFromSinterPin(object pinParams, object material)
        {
            return ScreenshotOf(pinParams, material);
        }

        public ImageSource CreateScreenshotFromPartTag(object tagParams)
        {
            return ScreenshotOf(tagParams);
        }

        /// <summary>A screenshot of the empty view captioned with the object (and its material).</summary>
        private ImageSource ScreenshotOf(object obj, object material = null)
        {
            if (obj == null)
            {
                return null;
            }
            ReleaseParts();
            UpdateCaption(material != null ? obj + " (" + material + ")" : obj.ToString());
            ImageSource image = Screenshot();
            UpdateCaption(null);
            return image;
        }

        /// <summary>Renders the control; an offscreen or not yet shown control is laid out at the screenshot size first.</summary>
        private ImageSource Screenshot()
        {
            int width = (int)ActualWidth;
            int height = (int)ActualHeight;
            if (mOffscreen || width <= 0 || height <= 0)
            {
                width = height = sScreenshotSize;
                Measure(new Size(width, height));
                Arrange(new Rect(0, 0, width, height));
                UpdateLayout();
            }
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(this);
            bitmap.Freeze();
            return bitmap;
        }
        #endregion

        private void UpdateCaption(string text)
        {
            if (text == null && NestedPart != null && mMeasure != MeasureDimension.None)
            {
                var box = NestedPart.BoundingBox;
                double size = mMeasure == MeasureDimension.X ? box.Width : mMeasure == MeasureDimension.Y ? box.Depth : box.Height;
                text = mMeasure + ": " + size.ToString("0.00", CultureInfo.CurrentCulture) + " mm";
            }
            mCaption.Text = text ?? string.Empty;
        }

        public void Destroy()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (mDisposed)
            {
                return;
            }
            mDisposed = true;
            ReleaseParts();
            mView.Dispose();
        }
    }
}
