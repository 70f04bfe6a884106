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
    /// UndercutSet control content on the left of the undercut operation UI with axis lock.
    /// </summary>
    public partial class UndercutSetControl : UserControl, IToolbarProvider
    {
        /// <summary>
        /// Page key used to fetch both the basic toolbar and the page toolbars from
        /// UserInterfaceBuilder.
        /// </summary>
        private const string SEL_ID = "UndercutSet";

        private FrameworkElement mToolbar;

        /// <summary>
        /// True while a mode change coming from initModeChoiceBar is being pushed into the view
        /// model. OnPropertyChanged then skips writing the key back to the same bar.
        /// </summary>
        private bool mIsInitModeChanged;

        /// <summary>
        /// Contructor
        /// </summary>
        public UndercutSetControl() : this(null)
        {
        }
        /// <summary>
        /// Contructor, will add an existing preline at once to the list of prepline candidates
        /// </summary>
        /// <param name="preSelected">preline to be added to predline candidates</param>
        public UndercutSetControl(PrepLine preSelected)
        {
            InitializeComponent();

            InitializeToolbars();

            // define datacontext used for controls
            this.DataContext = new UndercutSetViewModel(preSelected);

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
            // Loaded fires again each time the control re-enters the visual tree. Removing this
            // handler makes the setup below run once.
            this.Loaded -= OnLoadedFirst;

            ViewModel?.OnLoadedFirst();

            if (initModeChoiceBar != null)
            {
                // Start in automatic mode. The key strings here must match those tested in
                // OnInitModeChanged and OnPropertyChanged.
                initModeChoiceBar.ActiveModeKey = "automaticFromUndercuts";
            }

            if (rotAxisBar != null)
            {
                // The bar key is the enum name of AxisLock, so the axis bar's mode keys must equal
                // those names for the current lock to show as selected.
                rotAxisBar.ActiveModeKey = this.ViewModel.AxisLock.ToString();
            }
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
            // Detached on the first unload, so the view model gets OnUnloaded only once even if
            // the control is loaded again.
            this.Unloaded -= OnUnloaded;

            ViewModel?.OnUnloaded();
        }

        /// <summary>
        /// Gets DataContext of control as viewmodel
        /// </summary>
        public UndercutSetViewModel ViewModel
        {
            get { return this.DataContext as UndercutSetViewModel; }
        }

        /// <summary>
        /// Gets toolbar for this control.
        /// The toolbar is exchanged whenever the tray is collapsed or expanded.
        /// </summary>
        public FrameworkElement Toolbar
        {
            get
            {
                // Built on first access and cached for the life of the control. A null builder
                // leaves it null, so the next access tries again.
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
                    // Only ToolbarGroupBox entries are used. Groups with no visible elements are
                    // never added. The container is collapsed only while no group has been
                    // added.
                    foreach(UIElement toolbar in toolbars)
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
                // Forces the ScrollViewer template to be applied so its template parts exist
                // before HandleScrollViewer works on them.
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
            // Mirrors view-model changes onto the bar, except while the change started from the
            // bar itself.
            if (e.PropertyName == "DrawInitMode" && initModeChoiceBar != null && !mIsInitModeChanged)
            {
                switch (ViewModel.DrawInitMode)
                {
                   case SurfaceInitMode.ByUnderCutInsert:
                        initModeChoiceBar.ActiveModeKey = "selectFromUndercutArea";
                        break;
                    case SurfaceInitMode.AutomaticByUnderCuts:
                        initModeChoiceBar.ActiveModeKey = "automaticFromUndercuts";
                        break;
                    // Other init modes have no bar key, so the bar keeps its current selection.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// called, when user has clicked the create-as-Prepline button in the preline geneartion UI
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
        public void OnInitModeChanged(string modeKey)
        {
            // A null or empty key is ignored and leaves DrawInitMode unchanged.
            if (string.IsNullOrEmpty(modeKey))
            {
                return;
            }

            // The finally clears the flag on the early returns too. Without it, later view-model
            // changes would never reach the bar again.
            try
            {
                this.mIsInitModeChanged = true;

                if (modeKey == "selectFromUndercutArea")
                {
                    ViewModel.DrawInitMode = SurfaceInitMode.ByUnderCutInsert;
                    return;
                }

                if (modeKey == "automaticFromUndercuts")
                {
                    ViewModel.DrawInitMode = SurfaceInitMode.AutomaticByUnderCuts;
                    return;
                }
            }
            finally
            {
                this.mIsInitModeChanged = false;
            }
        }

        /// <summary>
        /// Called from rotAxisBar. An empty key is dropped; any other key is passed to the view
        /// model to interpret.
        /// </summary>
        public void OnRotAxisChanged(string modeKey)
        {
            if (string.IsNullOrEmpty(modeKey))
            {
                return;
            }

            ViewModel?.SetAxisLockFromKey(modeKey);
        }

        /// <summary>
        /// called from OK button in teh undercut operation UI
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
            // Removing OnLoadedFirst again does nothing if it already ran. Removing both handlers
            // stops a later load from restarting the view model after closing.
            this.Loaded -= OnLoadedFirst;
            this.Loaded -= OnLoaded;

            if (this.ViewModel != null)
            {
                // Unhooked before the view model closes, so property changes raised during or
                // after closing no longer update this control.
                this.ViewModel.PropertyChanged -= this.OnPropertyChanged;
                this.ViewModel.OnClosing();
            }
        }

        /// <summary>
        /// called, when Control is released
        /// </summary>
        public void OnRelease()
        {
            ViewModel?.OnRelease();
        }
    }
}
