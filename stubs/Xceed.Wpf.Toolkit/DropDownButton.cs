// Stand-in for the toolkit's DropDownButton: a button that opens its DropDownContent in a popup below it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Xceed.Wpf.Toolkit {
    /// <summary>A button whose click toggles a popup showing DropDownContent.</summary>
    public class DropDownButton : Button {
        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register("DropDownContent", typeof(object),
            typeof(DropDownButton), new PropertyMetadata(null, (d, e) => ((DropDownButton)d).mPresenter.Content = e.NewValue));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool),
            typeof(DropDownButton), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((DropDownButton)d).OnIsOpenChanged((bool)e.NewValue)));
        public static readonly RoutedEvent OpenedEvent = EventManager.RegisterRoutedEvent("Opened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));
        public static readonly RoutedEvent ClosedEvent = EventManager.RegisterRoutedEvent("Closed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));

        private readonly Popup mPopup;
        private readonly ContentPresenter mPresenter = new ContentPresenter();

        public DropDownButton() {
            mPopup = new Popup { Child = mPresenter, PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
            mPopup.SetBinding(FrameworkElement.DataContextProperty, new Binding("DataContext") { Source = this });
            mPopup.Closed += (s, e) => IsOpen = false;
        }

        public object DropDownContent {
            get => GetValue(DropDownContentProperty);
            set => SetValue(DropDownContentProperty, value);
        }

        public bool IsOpen {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        public event RoutedEventHandler Opened {
            add => AddHandler(OpenedEvent, value);
            remove => RemoveHandler(OpenedEvent, value);
        }

        public event RoutedEventHandler Closed {
            add => AddHandler(ClosedEvent, value);
            remove => RemoveHandler(ClosedEvent, value);
        }

        /// <summary>Closes the drop-down from code outside the button.</summary>
        public void CloseDropDown_FromExternal() {
            IsOpen = false;
        }

        protected override void OnClick() {
            base.OnClick();
            IsOpen = !IsOpen && DropDownContent != null;
        }

        private void OnIsOpenChanged(bool open) {
            mPopup.IsOpen = open;
            RaiseEvent(new RoutedEventArgs(open ? OpenedEvent : ClosedEvent, this));
        }
    }
}
