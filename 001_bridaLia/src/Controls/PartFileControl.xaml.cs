/*
 * Sets up the part-file open dialog and holds the state it edits. InitUserActionRecordings fills
 * openDialog's filter list from the global part-file filter string, restores the last used filter
 * and folder from AppGlobals, and then starts the dialog's recordings. ReleaseUserActionRecordings
 * stops them again. PartFileViewModel keeps a header, the chosen file path and one ProjectItem
 * that is rebuilt in place whenever the path changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using fmUtilities;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;
using Sylenix.Dental;
using Sylenix.Utils;
using Sylenix.AppBase;
using InfoBox;
using fmWPFBase.Controls;
using fmWPFApp.UserInterface;
using fmWPFApp.Controls;
using ComboBoxTree;
using System.Drawing;
using fmIPC;
using System.Linq;
using Gat.Controls;
using System.Runtime.CompilerServices;
using bridaLia;
using bridaLia.DataBinding;

namespace bridaLia.Controls
{
	/// <summary>
	/// Interaction logic for PartFileControl.xaml
	/// </summary>
	public partial class PartFileControl : UserControl, IDestroyable
	{
		/// <summary>
		/// Returns null when the DataContext is missing or is not a PartFileViewModel.
		/// </summary>
		public PartFileViewModel ViewModel
		{
			get
			{
				if (DataContext == null)
					return null;
				return DataContext as PartFileViewModel;
			}
		}
	
		public void AnimationStatus(bool running)
		{
		}
		
		/// <summary>
		/// Any exception raised here, including a bad cast of the stored filter index, is caught
		/// and shown in an error box, so the dialog can be left partly set up.
		/// </summary>
		public void InitUserActionRecordings()
		{
			try
			{
				string strExtensions = Globals.GetInstance().PartFileFilter(true);
				if (!string.IsNullOrEmpty(strExtensions))
				{
					// The string is read as alternating description and pattern entries. For
					// example, "A|*.a|B|*.b" gives two FileFilterItems.
					string[] arrExtFilters = StringUtil.SeperateString(strExtensions, '|');
					if (arrExtFilters != null && arrExtFilters.Length > 0)
					{
						List<FileFilterItem> Filter = new List<FileFilterItem>();
						for (int i = 0; i < arrExtFilters.Length; i += 2)
						{
							// An odd trailing entry has no partner, so it is dropped rather than
							// read past the end of the array.
							if (i + 1 >= arrExtFilters.Length)
								break;
							Filter.Add(new FileFilterItem(arrExtFilters[i], arrExtFilters[i + 1]));
						}
						openDialog.ViewModel.FileFilterExtensions = new ObservableCollection<FileFilterItem>(Filter);
						// The stored filter index is 1-based, so a value of 2 selects Filter[1].
						// An index that is out of range leaves the current selection as it is.
						if (AppGlobals.Instance().GetValue("lastUsedPartFilter") != null)
						{
							int iIndex = (int)AppGlobals.Instance().GetValue("lastUsedPartFilter") - 1;
							if (iIndex >= 0 && iIndex < Filter.Count)
								openDialog.ViewModel.SelectedFileFilterExtension = Filter[iIndex];
						}
						else
						{
							// Filter holds at least one item only when the split gave two or more
							// entries. With a single entry it is empty, and indexing it throws
							// into the catch below.
							openDialog.ViewModel.SelectedFileFilterExtension = Filter[0];
						}
					}
				}

				// Recordings start only after the filters have been assigned.
				openDialog.InitUserActionRecordings();

				string strLastModelFolder = AppGlobals.Instance().GetValue("lastUsedPartFolder") as string;
				if (!string.IsNullOrEmpty(strLastModelFolder))
					openDialog.SetFolderPath(strLastModelFolder);
			}
			catch (Exception ex)
			{
				LocString locError = new LocString("Msg_Title_Error", "Error");
				CustomMessageBox.ShowMessageBox(ex.Message, locError.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
			}
		}
		
		public void ReleaseUserActionRecordings()
		{
			if (openDialog != null)
				openDialog.ReleaseUserActionRecordings();
		}
		
		public virtual void EnableInteraction(bool enable)
		{
		}
	}

	/// <summary>
	/// Bindable state for the part-file control. Header and SelectedFile raise PropertyChanged only
	/// when their value actually changes.
	/// </summary>
	public class PartFileViewModel : DependencyObject, INotifyPropertyChanged
	{
		private string mHeader;
		private string mSelectedFile;
		private ProjectItem mSelectedItem;

		public PartFileViewModel()
		{
			// Created once, so SelectedItem always returns this same instance.
			mSelectedItem = new ProjectItem();
		}

		public void OnClosing()
		{
		}

		public string Header
		{
			get => mHeader;
			set
			{
				if (mHeader != value)
				{
					mHeader = value;
					NotifyPropertyChanged("Header");
				}
			}
		}

		public string SelectedFile
		{
			get => mSelectedFile;
			set
			{
				if (mSelectedFile != value)
				{
					mSelectedFile = value;
					// The existing ProjectItem is reinitialised from the new path instead of being
					// replaced. Because of this, no change notification is raised for
					// SelectedItem.
					mSelectedItem.ReinitFromInfo(new ModelDatabaseInfo(mSelectedFile), mSelectedFile);
					NotifyPropertyChanged("SelectedFile");
				}
			}
		}

		public ProjectItem SelectedItem => mSelectedItem;

		/// <summary>
		/// Every read creates a new grey brush with alpha 24 of 255, which is about 9% opacity.
		/// </summary>
		public System.Windows.Media.SolidColorBrush Background => new System.Windows.Media.SolidColorBrush()
			{ Color = new System.Windows.Media.Color() { R = 128, G = 128, B = 128, A = 24 } };

		public event PropertyChangedEventHandler PropertyChanged;
		
		private void NotifyPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
