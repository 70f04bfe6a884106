/*
 * A hint control that wobbles until the user closes it, and then stays hidden through a shared
 * show flag. Hovering pauses the wobble and swaps the idea icon for an exit icon. A close comes
 * from the close button, from any running command, or from the static trigger that reaches every
 * live instance. Close stores the hidden state under the key "DragPartInfoControl", and
 * CheckVisibility reads that key back when the control is built. Destroy must be called to detach
 * the static and singleton subscriptions.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media;


using fmWPFBase.Converter;

using fmWPFBase.Interfaces;
using fmInterfaceBase.Commands;
using bridaLia.AppLogic;

namespace bridaLia.Controls
{
	public partial class DragPartInfoControl : UserControl, IDestroyable
	{
		/// <summary>
		/// Stays null if the resource lookup finds nothing, so every use checks for null first.
		/// </summary>
		private Storyboard mWobbleStoryBoard = null;

		private const string IdeaImage = "idea_24";
		private const string ExitImage = "exit_24";

		#region CloseImageSrc

		/// <summary>
		/// Because the property inherits, a value set here also flows down to child elements.
		/// </summary>
		public static readonly DependencyProperty CloseImageSrcProperty =
			DependencyProperty.Register("CloseImageSrc",
				typeof(string), typeof(DragPartInfoControl),
				new FrameworkPropertyMetadata(string.Empty,
					FrameworkPropertyMetadataOptions.Inherits, OnCloseImageSrcChanged));

		private static void OnCloseImageSrcChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs eventArgs)
		{
			DragPartInfoControl control = depObj as DragPartInfoControl;
			if (control != null)
			{
				control.closeImage.Source = ImageConverter.ConvertImage((string)eventArgs.NewValue);
			}
		}

		public string CloseImageSrc
		{
			get
			{
				return (string)GetValue(CloseImageSrcProperty);
			}
			set
			{
				string oldValue = CloseImageSrc;
				SetValue(CloseImageSrcProperty, value);
				// SetValue skips the change callback when the value is equal, so this explicit
				// call reloads the image on every assignment.
				OnCloseImageSrcChanged(this, new DependencyPropertyChangedEventArgs(CloseImageSrcProperty, oldValue, value));
			}
		}

		#endregion

        public delegate void SetDragPartInfoCloseHandler();
		/// <summary>
		/// The event is static, so one trigger closes every instance that is still subscribed.
		/// </summary>
		public static event SetDragPartInfoCloseHandler SetDragPartInfoClose;
		public static void TriggerSetDragPartInfoClose()
		{
			if (SetDragPartInfoClose != null)
			{
				SetDragPartInfoClose.Invoke();
			}
		}

		public DragPartInfoControl()
		{
			InitializeComponent();
			// Points the XAML bindings at this control's own properties.
			DataContext = this;

			CloseImageSrc = IdeaImage;

			mWobbleStoryBoard = (Storyboard)Resources["wobbleStoryBoard"];

			Loaded += OnLoaded;
			MouseEnter += OnMouseEnter;
			MouseLeave += OnMouseLeave;

			SetDragPartInfoClose += OnSetDragPartInfoClose;

			CommandHandler.GetInstance().CommandRunningEvent += OnCommandRunningEvent;

			// Hides a new instance straight away if an earlier close stored false for the key.
			CheckVisibility();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			// Unhooking makes the wobble start only on the first load. The storyboard is begun as
			// controllable so Pause and Resume work later.
			Loaded -= OnLoaded;

			if (mWobbleStoryBoard != null)
			{
				mWobbleStoryBoard.Begin(this, HandoffBehavior.Compose, true);
			}
		}

		private void OnMouseEnter(object sender, MouseEventArgs e)
		{
			if (mWobbleStoryBoard != null)
			{
				mWobbleStoryBoard.Pause(this);
			}

			CloseImageSrc = ExitImage;
		}

		private void OnMouseLeave(object sender, MouseEventArgs e)
		{
			if (mWobbleStoryBoard != null)
			{
				mWobbleStoryBoard.Resume(this);
			}

			CloseImageSrc = IdeaImage;
		}

		#region Events

		private void OnSetDragPartInfoClose()
		{
			Close();
		}

		private void OnCommandRunningEvent(Command command)
		{
			Close();
		}

		private void OnCloseClick(object sender, RoutedEventArgs e)
		{
			Close();
		}

		#endregion

		#region Visibility

		public void Close()
		{
			// Makes repeated close requests harmless, so the shared flag is written at most once
			// per instance.
			if(!mShow)
			{
				return;
			}

			mShow = false;

			InfoItemManager.Instance.InfoItem_SetShow("DragPartInfoControl", false);
			ShowControl(false);
		}

        public void ShowControl(bool show)
		{
			Visibility = show? Visibility.Visible: Visibility.Collapsed;
		}

		public void CheckVisibility()
		{
			bool show = InfoItemManager.Instance.InfoItem_GetShow("DragPartInfoControl");
			ShowControl(show);
		}

		#endregion

		private bool mShow = true;

		#region Alignment

		public void SetHorizontalAlignment(HorizontalAlignment alignment)
		{
			HorizontalAlignment = alignment;

			switch(HorizontalAlignment)
			{
				case HorizontalAlignment.Left:
					Margin = new Thickness(-54, 0, 0, 120);
					// Mirrors the arrow horizontally about its current rendered centre so it
					// points the other way for left alignment.
					arrowPath.RenderTransform = new ScaleTransform(-1.0, 1.0, arrowPath.ActualWidth / 2.0, arrowPath.ActualHeight / 2.0);
					break;
				case HorizontalAlignment.Right:
					Margin = new Thickness(0, 0, -54, 120);
					arrowPath.RenderTransform = Transform.Identity;
					break;
				case HorizontalAlignment.Stretch:
				default:
					Margin = new Thickness(0, 0, 0, 120);
					break;
			}
		}

		#endregion

		/// <summary>
		/// Detaches every subscription so the static event and the command singleton no longer call
		/// into this control.
		/// </summary>
		public void Destroy()
		{
			Loaded -= OnLoaded;
			MouseEnter -= OnMouseEnter;
			MouseLeave -= OnMouseLeave;

			SetDragPartInfoClose -= OnSetDragPartInfoClose;

			CommandHandler.GetInstance().CommandRunningEvent -= OnCommandRunningEvent;

			if (closeButton != null)
			{
				closeButton.Click -= OnCloseClick;
			}

			if (mWobbleStoryBoard != null)
			{
				mWobbleStoryBoard.Stop(this);
			}
		}
	}
}
