/*
 * Three selection panels, each of which builds its own view model and hands it to
 * SelectionPanelControl as the DataContext for the toolbars of its page ID. Each panel forwards
 * model updates and WPF load events to that view model. Destroy unhooks the event handlers first
 * and then calls OnClosing followed by OnRelease. EnvironmentSelectionControl also calls the view
 * model's OnLoadedFirst on the first Loaded only, and it reports every show and hide through a
 * static event.
 */
using System.Collections.Generic;
using System.Windows;
using Sylenix.Dental;

namespace bridaLia.Controls
{
    /// <summary>Panel with the information (type, template, ...) of the selected parts.</summary>
    public class PartInfoControl : SelectionPanelControl
    {
        public PartInfoControl(DomainModel model, List<object> selectedObjects)
            : base("PartInfo", new PartInfoViewModel(model, selectedObjects))
        {
            // Without this handler the view model would never hear that the panel was shown,
            // because the base class wires no events.
            Loaded += OnLoaded;
        }

        /// <summary>
        /// This is null if DataContext is later replaced by an object of another type, which is why
        /// every use below goes through ?.
        /// </summary>
        public PartInfoViewModel ViewModel => DataContext as PartInfoViewModel;

        public void UpdateFromModel(DomainModel model, List<object> selectedObjects)
        {
            ViewModel?.UpdateFromModel(model, selectedObjects);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnLoaded();
        }

        public override void Destroy()
        {
            Loaded -= OnLoaded;
            // The Loaded handler is removed first, so a later load cannot reach a view model that
            // has already been closed and released.
            ViewModel?.OnClosing();
            ViewModel?.OnRelease();
        }
    }

    /// <summary>Panel for holes selected while preparing.</summary>
    public class HoleSelectionPrepareControl : SelectionPanelControl
    {
        public HoleSelectionPrepareControl(BlankModel model, List<object> selectedObjects)
            : base("HoleSelectionPrepare", new HoleSelectionPrepareViewModel(model, selectedObjects))
        {
            // HoleSelectionPrepareControl follows the same pattern as PartInfoControl, but it
            // takes a BlankModel instead of a DomainModel.
            Loaded += OnLoaded;
        }

        public HoleSelectionPrepareViewModel ViewModel => DataContext as HoleSelectionPrepareViewModel;

        public void UpdateFromModel(BlankModel model, List<object> selectedObjects)
        {
            ViewModel?.UpdateFromModel(model, selectedObjects);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnLoaded();
        }

        public override void Destroy()
        {
            Loaded -= OnLoaded;
            ViewModel?.OnClosing();
            ViewModel?.OnRelease();
        }
    }

    /// <summary>Panel with the environment (machine, fixture, blank) of the model.</summary>
    public class EnvironmentSelectionControl : SelectionPanelControl
    {
        public delegate void EnvironmentSelectionLoadedHandler(object sender, bool loaded);

        /// <summary>Raised when a panel is shown (true) or hidden (false).</summary>
        public static event EnvironmentSelectionLoadedHandler EnvironmentSelectionLoaded;

        public EnvironmentSelectionControl(DomainModel model)
            : base("EnvironmentSelection", new EnvironmentSelectionViewModel(model))
        {
            // OnLoadedFirst removes itself on its first run, so the view model's OnLoadedFirst
            // runs once, however often the panel is shown again afterwards.
            Loaded += OnLoadedFirst;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        public EnvironmentSelectionViewModel ViewModel => DataContext as EnvironmentSelectionViewModel;

        public void UpdateFromModel(DomainModel model)
        {
            ViewModel?.UpdateFromModel(model);
        }

        private void OnLoadedFirst(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoadedFirst;
            ViewModel?.OnLoadedFirst();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnLoaded();
            // The event is static, so subscribers hear from every environment panel; they tell
            // panels apart by the sender.
            EnvironmentSelectionLoaded?.Invoke(this, true);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.OnUnloaded();
            EnvironmentSelectionLoaded?.Invoke(this, false);
        }

        public override void Destroy()
        {
            // Removing OnLoadedFirst again is harmless if it already removed itself.
            Loaded -= OnLoadedFirst;
            Loaded -= OnLoaded;
            Unloaded -= OnUnloaded;
            ViewModel?.OnClosing();
            ViewModel?.OnRelease();
        }
    }
}
