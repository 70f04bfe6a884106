/*
 * Lists the properties of SelectedObject in a two-column grid, with one row per property holding a
 * label and an editor. Setting SelectedObject first hands the old editors back to the old
 * DentalPropertyDictionary, destroys that dictionary, and then rebuilds every row for the new
 * object. An editor comes from the dictionary's CreateEditor when it supplies one. Otherwise it is
 * a text box that, on losing focus, converts its text with the current value's type converter and
 * writes it back.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using fmWPFApp.DataBinding;

namespace fmWPFApp.Controls
{
    /// <summary>
    /// Shows the properties of a DentalPropertyDictionary as label and editor rows. An editor is the
    /// dictionary's custom editor or a text box; a changed text is written back when the box loses focus.
    /// </summary>
    public class DentalPropertyGrid : UserControl
    {
        /// <summary>
        /// Column 0 holds the labels, sized to the widest one, and column 1 holds the editors,
        /// which take the remaining width.
        /// </summary>
        private readonly Grid mGrid = new Grid();
        /// <summary>
        /// Every editor built for the current object, custom or text box, so ReleaseEditors can
        /// hand each one back before the object changes.
        /// </summary>
        private readonly List<FrameworkElement> mEditors = new List<FrameworkElement>();
        private object mSelectedObject;

        public DentalPropertyGrid()
        {
            mGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            mGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Content = new ScrollViewer { Content = mGrid, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        /// <summary>The object whose properties are shown.</summary>
        public object SelectedObject
        {
            get { return mSelectedObject; }
            set
            {
                // Must run before mSelectedObject is replaced, because ReleaseEditors reads it to
                // find the dictionary that made the editors.
                ReleaseEditors();
                (mSelectedObject as DentalPropertyDictionary)?.Destroy();
                mSelectedObject = value;
                Build();
            }
        }

        private void Build()
        {
            mGrid.Children.Clear();
            mGrid.RowDefinitions.Clear();
            // A custom type descriptor supplies its own entries; any other object is reflected
            // through TypeDescriptor, and a null object leaves the grid empty.
            PropertyDescriptorCollection properties = mSelectedObject is ICustomTypeDescriptor descriptor ? descriptor.GetProperties() : mSelectedObject != null ? TypeDescriptor.GetProperties(mSelectedObject) : null;
            if (properties == null)
            {
                return;
            }
            // Plain descriptors count as index 0, and OrderBy is stable, so ties keep collection
            // order; for example, indexes 3, none and 1 give the order none, 1, 3.
            IEnumerable<PropertyDescriptor> ordered = properties.Cast<PropertyDescriptor>().OrderBy(p => (p as PropertyDictionaryDescriptor)?.OrderIndex ?? 0);
            foreach (PropertyDescriptor property in ordered)
            {
                // The new row's index equals the row count before adding, so the first property
                // goes into row 0.
                int row = mGrid.RowDefinitions.Count;
                mGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                TextBlock label = new TextBlock { Text = property.DisplayName, Margin = new Thickness(2, 2, 8, 2), VerticalAlignment = VerticalAlignment.Center };
                FrameworkElement editor = CreateEditor(property);
                Grid.SetRow(label, row);
                Grid.SetRow(editor, row);
                Grid.SetColumn(editor, 1);
                mGrid.Children.Add(label);
                mGrid.Children.Add(editor);
                mEditors.Add(editor);
            }
        }

        private FrameworkElement CreateEditor(PropertyDescriptor property)
        {
            object value = property.GetValue(mSelectedObject);
            PropertyDictionaryDescriptor dictProperty = property as PropertyDictionaryDescriptor;
            // Without a dictionary descriptor, custom stays null and a text box is used.
            FrameworkElement custom = dictProperty?.Dictionary.CreateEditor(dictProperty.PropInfo, value, property.IsReadOnly);
            if (custom != null)
            {
                return custom;
            }
            // A value whose type has no converter from text can't be edited as text.
            bool noTextConverter = value != null && !TypeDescriptor.GetConverter(value.GetType()).CanConvertFrom(typeof(string));
            // A null value stays editable, because noTextConverter is only set for a non-null
            // value.
            TextBox box = new TextBox { Text = new OverwritePropertyViewModel(dictProperty?.PropInfo, value).ValueText, IsReadOnly = property.IsReadOnly || noTextConverter, Margin = new Thickness(2) };
            box.LostFocus += (s, e) =>
            {
                // The value is read again at focus loss, so the comparison uses what is stored
                // now; unchanged text writes nothing.
                object current = property.GetValue(mSelectedObject);
                string currentText = new OverwritePropertyViewModel(dictProperty?.PropInfo, current).ValueText;
                if (box.Text == currentText)
                {
                    return;
                }
                // With a null current value there is no converter, and the raw text is stored as
                // is.
                TypeConverter converter = current != null ? TypeDescriptor.GetConverter(current.GetType()) : null;
                try
                {
                    property.SetValue(mSelectedObject, converter != null ? converter.ConvertFromString(box.Text) : box.Text);
                }
                catch (System.Exception)
                {
                    // A text that does not convert to the property's type is not taken.
                    box.Text = currentText;
                }
            };
            return box;
        }

        private void ReleaseEditors()
        {
            // When the object is not a DentalPropertyDictionary, no editor is released, but the
            // list is still cleared.
            DentalPropertyDictionary dictionary = mSelectedObject as DentalPropertyDictionary;
            foreach (FrameworkElement editor in mEditors)
            {
                dictionary?.ReleaseEditor(editor);
            }
            mEditors.Clear();
        }
    }
}
