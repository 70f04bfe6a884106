/*
 * Builds the blank step panel as tabs: a saved-blanks page wrapping the project manager, present
 * only when the parameters ask for it, and a new-blank page listing blank types above name,
 * external ID and charge fields bound to a new-blank view model. OK, Cancel, a double-click on a
 * saved blank and the project manager's own finish all end in Close, which sets Creation from the
 * page shown and raises CloseStepEvent. After that the command can call IsSlotSelectionNeeded for
 * the fixture slot, and it releases the project manager through Destroy, or OnClosing and then
 * OnRelease.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Sylenix.Dental;
using bridaLia.DataBinding;
using fmWPFBase.Interfaces;
using MultiLanguageUtil = fmWPFBase.Utilities.MultiLanguageUtil;

namespace bridaLia.Controls
{
    /// <summary>
    /// Step panel for the blank of the parts: a saved blank (project) from the project manager, a
    /// new blank of a blank type, or a blank already in the scene.
    /// </summary>
    public class BlankManagerStepControl : UserControl, IDestroyable
    {
        /// <summary>How the blank is obtained: picked in the scene, created new, or using a saved one.</summary>
        public enum CreationMode { pick, create, @using }

        /// <summary>
        /// Raised by Close. Success is already false when the new-blank page is shown without a
        /// blank type, and the project item and view model are null without a saved-blanks page.
        /// </summary>
        public delegate void CloseStepHandler(bool success, ProjectItem projectItem, ProjectManagerViewModel viewModel);
        public delegate List<NestedPart> UpdateFromPartsHandler();

        public event CloseStepHandler CloseStepEvent;

        /// <summary>Asks the running command for the parts to load.</summary>
        public event UpdateFromPartsHandler UpdateFromParts;

        /// <summary>
        /// Null unless ProjectManagerParams.UseProjectManager was set, which is why every use goes
        /// through the null-conditional operator.
        /// </summary>
        private readonly ProjectManagerControl mProjectManager;
        private readonly ListBox mBlankTypes = new ListBox { DisplayMemberPath = "Name", MinHeight = 150 };
        private readonly TabControl mPages = new TabControl();
        /// <summary>
        /// IsSlotSelectionNeeded uses this model only while its DomainParent is the current command
        /// context's model.
        /// </summary>
        private readonly BlankModel mContextModel;

        public BlankManagerStepControl(ProjectManagerStepControl.ProjectManagerParams parameters)
        {
            // A null parameter set behaves like a default one, so the rest of the constructor
            // reads it without checks.
            parameters = parameters ?? new ProjectManagerStepControl.ProjectManagerParams();
            mContextModel = parameters.ContextModel;
            BlankViewModel = new NewBlankViewModel();

            if (parameters.UseProjectManager)
            {
                mProjectManager = new ProjectManagerControl(parameters.ContextModel, parameters.TypeDefault, ProjectManagerControl.PreFilterMode.FromModel);
                mProjectManager.InitUserActionRecordings();
                // A double-click on a saved blank closes the step as if OK were pressed; the
                // finish event closes it successfully only for FinishStatus.Apply.
                mProjectManager.ProjectItemDoubleClickEvent += item => Close(true);
                mProjectManager.LoadBlankFinish += status => Close(status == ProjectManagerControl.FinishStatus.Apply);
                AddPage("Form_Settings_BlankAdmin_SavedBlanks", "Saved blanks", mProjectManager);
            }

            // Each blank type is wrapped in a new BlankTypeItem, and SelectedBlankType returns
            // that wrapper. The three text fields below bind two-way to the panel's data context,
            // the new-blank view model.
            mBlankTypes.ItemsSource = new BlankTypeSet().GetAll().Select(t => new BlankTypeItem(t, false, false)).ToList();
            StackPanel newBlank = new StackPanel { DataContext = BlankViewModel };
            newBlank.Children.Add(mBlankTypes);
            AddField(newBlank, "Form_NewBlank_Name", "Name", "NameIdentification");
            AddField(newBlank, "Form_NewBlank_ExternalID", "External ID", "ExternalID");
            AddField(newBlank, "Form_NewBlank_Charge", "Charge", "Charge");
            // The new-blank page is always added last and is the only page whose content is a
            // StackPanel; the preselection below and Close both rely on this.
            AddPage("Form_Settings_BlankAdmin_NewBlanks", "New blanks", newBlank);

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(NewButton("General_OK", "OK", true));
            buttons.Children.Add(NewButton("General_Cancel", "Cancel", false));
            DockPanel root = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);
            root.Children.Add(mPages);
            Content = root;
            // "new" picks the last page, which is the new-blank page. Any other value picks the
            // first page: the saved-blanks page when it exists, otherwise the new-blank page as
            // well.
            if (mPages.Items.Count > 0)
                mPages.SelectedIndex = parameters.PreSelectedPageID == "new" ? mPages.Items.Count - 1 : 0;
        }

        private void AddPage(string textID, string text, UIElement content)
        {
            mPages.Items.Add(new TabItem { Header = MultiLanguageUtil.TranslateStringID(textID, text), Content = content });
        }

        private static void AddField(Panel panel, string textID, string text, string path)
        {
            panel.Children.Add(new TextBlock { Text = MultiLanguageUtil.TranslateStringID(textID, text) });
            TextBox box = new TextBox();
            box.SetBinding(TextBox.TextProperty, new Binding(path) { Mode = BindingMode.TwoWay });
            panel.Children.Add(box);
        }

        private Button NewButton(string textID, string text, bool success)
        {
            Button button = new Button { Content = MultiLanguageUtil.TranslateStringID(textID, text), MinWidth = 80, Margin = new Thickness(2) };
            button.Click += (s, e) => Close(success);
            return button;
        }

        private void Close(bool success)
        {
            // The new-blank page is recognised by its content type. Example: OK on that page with
            // no blank type selected sets Creation to create but reports success false. On the
            // saved-blanks page, Creation is using when a project is selected and pick when none
            // is.
            bool newBlankPage = mPages.SelectedItem is TabItem tab && tab.Content is StackPanel;
            Creation = newBlankPage ? CreationMode.create : SelectedProject != null ? CreationMode.@using : CreationMode.pick;
            CloseStepEvent?.Invoke(success && (!newBlankPage || SelectedBlankType != null), SelectedProject, ViewModel);
        }

        /// <summary>
        /// Set by each Close; it stays pick until the first one.
        /// </summary>
        public CreationMode Creation { get; private set; } = CreationMode.pick;

        public ProjectManagerViewModel ViewModel => mProjectManager?.ViewModel;
        public NewBlankViewModel BlankViewModel { get; }
        public BlankTypeItem SelectedBlankType => mBlankTypes.SelectedItem as BlankTypeItem;
        public ProjectItem SelectedProject => ViewModel?.SelectedItem;

        /// <summary>Slot the blank goes into; -1 before IsSlotSelectionNeeded chose one.</summary>
        public int SelectedSlotIdx { get; private set; } = -1;

        /// <summary>
        /// Whether the user must choose the slot: the fixture has several and no blank model of the
        /// project is given (the tray's model only filters the saved blanks); slot is the given
        /// model's slot or else the first free one.
        /// </summary>
        public bool IsSlotSelectionNeeded(out int slot)
        {
            DomainModel model = Globals.GetInstance()?.GetCommandContext()?.Model;
            BlankModel slotModel = mContextModel != null && model != null && mContextModel.DomainParent == model ? mContextModel : null;
            int nrOfSlots = model?.GetFixture()?.NrOfSlots ?? 1;
            HashSet<int> used = new HashSet<int>();
            for (uint i = 0; model != null && i < model.CountBlankmodels(); i++)
            {
                BlankModel blankModel = model.GetBlankmodelAt(i);
                if (blankModel?.GetBlank() != null)
                    used.Add(blankModel.FixtureSlotIdx);
            }
            // The given model's own slot wins; otherwise the lowest index not held by a blank
            // model that has a blank is used. Example: with 3 slots and slots 0 and 1 in use, the
            // result is 2. When every slot is in use, FirstOrDefault yields 0.
            slot = slotModel?.FixtureSlotIdx ?? Enumerable.Range(0, nrOfSlots).FirstOrDefault(i => !used.Contains(i));
            SelectedSlotIdx = slot;
            // The slot is also stored in SelectedSlotIdx. Without a fixture the slot count is 1,
            // so no choice is needed.
            return slotModel == null && nrOfSlots > 1;
        }

        /// <summary>Reads the saved blanks again.</summary>
        public void UpdateNeeded()
        {
            mProjectManager?.ReInitializeFilter();
        }

        public void EnableInteraction(bool enable)
        {
            IsEnabled = enable;
        }

        public void OnClosing()
        {
            mProjectManager?.ReleaseUserActionRecordings();
            mProjectManager?.OnClosing();
        }

        public void OnRelease()
        {
            mProjectManager?.OnRelease();
            // Removes every UpdateFromParts subscriber, so the panel no longer refers to the
            // running command's handlers.
            UpdateFromParts = null;
        }

        public void Destroy()
        {
            // Releases the user action recordings and closes the project manager before the
            // project manager itself is released.
            OnClosing();
            OnRelease();
        }
    }
}
