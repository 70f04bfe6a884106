/*
 * Shows a touch control at the bottom of the main window while a move-part or move-connector
 * command runs and touch navigation is on. The constructor subscribes to the command handler's
 * running event. Each matching command gets a new control, which is added to the main container
 * and recorded in a command-to-control map, and the command's CommandEnded event is hooked. When
 * the command ends, that hook is removed and the control leaves both the map and the container.
 * Destroy detaches from the running event.
 */
using Sylenix.Dental;
using fmHyperDent.Commands;
using bridaLia.Controls;
using fmInterfaceBase.Commands;
using fmUtilities;
using fmWPFApp;
using fmWPFBase.Interfaces;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace bridaLia.AppLogic
{
    public class InteractionEnhancer : IDestroyable
    {
        /// <summary>
        /// Touch control elements shown for running commands
        /// </summary>
        private Dictionary<Command, UIElement> mCmdToUIElement;

        public InteractionEnhancer()
        {
            if (CommandHandler.GetInstance() != null)
                CommandHandler.GetInstance().CommandRunningEvent += OnCommandStarted;
        }

        public void Destroy() 
        {
            if (CommandHandler.GetInstance() != null)
                CommandHandler.GetInstance().CommandRunningEvent -= OnCommandStarted;
        }

        /// <summary>
        /// Touch navigation is on only when the enableTouchManipulation setting is true and
        /// navigationModeTouchControl equals the NavTouch mode; a missing mode setting counts as 0,
        /// and without AppGlobals it is off.
        /// </summary>
        private bool NavTouchEnabled
        {
            get
            {
                bool bState = false;

                if (AppGlobals.Instance() != null)
                {
                    bool bTouchActive = (bool)AppGlobals.Instance().GetValue("enableTouchManipulation"); ;
                    object oValue = AppGlobals.Instance().GetValue("navigationModeTouchControl");
                    int iNavModeTouchControl = oValue != null ? (int)oValue : 0;

                    bool bNavTouchControl = (iNavModeTouchControl == (int)PerspectiveNavigation.ModeTouch.NavTouch);
                    bState = bTouchActive && bNavTouchControl;
                }

                return bState;
            }
        }

        private void OnCommandStarted(Command cmd)
        {
            if (cmd == null)
            {
                return;
            }

            if (!NavTouchEnabled)
            {
                return;
            }

            // check cmd type
            if (CommonUtil.IsFromBaseType(typeof(MovePart), cmd))
            {
                // MovePart is tested before MoveConnector; commands of any other type get no
                // control.
                NavTouchMovePart navTouchMovePart = new NavTouchMovePart();
                PositionToBottom(navTouchMovePart);
                AddControl(cmd, navTouchMovePart);
            }
            else if (CommonUtil.IsFromBaseType(typeof(MoveConnector), cmd))
            {
                NavTouchMoveConnector navTouchMoveConnector = new NavTouchMoveConnector();
                PositionToBottom(navTouchMoveConnector);
                AddControl(cmd, navTouchMoveConnector);
            }
        }

        private void OnCommandEnded(Command which)
        {
            if (which == null)
            {
                return;
            }
            // The handler is detached first, so it runs once per command even when the method
            // returns early below.
            which.CommandEnded -= OnCommandEnded;

            if (!NavTouchEnabled)
            {
                return;
            }

            // remove command touch control element
            UIElementCollection mainContainer = GetMainContainer();
            if (mainContainer != null)
            {
                // The map may not exist yet if no control was ever added; creating it here keeps
                // the lookup from failing on null.
                if (mCmdToUIElement == null)
                {
                    mCmdToUIElement = new Dictionary<Command, UIElement>();
                }
                UIElement uiElement = null;
                if (mCmdToUIElement.TryGetValue(which, out uiElement))
                {
                    // The map entry is removed as well, so the command and its control are released.
                    mCmdToUIElement.Remove(which);
                    mainContainer.Remove(uiElement);
                }
            }
        }

        private UIElementCollection GetMainContainer()
        {
            Window mainAppWindow = Globals.GetInstance() != null ? Globals.GetInstance().GetMainAppWindow() : null;
            fmAppWindow appWindow = mainAppWindow != null ? mainAppWindow as fmAppWindow : null;
            if (appWindow == null)
            {
                return null;
            }

            return appWindow.GetMainContainer();
        }

        private void AddControl(Command cmd, FrameworkElement control)
        {
            if ((cmd == null) || (control == null))
            {
                return;
            }

            // The end handler is hooked even when no main container is found; the command's end
            // then finds no map entry and removes nothing.
            cmd.CommandEnded += OnCommandEnded;

            // add command touch control element
            UIElementCollection mainContainer = GetMainContainer();
            if (mainContainer != null)
            {
                if (mCmdToUIElement == null)
                {
                    mCmdToUIElement = new Dictionary<Command, UIElement>();
                }
                mCmdToUIElement.Add(cmd, control);
                mainContainer.Add(control);
            }
        }

        private void PositionToBottom(FrameworkElement control)
        {
            if (control == null)
            {
                return;
            }

            // A 28-unit margin on every side keeps the control off the window edges while it sits
            // centered at the bottom.
            control.Margin = new Thickness(28, 28, 28, 28);
            control.HorizontalAlignment = HorizontalAlignment.Center;
            control.VerticalAlignment = VerticalAlignment.Bottom;
        }
    }
}
