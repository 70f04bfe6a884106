using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Sylenix.Dental;
using bridaLia.DataBinding;
using MultiLanguageUtil = fmWPFBase.Utilities.MultiLanguageUtil;

namespace bridaLia.Controls
{
    /// <summary>View model of the machine step: the project type and the machine or hybrid process chosen.</summary>
    public class MachineStepViewModel : EnvironmentStepViewModel
    {
        public ProjectType ProjType { get; set; } = ProjectType.Intraoral;
        public MachineItem SelectedMachineItem { get; set; }
        public HybridProcessItem SelectedProcessItem { get; set; }
    }

    /// <summary>Step panel: milling (choice of the machine) or hybrid sintering (choice of the process).</summary>
    public class MachineStepControl : EnvironmentStepControl
    {
        public delegate void CloseStepHandler(bool success, MachineStepControl control);

        public event CloseStepHandler CloseStepEvent;

        private readonly ComboBox mProjectTypes;
        private readonly ComboBox mMachines;
        private readonly ComboBox mProcesses;

        public MachineStepControl(Machinetool[] machines) : base(new MachineStepViewModel())
        {
            mProjectTypes = AddChoice("Form_ProjectType", "Project type");
            mProjectTypes.ItemsSource = new[] { MultiLanguageUtil.TranslateStringID("General_Milling", "Milling"), MultiLanguageUtil.TranslateStringID("LaserSintering_Hybrid", "Laser sintering and milling") };
            mProjectTypes.SelectedIndex = 0;
            mMachines = AddChoice("General_Machine", "Machine");
            mMachines.ItemsSource = (machines ?? new Machinetool[0]).Where(m => m != null).Select(m => new MachineItem(m)).ToList();
            mMachines.DisplayMemberPath = "Name";
            mMachines.SelectedIndex = mMachines.Items.Count > 0 ? 0 : -1;
            mProcesses = AddChoice("LaserSintering_SelectProcess", "Select process");
            mMachines.SelectionChanged += (s, e) => UpdateProcesses();
            UpdateProcesses();
        }

        public new MachineStepViewModel ViewModel => DataContext as MachineStepViewModel;

        /// <summary>The hybrid processes with the chosen machine: a sintering machine type with a fixture type it holds.</summary>
        private void UpdateProcesses()
        {
            Machinetool machine = (mMachines.SelectedItem as MachineItem)?.Machine;
            mProcesses.ItemsSource = HybridProcessItem.GetAll(machine);
            mProcesses.SelectedIndex = mProcesses.Items.Count > 0 ? 0 : -1;
        }

        protected override bool Apply()
        {
            MachineStepViewModel vm = ViewModel;
            vm.ProjType = mProjectTypes.SelectedIndex == 1 ? ProjectType.SLM : ProjectType.Intraoral;
            vm.SelectedMachineItem = mMachines.SelectedItem as MachineItem;
            vm.SelectedProcessItem = mProcesses.SelectedItem as HybridProcessItem;
            return vm.ProjType == ProjectType.SLM ? vm.SelectedProcessItem != null : vm.SelectedMachineItem != null;
        }

        protected override void CloseStep(bool success)
        {
            CloseStepEvent?.Invoke(success, this);
        }
    }

    /// <summary>View model of the fixture step: the fixture type chosen and, if any, its instance.</summary>
    public class FixtureStepViewModel : EnvironmentStepViewModel
    {
        public FixtureTypeItem SelectedItem { get; set; }
        public FixtureInstanceItem SelectedInstanceItem { get; set; }
    }

    /// <summary>Step panel: choice of the fixture type for the blank.</summary>
    public class FixtureStepControl : EnvironmentStepControl
    {
        public delegate void CloseStepHandler(bool success, FixtureStepControl control);

        public event CloseStepHandler CloseStepEvent;

        private readonly ComboBox mFixtures;

        public FixtureStepControl(List<FixtureType> fixtureTypes, FixtureType initial) : base(new FixtureStepViewModel())
        {
            mFixtures = AddChoice("General_Fixture", "Fixture");
            List<FixtureTypeItem> items = (fixtureTypes ?? new List<FixtureType>()).Where(f => f != null).Select(f => new FixtureTypeItem(f)).ToList();
            mFixtures.ItemsSource = items;
            mFixtures.DisplayMemberPath = "Name";
            mFixtures.SelectedItem = items.FirstOrDefault(i => Equals(i.FixtureType, initial)) ?? items.FirstOrDefault();
        }

        public new FixtureStepViewModel ViewModel => DataContext as FixtureStepViewModel;

        protected override bool Apply()
        {
            ViewModel.SelectedItem = mFixtures.SelectedItem as FixtureTypeItem;
            return ViewModel.SelectedItem != null;
        }

        protected override void CloseStep(bool success)
        {
            CloseStepEvent?.Invoke(success, this);
        }
    }

    /// <summary>Project manager shown as a step panel.</summary>
    public class ProjectManagerStepControl : UserControl
    {
        /// <summary>How the manager is shown and what it offers.</summary>
        public class ProjectManagerParams
        {
            public bool UseProjectManager { get; set; } = true;
            public bool HideManagerIfEmpty { get; set; }
            public BlankTypeDefault TypeDefault { get; set; } = BlankTypeDefault.Default;
            public string PreSelectedPageID { get; set; }
            public List<string> AllowedPageIDs { get; set; }
            public BlankModel ContextModel { get; set; }
        }
    }

    /// <summary>View model of a new blank: its name, external id and charge (batch) number.</summary>
    public class NewBlankViewModel : EnvironmentStepViewModel
    {
        /// <summary>Starts from the automatic naming: with indexing, the index after savedBlank_LastIndex (sequential) or a random one.</summary>
        public string NameIdentification { get; set; } = AutoName();
        public string ExternalID { get; set; } = string.Empty;
        public string Charge { get; set; } = string.Empty;
        public bool ForceExternalIDInput => Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("forceExternalIDInput") as bool? ?? false;
        public bool ForceChargeInput => Sylenix.AppBase.Application.Instance?.AppSettings?.GetValue("forceChargeInput") as bool? ?? false;

        /// <summary>True while the panel fills its fields; validation is skipped then.</summary>
        public bool IsInitializing { get; set; }

        private static string AutoName()
        {
            Sylenix.Dental.AppGlobals settings = Sylenix.Dental.AppGlobals.Instance();
            if (!(bool)settings.GetValue("savedBlanks_AutoNamingParams_Indexing"))
                return string.Empty;
            if (!(bool)settings.GetValue("savedBlanks_AutoNamingParams_Indexing_Sequential"))
                return new System.Random().Next(1, 100000).ToString();
            return ((int)settings.GetValue("savedBlank_LastIndex") + 1).ToString();
        }

        /// <summary>A new blank was loaded with the name: sequential indexed naming moves savedBlank_LastIndex on, as the compact load-blank step does.</summary>
        public static void NameUsed()
        {
            Sylenix.Dental.AppGlobals settings = Sylenix.Dental.AppGlobals.Instance();
            if ((bool)settings.GetValue("savedBlanks_AutoNamingParams_Indexing") && (bool)settings.GetValue("savedBlanks_AutoNamingParams_Indexing_Sequential"))
                settings.SetValue("savedBlank_LastIndex", (int)settings.GetValue("savedBlank_LastIndex") + 1);
        }
    }
}
