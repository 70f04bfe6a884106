/*
 * A WPF row control that shows a blank choice with an icon, a translated header and a load button,
 * backed by a BlankChoiceViewModel it creates as its DataContext. ImageSrc is converted into the
 * row icon, and Label is translated through MultiLanguageUtil into the view model's Header. Both
 * setters store their value and then call their change handler directly. SetInteractionEnabled
 * switches whether the load button is enabled.
 */
using fmWPFBase.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;

namespace bridaLia.Controls
{
	public partial class BlankChoiceControlRow : UserControl
	{
		public static readonly DependencyProperty ImageSrcProperty =
			DependencyProperty.Register("ImageSrc", typeof(string), typeof(BlankChoiceControlRow),
							new FrameworkPropertyMetadata(String.Empty,
									FrameworkPropertyMetadataOptions.Inherits,
									new PropertyChangedCallback(OnImageSrcChanged)));

		public static readonly DependencyProperty LabelProperty =
			DependencyProperty.Register("Label", typeof(string), typeof(BlankChoiceControlRow),
							new FrameworkPropertyMetadata(String.Empty,
									FrameworkPropertyMetadataOptions.Inherits,
									new PropertyChangedCallback(OnLabelChanged)));

		public BlankChoiceControlRow()
		{
			InitializeComponent();
			// The Label handler writes into this instance through ViewModel, so DataContext must
			// remain a BlankChoiceViewModel.
			DataContext = new BlankChoiceViewModel();
		}

		public BlankChoiceViewModel ViewModel
		{
			get
			{
				if (DataContext == null)
				{
					return null;
				}

				// Null for any DataContext that is not a BlankChoiceViewModel.
				return DataContext as BlankChoiceViewModel;
			}
		}

		private void loadBlankButton_Click(object sender, RoutedEventArgs e)
		{
		}

		public void SetInteractionEnabled(bool enabled)
		{
            // Skips the case where the named button field is null. Otherwise enabled maps straight
            // to IsEnabled, and the button stays visible either way.
            if (loadBlankButton != null)
			{
				loadBlankButton.IsEnabled = enabled;
			}
		}

		public string ImageSrc
		{
			get { return (string)GetValue(ImageSrcProperty); }
			set
			{
				string oldValue = ImageSrc;
				SetValue(ImageSrcProperty, value);
				// The direct call refreshes the icon even for an unchanged path, which SetValue
				// alone would not do.
				OnImageSrcChanged(this, new DependencyPropertyChangedEventArgs(ImageSrcProperty, oldValue, value));
			}
		}

		private static void OnImageSrcChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs eventArgs)
		{
			BlankChoiceControlRow typusAreaButtonControlRow = depObj as BlankChoiceControlRow;
			if (typusAreaButtonControlRow != null)
			{
				typusAreaButtonControlRow.rowIcon.Source = fmWPFBase.Converter.ImageConverter.ConvertImage((string)eventArgs.NewValue);
			}
		}

		public string Label
		{
			get { return (string)GetValue(LabelProperty); }
			set
			{
				string oldValue = ImageSrc;
				SetValue(LabelProperty, value);
				OnLabelChanged(this, new DependencyPropertyChangedEventArgs(LabelProperty, oldValue, value));
			}
		}

		private static void OnLabelChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs eventArgs)
		{
			BlankChoiceControlRow typusAreaButtonControlRow = depObj as BlankChoiceControlRow;
			if (typusAreaButtonControlRow != null)
			{
				// The Label value is a string ID, and the view model receives its translated text.
				typusAreaButtonControlRow.ViewModel.Header = MultiLanguageUtil.TranslateStringID((string)eventArgs.NewValue);
			}
		}
	}
}
