using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using fmWPFApp.UserInterface;
using fmWPFBase.Interfaces;

namespace bridaLia.Controls
{
    /// <summary>
    /// Panel shown for a selection: the toolbars the UI description configures for its page, bound to its view model.
    /// </summary>
    public class SelectionPanelControl : UserControl, IDestroyable
    {
        public SelectionPanelControl(string pageID, object viewModel)
        {
            StackPanel toolbarContainer = new StackPanel();
            List<UIElement> elements = UserInterfaceBuilder.GetInstance()?.GetToolbarsForPage(pageID);
            if (elements != null)
            {
                foreach (UIElement element in elements)
                {
                    if (element != null)
                        toolbarContainer.Children.Add(element);
                }
            }
            Content = toolbarContainer;
            DataContext = viewModel;
        }

        public virtual void Destroy()
        {
        }
    }

    /// <summary>
    /// View model of a selection panel: the model and the objects selected in it.
    /// </summary>
    public class SelectionViewModel : PanelViewModel
    {
        public SelectionViewModel(object model, List<object> selectedObjects)
        {
            UpdateFromModel(model, selectedObjects);
        }

        public object Model { get; private set; }
        public List<object> SelectedObjects { get; private set; }

        public void UpdateFromModel(object model, List<object> selectedObjects)
        {
            Model = model;
            SelectedObjects = selectedObjects ?? new List<object>();
            NotifyPropertyChanged(null);
        }
    }

    /// <summary>
    /// Selection panel whose view model only holds the model and the selected objects.
    /// </summary>
    public class SimpleSelectionControl : SelectionPanelControl
    {
        public SimpleSelectionControl(string pageID, object model, List<object> selectedObjects)
            : base(pageID, new SelectionViewModel(model, selectedObjects))
        {
        }

        public SelectionViewModel ViewModel => DataContext as SelectionViewModel;

        public void UpdateFromModel(object model, List<object> selectedObjects)
        {
            ViewModel?.UpdateFromModel(model, selectedObjects);
        }
    }
}
