/*
 * A WPF control for the check-up wizard step that shows a grouped list of parts and blanks, next
 * to a panel that hosts an operation control chosen from the current object selection. Selection
 * moves both ways between the list and the view model. The view model's PartBlankSelectedItems go
 * into the list, and list selection goes back through SynchronizeObjectSelection. The
 * PBObjectSelectionToSelectedItemsActive flag decides which of the two directions runs. Selection
 * changes and wizard step changes swap the hosted control and its toolbar on the main window. The
 * part browser row's height and expanded state are restored on first load and saved in Destroy,
 * which also removes the subscriptions.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using Sylenix.Dental;
using fmHyperDentExpress.Companion;
using fmHyperDentExpress.Controls;
using bridaLia;
using bridaLia.Controls;
using bridaLia.DataBinding;
using bridaLia.Operation;
using fmWPFApp;
using fmWPFApp.AppLogic;
using fmWPFBase.Image;
using fmWPFBase.Interfaces;
using fmWPFBase.Settings;

namespace dorviTor.Controls {
	/// <summary>
	/// Interaction logic for CheckUpOperationControl.xaml
	/// </summary>
	public sealed partial class CheckUpOperationControl : UserControl, IDestroyable {
		
		/* ---------- fields ---------- */
		
		private const double PartBrowserMinHeight = 80;
		/// <summary>
		/// Kept so that Destroy unsubscribes FieldChanged from the same model instance that
		/// OnLoadedFirst subscribed to.
		/// </summary>
		private DomainModel mModel;
		/// <summary>
		/// The hosted control is remembered so it can be removed from the grid it was added to, and
		/// so its toolbar can be removed from the window.
		/// </summary>
		private FrameworkElement mCurrentSelectionOperation;
		
		/* ---------- constructor ---------- */

		public CheckUpOperationControl() {
			InitializeComponent();
			
			this.DataContext = new CheckUpOperationViewModel();
			ViewModel.PropertyChanged += OnPropertyChanged;
			
			partBlankLV.SelectionChanged += OnPartBlankSelectionChanged;
			PartContextMenu.Attach(partBlankLV);

			// This subscription on a singleton is not removed on Unloaded, only in Destroy, so
			// wizard step changes still reach this control while it is unloaded.
			WizardStepManager.Instance.WizardStepChangedEvent += OnWizardStepChanged;
			
			// Both handlers go on Loaded and run in the order they were added. OnLoadedFirst
			// detaches itself, so its one-time setup runs before OnLoaded on the first load and
			// never again.
			this.Loaded += OnLoadedFirst;
			this.Loaded += OnLoaded;
			this.Unloaded += OnUnloaded;
		}

		private void OnLoadedFirst(object sender, RoutedEventArgs e) {
			this.Loaded -= OnLoadedFirst;

			// Resources are looked up at load time, because FindResource searches the element
			// tree, which is in place once the control is loaded.
			partBlankLV.Style = Globals.GetInstance().GetResource("ListBoxListTemplate") as Style;

			partBlankLV.ItemTemplate = FindResource("CheckUpPartBlankViewGroup_Details") as DataTemplate;
			partBlankLV.ItemContainerStyle = FindResource("CheckUpListBoxItemStyle") as Style;
			// The group style is added only here; because this handler runs once, repeated loads
			// do not add it twice.
			partBlankLV.GroupStyle.Add(FindResource("ListBoxGroupStyle_Details") as GroupStyle);
			
			InitFixtureDependencies();
			partBlankLV.UpdateLayout();
			ViewModel?.OnLoadedFirst();
			
			// If any link in the chain is null, no model is stored and no FieldChanged
			// subscription is made.
			mModel = Globals.GetInstance()?.GetCommandContext()?.Model;
			if (mModel != null) mModel.FieldChanged += OnModelFieldChanged;
			
			// Runs last. Setting IsPartBrowserExpanded here goes through OnPropertyChanged, which
			// needs operMainGrid and PartBrowserHeight to be in place.
			InitUserActionRecordings();
		}

		private void OnLoaded(object sender, RoutedEventArgs e) {
			ViewModel?.OnLoaded();

			// The handler is removed and then added again, so repeated loads never leave two
			// subscriptions; the direct call brings the hosted control up to date with the current
			// selection.
			if (ViewModel != null && ViewModel.Selection != null) {
				ViewModel.Selection.Changed -= OnSelectionChanged;
				ViewModel.Selection.Changed += OnSelectionChanged;
				OnSelectionChanged(ViewModel.Selection);
			}
			
			AppEvents.GetInstance()?.RegisterBlankModelChanged(OnBlankModelChanged);

			// Puts back the toolbar that OnUnloaded took off the window, so the hosted control
			// keeps its toolbar across unload/load cycles.
			if (Globals.GetInstance().GetMainAppWindow() is dorviTorWindow window && mCurrentSelectionOperation is IToolbarProvider tp) window.AddVolatileToolbar(tp.Toolbar);
		}
		
		private void OnUnloaded(object sender, RoutedEventArgs e) {
			ViewModel?.OnUnloaded();
			if (ViewModel != null && ViewModel.Selection != null) ViewModel.Selection.Changed -= OnSelectionChanged;

			AppEvents.GetInstance()?.DeregisterBlankModelChanged(OnBlankModelChanged);
			
			if (Globals.GetInstance().GetMainAppWindow() is dorviTorWindow window && mCurrentSelectionOperation is IToolbarProvider tp) window.RemoveVolatileToolbar(tp.Toolbar);
		}
		
		/// <summary>
		/// Unload and Destroy do the same thing.
		/// </summary>
		public void Unload() {
			Destroy();
		}

		public CheckUpOperationViewModel ViewModel => this.DataContext as CheckUpOperationViewModel;

		
		/* ---------- event handlers ---------- */

		private void OnModelFieldChanged(object val, string id) {
			// The list's sort depends on the fixture type, so a fixture change rebuilds the custom
			// sort.
			if (id == "fixture") InitFixtureDependencies();
		}

		private void OnBlankModelChanged(BlankModel newModel) {
			// Makes WPF query CanExecute again, so command-bound buttons reflect the new blank
			// model.
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// Indexes into operMainGrid.RowDefinitions; they must stay in step with the row order
		/// declared in the XAML.
		/// </summary>
		private enum CheckUp_GridRow {
			StepsPrev		= 0,
			PartBrowser		= 1,
			Splitter		= 2,
			Selection		= 3,
			StepsNext		= 4,
		}
		
		private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) {
			if (e.PropertyName == "PartBlankSelectedItems") {
				SynchronizeSelectedItems();
				return;
			}
			if (e.PropertyName == "PartBlankCollection") {
				InitFixtureDependencies();
				CheckLoadPartButton();
				return;
			}
			
			// Reacts only when the grid actually has a part browser row.
			if (e.PropertyName == "IsPartBrowserExpanded" && 
			    operMainGrid != null &&
			    operMainGrid.RowDefinitions != null &&
			    operMainGrid.RowDefinitions.Count > (int) CheckUp_GridRow.PartBrowser) {
				if (ViewModel.IsPartBrowserExpanded) {
					// A height of zero or less means no pixel height is stored (for example -1
					// after a splitter double-click), so the row shares space by star sizing
					// instead.
					if (ViewModel.PartBrowserHeight <= 0) {
						operMainGrid.RowDefinitions[(int) CheckUp_GridRow.PartBrowser].MinHeight = PartBrowserMinHeight;
						operMainGrid.RowDefinitions[(int) CheckUp_GridRow.PartBrowser].Height = new GridLength(1, GridUnitType.Star);
					} else {
						operMainGrid.RowDefinitions[(int) CheckUp_GridRow.PartBrowser].MinHeight = PartBrowserMinHeight;
						operMainGrid.RowDefinitions[(int) CheckUp_GridRow.PartBrowser].Height = new GridLength(ViewModel.PartBrowserHeight, GridUnitType.Pixel);
					}
				} else {
					// The current height is saved before collapsing so that expanding restores it;
					// a 180 px row stores 180 and later comes back as a 180 px row.
					ViewModel.PartBrowserHeight = operMainGrid.RowDefinitions[(int) CheckUp_GridRow.PartBrowser].ActualHeight;
					operMainGrid.RowDefinitions[(int) CheckUp_GridRow.PartBrowser].MinHeight = 0;
					// Auto height with MinHeight 0 lets the collapsed row shrink to its content.
					operMainGrid.RowDefinitions[(int) CheckUp_GridRow.PartBrowser].Height = new GridLength(1, GridUnitType.Auto);
				}
			}
		}

		/// <summary>
		/// Copies the view model's selected items into the list. Items without a part are matched
		/// by Model, all others by Part with the != operator. The break stops at the first matching
		/// list entry for each item. Only part matches are scrolled into view.
		/// </summary>
		public void SynchronizeSelectedItems() {
			// It runs only while the flag is set, and OnPartBlankSelectionChanged returns while
			// the flag is set. This keeps the list changes made here from flowing back into the
			// view model.
			if (!ViewModel.PBObjectSelectionToSelectedItemsActive) return;
			
			if (partBlankLV == null) return;
			// Clearing first drops list selections that are no longer in the view model.
			// MultiSelectionAllowed is always true, so the SelectedItems branch is the one taken.
			if (MultiSelectionAllowed) partBlankLV.SelectedItems.Clear();
			else partBlankLV.SelectedItem = null;
			
			foreach (PartBlankItem item in ViewModel.PartBlankSelectedItems) {
				if (item == null) continue;
				foreach (object lvItem in partBlankLV.Items) {
					if (lvItem == null) continue;
					if (!(lvItem is PartBlankItem pbItem)) continue;

					if (item.Part == null && pbItem.Part == null) {
						if (item.Model != pbItem.Model) continue;
						if (MultiSelectionAllowed) partBlankLV.SelectedItems.Add(lvItem);
						else partBlankLV.SelectedItem = lvItem;
						break;
					}

					if (item.Part != pbItem.Part) continue;
					
					if (MultiSelectionAllowed) partBlankLV.SelectedItems.Add(lvItem);
					else partBlankLV.SelectedItem = lvItem;
					partBlankLV.ScrollIntoView(lvItem);
					break;
				}
			}
		}
		
		private void OnPartBlankSelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (ViewModel.PBObjectSelectionToSelectedItemsActive) return;

			if (ViewModel != null) {
				if (MultiSelectionAllowed) ViewModel.SynchronizeObjectSelection(partBlankLV.SelectedItems);
				else ViewModel.SynchronizeObjectSelection(new List<object> {partBlankLV.SelectedItem});
			}
		}

		private void OnWizardStepChanged(WizardStep currentStep, List<WizardStep> prevSteps, List<WizardStep> nextSteps) {
			// Uses the command context's selection with no type filtering, unlike
			// OnSelectionChanged; a null selection or object array becomes an empty list.
			UpdateOperationFromSelection(new List<object>(Globals.GetInstance().GetCommandContext()?.Selection?.GetObjects() ?? Array.Empty<object>()));
		}
		
		private void OnSelectionChanged(object pSender) {
			if (pSender == null) return;
			if (!(pSender is ObjectSelection selection)) return;
			
			List<object> selectedObjects = new List<object>();
			object[] selectedObjectsArray = selection.GetObjects();
			if (selectedObjectsArray != null) {
				foreach (object o in selectedObjectsArray) {
					if (o == null) continue;
					// Keeps only objects of the same runtime type as the first non-null one. For
					// types A, B, A in that order, the two A objects are kept and B is dropped.
					object firstObject = selectedObjects.Count > 0 ? selectedObjects[0] : null;
					if (firstObject == null || firstObject.GetType().Equals(o.GetType())) {
						selectedObjects.Add(o);
					}
				}
			}
			
			UpdateOperationFromSelection(selectedObjects);
		}

		private void UpdateOperationFromSelection(List<object> selectedObjects) {
			dorviTorWindow window = Globals.GetInstance()?.GetMainAppWindow() as dorviTorWindow;
			//remove temporary toolbar
			if (mCurrentSelectionOperation is IToolbarProvider tp) window?.RemoveVolatileToolbar(tp.Toolbar);

			// The old kind is checked before the control is replaced, so removal targets the grid
			// it was actually added to.
			bool wasEnvironment = IsEnvironmentOperation;
			if (mCurrentSelectionOperation != null) {
				if (wasEnvironment) selDepGrid.Children.Remove(mCurrentSelectionOperation);
				else selSubObjectDepGrid.Children.Remove(mCurrentSelectionOperation);
			}
			
			// This may be null; then nothing is hosted, IsEnvironmentOperation is false, and an
			// empty sub-object grid is shown.
			mCurrentSelectionOperation = SelectionOperationManager.Instance?.GetSelectionOperationControl(ViewModel?.Model, selectedObjects);
			
			bool isEnvironment = IsEnvironmentOperation;
			if (mCurrentSelectionOperation != null) {
				if (isEnvironment) selDepGrid.Children.Add(mCurrentSelectionOperation);
				else selSubObjectDepGrid.Children.Add(mCurrentSelectionOperation);
			}
			
			// Exactly one of the main grid and the sub-object grid is visible at a time.
			operMainGrid.Visibility = isEnvironment ? Visibility.Visible : Visibility.Collapsed;
			selSubObjectDepGrid.Visibility = isEnvironment ? Visibility.Collapsed : Visibility.Visible;

			//add new temporary toolbar, if necessary
			if (WizardStepManager.Instance.WizardStep_Current == WizardStep_CheckUp.Instance) {
				// The new toolbar is added only while the check-up step is current.
				// OnWizardStepChanged calls this method on every step change, and the toolbar
				// removal at the top has already run.
				if (mCurrentSelectionOperation is IToolbarProvider tp2) window?.AddVolatileToolbar(tp2.Toolbar);
			}
		}

		private bool IsEnvironmentOperation {
			get {
				if (mCurrentSelectionOperation == null) return false;
				// These three control types are shown inside the main grid; any other hosted
				// control replaces the main grid with the sub-object grid.
				return mCurrentSelectionOperation is PartSelectionControl || mCurrentSelectionOperation is PartInfoControl || mCurrentSelectionOperation is EnvironmentSelectionControl;
			}
		}
		
		/// <summary>
		/// A double-click on the splitter, only while the browser is expanded, resets the two rows
		/// to an equal star split. It also stores -1, so the next expand uses star sizing rather
		/// than an old pixel height.
		/// </summary>
		private void OnBrowserContentSplitterMouseDoubleClick(object sender, MouseButtonEventArgs e) {
			if (operMainGrid != null &&
			    operMainGrid.RowDefinitions != null &&
			    operMainGrid.RowDefinitions.Count > (int) CheckUp_GridRow.Selection) {
				if (ViewModel.IsPartBrowserExpanded) {
					operMainGrid.RowDefinitions[(int) CheckUp_GridRow.PartBrowser].MinHeight = PartBrowserMinHeight;
					operMainGrid.RowDefinitions[(int) CheckUp_GridRow.PartBrowser].Height = new GridLength(1, GridUnitType.Star);
					operMainGrid.RowDefinitions[(int) CheckUp_GridRow.Selection].Height = new GridLength(1, GridUnitType.Star);
					ViewModel.PartBrowserHeight = -1;
				}
			}
		}

		/// <summary>
		/// These click handlers only forward to the view model and do nothing when there is no view
		/// model.
		/// </summary>
		private void OnLoadPartClick(object sender, RoutedEventArgs e) {
			ViewModel?.OnLoadPart();
		}

		private void OnSlicingClick(object sender, RoutedEventArgs e) {
			ViewModel?.OnSlicing();
		}
		
		private void OnCalculateClick(object sender, RoutedEventArgs e) {
			ViewModel?.OnCalculate();
		}

		private void OnBatchClick(object sender, RoutedEventArgs e) {
			ViewModel?.OnBatch();
		}

		private void OnEnvironmentClick(object sender, RoutedEventArgs e) {
			ViewModel?.OnEnvMachineFixture();
		}
		
		private void OnMessagesOpened(object sender, RoutedEventArgs e) {
			ViewModel?.OnMessagesUpdate();
		}

		private void OnCopyToClipboardClick(object sender, RoutedEventArgs e) {
			ViewModel?.OnCopyToClipboard();
		}
		
		/* ---------- public methods ---------- */
		
		public bool MultiSelectionAllowed => true;
		
		/* ---------- private methods ---------- */

		private void InitFixtureDependencies() {
			if (ViewModel == null) return;
			
			// The direct cast requires the default view to be a ListCollectionView, the view type
			// that offers CustomSort.
			ListCollectionView view = (ListCollectionView) CollectionViewSource.GetDefaultView(ViewModel.PartBlankCollection);
			if (view == null) {
				// The handler is declared as null first so the lambda can refer to itself and
				// detach. It retries on each layout pass until a view exists.
				EventHandler doWhenReadyMethod = null;
				doWhenReadyMethod = (object ds, EventArgs de) => {
					this.LayoutUpdated -= doWhenReadyMethod;
					InitFixtureDependencies();
				};
				this.LayoutUpdated += doWhenReadyMethod;
				return;
			}
			
			// With no model or fixture, a null fixture type is passed to the comparer.
			FixtureType type = ViewModel?.Model?.GetFixture()?.Type;
			view.CustomSort = new PartItemSortComparer(type);
			// Refresh re-applies the new sort to the items already in the list.
			view.Refresh();
		}

		private void CheckLoadPartButton() {
			if (ViewModel.IsInqueueUsed) return;
			
			// A null context or model makes the comparison false, so the calculate buttons are
			// highlighted. With zero parts, the load button is highlighted instead.
			bool showAddPart = (Globals.GetInstance()?.GetCommandContext()?.Model?.CountParts == 0u);
			loadPartButton.Style = FindResource(showAddPart ? "HighlightButtonStyle" : "BorderButtonStyle") as Style;
			calculateLSButton.Style = FindResource(showAddPart ? "BorderButtonStyle" : "HighlightButtonStyle") as Style;
			calculateTPButton.Style = FindResource(showAddPart ? "BorderButtonStyle" : "HighlightButtonStyle") as Style;
			batchTPButton.Style = FindResource(showAddPart ? "BorderButtonStyle" : "HighlightButtonStyle") as Style;
			
			loadPartImage.Source = ImageHandler.GetImage("wizard_addPart_48", showAddPart);
			calculateLSImage.Source = ImageHandler.GetImage("CalculateLSProcess_48", !showAddPart);
			calculateTPImage.Source = ImageHandler.GetImage("wizard_calculate_48", !showAddPart);
			batchTPImage.Source = ImageHandler.GetImage("BatchManagerToolpaths_48", !showAddPart);

			loadPartText.Foreground = TryFindResource(showAddPart ? "ThemeLightForegroundBrush" : "ThemeForegroundBrush") as Brush;
			calculateLSText.Foreground = TryFindResource(showAddPart ? "ThemeForegroundBrush" : "ThemeLightForegroundBrush") as Brush;
			calculateTPText.Foreground = TryFindResource(showAddPart ? "ThemeForegroundBrush" : "ThemeLightForegroundBrush") as Brush;
			batchTPText.Foreground = TryFindResource(showAddPart ? "ThemeForegroundBrush" : "ThemeLightForegroundBrush") as Brush;
		}

		private void InitUserActionRecordings() {
			if (ViewModel != null) {
				// -1 is returned when nothing has been recorded.
				double incomingPartBrowserHeight = UserActionRecordings.GetAsFloating("checkup_browserHeight", -1);
				// The height is clamped to at least 24 while the expanded flag is set, so an
				// expand handled by OnPropertyChanged gets a pixel row of at least 24. A stored -1
				// gives a 24 px row. The raw stored value is then written back.
				ViewModel.PartBrowserHeight = Math.Max(incomingPartBrowserHeight, 24);
				ViewModel.IsPartBrowserExpanded = UserActionRecordings.GetAsBool("checkup_browserExpanded", false);
				ViewModel.PartBrowserHeight = incomingPartBrowserHeight;
			}
		}

		/// <summary>
		/// When expanded, the live row height is saved; otherwise the value OnPropertyChanged kept
		/// at collapse is saved. -1 is saved if the row is missing.
		/// </summary>
		private void ReleaseUserActionRecordings() {
			if (ViewModel != null) {
				bool incomingExpanded = ViewModel.IsPartBrowserExpanded;
				UserActionRecordings.SetFromBool("checkup_browserExpanded", incomingExpanded);
				double outgoingPartBrowserHeight = ViewModel.PartBrowserHeight;
				if (incomingExpanded) outgoingPartBrowserHeight = operMainGrid != null && operMainGrid.RowDefinitions.Count > (int) CheckUp_GridRow.PartBrowser ? operMainGrid.RowDefinitions[(int) CheckUp_GridRow.PartBrowser].ActualHeight : -1;
				UserActionRecordings.SetFromFloating("checkup_browserHeight", outgoingPartBrowserHeight, 1);
			}
		}
		
		/* ---------- interface IDestroyable ---------- */
		
		public void Destroy() {
			// Undoes the subscriptions made in the constructor and in OnLoadedFirst. The
			// recordings are saved before the view model's OnClosing runs, so its state is read
			// first.
			this.Loaded -= OnLoadedFirst;
			this.Loaded -= OnLoaded;
			this.Unloaded -= OnUnloaded;
			if (mModel != null) mModel.FieldChanged -= OnModelFieldChanged;
			
			ReleaseUserActionRecordings();
			if (ViewModel != null) {
				ViewModel.PropertyChanged -= OnPropertyChanged;
				
				ViewModel.OnClosing();
			}
			if (partBlankLV != null) partBlankLV.SelectionChanged -= OnPartBlankSelectionChanged;
			
			// Without this, the WizardStepManager singleton would keep a reference to this control
			// and keep calling it.
			WizardStepManager.Instance.WizardStepChangedEvent -= OnWizardStepChanged;
		}
	}
}
