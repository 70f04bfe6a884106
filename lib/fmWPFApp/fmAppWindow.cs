using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Graphics;
using fmWPFApp.AppLogic;
using fmWPFApp.Interaction.WPF;
using fmWPFApp.UserInterface;
using Sylenix.Dental;

namespace fmWPFApp
{
    /// <summary>
    /// Main window of a framework application. Life cycle: constructor (derived classes call
    /// LoadUserInterface), Loaded: OnLoad then CheckEnvironment, first render: OnPostLoad,
    /// closing: ShowFormClosingDialog, closed: CloseAllContents then Dispose(true).
    /// </summary>
    public class fmAppWindow : fmWPFBase.Window.ExtendedWindow
    {
        private bool mLoaded;
        private bool mPostLoaded;
        private bool mCloseImmediately;
        private bool mDisposed;
        private bool mUserInterfaceLoaded;
        private DomainModel mModel;
        private CommandContext mCommandContext;
        private ContextMenu mAppContextMenu;

        /// <summary>The window state before the last switch to full screen.</summary>
        protected WindowState mLastWindowState = WindowState.Normal;

        public fmAppWindow()
        {
            // The programs set the taskbar description and thumbnail buttons of the main window.
            TaskbarItemInfo = new System.Windows.Shell.TaskbarItemInfo();
            Loaded += OnWindowLoaded;
            ContentRendered += OnWindowContentRendered;
            PreviewKeyDown += OnWindowPreviewKeyDown;
            UIZoom.Register(this);
        }

        /// <summary>Fired by TriggerFullScreenChanged with the new full-screen state.</summary>
        public event Action<bool> FullScreenChanged;

        /// <summary>How the application was started.</summary>
        public StartupMode StartupBehavior { get; set; } = StartupMode.HD;

        /// <summary>The context menu of the model views; its placement target is the view container.</summary>
        public ContextMenu AppContextMenu
        {
            get { return mAppContextMenu; }
            set
            {
                mAppContextMenu = value;
                if (value != null)
                {
                    value.PlacementTarget = GetViewContainer();
                }
            }
        }

        #region Model, view and context
        /// <summary>The domain model of the application.</summary>
        public virtual DomainModel Model
        {
            get { return mModel; }
            set { mModel = value; }
        }

        /// <summary>The model view that currently has the user's attention.</summary>
        public virtual IModelView ModelView => null;

        /// <summary>The selection of the current model view.</summary>
        public virtual ObjectSelection ObjectSelection => ModelView?.Selection;

        /// <summary>The command context of the current model view.</summary>
        public CommandContext CommandContext => GetCommandContext();

        /// <summary>The command context of the current model view (one per view, created on first use).</summary>
        public virtual CommandContext GetCommandContext()
        {
            IModelView modelView = ModelView;
            if (modelView == null)
            {
                return null;
            }
            if (mCommandContext == null || mCommandContext.ModelView != modelView)
            {
                mCommandContext = new CommandContext(modelView);
            }
            return mCommandContext;
        }

        /// <summary>Runs a command in the application's command handler.</summary>
        public bool CommandExe(Command cmd)
        {
            CommandHandler handler = CommandHandler.GetInstance();
            return handler != null && cmd != null && handler.CommandExe(cmd);
        }
        #endregion

        #region Life cycle
        /// <summary>Builds the user interface described for this product (toolbars, menus, shortcuts).</summary>
        public void LoadUserInterface()
        {
            UserInterfaceBuilder.GetInstance().Load();
            mUserInterfaceLoaded = true;
            UpdateUIBuilder();
        }

        /// <summary>Refreshes the built user interface, e.g. the enabled state of its commands.</summary>
        public void UpdateUIBuilder()
        {
            UserInterfaceBuilder.GetInstance().Update();
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>Called once after the window has loaded.</summary>
        public virtual void OnLoad()
        {
        }

        /// <summary>Called once after OnLoad, when the window is first rendered.</summary>
        public virtual void OnPostLoad()
        {
        }

        /// <summary>Checks the environment the application runs in; derived windows add their checks.</summary>
        protected virtual void CheckEnvironment()
        {
            if (!mUserInterfaceLoaded)
            {
                LoadUserInterface();
            }
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            if (mLoaded)
            {
                return;
            }
            mLoaded = true;
            OnLoad();
            CheckEnvironment();
        }

        private void OnWindowContentRendered(object sender, EventArgs e)
        {
            if (mPostLoaded || !mLoaded)
            {
                return;
            }
            mPostLoaded = true;
            OnPostLoad();
        }

        private void OnWindowPreviewKeyDown(object sender, KeyEventArgs e)
        {
            AppNavigations.Instance.RaiseKeyDown(e);
            if (!e.Handled)
            {
                // The key combination as the command trigger dialog records it (Forms keys).
                System.Windows.Forms.Keys keyData = (System.Windows.Forms.Keys)KeyInterop.VirtualKeyFromKey(e.Key == Key.System ? e.SystemKey : e.Key);
                keyData |= (Keyboard.Modifiers & ModifierKeys.Control) != 0 ? System.Windows.Forms.Keys.Control : System.Windows.Forms.Keys.None;
                keyData |= (Keyboard.Modifiers & ModifierKeys.Shift) != 0 ? System.Windows.Forms.Keys.Shift : System.Windows.Forms.Keys.None;
                keyData |= (Keyboard.Modifiers & ModifierKeys.Alt) != 0 ? System.Windows.Forms.Keys.Alt : System.Windows.Forms.Keys.None;
                e.Handled = Commands.WPFCommandUtil.RunCommandTrigger(keyData);
            }
        }

        /// <summary>Asks the user whether the application may close; false keeps it open.</summary>
        protected virtual bool ShowFormClosingDialog()
        {
            return true;
        }

        /// <summary>Closes the window without asking.</summary>
        public void CloseFormImmediately()
        {
            mCloseImmediately = true;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel && !mCloseImmediately && !ShowFormClosingDialog())
            {
                e.Cancel = true;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Dispose(true);
        }

        protected override void CloseAllContents()
        {
            base.CloseAllContents();
            CommandHandler.GetInstance()?.EndAllCommands();
        }

        /// <summary>Releases what the window holds; may be called more than once.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (mDisposed)
            {
                return;
            }
            if (disposing)
            {
                Loaded -= OnWindowLoaded;
                ContentRendered -= OnWindowContentRendered;
                PreviewKeyDown -= OnWindowPreviewKeyDown;
                UIZoom.Deregister(this);
                mCommandContext = null;
            }
            mDisposed = true;
        }
        #endregion

        #region Window state
        /// <summary>Shows (restoring a minimized window) or hides the window.</summary>
        public void ShowWindow(bool show)
        {
            if (show)
            {
                Show();
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = mLastWindowState;
                }
                Activate();
            }
            else
            {
                Hide();
            }
        }

        /// <summary>Tells the listeners that full screen was switched on or off.</summary>
        protected void TriggerFullScreenChanged(bool isFullScreen)
        {
            FullScreenChanged?.Invoke(isFullScreen);
        }

        /// <summary>Called when the zoom of the window's user interface changes (maximize, full screen).</summary>
        public virtual void OnWindowZoomChanged(bool wasMaximizedBefore)
        {
        }

        /// <summary>Called when the header logo image has changed.</summary>
        public virtual void HeaderLogoChanged()
        {
        }

        /// <summary>Handles parts that a macro put into the tray.</summary>
        protected virtual void MacroHandler_HandlePartsInTray()
        {
        }
        #endregion

        #region Containers
        /// <summary>The children of the main content panel.</summary>
        public virtual UIElementCollection GetMainContainer()
        {
            return (Content as Panel)?.Children;
        }

        /// <summary>The children of the panel that holds the top bar.</summary>
        public virtual UIElementCollection GetTopBarContainer()
        {
            return GetMainContainer();
        }

        /// <summary>The element that holds the model views.</summary>
        public virtual UIElement GetViewContainer()
        {
            return Content as UIElement;
        }

        /// <summary>The element that holds the operation panels.</summary>
        public virtual UIElement GetOperationContainer()
        {
            return Content as UIElement;
        }

        /// <summary>The element that holds controls shown above everything else.</summary>
        public virtual UIElement GetTopControlContainer()
        {
            return Content as UIElement;
        }

        /// <summary>The element at the base of the window (e.g. for process panels).</summary>
        public virtual UIElement GetBaseControlContainer()
        {
            return Content as UIElement;
        }

        /// <summary>Shows or hides a control in the main content.</summary>
        public virtual void ShowContentControl(UIElement control, bool show)
        {
            ShowInContainer(GetMainContainer(), control, show);
        }

        /// <summary>Shows or hides a control on top of the other controls.</summary>
        public virtual void ShowTopControl(UIElement control, bool show)
        {
            ShowInContainer((GetTopControlContainer() as Panel)?.Children, control, show);
        }

        /// <summary>Shows or hides a control in the focus area of the views.</summary>
        public virtual void ShowFocusAreaControl(UIElement control, bool show)
        {
            ShowInContainer((GetViewContainer() as Panel)?.Children, control, show);
        }

        private static void ShowInContainer(UIElementCollection children, UIElement control, bool show)
        {
            if (children == null || control == null)
            {
                return;
            }
            if (show && !children.Contains(control))
            {
                children.Add(control);
            }
            else if (!show)
            {
                children.Remove(control);
            }
        }
        #endregion
    }
}
