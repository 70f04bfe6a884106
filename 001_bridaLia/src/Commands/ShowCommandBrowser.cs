using System;
using System.Windows;
using System.Windows.Forms;
using System.Collections.Generic;

using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction;
using bridaLia.Debugging.Command;
using InfoBox;
using fmWPFBase;
using fmWPFBase.Utilities;
using Sylenix.Dental;
using Sylenix.Graphics;
using Sylenix.Geo;
using Globals = fmWPFBase.Globals;
using Sylenix.Utils;

namespace bridaLia.Commands
{
	/// <summary>
	/// Opens the command browser window at most once, owned by the main window.
	/// </summary>
	public class ShowCommandBrowser : InstantCommand
	{
		/**
		 *	Constructor.
		 */
		public ShowCommandBrowser()
		{
			mCanBeInterrupted   = false;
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
				mLabel = new LocString("...", "Browse Command related content");
			}
			return mLabel;
		}

		/**
		 *	Returns a list of commands that can be executed while this command is running.
		 *
		 *	@param cc Command context.
		 *	@return List of command types.
		 */
		public override List<Type> GetValidCommandsInContext(CommandContext cc)
		{
			return base.GetValidCommandsInContext(cc);
		}


		/**
		 *	Static function returns if command can be executed in given context.
		 *
		 *	@param cc Command context.
		 *	@return True if command can be executed.
		 */
		public static bool CanBeExecuted(CommandContext cc)
		{
			return(true);
		}

		/**
		 *	Static function returns if command can show button.
		 *
		 *	@returns True if checks fine.
		 */
		public static bool CanAlwaysBeExecuted()
		{
			return(true);
		}

		/**
		 *	The main command logic.
		 *
		 *	@param cc Command context.
		 *	@return False to abort rest of sequence.
		 */
		public override bool Execute(CommandContext cc)
		{
			try
			{
				CommandBrowserWindow win = new CommandBrowserWindow();
				Window parent = Globals.GetInstance().GetMainAppWindow();

				if (parent != null)
				{
					// Avoid duplicate windows.
					if (parent.OwnedWindows != null)
					{
						foreach (Window ownerWin in parent.OwnedWindows)
						{
							// An already open browser makes the command end without opening a
							// second one; the window created above is never shown.
							if (ownerWin != null && ownerWin is CommandBrowserWindow)
							{
                                FireCommandEnded();
								return true;
							}
						}
					}

					// Ownership keeps the window above the main window and lets the duplicate
					// check find it through OwnedWindows.
					win.Owner = parent;
					win.Icon = parent.Icon;
				}

				win.Show();
			}
			catch(Exception e)
			{
				// Any failure is shown to the user and the command still ends, so the command
				// system is not left waiting.
				InfoBox.CustomMessageBox.ShowMessageBox(e.Message, Globals.GetInstance().TranslatedAppName, InformationBoxButtons.OK, InformationBoxIcon.Error);
                FireCommandEnded();
                return false;
			}
            FireCommandEnded();
            return true;
		}
	}
}
