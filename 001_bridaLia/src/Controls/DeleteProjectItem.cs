/*
 * Command that asks for Yes/No confirmation and, on Yes, passes the selected item's database file
 * to ModelDatabaseManager.RemoveModelDatabase, then raises a static event with that item. The item
 * is taken from the menu item's DataContext, so MItem must be set to a menu item bound to a
 * ProjectManagerViewModel before Execute runs; otherwise Execute does nothing. Every path through
 * Execute ends with FireCommandEnded.
 */
using System.Windows;
using System.Windows.Controls;
using fmInterfaceBase.Commands;
using fmWPFApp;
using Sylenix.AppBase;
using Sylenix.Dental;
using fmWPFBase.Utilities;
using Sylenix.Utils;
using InfoBox;
using fmWPFBase.Controls;

using System.Linq;
using bridaLia.DataBinding;

namespace bridaLia.Controls
{
	/// <summary>
	/// This class is a command which deletes the selected blank model from the database and the file system.
	/// </summary>
	public class DeleteProjectItem : fmInterfaceBase.Commands.Command
	{
		public delegate void ProjectItemDeletedHandler(ProjectItem pItem);
		/// <summary>
		/// Static, so one subscription covers all instances. It is raised only after a confirmed
		/// removal call has returned, and it carries the item that was passed to it.
		/// </summary>
		public static event ProjectItemDeletedHandler ProjectItemDeletedEvent;

		#region M_MEMBERS
		/// <summary>
		/// Created on the first GetLabel call and shared by every instance after that.
		/// </summary>
		private static LocString mLabel;
		#endregion M_MEMBERS

		#region CONSTRUCTION
		public DeleteProjectItem()
		{
		}
		#endregion CONSTRUCTION

		public MenuItem MItem
		{
			get; set;
		}

		/// <summary>
		/// Null when MItem is unset, has no DataContext, or its DataContext is not a
		/// ProjectManagerViewModel. Otherwise it is the view model's current selection at the
		/// moment of the call.
		/// </summary>
		public ProjectItem SelectedItem
		{
			get
			{
				if (MItem == null)
					return null;

				if (MItem.DataContext == null)
					return null;

				ProjectManagerViewModel pmViewModel = MItem.DataContext as ProjectManagerViewModel;

				if (pmViewModel == null)
					return null;

				return pmViewModel.SelectedItem;
			}
		}

		#region M_MEMBERS - PUBLIC
		public static bool CanAlwaysBeExecuted()
		{
			return true;
		}
		public static LocString GetLabel(CommandContext cc)
		{
			if (mLabel == null)
				mLabel = new Sylenix.Utils.LocString("General_Delete", "Delete");

			return mLabel;
		}
		public static string GetIconName(CommandContext cc)
		{
			return "delete";
		}
		public static bool CanBeExecuted(CommandContext cc)
		{
			return true;
		}
		public override bool PreExecute(CommandContext cc)
		{
			if (!CanBeExecuted(cc))
				return false;

			return true;
		}
		public override void PostExecute(CommandContext cc)
		{
			base.PostExecute(cc);
		}
		/// <summary>
		/// Returns false only when the user answers No. It returns true both when the removal ran
		/// and when nothing was selected, so the dialog result alone decides whether anything is
		/// removed.
		/// </summary>
		public override bool Execute(CommandContext cc)
		{
			ProjectItem pItem = this.SelectedItem;
			if (pItem != null)
			{
				string dlgMessage = MultiLanguageUtil.TranslateStringID( "Form_Dialog_LoadBlank_DeleteBlanks", "Delete selected blanks?");
				string dlgCaption = MultiLanguageUtil.TranslateStringID("Msg_Title_Warning", "Warning");
				InformationBoxButtons ibBtn = InformationBoxButtons.YesNo;
				InformationBoxIcon ibIcon = InformationBoxIcon.Question;
				InformationBoxResult result = CustomMessageBox.ShowMessageBox(dlgMessage, dlgCaption, ibBtn, ibIcon);
				if (result == InformationBoxResult.Yes)
				{
					//********************  MODEL  Delete from database *******
					{
						ModelDatabaseManager dbManager = new ModelDatabaseManager();
						// The event is raised after this call returns, so listeners run once the
						// removal request has completed.
						dbManager.RemoveModelDatabase(pItem.DatabaseFile);

						ProjectItemDeletedEvent?.Invoke(pItem);
					}
					//********************  MODEL  ***************************
					this.FireCommandEnded();
					return true;
				}
				else
				{
					this.FireCommandEnded();
					return false;
				}
			}
			else
			{
				this.FireCommandEnded();    //Required for clean shutdown
				return true;
			}
		}
		#endregion M_MEMBERS - PUBLIC
	}
}
