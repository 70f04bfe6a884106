/*
 * Shows a domain model and its selection in a WPF control: a grid layer paints an optional image
 * over a gradient background, and WPF mouse, wheel, key and drop input is turned into the
 * framework's event args and passed to the controller the view creates. The controller holds the
 * scene. The view reports its size on first load, on every resize and on UI zoom changes, and
 * calls SceneInvalid after changes that need a redraw. SceneReady fires only on the first Loaded.
 * Dispose unhooks the handlers, disposes the controller and clears subscribers, and later calls
 * return at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using fmInterfaceBase.Interaction.Graphics;
using fmInterfaceBase.Interaction.Tooltip;
using Sylenix.Dental;
using Sylenix.Utils;
using IPoint = fmInterfaceBase.Interaction.Point;
using IMouseEventArgs = fmInterfaceBase.Interaction.Events.MouseEventArgs;
using IMouseButtonEventArgs = fmInterfaceBase.Interaction.Events.MouseButtonEventArgs;
using IKeyEventArgs = fmInterfaceBase.Interaction.Events.KeyEventArgs;
using MouseButtonStates = fmInterfaceBase.Interaction.Base.MouseButtonStates;

namespace fmWPFApp.Interaction.WPF
{
    /// <summary>
    /// WPF control that shows a domain model through the renderer's scene: it draws the background,
    /// turns WPF input into the framework's events and hands them to its controller.
    /// </summary>
    public class WPFOpenGLModelView : UserControl, IModelView
    {
        /// <summary>
        /// Built in the constructor with this view, the model and the selection. All input, resizes
        /// and redraw requests go through it.
        /// </summary>
        private readonly WPFOpenGLController mController;
        private readonly Grid mLayers = new Grid();
        /// <summary>
        /// Sits in the grid above the control's own Background, so an image brush set here covers
        /// the gradient where it is opaque.
        /// </summary>
        private readonly Border mBackgroundImageLayer = new Border();
        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree, so this flag keeps
        /// SceneReady to a single raise.
        /// </summary>
        private bool mSceneReadyRaised;
        /// <summary>
        /// Set by the first Dispose call, so that later calls skip the teardown.
        /// </summary>
        private bool mDisposed;

        public WPFOpenGLModelView(DomainModel model, ObjectSelection selection)
        {
            Model = model;
            Selection = selection;
            // Needed for the Focus() call in OnMouseDown to take keyboard focus, which routes key
            // events to OnKeyDown and OnKeyUp.
            Focusable = true;
            // Without AllowDrop, OnDrop is never called.
            AllowDrop = true;
            ClipToBounds = true;
            Background = Brushes.White;
            mLayers.Children.Add(mBackgroundImageLayer);
            Content = mLayers;
            mController = new WPFOpenGLController(this, model, selection);
            Loaded += OnViewLoaded;
            SizeChanged += OnViewSizeChanged;
        }

        public DomainModel Model { get; }
        public ObjectSelection Selection { get; }
        /// <summary>The blank model when the view shows one.</summary>
        public BlankModel BlankModel => Model as BlankModel;
        public IController Controller => mController;
        public bool MouseWheelForwardZoomOut { get; set; }
        public object PanMouseKeyBinding { get; set; } = new WPFMouseKeyBinding(1);
        public object RotateMouseKeyBinding { get; set; } = new WPFMouseKeyBinding(0);
        /// <summary>Gives tooltip texts for the objects under the mouse.</summary>
        public ITooltipContext TooltipContext { get; private set; }
        /// <summary>Colors of selected and of edited objects.</summary>
        public RgbColor HighlightSelected { get; private set; } = new RgbColor(255, 255, 0);
        public RgbColor HighlightEdited { get; private set; } = new RgbColor(255, 220, 0);

        public event SceneReadyHandler SceneReady;
        public event OpenContextMenuHandler OpenContextMenu;
        public event IsContextMenuOpenedHandler IsContextMenuOpened;

        #region Model
        /// <summary>Loads a part file into the view's blank model; returns the new nested part or null.</summary>
        public NestedPart LoadObject(string fileName, string name)
        {
            if (string.IsNullOrEmpty(fileName) || !System.IO.File.Exists(fileName))
            {
                return null;
            }
            // When Model is not itself a blank model, the first blank model it contains is used.
            // With none, no part is added.
            BlankModel blankModel = BlankModel ?? (Model != null && Model.CountBlankmodels() > 0 ? Model.GetBlankmodelAt(0) : null);
            if (blankModel == null)
            {
                return null;
            }
            Part part = new Part(fileName);
            if (!string.IsNullOrEmpty(name))
            {
                part.Name = name;
            }
            NestedPart nestedPart = blankModel.AddPart(part);
            // Marks the scene for redraw so the new part appears.
            mController.SceneInvalid();
            return nestedPart;
        }
        #endregion

        #region Appearance
        /// <summary>The background is a gradient between the four corner colors.</summary>
        public void SetBackgroundColors(RgbColor lowerLeft, RgbColor lowerRight, RgbColor upperLeft, RgbColor upperRight)
        {
            // The gradient runs top to bottom. Each stop averages its two corners, so left and
            // right differences are blended away; for example, upperLeft (255,0,0) and upperRight
            // (0,0,255) give a top of (127,0,127).
            LinearGradientBrush brush = new LinearGradientBrush { StartPoint = new System.Windows.Point(0, 0), EndPoint = new System.Windows.Point(0, 1) };
            brush.GradientStops.Add(new GradientStop(Mix(upperLeft, upperRight), 0));
            brush.GradientStops.Add(new GradientStop(Mix(lowerLeft, lowerRight), 1));
            brush.Freeze();
            Background = brush;
        }

        /// <summary>
        /// Shows (doSet) a 32 bit BGRA image stored bottom up over the background, with the given
        /// transparency (0..1), sizing (0 stretch, 1 uniform, 2 none) and alignment (0 center, 1 top left, 2 bottom right).
        /// </summary>
        public void SetBackgroundImageData(bool doSet, double transparency, int placement, int alignment, ref byte[] data, int width, int height)
        {
            // Bad input clears the image instead of throwing. A 100x50 image needs at least 20000
            // bytes (4 per pixel).
            if (!doSet || data == null || width <= 0 || height <= 0 || data.Length < width * height * 4)
            {
                mBackgroundImageLayer.Background = null;
                return;
            }
            // Each row is width*4 bytes. At 96 dpi, one pixel maps to one device-independent unit.
            BitmapSource bitmap = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, data, width * 4);
            ImageBrush brush = new ImageBrush(bitmap)
            {
                Opacity = Math.Max(0, Math.Min(1, 1 - transparency)),
                Stretch = placement == 0 ? Stretch.Fill : placement == 1 ? Stretch.Uniform : Stretch.None,
                AlignmentX = alignment == 1 ? AlignmentX.Left : alignment == 2 ? AlignmentX.Right : AlignmentX.Center,
                AlignmentY = alignment == 1 ? AlignmentY.Top : alignment == 2 ? AlignmentY.Bottom : AlignmentY.Center,
                RelativeTransform = new ScaleTransform(1, -1, 0.5, 0.5),
            };
            brush.Freeze();
            mBackgroundImageLayer.Background = brush;
        }

        public void SetHighlightColors(RgbColor selected, RgbColor edited)
        {
            HighlightSelected = selected;
            HighlightEdited = edited;
            mController.SceneInvalid();
        }

        public void SetTooltipContext(ITooltipContext context)
        {
            TooltipContext = context;
        }

        /// <summary>Re-applies the view size after the zoom of the window's user interface changed.</summary>
        public void UpdateUserInterfaceZoom()
        {
            // The size is truncated to whole units, as in OnViewLoaded and OnViewSizeChanged.
            mController.Resized(new fmInterfaceBase.Interaction.Size((int)ActualWidth, (int)ActualHeight));
            mController.SceneInvalid();
        }

        /// <summary>The window position (in this view, device independent units) of a model point; Z keeps the depth.</summary>
        public Sylenix.Geo.Point3d WorldToWinCoordInView(Sylenix.Geo.Point3d world)
        {
            // Null when the controller has no scene yet.
            return mController.Scene?.WorldToWinCoord(world);
        }

        private static System.Windows.Media.Color Mix(RgbColor a, RgbColor b)
        {
            // Integer averaging truncates each channel; for example, 255 and 0 give 127.
            return System.Windows.Media.Color.FromRgb((byte)((a.Red + b.Red) / 2), (byte)((a.Green + b.Green) / 2), (byte)((a.Blue + b.Blue) / 2));
        }
        #endregion

        #region Input
        private void OnViewLoaded(object sender, RoutedEventArgs e)
        {
            // The size is reported on every Loaded, not only the first, so a re-shown view gets
            // its current size.
            mController.Resized(new fmInterfaceBase.Interaction.Size((int)ActualWidth, (int)ActualHeight));
            if (!mSceneReadyRaised)
            {
                mSceneReadyRaised = true;
                // View subscribers are notified before the controller raises its own scene-ready.
                SceneReady?.Invoke();
                mController.RaiseSceneReady();
            }
        }

        private void OnViewSizeChanged(object sender, SizeChangedEventArgs e)
        {
            mController.Resized(new fmInterfaceBase.Interaction.Size((int)e.NewSize.Width, (int)e.NewSize.Height));
        }

        internal IMouseEventArgs ToMouseEventArgs(MouseEventArgs e)
        {
            System.Windows.Point p = e.GetPosition(this);
            // The position is relative to this control, in device-independent units.
            return new IMouseEventArgs(new IPoint(p.X, p.Y), State(e.LeftButton), State(e.MiddleButton), State(e.RightButton)) { Modifiers = CurrentModifiers() };
        }

        private IMouseButtonEventArgs ToMouseButtonEventArgs(MouseButtonEventArgs e)
        {
            System.Windows.Point p = e.GetPosition(this);
            return new IMouseButtonEventArgs(new IPoint(p.X, p.Y), State(e.LeftButton), State(e.MiddleButton), State(e.RightButton), e.ChangedButton, e.ClickCount) { Modifiers = CurrentModifiers() };
        }

        private static MouseButtonStates State(MouseButtonState state)
        {
            return state == MouseButtonState.Pressed ? MouseButtonStates.Pressed : MouseButtonStates.Released;
        }

        private static fmInterfaceBase.Interaction.Base.ModifierKeys CurrentModifiers()
        {
            // The WPF modifier flags are carried over by numeric value.
            return (fmInterfaceBase.Interaction.Base.ModifierKeys)(int)Keyboard.Modifiers;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            mController.MouseMoveInfo(this, ToMouseEventArgs(e));
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            IMouseButtonEventArgs args = ToMouseButtonEventArgs(e);
            // A double click goes to MouseDblClick instead of MouseDown, so its second press is
            // not also a plain press. A ClickCount of 3 goes to MouseDown.
            if (e.ClickCount == 2)
            {
                mController.MouseDblClick(this, args);
            }
            else
            {
                mController.MouseDown(this, args);
            }
            // The controller's Handled flag is copied back, which stops WPF routing the event
            // further.
            e.Handled = args.Handled;
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            IMouseButtonEventArgs args = ToMouseButtonEventArgs(e);
            mController.MouseUp(this, args);
            // The menu opens only on a right-button release that the controller did not handle and
            // that ended no drag, and only when no menu is already open. A missing
            // IsContextMenuOpened handler counts as closed.
            if (!args.Handled && e.ChangedButton == System.Windows.Input.MouseButton.Right && !mController.WasDragged && !(IsContextMenuOpened?.Invoke() ?? false))
            {
                OpenContextMenu?.Invoke(args);
            }
            e.Handled = args.Handled;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            // A positive Delta is a forward turn. Comparing with the setting inverts the direction
            // when MouseWheelForwardZoomOut is true. Each event scales by 1.1 or 1/1.1 (about
            // 0.909), whatever the size of Delta.
            bool zoomIn = (e.Delta > 0) != MouseWheelForwardZoomOut;
            mController.Scene?.Zoom(zoomIn ? 1.1 : 1 / 1.1);
            mController.SceneInvalid();
            // The event is marked handled even when there is no scene to zoom.
            e.Handled = true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // The WPF key becomes its Win32 virtual-key code, which is cast to the framework's
            // Keys.
            IKeyEventArgs args = new IKeyEventArgs((fmInterfaceBase.Interaction.Base.Keys)KeyInterop.VirtualKeyFromKey(e.Key), CurrentModifiers());
            mController.KeyDown(this, args);
            e.Handled = args.Handled;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            IKeyEventArgs args = new IKeyEventArgs((fmInterfaceBase.Interaction.Base.Keys)KeyInterop.VirtualKeyFromKey(e.Key), CurrentModifiers());
            mController.KeyUp(this, args);
            e.Handled = args.Handled;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            System.Windows.Point p = e.GetPosition(this);
            // The drop counts as handled only when the controller accepts the data.
            e.Handled = mController.Drop(e.Data, new IPoint(p.X, p.Y));
        }
        #endregion

        #region Closing
        /// <summary>Ends the view's work before it is disposed (mouse capture, pending navigation).</summary>
        public void OnClosing()
        {
            // Releases the controller's use of the selection rectangle before disposal.
            mController.ReleaseObjSelectionRectUsed();
        }

        public void Dispose()
        {
            if (mDisposed)
            {
                return;
            }
            mDisposed = true;
            // The handlers are unhooked before the controller is disposed, so a late Loaded or
            // SizeChanged cannot reach it.
            Loaded -= OnViewLoaded;
            SizeChanged -= OnViewSizeChanged;
            mController.Dispose();
            // Clearing the events drops the view's references to its subscribers.
            SceneReady = null;
            OpenContextMenu = null;
            IsContextMenuOpened = null;
        }
        #endregion
    }
}
