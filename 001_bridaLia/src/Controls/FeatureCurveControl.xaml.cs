/*
 * Hosts a FeatureCurveViewModel that the control creates as its own DataContext, and forwards the
 * control's lifecycle to it. On the first Loaded the control calls OnLoaded and sets the mode bar
 * to the selected curve type. It then calls OnLayouted after the next layout pass. Destroy calls
 * OnClosing. Mode keys from the bar are parsed back into FeatureCurveType.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;
using Sylenix.Dental;

namespace bridaLia.Controls
{
	/// <summary>
	/// Interaction logic for FeatureCurveControl.xaml
	/// </summary>
	public partial class FeatureCurveControl : UserControl, IDestroyable
	{
		public FeatureCurveControl()
		{
			InitializeComponent();

			this.DataContext = new FeatureCurveViewModel();
			this.Loaded += OnLoaded;
		}


		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			this.Loaded -= OnLoaded;
			this.ViewModel?.OnLoaded();

			// The mode key is the enum member's name, which OnFeatureCurveTypeChanged parses back
			// with Enum.TryParse.
			this.ModeChoiceBarFeatureCurveType.ActiveModeKey = ViewModel.SelectedFeatureCurveType.ToString();

			// The handler removes itself, so OnLayouted runs only once, on the first layout update
			// after loading.
			void layoutReadyMethod(object ds, EventArgs de)
			{
				this.LayoutUpdated -= layoutReadyMethod;

				this.ViewModel.OnLayouted();
			}

			this.LayoutUpdated += layoutReadyMethod;
		}


		public void Destroy()
		{
			this.Loaded -= OnLoaded;
			this.ViewModel?.OnClosing();
		}


		public FeatureCurveViewModel ViewModel => this.DataContext as FeatureCurveViewModel;


		private void OnFeatureCurveTypeChanged(string modeKey)
		{
			// A key that is not a FeatureCurveType name leaves the selection unchanged.
			if (Enum.TryParse(modeKey, out FeatureCurveType type))
			{
				this.ViewModel.SelectedFeatureCurveType = type;
			}
		}

		private void OnApplyClick(object sender, RoutedEventArgs e)
		{
			this.ViewModel?.Apply();
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			if (this.scrollViewer != null)
			{
				this.scrollViewer.ApplyTemplate();
				fmWPFBase.Themes.StyleGlobals.HandleScrollViewer(this.scrollViewer);
			}
		}
	}
}
