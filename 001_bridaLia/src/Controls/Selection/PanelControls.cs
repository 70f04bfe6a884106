/*
 * Builds the panels of the set modes and prepare tools in code. A generic panel stacks a
 * translated title, the toolbars registered for its page and, when asked, an OK button. It
 * forwards load, unload, OK and teardown to its view model, and small subclasses fix the view
 * model, title and OK choice. The tilt panel is built separately from buttons and fields whose
 * visibility and enabled state bind to its view model.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using fmWPFBase.Interfaces;
using MultiLanguageUtil = fmWPFBase.Utilities.MultiLanguageUtil;

namespace bridaLia.Controls
{
    /// <summary>
    /// Panel of a set mode or prepare tool: its title, the toolbars of its page and, for set modes, an OK button.
    /// </summary>
    public class PanelControl<TViewModel> : UserControl, IDestroyable where TViewModel : PanelViewModel
    {
        /// <summary>
        /// The view model becomes the DataContext, which ViewModel and every forwarded call read
        /// back; the title text is translated via titleID.
        /// </summary>
        public PanelControl(TViewModel viewModel, string titleID, string title, bool withOK)
        {
            DataContext = viewModel;
            StackPanel panel = new StackPanel { Margin = new Thickness(4) };
            panel.Children.Add(new TextBlock { Text = MultiLanguageUtil.TranslateStringID(titleID, title), FontWeight = FontWeights.Bold });
            // Toolbars are looked up by GetType().Name, the runtime subclass name. HoleControl,
            // ImplantInterface and LocatorControl therefore each get their own page's toolbars
            // although they share one view model type. A missing builder or list adds no toolbars,
            // and null entries are skipped.
            System.Collections.Generic.List<UIElement> toolbars = fmWPFApp.UserInterface.UserInterfaceBuilder.GetInstance()?.GetToolbarsForPage(GetType().Name);
            if (toolbars != null)
            {
                foreach (UIElement toolbar in toolbars)
                {
                    if (toolbar != null)
                        panel.Children.Add(toolbar);
                }
            }
            // Only MovePartControl and AdjustPartOnAxisControl pass true here; the tool panels end
            // without an OK button.
            if (withOK)
            {
                Button ok = new Button { Content = MultiLanguageUtil.TranslateStringID("General_OK", "OK"), HorizontalAlignment = HorizontalAlignment.Right, MinWidth = 80 };
                ok.Click += (s, e) => ViewModel?.OnOK();
                panel.Children.Add(ok);
            }
            Content = panel;
            // Load and unload are forwarded every time they occur, and WPF can raise them more
            // than once for one panel as it leaves and re-enters the visual tree.
            Loaded += (s, e) => ViewModel?.OnLoaded();
            Unloaded += (s, e) => ViewModel?.OnUnloaded();
        }

        /// <summary>
        /// Reading the DataContext with as yields null if it is replaced by another type, and the
        /// forwarded calls then do nothing.
        /// </summary>
        public TViewModel ViewModel => DataContext as TViewModel;

        public void OnClosing()
        {
            ViewModel?.OnClosing();
        }

        public void OnRelease()
        {
            ViewModel?.OnRelease();
        }

        /// <summary>
        /// Closing runs before release for both view model hooks.
        /// </summary>
        public void Destroy()
        {
            OnClosing();
            OnRelease();
        }
    }

    public class MovePartControl : PanelControl<MovePartViewModel>
    {
        public MovePartControl() : base(new MovePartViewModel(), "Form_Operation_MovePart", "Move part", true) { }
    }

    public class AdjustPartOnAxisControl : PanelControl<AdjustPartOnAxisViewModel>
    {
        public AdjustPartOnAxisControl() : base(new AdjustPartOnAxisViewModel(), "Form_Operation_AdjustPartOnAxis", "Adjust part on axis", true) { }
    }

    public class HoleControl : PanelControl<PrepareToolViewModel>
    {
        public HoleControl() : base(new PrepareToolViewModel(), "Form_Operation_Hole", "Holes", false) { }
    }

    public class ImplantInterface : PanelControl<PrepareToolViewModel>
    {
        public ImplantInterface() : base(new PrepareToolViewModel(), "Form_Operation_ImplantInterface", "Implant interface", false) { }
    }

    public class LocatorControl : PanelControl<PrepareToolViewModel>
    {
        public LocatorControl() : base(new PrepareToolViewModel(), "Form_Operation_Locator", "Locators", false) { }
    }

    /// <summary>Panel of the part properties: the properties of the part (PartInfoViewModel.PartProperties) to edit.</summary>
    public class PartPropertiesControl : PanelControl<PrepareToolViewModel>
    {
        private readonly fmWPFApp.Controls.DentalPropertyGrid mGrid = new fmWPFApp.Controls.DentalPropertyGrid();

        /// <summary>
        /// The grid is appended to the base's StackPanel, after the title and toolbars; no OK
        /// button precedes it, since withOK is false.
        /// </summary>
        public PartPropertiesControl() : base(new PrepareToolViewModel(), "Form_Operation_PartProperties", "Part properties", false)
        {
            ((Panel)Content).Children.Add(mGrid);
            // This handler is added after the base constructor's, so the view model's OnLoaded
            // runs first. Each load then builds a new PartInfoViewModel from the current model and
            // Parts, so the grid shows the parts as they are at that moment.
            Loaded += (s, e) => mGrid.SelectedObject = new PartInfoViewModel(Globals.GetInstance()?.GetCommandContext()?.Model, ViewModel.Parts.Cast<object>().ToList()).PartProperties;
        }
    }

    /// <summary>Panel of the tilt mode over the tilt view model: rotate, tilt and lift the parts, then OK.</summary>
    public class TiltPartInBlankControl : UserControl, IDestroyable
    {
        private readonly StackPanel mPanel = new StackPanel { Margin = new Thickness(4) };

        public TiltPartInBlankControl()
        {
            TiltPartInBlankViewModel vm = new TiltPartInBlankViewModel();
            DataContext = vm;
            // Rotate 180° binds visibility only, so it can be clicked whenever it is shown. Every
            // other rotate and tilt button except Reset also binds its enabled state to
            // TiltPartEnabled.
            AddButton("Form_TiltPart_Rotate180", "Rotate 180°", vm.Rotate180, "RotatePartVisible", null);
            AddButton("Form_TiltPart_RotateOptimized", "Rotate to smallest height", vm.Rotate3p1opt, "RotatePartVisible", "TiltPartEnabled");
            AddField("Form_TiltPart_MaxTiltAngle", "Maximum tilt angle (°)", "MaxTiltAngle", "TiltingMaxAngleVisible");
            AddButton("Form_TiltPart_MinimizeHeight", "Minimize part height", vm.TiltMinimize, "MinimizePartHeightVisible", "TiltPartEnabled");
            AddButton("Form_TiltPart_MinimizeToBlankHeight", "Tilt to blank height", vm.TiltToBlankHeight, "MinimizeToBlankHeightVisible", "TiltPartEnabled");
            AddButton("Form_TiltPart_MinimizeInclination", "Minimize inclination", vm.TiltInclination, "MinimizeInclinationVisible", "TiltPartEnabled");
            AddButton("Form_TiltPart_Reset", "Reset tilting", vm.TiltReset, null, null);
            AddField("Form_TiltPart_ZMoveOffset", "Offset (mm)", "ZMoveOffset", null);
            AddButton("Form_TiltPart_MoveToTop", "Move to blank top", vm.MovePartToBlankTop, null, null);
            AddButton("Form_TiltPart_MoveToCenter", "Move to blank center", vm.MovePartToBlankCenter, null, null);
            AddButton("Form_TiltPart_MoveToBottom", "Move to blank bottom", vm.MovePartToBlankBottom, null, null);
            Button ok = new Button { Content = MultiLanguageUtil.TranslateStringID("General_OK", "OK"), HorizontalAlignment = HorizontalAlignment.Right, MinWidth = 80 };
            ok.Click += (s, e) => ViewModel?.OnOK();
            mPanel.Children.Add(ok);
            // The ScrollViewer lets the long stack scroll vertically when the panel area is
            // shorter than it.
            Content = new ScrollViewer { Content = mPanel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            // OnLoadedFirst is subscribed first, so on the first load the view model's
            // OnLoadedFirst runs before OnLoaded; later Loaded events call only OnLoaded.
            Loaded += OnLoadedFirst;
            Loaded += (s, e) => ViewModel?.OnLoaded();
        }

        /// <summary>A button running a view model command; shown and enabled as the view model says (always, for a null path).</summary>
        private void AddButton(string textID, string text, System.Action action, string visiblePath, string enabledPath)
        {
            Button button = new Button { Content = MultiLanguageUtil.TranslateStringID(textID, text), Margin = new Thickness(2) };
            button.Click += (s, e) => action();
            Bind(button, visiblePath, enabledPath);
            mPanel.Children.Add(button);
        }

        private void AddField(string textID, string text, string path, string visiblePath)
        {
            StackPanel field = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };
            field.Children.Add(new TextBlock { Text = MultiLanguageUtil.TranslateStringID(textID, text), VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) });
            TextBox box = new TextBox { MinWidth = 60 };
            // With the default trigger for TextBox.Text, the value is written back when the box
            // loses focus. Text that does not convert to the property type leaves the view model
            // unchanged.
            box.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding(path) { Mode = System.Windows.Data.BindingMode.TwoWay });
            field.Children.Add(box);
            Bind(field, visiblePath, null);
            mPanel.Children.Add(field);
        }

        private static void Bind(FrameworkElement element, string visiblePath, string enabledPath)
        {
            // BooleanToVisibilityConverter maps false to Collapsed, so a hidden button or field
            // takes no space in the stack.
            if (visiblePath != null)
                element.SetBinding(VisibilityProperty, new System.Windows.Data.Binding(visiblePath) { Converter = new BooleanToVisibilityConverter() });
            if (enabledPath != null)
                element.SetBinding(IsEnabledProperty, new System.Windows.Data.Binding(enabledPath));
        }

        public TiltPartInBlankViewModel ViewModel => DataContext as TiltPartInBlankViewModel;

        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            // Unsubscribing here limits OnLoadedFirst to a single call per control.
            Loaded -= OnLoadedFirst;
            ViewModel?.OnLoadedFirst();
        }

        public void OnClosing()
        {
            ViewModel?.OnClosing();
        }

        public void OnRelease()
        {
            ViewModel?.OnRelease();
        }

        /// <summary>
        /// Same order as PanelControl: closing, then release.
        /// </summary>
        public void Destroy()
        {
            OnClosing();
            OnRelease();
        }
    }
}
