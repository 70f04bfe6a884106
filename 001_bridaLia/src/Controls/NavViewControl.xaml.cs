/*
 * Hosts the navigation toolbar area. It owns a NavViewModel for the view flags, puts in the view
 * menu toolbar that fits the current scene view, and offers slots for a main view control and for
 * transient toolbars. On first load it hooks both the view model and itself to the model view
 * handler. Each view change replaces the menu, and each flag change finds the matching button in
 * that menu by name, caches it and updates its image. A menu swap clears the cached buttons, and
 * Destroy reverses the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using bridaLia.AppLogic;
using fmWPFApp.UserInterface;
using fmWPFBase.Controls.UserControls;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;

namespace bridaLia.Controls
{
    /// <summary>
    /// Interaction logic for NavViewControl.xaml
    /// </summary>
    public partial class NavViewControl : UserControl, IDestroyable
    {
        public NavViewControl()
        {
            InitializeComponent();

            this.DataContext = new NavViewModel();
            ViewModel.PropertyChanged += OnPropertyChanged;

            this.Loaded += OnLoadedFirst;
        }

        public NavViewModel ViewModel => this.DataContext as NavViewModel;

        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            this.Loaded -= OnLoadedFirst;

            // With false, no check runs now, so the flags stay false until the controller draws a
            // frame outside a smooth view change.
            ViewModel?.OnLoadedFirst(false);

            ModelViewHandler mvHandler = ModelViewHandler.Instance;
            if (mvHandler != null)
            {
                mvHandler.ModelViewChangedEvent += OnModelViewChanged;
                // The window shows its first view before its children are loaded: take it up.
                if (mvHandler.CurrentSceneView != null)
                {
                    OnModelViewChanged(mvHandler.CurrentSceneView, false);
                }
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsInTopView")
            {
                if (topButton == null)
                {
                    // The menu comes from the toolbar builder at run time rather than from this
                    // control's XAML, so the button is searched for in the visual tree on first
                    // use. If it is not found, the update is skipped and the search runs again on
                    // the next notification.
                    topButton = VisualUtil.FindChild<CommandButton>(this, "SetViewTopButton");
                }
                if (topButton != null)
                {
                    topButton.ImageSrc = ViewModel.IsInTopView ? "SetViewTopHighlight_48" : "SetViewTop_48";
                }
            }
            else if (e.PropertyName == "IsInBottomView")
            {
                if (bottomButton == null)
                {
                    bottomButton = VisualUtil.FindChild<CommandButton>(this, "SetViewBottomButton");
                }
                if (bottomButton != null)
                {
                    bottomButton.ImageSrc = ViewModel.IsInBottomView ? "SetViewBottomHighlight_48" : "SetViewBottom_48";
                }
            }
            else if (e.PropertyName == "IsInFrontView")
            {
                if (frontButton == null)
                {
                    frontButton = VisualUtil.FindChild<CommandButton>(this, "SetViewFrontButton");
                }
                if (frontButton != null)
                {
                    frontButton.ImageSrc = ViewModel.IsInFrontView ? "SetViewFrontHighlight_48" : "SetViewFront_48";
                }
            }
            else if (e.PropertyName == "IsInBackView")
            {
                if (backButton == null)
                {
                    backButton = VisualUtil.FindChild<CommandButton>(this, "SetViewBackButton");
                }
                if (backButton != null)
                {
                    backButton.ImageSrc = ViewModel.IsInBackView ? "SetViewBackHighlight_48" : "SetViewBack_48";
                }
            }
            else if (e.PropertyName == "IsInLeftView")
            {
                if (leftButton == null)
                {
                    leftButton = VisualUtil.FindChild<CommandButton>(this, "SetViewLeftButton");
                }
                if (leftButton != null)
                {
                    leftButton.ImageSrc = ViewModel.IsInLeftView ? "SetViewLeftHighlight_48" : "SetViewLeft_48";
                }
            }
            else if (e.PropertyName == "IsInRightView")
            {
                if (rightButton == null)
                {
                    rightButton = VisualUtil.FindChild<CommandButton>(this, "SetViewRightButton");
                }
                if (rightButton != null)
                {
                    rightButton.ImageSrc = ViewModel.IsInRightView ? "SetViewRightHighlight_48" : "SetViewRight_48";
                }
            }
        }

        /// <summary>
        /// Lazily filled caches of the current menu's view buttons; null means not yet looked up or
        /// not found.
        /// </summary>
        private CommandButton topButton = null;
        private CommandButton bottomButton = null;
        private CommandButton frontButton = null;
        private CommandButton backButton = null;
        private CommandButton leftButton = null;
        private CommandButton rightButton = null;

        private void OnModelViewChanged(SceneView sceneView, bool isFirstUse)
        {
            // Only the two prepare scene views get the separate toolbar set; any other view type,
            // and a null view (where both 'is' tests are false), gets "ViewMenu".
            var toolbarName = (sceneView is PrepareInqueueSceneView || sceneView is PrepareNestedSceneView) ? "ViewMenuPrepare" : "ViewMenu";
            // If there is no builder or it returns no toolbar, the current menu and the button
            // caches stay as they are.
            FrameworkElement newViewMenu = UserInterfaceBuilder.GetInstance()?.GetToolbarForSet(toolbarName);
            if (newViewMenu != null)
            {
                Grid.SetColumn(newViewMenu, 0);
                Grid.SetRow(newViewMenu, 0);
                newViewMenu.HorizontalAlignment = HorizontalAlignment.Center;

                // Column 0, row 0 of commandGrid holds one menu at a time, so the previous one is
                // taken out before the new one goes in.
                if (mViewMenu != null)
                {
                    this.commandGrid.Children.Remove(mViewMenu);
                }
                this.commandGrid.Children.Add(newViewMenu);

                // The new menu's buttons get their image only when their flag next changes,
                // because the view model raises a notification only when a value changes.
                mViewMenu = newViewMenu;
                // The buttons to highlight are those of the new menu: looked up again on the next change.
                topButton = bottomButton = frontButton = backButton = leftButton = rightButton = null;
            }
        }

        /// <summary>
        /// Menu currently shown in commandGrid; null until the first view change yields a toolbar.
        /// </summary>
        private FrameworkElement mViewMenu = null;

        public void AddMainViewControl(FrameworkElement element)
        {
            if (element != null)
            {
                // Placed at column 1, row 5 of mainGrid and centred; a null element is ignored.
                System.Windows.Controls.Grid.SetColumn(element, 1);
                System.Windows.Controls.Grid.SetRow(element, 5);

                element.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;

                this.mainGrid.Children.Add(element);
            }
        }

        public void AddVolatileToolbar(FrameworkElement toolbar)
        {
            if (toolbar == null)
            {
                return;
            }

            // The Contains check makes adding a toolbar that is already shown a no-op; the
            // centring of the grid is applied again on each real add.
            if (this.volatileGrid != null && !this.volatileGrid.Children.Contains(toolbar))
            {
                this.volatileGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                this.volatileGrid.Children.Add(toolbar);
            }
        }

        public void RemoveVolatileToolbar(FrameworkElement toolbar)
        {
            if (toolbar == null)
            {
                return;
            }

            // Removing null or a toolbar that is not in the grid does nothing, so callers need not
            // check first.
            if (this.volatileGrid != null && this.volatileGrid.Children.Contains(toolbar))
            {
                this.volatileGrid.Children.Remove(toolbar);
            }
        }

        public void Destroy()
        {
            // Mirrors OnLoadedFirst: the Loaded handler, the model view subscription and the view
            // model's own hooks are all undone here.
            this.Loaded -= OnLoadedFirst;

            ModelViewHandler mvHandler = ModelViewHandler.Instance;
            if (mvHandler != null)
            {
                mvHandler.ModelViewChangedEvent -= OnModelViewChanged;
            }

            if (ViewModel != null)
            {
                ViewModel.PropertyChanged -= OnPropertyChanged;

                // OnRelease detaches the view model from the model view handler and from the
                // current controller's draw event.
                ViewModel.OnRelease();
            }
        }
    }
}
