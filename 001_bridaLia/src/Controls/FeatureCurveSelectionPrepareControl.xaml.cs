/*
 * Shows a summary of the currently selected feature curves. The control builds its view model from
 * a model and a raw selection list, and forwards its load, closing and release calls to it. The
 * view model keeps only the FeatureCurve items and reports CanEdit. It also gives a shared icon
 * and name for the curves' type, with a fallback when the selection is empty or mixed.
 * UpdateFromModel swaps in a new model and selection and notifies bindings. OnClosing detaches
 * events and is meant to come before OnRelease.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Sylenix.Dental;
using fmWPFBase.Utilities;
using FileListView.Command;
using System.ComponentModel;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using fmWPFBase.Converter;

namespace bridaLia.Controls
{
	/// <summary>
	/// Interaction logic for FeatureCurveSelectionPrepareControl.xaml
	/// </summary>
	public partial class FeatureCurveSelectionPrepareControl : UserControl
	{
		public FeatureCurveSelectionPrepareControl(BlankModel model, List<object> selectedObjects)
		{
			InitializeComponent();

			// Load view models
			this.DataContext = new FeatureCurveSelectionPrepareViewModel(model, selectedObjects);

			// Register events
			this.Loaded += OnLoadedFirst;
			// OnLoaded and OnUnloaded stay attached until OnClosing, while OnLoadedFirst detaches
			// itself after one run.
			this.Loaded += OnLoaded;
			this.Unloaded += OnUnloaded;
		}

		/// <summary>
		/// The view model replaces its model and curves and raises change notifications for every
		/// bound summary property.
		/// </summary>
		public void UpdateFromModel(BlankModel model, List<object> selectedObjects)
		{
			this.ViewModel?.UpdateFromModel(model, selectedObjects);
		}

		private void OnLoadedFirst(object sender, RoutedEventArgs e)
		{
			// Remove the event to prevent dual loading event being fired.
			this.Loaded -= OnLoadedFirst;
			this.ViewModel?.OnLoaded();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
		}

		public FeatureCurveSelectionPrepareViewModel ViewModel => this.DataContext as FeatureCurveSelectionPrepareViewModel;


		/// <summary>
		/// Prepare for closing (prior to "OnRelease")
		/// </summary>
		public void OnClosing()
		{
			// Unregister from main frame event
			this.Loaded -= OnLoadedFirst;
			// OnLoadedFirst is removed again here because, if the control never loaded, its
			// handler would still be attached.
			this.Loaded -= OnLoaded;
			this.Unloaded -= OnUnloaded;

			this.ViewModel?.OnClosing();
		}

		/// <summary>
		/// Called before the control is released
		/// </summary>
		public void OnRelease()
		{
			this.ViewModel?.OnRelease();
		}
	}

	public class FeatureCurveSelectionPrepareViewModel : INotifyPropertyChanged
	{
		public FeatureCurveSelectionPrepareViewModel(BlankModel model, List<object> selectedObjects)
		{
			this.Model = model;

			this.SetSelectedObjects(selectedObjects);

			this.OKCommand = new RelayCommand(this.Execute_OK);
		}


		public void OnLoaded()
		{
		}

		public void OnClosing()
		{
		}

		public void OnRelease()
		{
		}

		public RelayCommand OKCommand { get; set; }


		public void Execute_OK()
		{
			// Each step is null-conditional, so with no global instance, command context or
			// selection nothing happens.
			Globals.GetInstance()?.GetCommandContext()?.Selection?.Clear();
		}


		public BlankModel	Model { get; private set; }

		public List<FeatureCurve> FeatureCurves { get; private set; }


		public void UpdateFromModel(BlankModel model, List<object> selectedObjects)
		{
			this.Model = model;
			this.SetSelectedObjects(selectedObjects);

			// SetSelectedObjects already notifies FeatureCurves and CanEdit. TypeIcon and TypeName
			// also derive from the new curves, so they are notified here.
			this.NotifyPropertyChanged("TypeIcon");
			this.NotifyPropertyChanged("TypeName");
		}

		private void SetSelectedObjects(List<object> selectedObjects)
		{
			// Null entries and objects that are not FeatureCurve are dropped. A null list gives an
			// empty list, so FeatureCurves is not null after construction.
			List<FeatureCurve> featureCurves = new List<FeatureCurve>();
			if (selectedObjects != null)
			{
				foreach (object item in selectedObjects)
				{
					if (item == null)
					{
						continue;
					}

					FeatureCurve featureCurve = item as FeatureCurve;
					if (featureCurve != null)
					{
						featureCurves.Add(featureCurve);
					}
				}
			}
			this.FeatureCurves = featureCurves;

			this.NotifyPropertyChanged("FeatureCurves");
			this.NotifyPropertyChanged("CanEdit");
		}


		public bool		IsReadonly
		{
			get
			{
				// Always true, whatever the selection.
				return true;
			}
		}

		public bool		CanEdit
		{
			get 
			{ 
				// The result is true as soon as the model allows editing at least one curve, so an
				// empty selection gives false.
				if (this.FeatureCurves == null)
				{
					return false;
				}

				foreach (FeatureCurve featureCurve in this.FeatureCurves)
				{
					if (featureCurve == null)
					{
						continue;
					}

					if (this.Model.CanEdit(featureCurve))
					{
						return true;
					}
				}

				return false; 
			}
		}

		public ImageSource		TypeIcon
		{
			get
			{
				// The type value matters only once firstItem is true. firstItem means that a first
				// non-null curve has been found, not that the current item is the first. Example:
				// [ArchCurve, ArchCurve] gives archCurve_32. [ArchCurve, AlveolarRidge] clears
				// sameType and gives exit_32. An empty list also gives exit_32.
				FeatureCurveType type = FeatureCurveType.AlveolarRidge;
				bool sameType = true;
				bool firstItem = false;

				if (this.FeatureCurves != null)
				{
					foreach (FeatureCurve featureCurve in this.FeatureCurves)
					{
						if (featureCurve == null)
						{
							continue;
						}

						if (firstItem)
						{
							if (featureCurve.Type != type)
							{
								sameType = false;
								break;
							}
						}
						else
						{
							type = featureCurve.Type;
							firstItem = true;
						}
					}
				}

				if (!firstItem || !sameType)
				{
					return ImageConverter.ConvertImage("exit_32");
				}

				// Types with no case of their own fall back to the same icon as a mixed selection.
				switch (type)
				{
					case FeatureCurveType.AlveolarRidge: 
						return ImageConverter.ConvertImage("alveolarRidge_32");

					case FeatureCurveType.ArchCurve:
						return ImageConverter.ConvertImage("archCurve_32");

					default:
						return ImageConverter.ConvertImage("exit_32");
				}
			}
		}

		public string	TypeName
		{
			get
			{
				// Uses the same scan as TypeIcon. An empty or mixed selection yields the
				// translated "-" text instead of a type name.
				FeatureCurveType type = FeatureCurveType.AlveolarRidge;
				bool sameType = true;
				bool firstItem = false;

				if (this.FeatureCurves != null)
				{
					foreach (FeatureCurve featureCurve in this.FeatureCurves)
					{
						if (featureCurve == null)
						{
							continue;
						}

						if (firstItem)
						{
							if (featureCurve.Type != type)
							{
								sameType = false;
								break;
							}
						}
						else
						{
							type = featureCurve.Type;
							firstItem = true;
						}
					}
				}

				if (!firstItem || !sameType)
				{
					return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
				}

				switch (type)
				{
					case FeatureCurveType.AlveolarRidge:
						return MultiLanguageUtil.TranslateStringID("Dental_Alveolarridge", "Alveolar ridge");

					case FeatureCurveType.ArchCurve:
						return MultiLanguageUtil.TranslateStringID("Dental_ArchCurve", "Arch curve");

					default:
						return MultiLanguageUtil.TranslateStringID("General_Filter_None", "-");
				}
			}
		}


		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// CallerMemberName fills in the calling property's name. A null or empty name raises no
		/// event.
		/// </summary>
		private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
		{
			if (String.IsNullOrEmpty(propertyName))
			{
				return;
			}

			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
