/*
 * A toolbar row whose combo box binds its items to Collection and its selection to SelectedItem of
 * its own SingleChoiceViewModel, which is created in the constructor.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;

namespace bridaLia.Controls
{
    /// <summary>
    /// Toolbar row offering one choice out of a collection (e.g. the connector or sinter pin profiles).
    /// </summary>
    public class SingleChoiceControlRow : UserControl
    {
        public SingleChoiceControlRow()
        {
            // The bindings have no Source, so they resolve against this DataContext, which the
            // ComboBox inherits as the control's content.
            DataContext = new SingleChoiceViewModel();
            ComboBox comboBox = new ComboBox();
            comboBox.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Collection"));
            // TwoWay binding writes the user's pick back into SelectedItem.
            comboBox.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, new Binding("SelectedItem") { Mode = BindingMode.TwoWay });
            Content = comboBox;
        }

        public SingleChoiceViewModel ViewModel => DataContext as SingleChoiceViewModel;
    }

    /// <summary>View model of a single choice row.</summary>
    public class SingleChoiceViewModel : PanelViewModel
    {
        private ObservableCollection<object> mCollection = new ObservableCollection<object>();
        private object mSelectedItem;

        public ObservableCollection<object> Collection
        {
            get => mCollection;
            set
            {
                // A null value becomes an empty collection, so the combo box always has a list.
                // Replacing the collection does not clear SelectedItem.
                mCollection = value ?? new ObservableCollection<object>();
                NotifyPropertyChanged("Collection");
            }
        }

        public object SelectedItem
        {
            get => mSelectedItem;
            set
            {
                // object.Equals also handles null; setting the current item again raises no change
                // notification.
                if (!Equals(mSelectedItem, value))
                {
                    mSelectedItem = value;
                    NotifyPropertyChanged("SelectedItem");
                }
            }
        }
    }
}
