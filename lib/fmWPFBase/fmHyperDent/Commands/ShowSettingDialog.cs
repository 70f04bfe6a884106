using System.Windows.Forms;
using fmInterfaceBase.Commands;
using fmHyperDent.Settings.Dialogs;

namespace fmHyperDent.Commands {
    /// <summary>Base of the dental settings commands: shows the dialog modally and keeps its result.</summary>
    public abstract class ShowSettingDialog : fmInterfaceBase.Commands.ShowSettingDialog {
        /// <summary>How the dialog was closed (None before it was shown).</summary>
        public DialogResult Result { get; protected set; } = DialogResult.None;

        /// <summary>Settings may be changed while a project is open and no system lock is present.</summary>
        public static new bool CanBeExecuted(CommandContext cc) {
            return cc != null && !cc.IsSystemLockPresent();
        }

        /// <summary>Creates the dialog to show.</summary>
        protected abstract Form CreateDialog(CommandContext cc);

        public override bool Execute(CommandContext cc) {
            using (Form dlg = CreateDialog(cc)) {
                if (dlg != null) Result = dlg.ShowDialog();
            }
            FireCommandEnded();
            return true;
        }
    }

    /// <summary>Shows the blank type settings.</summary>
    public class ShowBlankTypeSettingsDialog : ShowSettingDialog {
        protected override Form CreateDialog(CommandContext cc) { return new BlankTypeSettingsDialog(); }
    }

    /// <summary>Shows the building element settings.</summary>
    public class ShowBuildingElementSettingsDialog : ShowSettingDialog {
        protected override Form CreateDialog(CommandContext cc) { return new BuildingElementSettingsDialog(false); }
    }

    /// <summary>Shows the category mapping settings.</summary>
    public class ShowCategoryMappingSettingsDialog : ShowSettingDialog {
        protected override Form CreateDialog(CommandContext cc) { return new CategoryMappingSettingsDialog(); }
    }

    /// <summary>Shows the machining settings.</summary>
    public class ShowMachiningSettingsDialog : ShowSettingDialog {
        protected override Form CreateDialog(CommandContext cc) { return new MachiningSettingsDialog(false); }
    }

    /// <summary>Shows the milling strategy settings.</summary>
    public class ShowMillStrategySettingsDialog : ShowSettingDialog {
        protected override Form CreateDialog(CommandContext cc) { return new MillStrategySettingsDialog(); }
    }

    /// <summary>Shows the milling strategy defaults.</summary>
    public class ShowMillStrategyDefaultsSettingsDialog : ShowSettingDialog {
        protected override Form CreateDialog(CommandContext cc) { return new MillStrategyDefaultsSettingsDialog(); }
    }

    /// <summary>Shows the user milling strategies.</summary>
    public class ShowMillStrategyLiteSettingsDialog : ShowSettingDialog {
        protected override Form CreateDialog(CommandContext cc) { return new MillStrategyLiteSettingsDialog(); }
    }

    /// <summary>Shows one milling strategy for editing from within the strategy settings.</summary>
    public class ShowMillStrategy : ShowSettingDialog {
        protected override Form CreateDialog(CommandContext cc) { return new MillStrategySettingsDialog(); }
    }

    /// <summary>Shows one user milling strategy for editing from within the user strategy settings.</summary>
    public class ShowMillStrategyLite : ShowSettingDialog {
        protected override Form CreateDialog(CommandContext cc) { return new MillStrategyLiteSettingsDialog(); }
    }

    /// <summary>Shows the part identification settings.</summary>
    public class ShowPartIdentificationSettingsDialog : ShowSettingDialog {
        protected override Form CreateDialog(CommandContext cc) { return new PartIdentificationSettingsDialog(false); }
    }

    /// <summary>Shows the settings of the project's parts.</summary>
    public class ShowPartSettingsDialog : ShowSettingDialog {
        protected override Form CreateDialog(CommandContext cc) { return cc?.Model == null ? null : new PartSettingsDialog(cc.Model); }
    }

    /// <summary>Shows the tool settings.</summary>
    public class ShowToolSettingsDialog : ShowSettingDialog {
        protected override Form CreateDialog(CommandContext cc) { return new ToolSettingsDialog(); }
    }

    /// <summary>Imports settings (see ImportSettings).</summary>
    public class ShowImportSettingsDialog : ShowSettingDialog {
        protected override Form CreateDialog(CommandContext cc) { return null; }

        public override bool Execute(CommandContext cc) {
            CommandHandler.GetInstance()?.CommandExe(new ImportSettings());
            FireCommandEnded();
            return true;
        }
    }
}
