using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using Sylenix.Dental;
using fmWPFApp.Controls;
using fmWPFApp.UserInterface;
using fmWPFBase.Themes;
using bridaLia.Operation;

namespace bridaLia.Controls
{
    /// <summary>
    /// DrawUserDefAreaSet control content on the left of the operation UI with user lasso drawn mesh part for undercut calculation.
    /// </summary>
    public partial class DrawUserDefAreaSetControl : UserControl, IToolbarProvider
    {
        /// <summary>
        /// Page key used to fetch both the basic toolbar and the page toolbars from
        /// UserInterfaceBuilder.
        /// </summary>
        private const string SEL_ID = "DrawUserDefAreaSet";

        private FrameworkElement mToolbar;

        /// <summary>
        /// True while a mode change coming from drawModeChoiceBar is being written to
        /// DrawCornerType. This suppresses the echo back to the bar in OnPropertyChanged.
        /// </summary>
        private bool mIsDrawModeChanged;

        /// <summary>
        /// Contructor
        /// </summary>
        public DrawUserDefAreaSetControl()
        {
            InitializeComponent();

            InitializeToolbars();

            // define datacontext used for controls
            this.DataContext = new DrawUserDefAreaSetViewModel();

            this.ViewModel.PropertyChanged += OnPropertyChanged;

            // load is finished and // each load
            this.Loaded += OnLoadedFirst;
            this.Loaded += OnLoaded;
            // close
            this.Unloaded += OnUnloaded;
        }

        /// <summary>
        /// called after teh control is loaded first time
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            // Loaded fires on every entry into the visual tree. Removing this handler keeps the
            // default mode from being reset on later loads.
            this.Loaded -= OnLoadedFirst;

            if (drawModeChoiceBar != null)
            {
                // The bar is set to "curve" before the view model's first-load handling runs.
                drawModeChoiceBar.ActiveModeKey = "curve";
            }

            ViewModel?.OnLoadedFirst();
        }

        /// <summary>
        /// called each time the control is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnLoaded();
        }

        /// <summary>
        /// called each time the control is unloaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Detached on the first unload, so the view model gets OnUnloaded only once.
            this.Unloaded -= OnUnloaded;

            ViewModel?.OnUnloaded();
        }

        /// <summary>
        /// Gets DataContext of control as viewmodel
        /// </summary>
        public DrawUserDefAreaSetViewModel ViewModel
        {
            get { return this.DataContext as DrawUserDefAreaSetViewModel; }
        }

        /// <summary>
        /// Gets toolbar for this control.
        /// The toolbar is exchanged whenever the tray is collapsed or expanded.
        /// </summary>
        public FrameworkElement Toolbar
        {
            get
            {
                // Built on first access and cached. A null builder leaves it null, so the next
                // access tries again.
                if (this.mToolbar == null)
                {
                    this.mToolbar = UserInterfaceBuilder.GetInstance()?.GetBasicToolbar(SEL_ID);
                }
                return this.mToolbar;
            }
        }

        /// <summary>
        /// Initialize toolbars for this wizard page at the top of it
        /// </summary>
        private void InitializeToolbars()
        {
            UserInterfaceBuilder builder = UserInterfaceBuilder.GetInstance();
            if (builder != null)
            {
                List<UIElement> toolbars = builder.GetToolbarsForPage(SEL_ID);
                if (toolbars != null)
                {
                    // Only ToolbarGroupBox entries are used. Empty groups are not added. The
                    // container stays visible once a group has been added.
                    foreach (UIElement toolbar in toolbars)
                    {
                        ToolbarGroupBox toolbarGroupBox = toolbar as ToolbarGroupBox;
                        if (toolbarGroupBox != null)
                        {
                            if (toolbarGroupBox.CheckHasVisibleElements())
                            {
                                toolbarContainer.Visibility = Visibility.Visible;
                                this.toolbarContainer.Children.Add(toolbar);
                            }
                            else if (this.toolbarContainer.Children.Count == 0)
                            {
                                toolbarContainer.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when template changes
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (scrollViewer != null)
            {
                // Applies the ScrollViewer template first so HandleScrollViewer finds its template
                // parts.
                scrollViewer.ApplyTemplate();
                StyleGlobals.HandleScrollViewer(scrollViewer);
            }
        }

        /// <summary>
        /// handle property changes
        /// </summary>
        /// <param name="sender">control with property which has been changed</param>
        /// <param name="e">event data with name of property</param>
        public void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Syncs the bar with DrawCornerType: Curved is "curve", Sharp is "straightline",
            // Manual is "freehand". Changes started from the bar are skipped.
            if (e.PropertyName == "DrawCornerType" && drawModeChoiceBar != null && !mIsDrawModeChanged)
            {
                switch (ViewModel.DrawCornerType)
                {
                   case CornerType.Curved:
                        drawModeChoiceBar.ActiveModeKey = "curve";
                        break;
                    case CornerType.Sharp:
                        drawModeChoiceBar.ActiveModeKey = "straightline";
                        break;
                    case CornerType.Manual:
                        drawModeChoiceBar.ActiveModeKey = "freehand";
                        break;
                    // Corner types with no key leave the bar's selection as it is.
                    default:
                        break;
                }
            }
        }


        /// <summary>
        /// called, when user clicked the calculate undercuts button in the region defeinition UI
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">not used</param>
        private void OnCalculateUndercutsClick(object sender, RoutedEventArgs e)
        {
            ViewModel?.CalculateUndercuts();
        }

        /// <summary>
        /// called, when user clicked the create-as-Prepline button in the preline geneartion UI
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">not used</param>
        private void OnCreateAsPreplineClick(object sender, RoutedEventArgs e)
        {
            ViewModel?.CreateAsPrepline();
        }

        /// <summary>
        /// called, when user has clicked the cancel button in the the preline geneartion UI
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">not used</param>
        private void OnCancelCreationClick(object sender, RoutedEventArgs e)
        {
            ViewModel?.CancelCreation();
        }

        /// <summary>
        /// called from mode choice bar, if its mode has been changed
        /// </summary>
        /// <param name="modeKey">key of mode</param>
        public void OnDrawModeChanged(string modeKey)
        {
            // A null or empty key leaves DrawCornerType unchanged. Unknown keys fall through the
            // checks below with no effect.
            if (string.IsNullOrEmpty(modeKey))
            {
                return;
            }

            // The finally clears the flag on every return path, so later view-model changes still
            // reach the bar.
            try
            {
                this.mIsDrawModeChanged = true;

                if (modeKey == "curve")
                {
                    ViewModel.DrawCornerType = CornerType.Curved;
                    return;
                }

                if (modeKey == "straightline")
                {
                    ViewModel.DrawCornerType = CornerType.Sharp;
                    return;
                }

                if (modeKey == "freehand")
                {
                    ViewModel.DrawCornerType = CornerType.Manual;
                    return;
                }
            }
            finally
            {
                this.mIsDrawModeChanged = false;
            }
        }

        /// <summary>
        /// called from OK button in the operation UI
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">not used</param>
        private void OnOKClick(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnOK();
        }

        /// <summary>
        /// called, when the operation is finished
        /// </summary>
        public void OnClosing()
        {
            // Both Loaded handlers are removed so a later load cannot restart the view model after
            // the operation ends.
            this.Loaded -= OnLoadedFirst;
            this.Loaded -= OnLoaded;

            if (this.ViewModel != null)
            {
                // Unhooked before closing, so changes raised while the view model closes are not
                // pushed to this control.
                this.ViewModel.PropertyChanged -= this.OnPropertyChanged;
                this.ViewModel.OnClosing();
            }
        }

        /// <summary>
        /// called, when Control is released
        /// </summary>
        public void OnRelease()
        {
        }
    }
}
