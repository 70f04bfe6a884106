/*
 * Hosts the part tag set panel. The constructor builds the page's toolbar groups, attaches a new
 * PartTagSetViewModel as data context and wires the return button, whose image swaps while hovered
 * or pressed and whose click confirms through the view model. The view model's first-load step
 * runs once, on the first Loaded event. OnClosing detaches the load and property-change handlers
 * and then passes closing on to the view model, while OnRelease passes release straight through.
 */
namespace bridaLia.Controls
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using bridaLia.Operation;
    using fmWPFApp.Controls;
    using fmWPFApp.UserInterface;
    using fmWPFBase.Controls.UserControls;

    public partial class PartTagSetControl : UserControl, IToolbarProvider
    {
        /// <summary>
        /// One page key serves both lookups on the builder: the toolbar groups and the basic
        /// toolbar.
        /// </summary>
        private const string SEL_ID = "PartTagSet";
        private FrameworkElement mToolbar;

        public PartTagSetControl()
        {
            InitializeComponent();
            InitializeToolbars();

            // ViewModel reads back this DataContext, so if something else replaces it, ViewModel
            // is null and every forwarding call does nothing.
            this.DataContext = new PartTagSetViewModel();

            // Property-change hooks let one handler serve both hover and press; they must be
            // removed again in OnClosing.
            DependencyPropertyDescriptor
                .FromProperty(UIElement.IsMouseOverProperty, typeof(Button))
                .AddValueChanged(returnToSetButton, IsMouseOverPressedChanged);

            DependencyPropertyDescriptor
                .FromProperty(ButtonBase.IsPressedProperty, typeof(Button))
                .AddValueChanged(returnToSetButton, IsMouseOverPressedChanged);

            // The return button confirms the panel, so the set mode ends through its OKClose handler.
            returnToSetButton.Click += (s, e) => ViewModel?.OnOK();

            Loaded += this.OnLoadedFirst;
        }

        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first keeps the view model's first-load step from repeating when the
            // control is unloaded and loaded again.
            Loaded -= this.OnLoadedFirst;
            ViewModel?.OnLoadedFirst();
        }

        public PartTagSetViewModel ViewModel => this.DataContext as PartTagSetViewModel;

        public FrameworkElement Toolbar
        {
            get
            {
                // Built lazily and cached; if the builder or toolbar is absent it stays null and
                // is fetched again on the next read.
                if (mToolbar == null)
                    mToolbar = UserInterfaceBuilder.GetInstance()?.GetBasicToolbar(SEL_ID);
                return mToolbar;
            }
        }

        private void InitializeToolbars()
        {
            var builder = UserInterfaceBuilder.GetInstance();
            if (builder == null) return;

            var groupBoxes = builder.GetToolbarsForPage(SEL_ID);
            if (groupBoxes == null) return;

            foreach (var box in groupBoxes)
            {
                // Entries that are not ToolbarGroupBox are skipped and never added to the strip.
                if (box is ToolbarGroupBox groupBox)
                {
                    if (groupBox.CheckHasVisibleElements())
                    {
                        toolbarContainer.Visibility = Visibility.Visible;
                        toolbarContainer.Children.Add(box);
                    }
                    else
                    {
                        // A group without visible items collapses the strip only while no earlier
                        // group has been added to it. This only changes visibility; items already
                        // added stay in the container.
                        if (toolbarContainer.Children.Count == 0)
                            toolbarContainer.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private void IsMouseOverPressedChanged(object sender, EventArgs e)
        {
            if (sender is CommandButton commandButton)
            {
                // With hover true and pressed false the image becomes "prev_neg"; with both false
                // it returns to "prev". A sender that is not a CommandButton leaves the image
                // unchanged.
                returnToSetButton.ImageSrc = commandButton.IsMouseOver || commandButton.IsPressed ? "prev_neg" : "prev";
            }
        }

        public void OnClosing()
        {
            // Removing it here also covers a control that closes before it ever loaded.
            Loaded -= this.OnLoadedFirst;
            DependencyPropertyDescriptor
                .FromProperty(UIElement.IsMouseOverProperty, typeof(Button))
                .RemoveValueChanged(returnToSetButton, IsMouseOverPressedChanged);

            DependencyPropertyDescriptor
                .FromProperty(ButtonBase.IsPressedProperty, typeof(Button))
                .RemoveValueChanged(returnToSetButton, IsMouseOverPressedChanged);

            ViewModel?.OnClosing();
        }

        public void OnRelease()
        {
            ViewModel?.OnRelease();
        }
    }
}
