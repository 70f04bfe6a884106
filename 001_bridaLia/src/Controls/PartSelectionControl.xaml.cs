/*
 * Part-selection page that builds its toolbars from UserInterfaceBuilder for the "PartSelection"
 * page and wraps a PartSelectionViewModel. On load it forwards lifecycle calls to the view model,
 * resets the part-mode bar and raises the static PartSelectionLoaded event with true; on unload it
 * raises the same event with false. It also blinks the SetConnectorMode toolbar button while
 * connector highlighting is on and any part in the current blank model still needs connectors.
 * OnClosing detaches every handler the constructor added.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Collections.Generic;
using fmUtilities;
using fmWPFBase.Commands;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;
using Sylenix.Dental;
using Sylenix.Utils;
using InfoBox;
using fmWPFApp.Controls;
using fmWPFBase.Controls.CustomControls;
using fmWPFApp.UserInterface;
using fmWPFBase.Controls.UserControls;
using bridaLia.Operation;
using bridaLia;

namespace bridaLia.Controls
{
	/// <summary>
	/// Interaction logic for PartSelectionControl.xaml
	/// </summary>
	public partial class PartSelectionControl : UserControl, IToolbarProvider
	{
		private const string SEL_ID = "PartSelection";

		/// <summary>
		/// Static, so subscribers hear about every instance. The bool is true on Loaded and false
		/// on Unloaded.
		/// </summary>
		public static event PartSelectionLoadedHandler PartSelectionLoaded;

		public PartSelectionControl(DomainModel model, List<object> selectedObjects)
		{
			InitializeComponent();
			InitializeToolbars();

			DataContext = new PartSelectionViewModel(model, selectedObjects);

			ViewModel.PropertyChanged += OnPropertyChanged;

			Loaded += OnLoadedFirst;
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
		}

		/// <summary>
		/// True only while OnLoaded sets the mode itself, so OnPartModeChanged can ignore that
		/// change.
		/// </summary>
		private bool mIsPartModeInit;

		private void InitializeToolbars()
		{
			UserInterfaceBuilder uiBuilder = UserInterfaceBuilder.GetInstance();
			if (uiBuilder != null)
			{
				List<UIElement> elements = uiBuilder.GetToolbarsForPage(SEL_ID);
				if (elements != null)
				{
					foreach (var element in elements)
					{
						if (element == null)
							continue;
						
						// ToolbarGroupBox elements are stacked in toolbarContainer. Any other
						// element becomes Toolbar, and if there are several, the last one wins.
						if (element is ToolbarGroupBox)
						{
							toolbarContainer.Children.Add(element);
						}
						else
						{
							Toolbar = element as FrameworkElement;
						}
					}	
				}
			}
		}

		private void CheckToolbarChanges()
		{
			UserInterfaceBuilder uiBuilder = UserInterfaceBuilder.GetInstance();
			// The container is cleared and rebuilt only when the builder reports changes for this
			// page.
			if (uiBuilder != null && uiBuilder.HasChangesToolbarsForPage(SEL_ID))
			{
				toolbarContainer.Children.Clear();
				InitializeToolbars();
			}
		}
		
		/// <summary>
		/// The view model is updated first, so the highlighting check sees the new model state.
		/// </summary>
		public void UpdateFromModel(DomainModel model, List<object> selectedObjects) 
		{
			ViewModel?.UpdateFromModel(model, selectedObjects);

			CheckHighlighting();

			CheckToolbarChanges();
		}

		private void OnLoadedFirst(object sender, RoutedEventArgs e)
		{
			Loaded -= OnLoadedFirst;
			ViewModel?.OnLoadedFirst();
		}
		
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			ViewModel?.OnLoaded();

			if (partModeChoiceBar != null) 
			{ 
				try 
				{ 
					mIsPartModeInit = true; 
					// Every load resets the mode bar to "partSelected" without triggering
					// OnSelectInfos.
					partModeChoiceBar.ActiveModeKey = "partSelected"; 
				} 
				finally 
				{ 
					mIsPartModeInit = false; 
				} 
			}

			CheckHighlighting();

			PartSelectionLoaded?.Invoke(this, true);
		}
		
		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			ViewModel?.OnUnloaded();

			UnloadHighlighting();

			PartSelectionLoaded?.Invoke(this, false);
		}
		
		public PartSelectionViewModel ViewModel
		{
			get
			{
				if (DataContext == null)
					return null;
				return DataContext as PartSelectionViewModel;
			}
		}

		public FrameworkElement Toolbar { get; private set; }

		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsConnectorHighlightingShown")
			{
				CheckHighlighting();
			}
		}
		
		/// <summary>
		/// Only a real user switch to a mode other than "partSelected" asks the view model to
		/// select infos.
		/// </summary>
		private void OnPartModeChanged(string modeKey)
		{
			if (mIsPartModeInit)
				return;

			if (string.IsNullOrEmpty(modeKey))
				return;
			
			if (modeKey == "partSelected")
				return;

			ViewModel?.OnSelectInfos();
		}

		private CommandButton mSetConnectorButton;
		/// <summary>
		/// Found lazily in the toolbar groups and cached once found. While no group has the button,
		/// the search runs again on each access and highlighting does nothing.
		/// </summary>
		private CommandButton SetConnectorButton
		{
			get
			{
				if (mSetConnectorButton == null)
				{
					foreach (var element in toolbarContainer.Children)
					{
						if (element == null)
							continue;

						var group = element as ToolbarGroupBox;
						if (group != null)
						{
							var button = group.TryFindButton("SetConnectorMode");
							if (button != null)
							{
								mSetConnectorButton = button;
								break;
							}
						}
					}
				}
				return mSetConnectorButton;
			}
		}

		private Storyboard mSetConnectorBlinkStoryboard;

		/// <summary>
		/// Tracks whether the storyboard is running, so it is not started twice or stopped when
		/// idle.
		/// </summary>
		private bool mIsSetConnectorBlinkRunning = false;

		private void CheckHighlighting()
		{
			// A false or null IsConnectorHighlightingShown turns highlighting off without looking
			// at the parts.
			if (ViewModel?.IsConnectorHighlightingShown != true)
			{
				UnloadHighlighting();
				return;
			}
							
			bool needsHighlighting = false;

			// Highlighting is needed as soon as one non-null part of the current blank model
			// reports ConnectorsNeeded.
			BlankModel blank = Globals.GetInstance()?.GetCommandContext()?.GetBlankModelFromContext(true);
			NestedPart[] parts = blank?.GetParts();
			if (parts != null)
			{
				foreach (var part in parts)
				{
					if (part != null && part.ConnectorsNeeded)
					{
						needsHighlighting = true;
						break;
					}
				}
			}

			if (needsHighlighting)
			{
				LoadHighlighting();
			}
			else
			{
				UnloadHighlighting();
			}
		}

		private void LoadHighlighting()
		{
			if (SetConnectorButton == null)
			{
				return;
			}

			SetConnectorButton.Style = TryFindResource("CancelFrameGroupButtonStyle") as Style;

			if (mSetConnectorBlinkStoryboard == null)
			{
				mSetConnectorBlinkStoryboard = TryFindResource("blinkStoryboard") as Storyboard;
			}

			if (mIsSetConnectorBlinkRunning == false)
			{
				// Started as controllable, with the last argument true, so UnloadHighlighting can
				// stop it on the same button later.
				mSetConnectorBlinkStoryboard?.Begin(SetConnectorButton, HandoffBehavior.Compose, true);
				mIsSetConnectorBlinkRunning = true;
			}
		}

		private void UnloadHighlighting()
		{
			if (SetConnectorButton == null)
			{
				return;
			}

			if (mIsSetConnectorBlinkRunning)
			{
				mSetConnectorBlinkStoryboard?.Stop(SetConnectorButton);
				mIsSetConnectorBlinkRunning = false;
			}
			// The transparent style is restored even when no blink was running.
			SetConnectorButton.Style = TryFindResource("TransparentGroupButtonStyle") as Style;
		}

		/// <summary>
		/// Detaches the handlers added in the constructor, then lets the view model close.
		/// </summary>
		public void OnClosing()
		{
			Loaded -= OnLoadedFirst;
			Loaded -= OnLoaded;
			Unloaded -= OnUnloaded;

			if (ViewModel != null)
			{
				ViewModel.PropertyChanged -= OnPropertyChanged;
				ViewModel.OnClosing();
			}
		}

		public void OnRelease()
		{
			ViewModel?.OnRelease();
		}
	
		public delegate void PartSelectionLoadedHandler(object sender, bool loaded);
	}
}
