/*
 * A WPF row control that shows one blank's header and value texts, an icon and a load button, and
 * feeds a BlankButtonViewModel it creates as its own DataContext. Four dependency properties drive
 * it. ImageSrc is converted into the row icon, Label and ButtonLabel are translated through
 * MultiLanguageUtil into the view model's Header and ButtonLabel, and Interaction shows or
 * collapses the load button. Each CLR setter stores its value and then calls its change handler
 * directly. SetForegroundColor and SetForegroundFontSize style the header text blocks and the
 * value text blocks as two separate groups.
 */
using Sylenix.Dental;
using fmWPFBase.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;

namespace bridaLia.Controls
{
	public partial class BlankButtonControlRow : UserControl
	{
		/// <summary>
		/// Registered with an empty-string default and value inheritance, and changes route to
		/// OnImageSrcChanged on this row.
		/// </summary>
		public static readonly DependencyProperty ImageSrcProperty =
			DependencyProperty.Register("ImageSrc", typeof(string), typeof(BlankButtonControlRow),
							new FrameworkPropertyMetadata(String.Empty,
									FrameworkPropertyMetadataOptions.Inherits,
									new PropertyChangedCallback(OnImageSrcChanged)));

		public static readonly DependencyProperty LabelProperty =
		DependencyProperty.Register("Label", typeof(string), typeof(BlankButtonControlRow),
						new FrameworkPropertyMetadata(String.Empty,
								FrameworkPropertyMetadataOptions.Inherits,
								new PropertyChangedCallback(OnLabelChanged)));

		public static readonly DependencyProperty ButtonLabelProperty =
			DependencyProperty.Register("ButtonLabel", typeof(string), typeof(BlankButtonControlRow),
							new FrameworkPropertyMetadata(String.Empty,
									FrameworkPropertyMetadataOptions.Inherits,
									new PropertyChangedCallback(OnButtonLabelChanged)));

		/// <summary>
		/// The default None never runs the callback, so a row whose Interaction is never set keeps
		/// whatever visibility the markup gives loadBlankButton.
		/// </summary>
		public static readonly DependencyProperty InteractionProperty =
			DependencyProperty.Register("Interaction", typeof(RowInteraction), typeof(BlankButtonControlRow),
							new FrameworkPropertyMetadata(RowInteraction.None,
									FrameworkPropertyMetadataOptions.Inherits,
									new PropertyChangedCallback(OnInteractionChanged)));

		public BlankButtonControlRow()
		{
			InitializeComponent();
			// Each row creates its own view model, and the Label and ButtonLabel handlers write
			// into it through ViewModel, so DataContext has to stay a BlankButtonViewModel for
			// them to work.
			DataContext = new BlankButtonViewModel();
		}

		public BlankButtonViewModel ViewModel
		{
			get
			{
				if (DataContext == null)
				{
					return null;
				}

				// The as cast yields null instead of throwing when DataContext holds some other
				// type.
				return DataContext as BlankButtonViewModel;
			}
		}

		public void SetInteractionEnabled(bool enabled)
		{
		}

		/// <summary>
		/// Headers take the light brush and values take the main brush. A null main brush leaves
		/// every text block unchanged, and a null light brush falls back to the main brush so both
		/// groups share one colour.
		/// </summary>
		public void SetForegroundColor(System.Windows.Media.Brush foregroundBrush, System.Windows.Media.Brush foregroundBrushLight)
		{
			if (foregroundBrush == null)
			{
				return;
			}

			if (foregroundBrushLight == null)
			{
				foregroundBrushLight = foregroundBrush;
			}

			// The lists mirror the row's split between captions and data: five header text blocks,
			// including blankHeader, against four value text blocks.
			System.Collections.Generic.List<TextBlock> headerList = new System.Collections.Generic.List<TextBlock>();
			headerList.Add(blankHeader);
			headerList.Add(nameHeader);
			headerList.Add(typeHeader);
			headerList.Add(materialHeader);
			headerList.Add(scalingHeader);

			System.Collections.Generic.List<TextBlock> valueList = new System.Collections.Generic.List<TextBlock>();
			valueList.Add(nameValue);
			valueList.Add(typeValue);
			valueList.Add(materialValue);
			valueList.Add(scalingValue);

			foreach (TextBlock current in headerList)
			{
				// Any entry whose field is null is skipped rather than throwing.
				if (null != current)
				{
					current.Foreground = foregroundBrushLight;
				}
			}

			foreach (TextBlock current in valueList)
			{
				if (null != current)
				{
					current.Foreground = foregroundBrush;
				}
			}
		}

		/// <summary>
		/// Uses the same grouping as SetForegroundColor, with no range check on the sizes. For
		/// example, (14, 11) gives the value texts size 14 and the header texts size 11.
		/// </summary>
		public void SetForegroundFontSize(int fontSize, int fontSizeLight)
		{
			System.Collections.Generic.List<TextBlock> headerList = new System.Collections.Generic.List<TextBlock>();
			headerList.Add(blankHeader);
			headerList.Add(nameHeader);
			headerList.Add(typeHeader);
			headerList.Add(materialHeader);
			headerList.Add(scalingHeader);

			System.Collections.Generic.List<TextBlock> valueList = new System.Collections.Generic.List<TextBlock>();
			valueList.Add(nameValue);
			valueList.Add(typeValue);
			valueList.Add(materialValue);
			valueList.Add(scalingValue);

			foreach (TextBlock current in headerList)
			{
				if (null != current)
				{
					current.FontSize = fontSizeLight;
				}
			}

			foreach (TextBlock current in valueList)
			{
				if (null != current)
				{
					current.FontSize = fontSize;
				}
			}
		}

		public string ImageSrc
		{
			get { return (string)GetValue(ImageSrcProperty); }
			set
			{
				// SetValue raises no callback when the new path equals the old one, so the direct
				// handler call still refreshes the icon in that case. When the value does change,
				// the handler runs once from SetValue and once here.
				string oldValue = ImageSrc;
				SetValue(ImageSrcProperty, value);
				OnImageSrcChanged(this, new DependencyPropertyChangedEventArgs(ImageSrcProperty, oldValue, value));
			}
		}

		private static void OnImageSrcChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs eventArgs)
		{
			BlankButtonControlRow typusAreaButtonControlRow = depObj as BlankButtonControlRow;
			if (typusAreaButtonControlRow != null)
			{
				// ConvertImage turns the path string into the image source shown by rowIcon.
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
				// The direct call rewrites the translated header even when the same ID is set
				// again.
				OnLabelChanged(this, new DependencyPropertyChangedEventArgs(LabelProperty, oldValue, value));
			}
		}

		private static void OnLabelChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs eventArgs)
		{
			BlankButtonControlRow typusAreaButtonControlRow = depObj as BlankButtonControlRow;
			if (typusAreaButtonControlRow != null)
			{
				// The Label value is treated as a string ID, and the view model exposes its
				// translation, not the ID, as Header.
				typusAreaButtonControlRow.ViewModel.Header = MultiLanguageUtil.TranslateStringID((string)eventArgs.NewValue);
			}
		}

		public string ButtonLabel
		{
			get { return (string)GetValue(ButtonLabelProperty); }
			set
			{
				string oldValue = ImageSrc;
				SetValue(ButtonLabelProperty, value);
				OnButtonLabelChanged(this, new DependencyPropertyChangedEventArgs(ButtonLabelProperty, oldValue, value));
			}
		}

		private static void OnButtonLabelChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs eventArgs)
		{
			BlankButtonControlRow typusAreaButtonControlRow = depObj as BlankButtonControlRow;
			if (typusAreaButtonControlRow != null)
			{
				// As with Label, the stored value is an ID and only its translation reaches the
				// view model.
				typusAreaButtonControlRow.ViewModel.ButtonLabel = MultiLanguageUtil.TranslateStringID((string)eventArgs.NewValue);
			}
		}

		public RowInteraction Interaction
		{
			get { return (RowInteraction)GetValue(InteractionProperty); }
			set
			{
				RowInteraction oldValue = Interaction;
				SetValue(InteractionProperty, value);
				// Visibility is reapplied even when the same interaction is set again.
				OnInteractionChanged(this, new DependencyPropertyChangedEventArgs(InteractionProperty, oldValue, value));
			}
		}

		private static void OnInteractionChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs eventArgs)
		{
			BlankButtonControlRow typusAreaButtonControlRow = depObj as BlankButtonControlRow;
			if (typusAreaButtonControlRow != null)
			{
				RowInteraction interaction = (RowInteraction)eventArgs.NewValue;
				typusAreaButtonControlRow.SetInteraction(interaction);
			}
		}

		/// <summary>
		/// UsersChoice is the only value that makes loadBlankButton visible, while None and Display
		/// both collapse it. A value outside the enum matches no case and leaves visibility as it
		/// was.
		/// </summary>
		public void SetInteraction(RowInteraction interaction)
		{
			switch (interaction)
			{
				case RowInteraction.None:
					loadBlankButton.Visibility = Visibility.Collapsed;
					break;

				case RowInteraction.UsersChoice:
					loadBlankButton.Visibility = Visibility.Visible;
					break;

				case RowInteraction.Display:
					loadBlankButton.Visibility = Visibility.Collapsed;
					break;
			}
		}

		/// <summary>
		/// Nested in the row type, so callers name it BlankButtonControlRow.RowInteraction.
		/// </summary>
		public enum RowInteraction
		{
			None,
			UsersChoice,
			Display
		}
	}
}
