/*
 * Shows a model preview and an intended-material picker for a part file. Changes on
 * PartPreviewViewModel are pushed into partModelView and materialComboBox, and the NestedPart
 * loaded by the view is copied back into the view model. Material picks from the combo box flow
 * back into ViewModel.IntendedMaterial. mMaterialChangedEnabled stops the control's own combo box
 * updates from being echoed back.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using InfoBox;
using ComboBoxTree;
using bridaLia;
using fmWPFApp.DataBinding;
using Sylenix.Dental;
using fmWPFBase.Interfaces;
using fmWPFBase.Controls.CustomControls;
using Sylenix.Utils;
using Sylenix.AppBase;
using bridaLia.DataBinding;
using Gat.Controls;

namespace bridaLia.Controls
{
	/// <summary>
	/// Interaction logic for PartPreviewControl.xaml
	/// </summary>
	public partial class PartPreviewControl : UserControl, IDestroyable
	{
		public PartPreviewControl()
		{
			InitializeComponent();

			DataContext = new PartPreviewViewModel();

			ViewModel.PropertyChanged += ViewModel_PropertyChanged;
			Loaded += OnLoadedFirst;
		}

		public PartPreviewViewModel ViewModel
		{
			get
			{
				if (DataContext == null)
					return null;
				return DataContext as PartPreviewViewModel;
			}
		}
		
		private void OnLoadedFirst(object sender, RoutedEventArgs e)
		{
			Loaded -= OnLoadedFirst;
			// Runs only once per control because the handler removes itself first.
			ViewModel.OnLoaded();
		}
		
		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				// Set before the branches below change the combo box, so
				// OnMaterialSelectedItemChanged ignores the selection changes that follow.
				mMaterialChangedEnabled = false;
				if (e.PropertyName == "PartFilePath")
				{
					// A new path is loaded only while the preview is shown. Otherwise it is picked
					// up when ShowModelPreview turns on.
					if (ViewModel.ShowModelPreview)
					{
						partModelView.SetPart(ViewModel.PartFilePath);
						
						if (ViewModel.ShowModelMeasure)
							partModelView.SetDrawModeBoundingBox(ViewModel.MeasureCoord);

						ViewModel.NestedPart = partModelView.NestedPart;
					}
					
				}
				else if (e.PropertyName == "ShowModelPreview")
				{
					if (ViewModel.ShowModelPreview)
						partModelView.SetPart(ViewModel.PartFilePath);
					else
						partModelView.SetPart(null);
					
					ViewModel.NestedPart = partModelView.NestedPart;
				}
				else if (e.PropertyName == "MeasureCoord")
				{
					partModelView.SetDrawModeBoundingBox(ViewModel.MeasureCoord);
				}
				else if (e.PropertyName == "IntendedMaterialTreeItem")
				{
					materialComboBox.SelectedItem = ViewModel.IntendedMaterialTreeItem;
					materialComboBox.SelectedValue = ViewModel.IntendedMaterialTreeItem;
    			}
			}
			catch (Exception ex)
			{
				// Errors from loading or measuring are shown in a message box. The finally block
				// still re-enables material changes.
				CustomMessageBox.ShowMessageBox(ex.Message, Globals.GetInstance().TranslatedAppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
			}
			finally
			{
				mMaterialChangedEnabled = true;
			}
		}

		private bool mMaterialChangedEnabled = true;

		/// <summary>
		/// Items that are not MaterialHierarchyViewModel give a null material, which clears
		/// IntendedMaterial.
		/// </summary>
		private void OnMaterialSelectedItemChanged(object sender, object selectedItem)
		{
			if (!mMaterialChangedEnabled)
				return;

			if (ViewModel == null)
				return;

			Material material = (selectedItem as MaterialHierarchyViewModel)?.Material;

			if (!AllowSetGroupForIntendedMaterial)
			{
				// A group material is refused unless the setting allows it. The combo box is reset
				// to the current intended material with the guard off, so the reset is not treated
				// as a new pick.
				if (material != null && material.IsAGroup)
				{
					try
					{
						mMaterialChangedEnabled = false;

						materialComboBox.SelectedItem = ViewModel.IntendedMaterialTreeItem;
						materialComboBox.SelectedValue = ViewModel.IntendedMaterialTreeItem;

					}
					finally
					{
						mMaterialChangedEnabled = true;
					}
					
					return;
				}
			}

			ViewModel.IntendedMaterial = material;
		}

		private bool AllowSetGroupForIntendedMaterial
		{
			get
			{
				// A missing setting counts as false. A stored value that is not a bool makes the
				// cast throw.
				object value = Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("allowSetGroupForIntendedMaterial");
				return value != null && (bool)value;
			}
		}
		
		/// <summary>
		/// Disposes the preview view and detaches from the view model before calling its OnClosing.
		/// </summary>
		public void Destroy()
		{
			Loaded -= OnLoadedFirst;

			if (partModelView != null)
				partModelView.Dispose();
			
			if (ViewModel != null)
			{
				ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
				ViewModel.OnClosing();
			}
		}
    }
}
