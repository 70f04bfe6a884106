using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Sylenix.Dental;
using fmWPFApp.LinkItem;
using bridaLia.DataBinding;
using fmInterfaceBase.Components;
using fmUtilities;
using fmWPFBase.Utilities;
using Xceed.Wpf.Toolkit;
using fmWPFBase.Controls.CustomControls;
using fmWPFBase.Interfaces;
using fmWPFApp.Controls;
using Sylenix.Utils;
using RgbColor = Sylenix.Utils.RgbColor;

namespace bridaLia.Controls
{
	/// <summary>
	/// A drop-down button whose content is filled for the part bound to its DataContext each time
	/// it opens. It hands the part to a PartMessagesControl found in the drop-down content and
	/// shows the part's properties in a DentalPropertyGrid there.
	/// </summary>
	public class PartMessagesDropDownButton : DropDownButton, IDestroyable
	{
		public PartMessagesDropDownButton()
		{
			Opened += OnOpened;
		}

		private void OnOpened(object sender, RoutedEventArgs e)
		{
			// Running on every open keeps the content matched to whatever PartBlankItem is
			// currently bound.
			SetPart();
		}
		
		/// <summary>
		/// Property names kept out of the property grid.
		/// </summary>
		private static readonly List<string> PartHiddenProps = new List<string>{ "parttemplate" };
		
		private void SetPart()
		{
			if (DataContext == null)
				return;
			
			// Anything other than a PartBlankItem leaves the drop-down content unchanged.
			PartBlankItem pbi = DataContext as PartBlankItem;
			if (pbi == null)
				return;

			if (DropDownContent == null)
				return;
			
			var partMsgControl = VisualUtil.FindChild<PartMessagesControl>(DropDownContent as DependencyObject, string.Empty);
			if (partMsgControl != null && partMsgControl.ViewModel != null)
				partMsgControl.ViewModel.NestedPart = pbi.Part;
			
			var partPropGrid = VisualUtil.FindChild<DentalPropertyGrid>(DropDownContent as DependencyObject, string.Empty);;
			// The property grid is filled only when a PartMessagesControl with a view model was
			// also found.
			if (partPropGrid != null && partMsgControl?.ViewModel != null)
				partPropGrid.SelectedObject = new PartPropertyDictionary(pbi.Part, PartHiddenProps);
		}

		/// <summary>
		/// Removes the Opened handler added in the constructor.
		/// </summary>
		public virtual void Destroy()
		{
			Opened -= OnOpened;
		}
	}

}
