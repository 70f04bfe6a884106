using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using fmInterfaceBase.Interaction;
using fmInterfaceBase.Interaction.Graphics;

using bridaLia.Controls;
using bridaLia.Operation;
using fmHyperDent.Commands;
using Sylenix.Graphics;
using Sylenix.Geo;
using Sylenix.Dental;
using Sylenix.Utils;

namespace bridaLia.Commands
{
	/// <summary>
	/// Mode command that shows the connector panel and keeps running until the panel reports
	/// OK/close or Escape is pressed, while the connector commands listed below can run inside it.
	/// </summary>
	public class SetConnectorMode : Command
	{

		private ConnectorSetControl mConnectorSetControl;
		private KeyEventHandler mKeyDownHandler = null;
		private KeyEventHandler mKeyUpHandler = null;
    
		public SetConnectorMode()
		{
			// The command can be interrupted without being cancelled, so the panel stays open
			// while nested connector commands run.
			mCanBeInterrupted = true;
			mCancelOnInterrupt = false;
			mCanSelectionBeChanged = true;
		}

		/**
		 *	Static function returns if command can be executed in given context.
		 *
		 *	@param cc Command context.
		 *	@return True if command can be executed.
		 */
		public static bool CanBeExecuted(CommandContext cc)
		{
			if (cc == null)
			{
				return false;
			}

			if (!CanBeShown(cc))
			{
				return false;
			}
			return true;
		}

		public static bool CanBeShown(CommandContext cc)
		{
			if (cc == null)
			{
				return false;
			}

			// The mode is offered only if some blank holds at least one part without tool paths,
			// not locked by system or user, and allowing connectors.
			List<BlankModel> usedBlankModels = cc.GetUsedBlankModels();
			if (usedBlankModels != null)
			{
				foreach (BlankModel blankModel in usedBlankModels)
				{
					if (blankModel?.GetBlank() != null)
					{
						bool found = false;
						NestedPart[] parts = blankModel?.GetParts();
						if (parts != null && parts.Length > 0)
						{
							foreach (NestedPart part in parts)
							{
								if(part != null
									&& part.GetToolPathsExist() == false
									&& part.GetSystemLocked() == false
									&& part.GetUserLocked() == false
									&& part.SetConnectorsAllowed == true)
								{
									found = true;
									break;
								}
							}
						}
						// One qualifying part in any blank is enough, so the outer loop stops at
						// the first match.
						if (found == true)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/**
		 *	Static function returns the localized label that should be shown in GUI to represent this
		 *	command.
		 *
		 *	@param cc Command context.
		 *	@return A software defined label from the localization system.
		 */
		private static LocString mLabel;
		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
			{
				mLabel = new LocString("Form_Operation_SetConnectors", "Set connectors");
			}
			return mLabel;
		}

		/**
		 *	Static function returns the name of the icon that should be shown in GUI to represent this
		 *	command.
		 *
		 *	@param cc Command context.
		 *  @return The name of the icon.
		 */
		public static string GetIconName(CommandContext cc)
		{
			return "ShowOperationConnectorPanel";
		}

		/**
		 *	Returns a list of commands that can be executed while this command is running.
		 *
		 *	@param cc Command context.
		 *	@return List of command types.
		 */
		public override List<Type> GetValidCommandsInContext(CommandContext cc)
		{
			List<Type> list = base.GetValidCommandsInContext(cc);

			list.Add(typeof(SelectedConnectors));
			list.Add(typeof(SetConnector));
			list.Add(typeof(SetConnectorManual));
			list.Add(typeof(SetTraverse));
			list.Add(typeof(SuggestConnectors));
			list.Add(typeof(SetScrewchannelConnector));
			list.Add(typeof(MoveConnector));
			list.Add(typeof(DeleteConnector));

			list.Add(typeof(BuildingElementSettingsDialog));
			return list;
		}

		/**
		 *	Called before the command is executed. If it returns false, no further executing will
		 *	happen.
		 *
		 *	@param cc Command context.
		 *	@return False to abort entire execution.
		 */
		public override bool PreExecute(CommandContext cc)
		{
			if (cc == null)
			{
				return false;
			}
			// Stored before the check so KeyDown can reach the controller through mCc later.
			mCc = cc;

			if (!CanBeExecuted(cc))
			{
				return false;
			}

			mConnectorSetControl = new ConnectorSetControl();
			// The panel is registered with the set-mode manager; PostExecute removes it again, so
			// every insert must be matched there.
			SetModeOperationManager.Instance.InsertSetModeControl(mConnectorSetControl, GetLabel(cc), GetIconName(cc));
			if (mConnectorSetControl.ViewModel != null)
			{
				// Unsubscribed in PostExecute, so the view model does not keep this command alive.
				mConnectorSetControl.ViewModel.OKClose += OnOKClose;
			}

			// Keyboard handling
			mKeyDownHandler = this.KeyDown;
			// Pushed handlers are popped in PostExecute only when the field is set, which keeps
			// the navigation stack balanced.
			cc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);

			return true;
		}

		public override void PostExecute(CommandContext cc)
		{
			if (mConnectorSetControl != null)
			{
				if (mConnectorSetControl.ViewModel != null)
				{
					mConnectorSetControl.ViewModel.OKClose -= OnOKClose;
				}

				// Closing is signalled before release and before removal from the manager.
				mConnectorSetControl.OnClosing();
				mConnectorSetControl.OnRelease();
				SetModeOperationManager.Instance.RemoveSetModeControl(mConnectorSetControl);
			}

			// Keyboard handling
			if (mKeyDownHandler != null)
			{
				cc.NavigationStack.PopKeyDownHandler();
			}
			mKeyDownHandler = null;
			// mKeyUpHandler is never set here, so this pop does not run and no key-up handler is
			// pushed.
			if (mKeyUpHandler != null)
			{
				cc.NavigationStack.PopKeyUpHandler();
			}
			mKeyUpHandler = null;
		}

		/**
		 *	The main command logic.
		 *
		 *	@param cc Command context.
		 *	@return False to abort rest of sequence.
		 */
		public override bool Execute(CommandContext cc)
		{
			// All work happens through the panel and key events; the command ends through
			// FireCommandEnded.
			return true;
		}

		/**
		 *	If command has been completed with either a "execution" or "cancel"
		 */
		private void OnOKClose(object sender)
		{
			FireCommandEnded();
		}

		/**
		 * Key input
		 */
		public void KeyDown(object sender, KeyEventArgs e)
		{
			bool action = KeyStroke(e.Key, e.Modifiers);
			// Keys this command does not consume go on to the view controller, so normal
			// navigation keys keep working.
			if (!action && mCc.Controller != null)
			{
				mCc.Controller.KeyDown(sender, e);
			}
		}

		public override bool KeyStroke(Keys key, ModifierKeys modifiers)
		{
			if (key == Keys.Escape)
			{
				FireCommandEnded();
				return true;
			}
			return false;
		}
	}
}
