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
        public PanelControl(TViewModel viewModel, string titleID, string title, bool withOK)
        {
            DataContext = viewModel;
            StackPanel panel = new StackPanel { Margin = new Thickness(4) };
            panel.Children.Add(new TextBlock { Text = MultiLanguageUtil.TranslateStringID(titleID, title), FontWeight = FontWeights.Bold });
            System.Collections.Generic.List<UIElement> toolbars = fmWPFApp.UserInterface.UserInterfaceBuilder.GetInstance()?.GetToolbarsForPage(GetType().Name);
            if (toolbars != null)
            {
                foreach (UIElement toolbar in toolbars)
                {
                    if (toolbar != null)
                        panel.Children.Add(toolbar);
                }
            }
            if (withOK)
            {
                Button ok = new Button { Content = MultiLanguageUtil.TranslateStringID("General_OK", "OK"), HorizontalAlignment = HorizontalAlignment.Right, MinWidth = 80 };
                ok.Click += (s, e) => ViewModel?.OnOK();
                panel.Children.Add(ok);
            }
            Content = panel;
            Loaded += (s, e) => ViewModel?.OnLoaded();
            Unloaded += (s, e) => ViewModel?.OnUnloaded();
        }

        public TViewModel ViewModel => DataContext as TViewModel;

        public void OnClosing()
        {
            ViewModel?.OnClosing();
        }

        public void OnRelease()
        {
            ViewModel?.OnRelease();
        }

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

    public class SinterframeSetControl : PanelControl<SinterframeSetViewModel>
    {
        public SinterframeSetControl() : base(new SinterframeSetViewModel(), "Form_Operation_SetSinterframe", "Set sinter frame", true) { }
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

        public PartPropertiesControl() : base(new PrepareToolViewModel(), "Form_Operation_PartProperties", "Part properties", false)
        {
            ((Panel)Content).Children.Add(mGrid);
            Loaded += (s, e) => mGrid.SelectedObject = new PartInfoViewModel(Globals.GetInstance()?.GetCommandContext()?.Model, ViewModel.Parts.Cast<object>().ToList()).PartProperties;
        }
    }

    /// <summary>Panel of the tilt mode over the tilt view model.</summary>
    public class TiltPartInBlankControl : UserControl, IDestroyable
    {
        public TiltPartInBlankControl()
        {
            DataContext = new TiltPartInBlankViewModel();
            Button ok = new Button { Content = MultiLanguageUtil.TranslateStringID("General_OK", "OK"), HorizontalAlignment = HorizontalAlignment.Right, MinWidth = 80 };
            ok.Click += (s, e) => ViewModel?.OnOK();
            Content = ok;
            Loaded += OnLoadedFirst;
            Loaded += (s, e) => ViewModel?.OnLoaded();
        }

        public TiltPartInBlankViewModel ViewModel => DataContext as TiltPartInBlankViewModel;

        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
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

        public void Destroy()
        {
            OnClosing();
            OnRelease();
        }
    }
}
