/*
 * Rebuilds the main window each time the model view handler reports a new scene view. It swaps the
 * scene's model view into the views grid, adding a tray beside it for split-screen blank scenes.
 * It also updates the operation header and panel, picks a context menu from the scene ID, and
 * shows or hides controls that belong to particular scenes. Then it re-registers keyboard bindings
 * for command buttons. The key bindings added in one pass are stored so the next pass can remove
 * them from the window. The previous scene view is kept so it can be passed to the navigation
 * update together with the new one.
 */
using fmHyperDentExpress.Companion;
using dorviTor.Controls;
using bridaLia.AppLogic;
using fmInterfaceBase.Interaction.Graphics;
using fmUtilities;
using fmWPFApp;
using fmWPFApp.AppLogic;
using fmWPFApp.Commands;
using fmWPFApp.Controls;
using fmWPFApp.Interaction.WPF;
using fmWPFApp.UserInterface;
using fmWPFBase;
using fmWPFBase.Controls.UserControls;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MouseEventArgs = fmInterfaceBase.Interaction.Events.MouseEventArgs;

namespace dorviTor.AppLogic
{
    public sealed partial class ModelViewListener : IDestroyable
    {
        /// <summary>
        /// Set only when a change is flagged as first use; its model view is the one that receives
        /// the context menu open and query handlers here.
        /// </summary>
        private SceneView mFirstSceneView;
        /// <summary>
        /// Scene view from the last completed change, or null before any change. Passed to the
        /// navigation update as the previous view and read by the navigation handler.
        /// </summary>
        private SceneView mLastSceneView;

        /// <summary>
        /// Key bindings this listener added to the main window in the last button pass. Created
        /// lazily on the first add, and emptied before each new pass.
        /// </summary>
        private List<KeyBinding> mMainContainerBindings;
        /// <summary>
        /// Command buttons met during scans, each held once; created lazily on first use.
        /// </summary>
        private List<object> mButtonsToBind;

        public ModelViewListener()
        {
            //General ModelView events
            ModelViewHandler.Instance.ModelViewIntializeEvent += this.OnModelViewIntialize;
            // Handlers are attached before Intialize is called so that events raised during
            // initialization reach this listener.
            ModelViewHandler.Instance.ModelViewChangedEvent += this.OnModelViewChanged;
            ModelViewHandler.Instance.Intialize();
        }

        #region Main Window

        public void OnLoad()
        {
            // Builds the button key bindings, then runs the navigation update for the current
            // scene view against the last one handled, which is still null if no change has
            // arrived.
            UpdateMainContainerButtonBindings();
            UpdateNavigationBindings(ModelViewHandler.Instance.CurrentSceneView, mLastSceneView);
        }

        private void OnModelViewIntialize()
        {
            // Unsubscribes itself, so the wizard manager is notified at most once by this listener
            // even if the event fires again.
            ModelViewHandler.Instance.ModelViewIntializeEvent -= this.OnModelViewIntialize;
            WizardStepManager.Instance.OnInitializeModelViews();
        }

        #endregion Main Window

        #region ModelView

        private void OnOpenContextMenu(MouseEventArgs e)
        {
            var mainWindow = Globals.GetInstance().GetMainAppWindow() as fmAppWindow;
            if (mainWindow?.AppContextMenu != null)
            {
                // The Opened handler is attached just before opening, so the empty-menu check runs
                // on this opening.
                mainWindow.AppContextMenu.Opened += this.OnContextOpened;
                mainWindow.AppContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Closes the menu straight after it opens when none of its items is a visible UIElement; a
        /// menu holding only collapsed or non-element items is shut at once.
        /// </summary>
        private void OnContextOpened(object sender, RoutedEventArgs e)
        {
            var context = sender as ContextMenu;
            if (context != null)
            {
                // Detached first, so the check runs once for each open request.
                context.Opened -= OnContextOpened;
                var hasContent = false;
                foreach (var item in context.Items)
                {
                    var ele = item as UIElement;
                    // Items that are not UIElements count as hidden through the null fallback to
                    // false.
                    if (ele?.IsVisible ?? false)
                    {
                        hasContent = true;
                        break;
                    }
                }
                if (!hasContent)
                {
                    context.IsOpen = false;
                }
            }
        }

        private bool OnIsContextMenuOpened()
        {
            var mainWindow = Globals.GetInstance().GetMainAppWindow() as fmAppWindow;
            return mainWindow?.AppContextMenu != null && mainWindow.AppContextMenu.IsVisible;
        }

        private void OnModelViewChanged(SceneView sceneView, bool isFirstUse)
        {
            // Nothing changes when the scene or its model view is missing, or when the main window
            // is not a dorviTorWindow; mLastSceneView then keeps its old value.
            if (sceneView?.ModelView == null)
            {
                return;
            }
            var mainWindow = Globals.GetInstance()?.GetMainAppWindow() as dorviTorWindow;
            if (mainWindow == null)
            {
                return;
            }

            //For initial context menu configuration
            if (isFirstUse)
            {
                mFirstSceneView = sceneView;
                mFirstSceneView.ModelView.OpenContextMenu += this.OnOpenContextMenu;
                mFirstSceneView.ModelView.IsContextMenuOpened += this.OnIsContextMenuOpened;
            }

            // Defaults to false when there is no wizard manager or no current step.
            bool showOperations = WizardStepManager.Instance?.WizardStep_Current?.ShowOperations ?? false;

            #region Views

            if (mainWindow.viewsGrid != null)
            {
                // Children are collected first and removed afterwards, because removing them
                // inside the foreach over Children would invalidate the enumerator.
                var remove = new List<UIElement>();
                foreach (UIElement child in mainWindow.viewsGrid.Children)
                {
                    if (child != null && child as IModelView != null)
                        remove.Add(child);
                }
                foreach (UIElement child in remove)
                {
                    if (child != null)
                        mainWindow.viewsGrid.Children.Remove(child);
                }

                // Default layout: column 2 gets all the star width (1 star against 0) and column 1
                // gets 0 px, so only the model view shows.
                mainWindow.viewsGrid.ColumnDefinitions[0].Width = new GridLength(0, GridUnitType.Star);
                mainWindow.viewsGrid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Pixel);
                mainWindow.viewsGrid.ColumnDefinitions[2].Width = new GridLength(1, GridUnitType.Star);

                // The new model view always goes into column 2, the star column that fills the
                // grid.
                Grid.SetColumn(sceneView.ModelView as UIElement, 2);
                mainWindow.viewsGrid.Children.Add(sceneView.ModelView as UIElement);

                if (sceneView is BlankSceneView blankSceneView
                    && blankSceneView.ModelViewTray != null
                    && blankSceneView.UseSplitScreen)
                {
                    // Split layout: the tray gets one third of the star width and the model view
                    // two thirds, with 5 px between them. For example, 905 px splits into 300, 5
                    // and 600.
                    mainWindow.viewsGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                    mainWindow.viewsGrid.ColumnDefinitions[1].Width = new GridLength(5, GridUnitType.Pixel);
                    mainWindow.viewsGrid.ColumnDefinitions[2].Width = new GridLength(2, GridUnitType.Star);

                    Grid.SetColumn(blankSceneView.ModelViewTray as UIElement, 0);
                    mainWindow.viewsGrid.Children.Add(blankSceneView.ModelViewTray as UIElement);

                    if (mainWindow.viewsSplitter != null)
                    {
                        mainWindow.viewsSplitter.Visibility = Visibility.Visible;
                    }
                }
            }

            #endregion Views

            #region Operations

            if (mainWindow.operationHeaderGrid != null)
            {
                // The header shows only when the handler is initialized and the current step shows
                // operations.
                mainWindow.operationHeaderGrid.Visibility = ModelViewHandler.Instance.IsInitialized
                    && showOperations ? Visibility.Visible : Visibility.Collapsed;
            }

            //Update operations
            if (ModelViewHandler.Instance.IsInitialized)
            {
                if (mainWindow.operationTextBlock != null)
                {
                    mainWindow.operationTextBlock.Text = string.Empty;
                    mainWindow.operationHeaderGrid.Visibility = Visibility.Collapsed;
                }
                if (mainWindow.operationImage != null)
                {
                    mainWindow.operationImage.Visibility = Visibility.Visible;
                    mainWindow.operationImage.Source = null;
                }
                if (mainWindow.operationGrid != null)
                {
                    // The old operation view is always removed; the new scene's view is added only
                    // when operations are shown.
                    mainWindow.operationGrid.Children.Clear();
                    if (showOperations && sceneView.OperationView != null)
                    {
                        mainWindow.operationGrid.Children.Add(sceneView.OperationView);
                    }
                }
            }
            #endregion Operations

            #region ContextMenu

            ContextMenu contextMenu = null;
            var allowSystemMenu = true;

            // The three prepare IDs also hide the operation toolbar. Unknown IDs, or a lookup that
            // returns null, fall back to the main menu. If that is null too, the window keeps its
            // current menu.
            switch (sceneView.ID)
            {
                case "prepare":
                case "prepareNested":
                case "prepareInqueue":
                    contextMenu = ContextMenuHandler.Instance.GetContextMenuFromID("prepareContextMenu");
                    allowSystemMenu = false;
                    break;
                case "checkup":
                    contextMenu = ContextMenuHandler.Instance.GetContextMenuFromID("checkupContextMenu");
                    break;
                case "loadpart":
                    contextMenu = ContextMenuHandler.Instance.GetContextMenuFromID("loadPartContextMenu");
                    break;
            }

            if (contextMenu == null)
            {
                contextMenu = ContextMenuHandler.Instance.GetMainMenu();
            }
            if (contextMenu != null)
            {
                mainWindow.AppContextMenu = contextMenu;
            }

            //Operation toolbar
            var operationToolbar = mainWindow.FindChild<CommandButtonToolbar>("operationToolbar");
            if (operationToolbar != null)
            {
                operationToolbar.Visibility = allowSystemMenu ? Visibility.Visible : Visibility.Collapsed;
            }

            #endregion ContextMenu

            #region EnvironmentControl

            // Shown only when CommonUtil.IsFromBaseType reports the scene view against
            // NestingSceneView.
            var environmentCtrl = mainWindow.FindChild<EnvironmentControl>("");
            if (environmentCtrl != null)
            {
                environmentCtrl.Visibility = CommonUtil.IsFromBaseType(typeof(NestingSceneView), sceneView)
                    ? Visibility.Visible : Visibility.Collapsed;
            }

            #endregion EnvironmentControl

            #region PreparePartMessagesControl

            var preparePartMessagesCtrl = mainWindow.FindChild<PreparePartMessagesControl>("");
            if (preparePartMessagesCtrl != null)
            {
                // Shown when the scene view matches either prepare scene type according to
                // CommonUtil.IsFromBaseType.
                preparePartMessagesCtrl.Visibility = CommonUtil.IsFromBaseType(typeof(PrepareNestedSceneView), sceneView)
                    || CommonUtil.IsFromBaseType(typeof(PrepareInqueueSceneView), sceneView) ? Visibility.Visible
                    : Visibility.Collapsed;
            }
            #endregion PreparePartMessagesControl

            //Button bindings
            UpdateMainContainerButtonBindings();

            //Navigation bindings
            UpdateNavigationBindings(sceneView, mLastSceneView);
            // Recorded after the navigation update, so that call receives the previous view as its
            // second argument.
            mLastSceneView = sceneView;
        }

        /// <summary>
        /// Removes the window's key bindings from the last pass, then rescans the main and top bar
        /// containers to add them again.
        /// </summary>
        private void UpdateMainContainerButtonBindings()
        {
            var mainWindow = Globals.GetInstance().GetMainAppWindow() as dorviTorWindow;
            if (mainWindow == null)
            {
                return;
            }

            if (this.mMainContainerBindings != null)
            {
                foreach (var binding in mMainContainerBindings)
                {
                    if (binding != null)
                    {
                        mainWindow.InputBindings.Remove(binding);
                    }
                }
                mMainContainerBindings.Clear();
            }

            UpdateCollectionButtonBindings(mainWindow.GetMainContainer());
            UpdateCollectionButtonBindings(mainWindow.GetTopBarContainer());
        }

        /// <summary>
        /// For each element, collects its descendant visuals. Drop-down button content is walked
        /// separately and its visuals are added too. Every command button found is then handled.
        /// </summary>
        private void UpdateCollectionButtonBindings(UIElementCollection collection)
        {
            if (collection == null)
            {
                return;
            }

            foreach (UIElement element in collection)
            {
                if (element != null)
                {
                    var childVisuals = new List<object>();
                    element.GetChildVisuals(childVisuals, true);
                    if (childVisuals != null)
                    {
                        var controls = new List<object>();
                        foreach (var childVisual in childVisuals)
                        {
                            if (childVisual != null)
                            {
                                controls.Add(childVisual);
                                var dropDownButton = childVisual as Xceed.Wpf.Toolkit.DropDownButton;
                                if (dropDownButton != null)
                                {
                                    var visuals = new List<object>();
                                    var contentVisual = dropDownButton.DropDownContent != null
                                         ? dropDownButton.DropDownContent as DependencyObject : null;
                                    if (contentVisual != null)
                                    {
                                        contentVisual.GetChildVisuals(visuals, true);
                                        if (visuals != null)
                                        {
                                            controls.AddRange(visuals);
                                        }
                                    }
                                }
                            }
                        }
                        // Controls that are not CommandButtons become null here, and
                        // HandleCommandButton ignores them.
                        foreach (var control in controls.WhereNotNull())
                        {
                            var cmdButton = control as CommandButton;
                            this.HandleCommandButton(cmdButton);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every button that has a command is recorded. Only visible or toolbar buttons get a key
        /// binding, and they also get shortcut text when none is set.
        /// </summary>
        private void HandleCommandButton(CommandButton button)
        {
            if (button == null || button.Command == null)
            {
                return;
            }

            AddButton(button);

            if (!button.UsedInToolbar && button.Visibility != Visibility.Visible)
            {
                return;
            }

            var appCmd = button.Command as AppCommand;
            // A command that is not an AppCommand gives null, so no binding is added.
            this.HandleButtonBinding(appCmd);
            if (string.IsNullOrEmpty(button.InputGestureText))
            {
                button.InputGestureText = UserInterfaceBuilder.GetInstance().GetShortcutText(appCmd);
            }
        }

        private void HandleButtonBinding(AppCommand appCmd)
        {
            if (appCmd == null)
            {
                return;
            }

            // Only bindings that are actually returned are tracked, so the next pass removes just
            // those.
            var binding = WPFCommandUtil.AddInputBinding(appCmd.CmdEntry);
            if (binding != null)
            {
                if (mMainContainerBindings == null)
                {
                    mMainContainerBindings = new List<KeyBinding>();
                }
                mMainContainerBindings.Add(binding);
            }
        }

        #endregion ModelView

        #region Button Binding

        private void AddButton(object obj)
        {
            if (mButtonsToBind == null)
            {
                mButtonsToBind = new List<object>();
            }

            // Non-CommandButton objects and duplicates are skipped.
            if ((obj is CommandButton)
                && !mButtonsToBind.Contains(obj))
            {
                mButtonsToBind.Add(obj);
            }
        }

        #endregion Button Binding

        #region Navigation Binding

        public event WPFNavigationBinding.NavigationChangedHandler NavigationChanged;

        /// <summary>
        /// Start notifications are dropped when the last scene view is an OpenGL model view that
        /// the mouse is not over. Stop notifications are always raised.
        /// </summary>
        private void OnNavigationChanged(bool started)
        {
            if (started)
            {
                if (mLastSceneView.ModelView is WPFOpenGLModelView wpfModelView && !wpfModelView.IsMouseOver)
                    return;
            }
            {
                NavigationChanged?.Invoke(started);
            }
        }

        #endregion Navigation Binding
    }
}
