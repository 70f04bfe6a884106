/*
 * Wraps a PonticSelectionViewModel built from a domain model and a list of selected objects, and
 * lets the host replace both through UpdateFromModel. The view model's OnLoaded runs once, on the
 * first load only. OnClosing detaches every load and unload handler before closing the view model,
 * and OnRelease is passed straight through. A basic toolbar keyed by a fixed identifier is
 * supplied on demand.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Sylenix.Dental;

using fmWPFApp.UserInterface;
using bridaLia.Operation;

namespace bridaLia.Controls
{
    /// <summary>
    /// Interaction logic for PonticSelectionControl.xaml
    /// </summary>
    public partial class PonticSelectionControl : UserControl, IToolbarProvider
    {
        private const string SEL_ID = "PonticSelection";

        FrameworkElement mToolbar;

        public PonticSelectionControl(DomainModel model, List<object> selectedObjects)
        {
            InitializeComponent();

            DataContext = new PonticSelectionViewModel(model, selectedObjects);
            Loaded += OnLoadedFirst;
            Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;
        }

        public void UpdateFromModel(DomainModel model, List<Object> selectedObjects)
        {
            ViewModel?.UpdateFromModel(model, selectedObjects);
        }

        void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            // One-shot handler: it removes itself, so later reloads skip the view model's
            // initialization.
            Loaded -= OnLoadedFirst;

            ViewModel?.OnLoaded();
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
        }
        void OnUnloaded(object sender, RoutedEventArgs e)
        {
        }

        public PonticSelectionViewModel ViewModel
        {
            get { return (DataContext as PonticSelectionViewModel); }
        }

        public FrameworkElement Toolbar
        {
            get
            {
                // Built lazily and cached; if the builder instance is unavailable, the field stays
                // null and the next access tries again.
                if (mToolbar == null)
                {
                    mToolbar = UserInterfaceBuilder.GetInstance()?.GetBasicToolbar(SEL_ID);
                }
                return mToolbar;
            }
        }

        #region IOperationControl

        public void OnClosing()
        {
            // All three handlers are detached, so a control closed before its first load does not
            // initialize the view model later.
            Loaded -= OnLoadedFirst;
            Loaded -= OnLoaded;
            this.Unloaded -= OnUnloaded;

            ViewModel?.OnClosing();
        }

        public void OnRelease()
        {
            ViewModel?.OnRelease();
        }

        #endregion
    }
}
