/*
 * Command that asks for Yes/No confirmation and, on Yes, passes the selected item's database file
 * to ModelDatabaseManager.MoveModelDatabaseToArchive, then raises a static event with that item.
 * The selection is read through MItem's DataContext, which must be a ProjectManagerViewModel;
 * without one, Execute only ends the command. FireCommandEnded is called on every exit path of
 * Execute.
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
	/// This class is a command which moves blank models from the database and the file system to the archive.
	/// </summary>
	public class MoveProjectToArchive : fmInterfaceBase.Commands.Command
	{
		public delegate void MoveProjectToArchiveHandler(ProjectItem pItem);
		/// <summary>
		/// Static, so handlers are shared across all instances. It is raised only after a confirmed
		/// archive call has returned.
		/// </summary>
		public static event MoveProjectToArchiveHandler MoveProjectToArchiveEvent;

		#region M_MEMBERS
		/// <summary>
		/// Built lazily on the first GetLabel call and reused by every instance from then on.
		/// </summary>
		private static LocString mLabel;
		#endregion M_MEMBERS

		#region CONSTRUCTION
		public MoveProjectToArchive()
		{
		}
		#endregion CONSTRUCTION

		public MenuItem MItem
		{
			get; set;
		}

		/// <summary>
		/// Resolves to null unless MItem is set and its DataContext is a ProjectManagerViewModel.
		/// In that case it is that view model's SelectedItem.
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
				mLabel = new Sylenix.Utils.LocString("Form_Dialog_LoadBlank_MoveToArch", "Move to archive");

			return mLabel;
		}
		public static string GetIconName(CommandContext cc)
		{
			return "ExportDoc";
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
		/// Returns false only when the user declines. It returns true when the archive call ran,
		/// and also when no item was selected.
		/// </summary>
		public override bool Execute(CommandContext cc)
		{
			ProjectItem pItem = this.SelectedItem;
			if (pItem != null)
			{
				string dlgMessage = MultiLanguageUtil.TranslateStringID("Form_Dialog_LoadBlank_MoveBlanksToArch", "Move selected blanks to archive?");
				string dlgCaption = MultiLanguageUtil.TranslateStringID("Msg_Title_Warning", "Warning");
				InformationBoxButtons ibBtn = InformationBoxButtons.YesNo;
				InformationBoxIcon ibIcon = InformationBoxIcon.Question;
				InformationBoxResult result = CustomMessageBox.ShowMessageBox(dlgMessage, dlgCaption, ibBtn, ibIcon);
				if (result == InformationBoxResult.Yes)
				{
					//********************  MODEL Move to archive  *******
					{
						ModelDatabaseManager dbManager = new ModelDatabaseManager();
						// Listeners are notified only after this call returns, with the same item
						// whose file was moved.
						dbManager.MoveModelDatabaseToArchive(pItem.DatabaseFile);

						MoveProjectToArchiveEvent?.Invoke(pItem);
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
