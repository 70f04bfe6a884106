using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using fmWPFApp.UserInterface;
using fmWPFBase.Controls.UserControls;

namespace fmWPFApp.Controls
{
    /// <summary>
    /// A row of mode buttons of which one is active. The modes come from the user interface
    /// description's ModeBar with the bar's name, or from AddMode.
    /// </summary>
    public class ModeChoiceBar : UserControl
    {
        public delegate void ModeChangedHandler(string modeKey);

        private readonly StackPanel mPanel = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly List<ModeChoiceButton> mButtons = new List<ModeChoiceButton>();
        private string mActiveModeKey;
        private bool mUpdating;
        private bool mModesLoaded;

        public ModeChoiceBar()
        {
            Content = mPanel;
            Loaded += (s, e) => LoadModes();
        }

        /// <summary>Fired when the user (or SetActiveMode) makes another mode active.</summary>
        public event ModeChangedHandler ModeChangedEvent;

        /// <summary>The key of the active mode; setting it checks that mode's button without firing ModeChangedEvent.</summary>
        public string ActiveModeKey
        {
            get { return mActiveModeKey; }
            set
            {
                LoadModes();
                mActiveModeKey = value;
                UpdateChecked();
            }
        }

        /// <summary>Only the modes with these keys are shown (all when null).</summary>
        public List<string> VisibleModeKeys
        {
            set
            {
                LoadModes();
                foreach (ModeChoiceButton button in mButtons)
                {
                    button.Visibility = value == null || value.Contains(button.ModeKey) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>Makes the mode active and tells the listeners.</summary>
        public void SetActiveMode(string modeKey)
        {
            ActiveModeKey = modeKey;
            ModeChangedEvent?.Invoke(modeKey);
        }

        /// <summary>Adds a mode button.</summary>
        public void AddMode(string modeKey, string label, string imageName)
        {
            ModeChoiceButton button = new ModeChoiceButton { ModeKey = modeKey, Label = label, ToolTipLabel = label };
            if (!string.IsNullOrEmpty(imageName))
            {
                button.ImageSrc = imageName;
            }
            button.Checked += OnButtonChecked;
            button.Unchecked += OnButtonUnchecked;
            mButtons.Add(button);
            mPanel.Children.Add(button);
            UpdateChecked();
        }

        private void LoadModes()
        {
            if (mModesLoaded || string.IsNullOrEmpty(Name))
            {
                return;
            }
            mModesLoaded = true;
            XElement bar = UserInterfaceBuilder.GetInstance().FindElement("ModeBar", Name);
            foreach (XElement mode in bar?.Elements("Mode") ?? Enumerable.Empty<XElement>())
            {
                AddMode((string)mode.Attribute("key"), (string)mode.Attribute("label"), (string)mode.Attribute("image"));
            }
        }

        private void OnButtonChecked(object sender, RoutedEventArgs e)
        {
            if (mUpdating)
            {
                return;
            }
            SetActiveMode(((ModeChoiceButton)sender).ModeKey);
        }

        private void OnButtonUnchecked(object sender, RoutedEventArgs e)
        {
            // The active mode stays checked: a mode is left by choosing another one.
            if (!mUpdating && ((ModeChoiceButton)sender).ModeKey == mActiveModeKey)
            {
                UpdateChecked();
            }
        }

        private void UpdateChecked()
        {
            mUpdating = true;
            foreach (ModeChoiceButton button in mButtons)
            {
                button.IsChecked = button.ModeKey == mActiveModeKey;
            }
            mUpdating = false;
        }
    }
}
