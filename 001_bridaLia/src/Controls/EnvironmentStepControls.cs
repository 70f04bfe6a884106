/*
 * Provides environment step panels that share one layout: a three-column grid whose outer column
 * widths and button width come from EnvironmentStepViewModel, with a middle column holding the
 * choices above an OK and Cancel row. A derived panel adds combo boxes through AddChoice in its
 * constructor and implements Apply and CloseStep. OK runs Apply and reports its result through
 * CloseStep; Cancel reports failure without applying anything. EnvironmentMachineFixtureControl
 * sets the machine and a fixture on the command context's model, and EnvironmentProcessControl
 * turns the project into a hybrid one with a sintering machine and the process's fixture.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Sylenix.Dental;
using bridaLia.DataBinding;
using fmHyperDent.AppLogic;
using fmWPFBase.Interfaces;
using MultiLanguageUtil = fmWPFBase.Utilities.MultiLanguageUtil;

namespace bridaLia.Controls
{
    /// <summary>
    /// Layout of an environment step panel: side columns (to leave the operation area free), the
    /// step's choices and the OK and cancel buttons.
    /// </summary>
    public class EnvironmentStepViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// With these defaults the left column takes all free width and the right column none, so
        /// the middle column with the choices sits at the right edge.
        /// </summary>
        private double mButtonWidth = 100;
        private GridLength mLeftColumnWidth = new GridLength(1, GridUnitType.Star);
        private GridLength mRightColumnWidth = new GridLength(0);

        /// <summary>
        /// Each setter raises PropertyChanged even when the value is unchanged, which updates the
        /// bound grid columns and buttons.
        /// </summary>
        public double ButtonWidth { get => mButtonWidth; set { mButtonWidth = value; Notify("ButtonWidth"); } }
        public GridLength LeftColumnWidth { get => mLeftColumnWidth; set { mLeftColumnWidth = value; Notify("LeftColumnWidth"); } }
        public GridLength RightColumnWidth { get => mRightColumnWidth; set { mRightColumnWidth = value; Notify("RightColumnWidth"); } }

        private void Notify(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// Base of the environment step panels; the derived panel fills the choices and applies them on OK.
    /// </summary>
    public abstract class EnvironmentStepControl : UserControl, IDestroyable
    {
        /// <summary>
        /// Holds the labelled choices followed by the button row, which is always its last child.
        /// </summary>
        protected readonly StackPanel mChoicesPanel = new StackPanel { Margin = new Thickness(5) };

        protected EnvironmentStepControl() : this(new EnvironmentStepViewModel())
        {
        }

        protected EnvironmentStepControl(EnvironmentStepViewModel viewModel)
        {
            // The view model is the data context, so the column and button bindings below resolve
            // their paths against it.
            DataContext = viewModel;
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(BoundColumn("LeftColumnWidth"));
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(BoundColumn("RightColumnWidth"));

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(NewButton("General_OK", "OK", true));
            buttons.Children.Add(NewButton("General_Cancel", "Cancel", false));
            // The buttons go in first. AddChoice inserts before the last child, which keeps each
            // new choice above them in the order the choices were added.
            mChoicesPanel.Children.Add(buttons);
            Grid.SetColumn(mChoicesPanel, 1);
            grid.Children.Add(mChoicesPanel);
            Content = grid;
        }

        public EnvironmentStepViewModel ViewModel => DataContext as EnvironmentStepViewModel;

        private static ColumnDefinition BoundColumn(string path)
        {
            ColumnDefinition column = new ColumnDefinition();
            BindingOperations.SetBinding(column, ColumnDefinition.WidthProperty, new Binding(path));
            return column;
        }

        private Button NewButton(string textID, string text, bool success)
        {
            Button button = new Button { Content = MultiLanguageUtil.TranslateStringID(textID, text), Margin = new Thickness(2) };
            button.SetBinding(WidthProperty, new Binding("ButtonWidth"));
            // The && short-circuits: Cancel never calls Apply, and OK reports success only when
            // Apply returns true.
            button.Click += (s, e) => CloseStep(success && Apply());
            return button;
        }

        /// <summary>Adds a labelled choice above the buttons.</summary>
        protected ComboBox AddChoice(string textID, string text)
        {
            // Both inserts go at Count - 1, the label first and then the combo box. The label ends
            // up directly above its box, and both stay before the button row.
            mChoicesPanel.Children.Insert(mChoicesPanel.Children.Count - 1, new TextBlock { Text = MultiLanguageUtil.TranslateStringID(textID, text) });
            ComboBox comboBox = new ComboBox { Margin = new Thickness(0, 2, 0, 6) };
            mChoicesPanel.Children.Insert(mChoicesPanel.Children.Count - 1, comboBox);
            return comboBox;
        }

        /// <summary>
        /// Read again from the command context on every access, and null when there is no context
        /// or model.
        /// </summary>
        protected static DomainModel Model => Globals.GetInstance()?.GetCommandContext()?.Model;

        /// <summary>Applies the choices to the model; false when nothing valid is chosen.</summary>
        protected abstract bool Apply();

        protected abstract void CloseStep(bool success);

        public void OnClosing()
        {
        }

        public void OnRelease()
        {
            // Clearing the data context detaches the bindings from the view model, so ViewModel
            // returns null afterwards.
            DataContext = null;
        }

        public void Destroy()
        {
            OnClosing();
            OnRelease();
        }
    }

    /// <summary>Environment step: choice of the machine and of a fixture type it holds.</summary>
    public class EnvironmentMachineFixtureControl : EnvironmentStepControl
    {
        public delegate void CloseStepHandler(bool success, EnvironmentMachineFixtureControl control);

        public event CloseStepHandler CloseStepEvent;

        private readonly ComboBox mMachines;
        private readonly ComboBox mFixtures;

        public EnvironmentMachineFixtureControl()
        {
            mMachines = AddChoice("General_Machine", "Machine");
            mFixtures = AddChoice("General_Fixture", "Fixture");
            // Subscribed before the machine is selected, so that selecting the model's machine
            // fills the fixture list. The model's fixture is selected only afterwards, because
            // UpdateFixtures resets the selection to the first entry.
            mMachines.SelectionChanged += (s, e) => UpdateFixtures();
            mMachines.ItemsSource = MachinetoolSet.GetMachinetools();
            mMachines.SelectedItem = Model?.GetMachinetool();
            mFixtures.SelectedItem = Model?.GetFixture()?.Type;
        }

        private void UpdateFixtures()
        {
            // Lists the fixture types matching the selected machine, which may be null, and
            // preselects the first one, or none when the list is empty.
            mFixtures.ItemsSource = FixtureTypeSet.GetAllMatching(mMachines.SelectedItem as Machinetool, null);
            mFixtures.SelectedIndex = mFixtures.Items.Count > 0 ? 0 : -1;
        }

        protected override bool Apply()
        {
            Machinetool machine = mMachines.SelectedItem as Machinetool;
            DomainModel model = Model;
            if (machine == null || model == null)
                return false;
            model.SetMachinetool(machine);
            FixtureType fixtureType = mFixtures.SelectedItem as FixtureType;
            // When no fixture is selected, the model's fixture is removed; otherwise the model
            // gets a new Fixture of the chosen type.
            model.SetFixture(fixtureType != null ? new Fixture(fixtureType) : null);
            return true;
        }

        protected override void CloseStep(bool success)
        {
            CloseStepEvent?.Invoke(success, this);
        }
    }

    /// <summary>Environment step: choice of the hybrid process, i.e. the laser sintering machine and the fixture used on the model's machine.</summary>
    public class EnvironmentProcessControl : EnvironmentStepControl
    {
        public delegate void CloseStepHandler(bool success, EnvironmentProcessControl control);

        public event CloseStepHandler CloseStepEvent;

        private readonly ComboBox mProcesses;

        public EnvironmentProcessControl()
        {
            mProcesses = AddChoice("LaserSintering_SelectProcess", "Select process");
            List<HybridProcessItem> processes = HybridProcessItem.GetAll(Model?.GetMachinetool());
            mProcesses.ItemsSource = processes;
            // Preselects the process whose fixture type equals the model's fixture type, otherwise
            // the first process, otherwise nothing.
            mProcesses.SelectedItem = processes.FirstOrDefault(p => Equals(p.Process.FixtureType, Model?.GetFixture()?.Type)) ?? processes.FirstOrDefault();
        }

        /// <summary>Applies the process as the compact blank load does: the project becomes a hybrid one, the process's
        /// sintering machine is set up for it and its fixture is the model's.</summary>
        protected override bool Apply()
        {
            LSMillHybridProcessType process = (mProcesses.SelectedItem as HybridProcessItem)?.Process;
            DomainModel model = Model;
            if (process == null || model == null)
                return false;
            // Without a process or a model nothing is changed and the step reports failure. The
            // new sintering machine is stored in EventResponses.CurrentLSMachine before
            // InitializeSLM receives it, and the fixture is set last.
            model.SetProjectType(ProjectType.SLM);
            EventResponses.CurrentLSMachine = new LSMachine(process.LSMachineType);
            EventResponses.InitializeSLM(EventResponses.CurrentLSMachine);
            model.SetFixture(new Fixture(process.FixtureType));
            return true;
        }

        protected override void CloseStep(bool success)
        {
            CloseStepEvent?.Invoke(success, this);
        }
    }
}
