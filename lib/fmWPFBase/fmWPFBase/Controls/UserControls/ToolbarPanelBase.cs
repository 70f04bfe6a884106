/*
 * Builds a root DockPanel holding a toolbar, a header (an icon beside the caption and description)
 * and a content area; the content area is added last and fills the rest. Each toolbar item gets a
 * non-toggling ModeChoiceButton. Its click either shows the item's page through SetPage or passes
 * the item's id to the derived class's OnToolbarButtonClick. Show moves the check mark, page
 * content, header texts and icon to one item and records it in mCurrent, so OnLanguageChanged can
 * redraw the header for the same item.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Sylenix.Utils;

namespace fmWPFBase.Controls.UserControls
{
    /// <summary>
    /// A panel with a toolbar (buttons on its left and right side), a header (icon, caption,
    /// description) and a content page. Toolbar items either switch the page (PagedInteraction) or
    /// report their click (the other interaction types).
    /// </summary>
    public abstract class ToolbarPanelBase : UserControl
    {
        public enum ToolbarSide { Left, Right }

        public enum InteractionType { Static, Command, ActionButton, PagedInteraction }

        /// <summary>
        /// One toolbar entry. Button ties it to its control, so Show can check it and UpdateTexts
        /// can relabel it.
        /// </summary>
        private class ToolbarItem
        {
            public string ID;
            public LocString Label, Caption, Description;
            public string Icon;
            public InteractionType Type;
            public UIElement Page;
            public ModeChoiceButton Button;
        }

        private readonly List<ToolbarItem> mItems = new List<ToolbarItem>();
        /// <summary>
        /// LastChildFill is off, so the last button added keeps its size and the space between the
        /// left and right groups stays empty.
        /// </summary>
        private readonly DockPanel mToolbar = new DockPanel { LastChildFill = false, Margin = new Thickness(4) };
        private readonly System.Windows.Controls.Image mIcon = new System.Windows.Controls.Image { Width = 32, Height = 32, Margin = new Thickness(0, 0, 8, 0), VerticalAlignment = VerticalAlignment.Top };
        private readonly TextBlock mCaption = new TextBlock { FontSize = 16, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap };
        private readonly TextBlock mDescription = new TextBlock { TextWrapping = TextWrapping.Wrap };
        private readonly ContentControl mPage = new ContentControl();
        /// <summary>
        /// The fixed page from AddStaticPage. It is not in mItems, so it has no button and SetPage
        /// cannot reach it.
        /// </summary>
        private ToolbarItem mStaticPage;
        /// <summary>
        /// The item whose page and header are shown, including the static page; null until
        /// something is shown.
        /// </summary>
        private ToolbarItem mCurrent;

        protected ToolbarPanelBase() {
            var text = new StackPanel();
            text.Children.Add(mCaption);
            text.Children.Add(mDescription);
            var header = new DockPanel { Margin = new Thickness(8, 4, 8, 4) };
            DockPanel.SetDock(mIcon, Dock.Left);
            header.Children.Add(mIcon);
            header.Children.Add(text);
            var root = new DockPanel();
            // The toolbar is added before the header and both dock at the top, so the toolbar sits
            // above the header.
            DockPanel.SetDock(mToolbar, Dock.Top);
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(mToolbar);
            root.Children.Add(header);
            root.Children.Add(mPage);
            Content = root;
        }

        /// <summary>Raised when a page was shown.</summary>
        public event System.Action<string> ToolbarPageChangedEvent;

        /// <summary>Raised with true before and false after the page changes.</summary>
        public event System.Action<bool> AnimationStatusEvent;

        /// <summary>Called when a toolbar item that is no page was clicked.</summary>
        protected abstract void OnToolbarButtonClick(string identifier);

        /// <summary>Where the toolbar stands: above (Top) or below (Bottom) the page.</summary>
        public AlignmentY ToolbarPosition {
            // Only Bottom moves the toolbar; every other AlignmentY value puts it back at the top.
            // The header stays docked at the top either way.
            set => DockPanel.SetDock(mToolbar, value == AlignmentY.Bottom ? Dock.Bottom : Dock.Top);
        }

        public string CaptionLabel {
            get => mCaption.Text;
            set => mCaption.Text = value ?? string.Empty;
        }

        public string DescriptionLabel {
            get => mDescription.Text;
            set => mDescription.Text = value ?? string.Empty;
        }

        /// <summary>Adds a toolbar button; a PagedInteraction item shows the page when clicked.</summary>
        public void AddToolBarItem(ToolbarSide side, string identifier, LocString label, LocString caption, LocString description,
            string iconName, InteractionType type, UIElement page = null) {
            var item = new ToolbarItem { ID = identifier, Label = label, Caption = caption, Description = description, Icon = iconName, Type = type, Page = page };
            // IsToggable false keeps a click from checking the button. Show sets IsChecked
            // instead, so only the button of the shown item appears checked.
            item.Button = new ModeChoiceButton { ModeKey = identifier, ImageSrc = iconName, IsToggable = false, Margin = new Thickness(2), MinWidth = 64 };
            item.Button.Click += (s, e) => {
                // The item's Type is read each time the button is clicked.
                if (item.Type == InteractionType.PagedInteraction)
                    SetPage(item.ID);
                else
                    OnToolbarButtonClick(item.ID);
            };
            // Buttons on a side keep the order they were added in; right-docked ones fill from the
            // right edge inward.
            DockPanel.SetDock(item.Button, side == ToolbarSide.Right ? Dock.Right : Dock.Left);
            mToolbar.Children.Add(item.Button);
            mItems.Add(item);
            // Sets the button label and tooltip in the current language.
            UpdateTexts(item);
        }

        /// <summary>Shows one fixed page with its caption, description and icon.</summary>
        public void AddStaticPage(LocString caption, LocString description, string iconName, UIElement page) {
            // Replaces any earlier static page and shows it at once. It matches no toolbar item,
            // so Show unchecks every button.
            mStaticPage = new ToolbarItem { Caption = caption, Description = description, Icon = iconName, Page = page, Type = InteractionType.Static };
            Show(mStaticPage);
        }

        /// <summary>The toolbar button of the item, null when there is none.</summary>
        public ModeChoiceButton GetToolbarButton(string identifier) {
            // Find returns the first item with the id, so with duplicate ids the later items are
            // never returned here or in SetPage.
            return mItems.Find(i => i.ID == identifier)?.Button;
        }

        /// <summary>Shows the page of the item.</summary>
        public void SetPage(string identifier) {
            // Unknown ids and ids of items that are not PagedInteraction do nothing and raise no
            // event.
            ToolbarItem item = mItems.Find(i => i.ID == identifier && i.Type == InteractionType.PagedInteraction);
            if (item == null)
                return;
            // Listeners get true before and false after Show, then the page-changed event with the
            // id.
            AnimationStatusEvent?.Invoke(true);
            Show(item);
            AnimationStatusEvent?.Invoke(false);
            ToolbarPageChangedEvent?.Invoke(identifier);
        }

        public bool IsCurrentContentPage(string identifier) {
            // The static page has a null ID, so a null identifier matches it while it is shown.
            return mCurrent != null && mCurrent.ID == identifier;
        }

        /// <summary>Shows the texts in the current language.</summary>
        public void OnLanguageChanged() {
            foreach (ToolbarItem item in mItems)
                UpdateTexts(item);
            // Redraws the header of the shown item so its caption and description use the new
            // language.
            if (mCurrent != null)
                Show(mCurrent);
        }

        private void Show(ToolbarItem item) {
            mCurrent = item;
            foreach (ToolbarItem i in mItems)
                i.Button.IsChecked = i == item;
            mPage.Content = item.Page;
            // The caption falls back to the button label when the item has none; CaptionLabel
            // turns null into empty text.
            CaptionLabel = (item.Caption ?? item.Label)?.GetString();
            DescriptionLabel = item.Description?.GetString();
            mIcon.Source = string.IsNullOrEmpty(item.Icon) ? null : Image.ImageHandler.GetImage(item.Icon);
            // The icon is collapsed when there is no image, so the texts take the header's width.
            mIcon.Visibility = mIcon.Source == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private static void UpdateTexts(ToolbarItem item) {
            item.Button.Label = item.Label?.GetString();
            // The tooltip prefers the description and falls back to the label.
            item.Button.ToolTipLabel = item.Description?.GetString() ?? item.Label?.GetString();
        }
    }
}
