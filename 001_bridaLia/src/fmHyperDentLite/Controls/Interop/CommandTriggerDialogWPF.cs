/*
 * Maps a fixed set of ten application commands between their internal names, such as "SavePart",
 * and the labels the command-trigger dialog shows, which are localised. GetTranslatedCommand turns
 * a shown label back into an internal name. GetCommandTranslation does the reverse. IsDefaultCmd
 * accepts either form. AddDefaultItems fills the command combo box with the labels. Every method
 * first fetches the current CommandContext from Globals, and without one it falls back to
 * pass-through, false or no items.
 */
using System;
using System.Windows.Forms;

using fmWPFBase.Utilities;

using fmInterfaceBase.Commands;
using fmInterfaceBase.Windows.Dialogs;

using bridaLia;
using fmHyperDent.Commands;

namespace fmHyperDentLite.Controls.Interop
{
    /// <summary>
    /// Overrides the base dialog's hooks so that its own commands appear and are recognised next to
    /// whatever the base class offers.
    /// </summary>
    public class CommandTriggerDialogWPF : CommandTriggerDialog
    {
        /// <summary>
        /// Turns a label picked in the combo box into the internal command name to store. For
        /// example, "Save part" in the current language becomes "SavePart". Matching uses
        /// case-sensitive string equality, so only the exact label text matches.
        /// </summary>
        protected override String GetTranslatedCommand(String cmdName)
        {
            CommandContext c = Globals.GetInstance().GetCommandContext();
            // Without a context, the label passes through unchanged and is stored as if it were
            // already a command name.
            if (null == c)
            {
                return cmdName;
            }

            // The labels are looked up again on each call, so a match depends on the language
            // active now and not on the language active when the label was stored.
            if (cmdName == MultiLanguageUtil.TranslateStringID("Menu_Part_Save", "Save part"))
            {
                return "SavePart";
            }
            if (cmdName == MultiLanguageUtil.TranslateStringID("Menu_Part_Export", "Export part"))
            {
                return "ExportPart";
            }
            if (cmdName == MultiLanguageUtil.TranslateStringID("Menu_Part_DeletePartTrafo", "Delete part transformations"))
            {
                return "DeletePartTransformations";
            }
            if (cmdName == MultiLanguageUtil.TranslateStringID("Menu_Part_DeletePartNestingTrafo", "Delete part nesting transformations"))
            {
                return "DeletePartNestingTransformations";
            }
            if (cmdName == MultiLanguageUtil.TranslateStringID("Menu_Extras_Licencing_Refresh", "Refresh licencing"))
            {
                return "RefreshLicencing";
            }
            if (cmdName == MultiLanguageUtil.TranslateStringID("Menu_Extras_LogSettings", "Log settings"))
            {
                return "ShowLogSettingsDialog";
            }
            if (cmdName == MultiLanguageUtil.TranslateStringID("Command_SetPartScaleCorrection", "Set scale correction from part"))
            {
                return "SetPartScaleCorrection";
            }

            // These three labels come from the command classes and need the context. A null label
            // compares unequal to any non-null cmdName, so that branch is skipped.
            if (cmdName == SaveProjectCopy.GetLabel(c)?.GetString())
            {
                return "SaveProjectCopy";
            }

            if (cmdName == SaveBlankCopy.GetLabel(c)?.GetString())
            {
                return "SaveBlankCopy";
            }

            if (cmdName == fmInterfaceBase.Commands.ClearUndefinedProperties.GetLabel(c)?.GetString())
            {
                return "ClearUndefinedProperties";
            }

            // Unknown text, including names that are already internal, is returned as is, so
            // calling this twice has no further effect.
            return cmdName;
        }

        /// <summary>
        /// Reverse of GetTranslatedCommand. For "ExportPart", it returns the text for
        /// "Menu_Part_Export", and passing that text back gives "ExportPart" again as long as the
        /// language has not changed.
        /// </summary>
        protected override String GetCommandTranslation(String cmdName)
        {
            CommandContext c = Globals.GetInstance().GetCommandContext();
            // Without a context, the internal name itself is shown.
            if (null == c)
            {
                return cmdName;
            }

            if (cmdName == "SavePart")
            {
                return MultiLanguageUtil.TranslateStringID("Menu_Part_Save", "Save part");
            }
            if (cmdName == "ExportPart")
            {
                return MultiLanguageUtil.TranslateStringID("Menu_Part_Export", "Export part");
            }
            if (cmdName == "DeletePartTransformations")
            {
                return MultiLanguageUtil.TranslateStringID("Menu_Part_DeletePartTrafo", "Delete part transformations");
            }
            if (cmdName == "DeletePartNestingTransformations")
            {
                return MultiLanguageUtil.TranslateStringID("Menu_Part_DeletePartNestingTrafo", "Delete part nesting transformations");
            }
            if (cmdName == "RefreshLicencing")
            {
                return MultiLanguageUtil.TranslateStringID("Menu_Extras_Licencing_Refresh", "Refresh licencing");
            }
            if (cmdName == "ShowLogSettingsDialog")
            {
                return MultiLanguageUtil.TranslateStringID("Menu_Extras_LogSettings", "Log settings");
            }
            if (cmdName == "SetPartScaleCorrection")
            {
                return MultiLanguageUtil.TranslateStringID("Command_SetPartScaleCorrection", "Set scale correction from part");
            }

            // A missing label gives the command name itself, which GetTranslatedCommand passes
            // through unchanged, so the binding keeps its command.
            if (cmdName == "SaveProjectCopy")
            {
                return SaveProjectCopy.GetLabel(c)?.GetString() ?? cmdName;
            }

            if (cmdName == "SaveBlankCopy")
            {
                return SaveBlankCopy.GetLabel(c)?.GetString() ?? cmdName;
            }

            if (cmdName == "ClearUndefinedProperties")
            {
                return fmInterfaceBase.Commands.ClearUndefinedProperties.GetLabel(c)?.GetString() ?? cmdName;
            }
            // Names outside the ten listed here are shown unchanged.
            return cmdName;
        }

        /// <summary>
        /// Reports whether cmdName is one of this class's commands, in either internal or label
        /// form, so the same test works before and after translation.
        /// </summary>
        protected override Boolean IsDefaultCmd(string cmdName)
        {
            CommandContext c = Globals.GetInstance().GetCommandContext();
            if (null == c)
            {
                // With no context, none of these commands counts as a default, whatever the string
                // is.
                return false;
            }

            // Each command is tested by both its internal name and its current label. A label that
            // was stored in a different language does not match here.
            return (cmdName == "SavePart" || cmdName == MultiLanguageUtil.TranslateStringID("Menu_Part_Save", "Save part")
                    || cmdName == "ExportPart" || cmdName == MultiLanguageUtil.TranslateStringID("Menu_Part_Export", "Export part")
                    || cmdName == "DeletePartTransformations" || cmdName == MultiLanguageUtil.TranslateStringID("Menu_Part_DeletePartTrafo", "Delete part transformations")
                    || cmdName == "DeletePartNestingTransformations" || cmdName == MultiLanguageUtil.TranslateStringID("Menu_Part_DeletePartNestingTrafo", "Delete part nesting transformations")
                    || cmdName == "RefreshLicencing" || cmdName == MultiLanguageUtil.TranslateStringID("Menu_Extras_Licencing_Refresh", "Refresh licencing")
                    || cmdName == "ShowLogSettingsDialog" || cmdName == MultiLanguageUtil.TranslateStringID("Menu_Extras_LogSettings", "Log settings")
                    || cmdName == "SetPartScaleCorrection" || cmdName == MultiLanguageUtil.TranslateStringID("Command_SetPartScaleCorrection", "Set scale correction from part")
                    || cmdName == "ShowLogSettingsDialog" || cmdName == MultiLanguageUtil.TranslateStringID("Menu_Extras_LogSettings", "Log settings")
                    || cmdName == "SaveProjectCopy" || cmdName == SaveProjectCopy.GetLabel(c)?.GetString()
                    || cmdName == "SaveBlankCopy" || cmdName == SaveBlankCopy.GetLabel(c)?.GetString()
                    || cmdName == "ClearUndefinedProperties" || cmdName == fmInterfaceBase.Commands.ClearUndefinedProperties.GetLabel(c)?.GetString());
        }

        /// <summary>
        /// Appends the ten labels in a fixed order that differs from the order of the if-chains.
        /// Nothing is cleared first, so any items already present stay ahead of these.
        /// </summary>
        protected override void AddDefaultItems(ComboBox comboBoxCommand)
        {
            // A null combo box or a missing context leaves the list untouched.
            if (null == comboBoxCommand)
            {
                return;
            }

            CommandContext c = Globals.GetInstance().GetCommandContext();
            if (null == c)
            {
                return;
            }

            // The labels come from the same ID and fallback pairs used in the mapping methods, so
            // a selected item maps back through GetTranslatedCommand.
            comboBoxCommand.Items.Add(MultiLanguageUtil.TranslateStringID("Menu_Part_Save", "Save part"));
            comboBoxCommand.Items.Add(MultiLanguageUtil.TranslateStringID("Menu_Part_Export", "Export part"));
            comboBoxCommand.Items.Add(MultiLanguageUtil.TranslateStringID("Menu_Part_DeletePartTrafo", "Delete part transformations"));
            comboBoxCommand.Items.Add(MultiLanguageUtil.TranslateStringID("Menu_Part_DeletePartNestingTrafo", "Delete part nesting transformations"));
            comboBoxCommand.Items.Add(MultiLanguageUtil.TranslateStringID("Command_SetPartScaleCorrection", "Set scale correction from part"));
            comboBoxCommand.Items.Add(MultiLanguageUtil.TranslateStringID("Menu_Extras_Licencing_Refresh", "Refresh licencing"));
            comboBoxCommand.Items.Add(MultiLanguageUtil.TranslateStringID("Menu_Extras_LogSettings", "Log settings"));
            // EmptyLabel, an inherited member, stands in for a missing label so that each of the
            // ten slots still gets an item. Such an item does not map back to a command name.
            comboBoxCommand.Items.Add(fmInterfaceBase.Commands.ClearUndefinedProperties.GetLabel(c)?.GetString() ?? EmptyLabel);
            comboBoxCommand.Items.Add(SaveProjectCopy.GetLabel(c)?.GetString() ?? EmptyLabel);
            comboBoxCommand.Items.Add(SaveBlankCopy.GetLabel(c)?.GetString() ?? EmptyLabel);
        }

        /// <summary>
        /// Takes no arguments and adds nothing to the base construction.
        /// </summary>
        public CommandTriggerDialogWPF()
        {
        }
    }
}
