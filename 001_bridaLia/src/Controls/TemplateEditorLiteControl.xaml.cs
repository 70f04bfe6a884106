/*
 * Hosts a TemplateEditorLiteViewModel as DataContext and runs its OnLoaded on the first Loaded
 * event only. Once the template is applied, it scrolls the profile and job lists to their selected
 * entries on the next layout pass. OnClosing detaches the load handlers and forwards to the view
 * model, and OnRelease forwards as well.
 */
using fmHyperDent;
using fmInterfaceBase.Commands;
using fmWPFBase.Controls.CustomControls;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;
using Sylenix.Dental;
using System;
using System.Windows.Controls;
using bridaLia.Controls;
using System.Windows.Threading;
using System.Windows;
using fmInterfaceBase.AppLogic;
using fmHyperDent.Commands;
using Sylenix.Utils;
using fmHyperDent.AppLogic;





namespace bridaLia.Controls
{
    /// <summary>
    /// Interaction logic for TemplateEditorLiteControl.xaml
    /// </summary>
    public partial class TemplateEditorLiteControl : UserControl
    {
        public TemplateEditorLiteControl()
        {
            InitializeComponent();
            
            this.DataContext = new TemplateEditorLiteViewModel();
            this.Loaded += OnLoadedFirst;
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;

        }


        #region dependency events

        /// <summary>
        /// Removes itself before calling the view model, so reloading the control does not load the
        /// view model a second time.
        /// </summary>
        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            this.Loaded -= OnLoadedFirst;
            this.ViewModel?.OnLoaded();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
        }
        
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            
        }

        public override void OnApplyTemplate()
        {
            // Runs on the first LayoutUpdated after the template is applied and unsubscribes at
            // once, because LayoutUpdated fires on every layout pass. UpdateLayout is called first
            // so the list items exist before ScrollIntoView. With no selection, the list goes to
            // the top instead.
            void layoutReadyMethod(object ds, EventArgs de)
            {
                this.LayoutUpdated -= layoutReadyMethod;
                profilesListView.UpdateLayout();
                profilesListView.Focus();

                if (this.ViewModel.SelectedProfile != null)
                {
                    // Bring the selected profile into view
                    profilesListView.ScrollIntoView(this.ViewModel.SelectedProfile);
                }
                else
                {
                    profilesListView.ScrollToTopOfView();
                }

                jobsLV.UpdateLayout();
                if (this.ViewModel.SelectedMillStrategyJob != null)
                {
                    // Bring the selected job into view
                    jobsLV.ScrollIntoView(this.ViewModel.SelectedMillStrategyJob);
                }
                else
                {
                    jobsLV.ScrollToTopOfView();
                }            
            }
            
            

            base.OnApplyTemplate();
            this.LayoutUpdated += layoutReadyMethod;      
        }


       

        #endregion


        #region Public Properties

        /// <summary>
        /// Null when the DataContext has been replaced by an object of another type.
        /// </summary>
        public TemplateEditorLiteViewModel ViewModel
        {
            get
            {
                return this.DataContext as TemplateEditorLiteViewModel;         
            }
        }
        #endregion


        #region Public

        /// <summary>
        /// Detaches the handlers attached in the constructor, including OnLoadedFirst in case
        /// Loaded never fired, then lets the view model close.
        /// </summary>
        public void OnClosing()
        {
            this.Loaded -= OnLoadedFirst;
            this.Loaded -= OnLoaded;
            
            this.Unloaded -= OnUnloaded;

            this.ViewModel?.OnClosing();
        }

        public void OnRelease()
        {
            this.ViewModel?.OnRelease();
        }

        #endregion
    }
}
