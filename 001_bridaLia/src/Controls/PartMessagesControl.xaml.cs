/*
 * Hosts a PartMessagesViewModel as its own DataContext. It calls the view model's OnLoaded the
 * first time the control loads and OnClosed from Destroy.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using fmWPFBase.Controls.CustomControls;
using fmWPFBase.Interfaces;
using fmWPFBase.Utilities;

namespace bridaLia.Controls 
{
	/// <summary>
	/// Interaction logic for PartMessagesControl.xaml
	/// </summary>
	public partial class PartMessagesControl : UserControl, IDestroyable
	{
		public PartMessagesControl() 
		{
			this.InitializeComponent();

			DataContext = new PartMessagesViewModel();
			Loaded += PartMessagesControl_Loaded;
		}

		private void PartMessagesControl_Loaded(object sender, RoutedEventArgs e)
		{
			// The handler detaches itself so the view model subscribes to the static invalidation
			// event only once, even if the control is loaded again.
			Loaded -= PartMessagesControl_Loaded;
			ViewModel?.OnLoaded();
		}

		public PartMessagesViewModel ViewModel
		{
			get
			{
				if (DataContext == null) return null;

				return DataContext as PartMessagesViewModel;
			}
		}

		public void Destroy()
		{
			// Detaching again covers a control that was never loaded. OnClosed removes the view
			// model's static and per-part event subscriptions.
			Loaded -= PartMessagesControl_Loaded;
			ViewModel?.OnClosed();
		}
	}
}
