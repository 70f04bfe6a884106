using fmWPFApp.Controls;
using fmWPFApp.UserInterface;
using fmWPFBase.Controls;
using fmWPFBase.Controls.UserControls;
using fmWPFBase.Interfaces;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using fmWPFApp;
using bridaLia.Operation;

namespace bridaLia.Controls
{
    /// <summary>
    /// Logika interakcji dla klasy SinterpinSetControl.xaml
    /// </summary>
    public partial class SinterpinSetControl : UserControl, IToolbarProvider
    {
        /// <summary>
        /// Must match the page id used by UserInterfaceBuilder, or no toolbars are found.
        /// </summary>
        private const string SEL_ID = "SinterpinSet";   // id strony dla toolbara i wyszukaniu stron z nim zwaizanych

        private FrameworkElement mToolbar;      // aktualny toolbar
        public SinterpinSetControl()
        {
            InitializeComponent();
            InitializeToolbars();

            // The ViewModel property reads DataContext, so it returns null if DataContext is
            // replaced with another type. Every call through it is null-guarded.
            DataContext = new SinterpinSetViewModel();  // ustaw VM

            // eventy kontrolujce wygld przycisku returnToSetButton
            DependencyPropertyDescriptor.FromProperty(UIElement.IsMouseOverProperty, typeof(Button)).AddValueChanged(returnToSetButton, IsMouseOverPressedChanged);
            // AddValueChanged keeps a strong reference to this control until RemoveValueChanged is
            // called, so OnClosing must remove both handlers or the control stays in memory.
            DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(Button)).AddValueChanged(returnToSetButton, IsMouseOverPressedChanged);
            // The return button confirms the panel, so the set mode ends through its OKClose handler.
            returnToSetButton.Click += (s, e) => ViewModel?.OnOK();
   
            Loaded += OnLoadedFirst;

        }

        /// <summary>
        /// Pierwsze za³adowanie kontrolki
        /// </summary>
        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            // Unsubscribe first, because Loaded fires again each time the control is re-added to
            // the visual tree, and the view model's first-load setup must run only once.
            Loaded -= OnLoadedFirst;
            ViewModel?.OnLoadedFirst();
        }
             
        /// <summary>
        /// Do³¹czony ViewModel
        /// </summary>
        public SinterpinSetViewModel ViewModel => this.DataContext as SinterpinSetViewModel;

        /// <summary>
        /// Toolbar
        /// </summary>
        public FrameworkElement Toolbar
        {
            get
            {
                // The toolbar is built lazily. If the builder is missing, the field stays null and
                // the build is retried on the next get.
                if (mToolbar == null)
                {
                    mToolbar = UserInterfaceBuilder.GetInstance()?.GetBasicToolbar(SEL_ID);
                }
                return mToolbar;
            }
        }

        /// <summary>
        /// Zbudowanie toolbara
        /// </summary>
        private void InitializeToolbars()
        {
            var builder = UserInterfaceBuilder.GetInstance();   // pobierz UI builder w celu stworzenia toolbara
            if (builder != null)
            {
                var uiElements = builder.GetToolbarsForPage(SEL_ID); // pobierz poszczególne toolbary z UI buildera
                if (uiElements != null)
                {
                    foreach (var el in uiElements)
                    {
                        ToolbarGroupBox groupBox = el as ToolbarGroupBox;
                        if (groupBox != null)
                        {
                            // Only ToolbarGroupBox elements are added. The container stays visible
                            // once any group with visible elements has been added.
                            if (groupBox.CheckHasVisibleElements())
                            {
                                toolbarContainer.Visibility = Visibility.Visible;
                                toolbarContainer.Children.Add(el);
                            }
                            else if (toolbarContainer.Children.Count == 0)
                            {
                                toolbarContainer.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Zdarzenie wywouj¹ce pobranie kszta³tu przycisku powrotu
        /// </summary>
        private void IsMouseOverPressedChanged(object sender, EventArgs e)
        {
            // The handler is attached only to returnToSetButton, so the sender is that button.
            if (sender is CommandButton button)
            {
                // Either hover or press shows the negative icon. The plain icon returns only when
                // both are false.
                returnToSetButton.ImageSrc = (button.IsMouseOver || button.IsPressed) ? "prev_neg" : "prev";        // zmiana na przycisk negatywowy z ³adowanej
            }
        }

        /// <summary>
        /// Funkcja na zamkniêcie okna
        /// </summary>
        public void OnClosing()
        {
            // Removed here too, in case the control was closed before it was ever loaded.
            Loaded -= OnLoadedFirst;
            DependencyPropertyDescriptor.FromProperty(UIElement.IsMouseOverProperty, typeof(Button)).RemoveValueChanged(returnToSetButton, IsMouseOverPressedChanged);       
            DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(Button)).RemoveValueChanged(returnToSetButton, IsMouseOverPressedChanged);
            ViewModel?.OnClosing();     // wyrejestruj pozosta³e zdarzenia po stronie ViewModel
        }

        /// <summary>
        /// Funkcja na zwolnienie kontrolki
        /// </summary>
        public void OnRelease()
        {
            ViewModel?.OnRelease();
        }
    }
}
