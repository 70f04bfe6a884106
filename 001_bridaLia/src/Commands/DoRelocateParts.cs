/*
 * Moves the selected nested parts onto another blank and then re-nests them. Availability and part
 * collection read the two command contexts of the blank scene view: the edit view and the tray. On
 * a multi-slot fixture the user picks the target slot in a relocate dialog. Otherwise the target
 * is the blank at index 0, and only tray parts are moved. After the parts are unlinked and
 * re-added, the selection is replaced by the new nested parts and NestPartsInBlank_Global runs.
 * The environment-load event brackets the command, raised with true in PreExecute and with false
 * in PostExecute.
 */
using bridaLia.Commands;
using fmInterfaceBase;
using fmInterfaceBase.Commands;
using Sylenix.Utils;
using System;
using System.Collections.Generic;
using Sylenix.Dental;
using bridaLia.AppLogic;
using bridaLia.Controls;
using fmInterfaceBase.AppLogic;
using fmWPFBase.Utilities;

namespace bridaLia.Commands
{
    public class DoRelocateParts : Command
    {
        // private data
        static LocString mLabel;

        public DoRelocateParts()
        {
            // The command can be interrupted and allows selection changes while running.
            // MessageType starts at kNone, and Execute sets it to kSuccess or kFailed.
            mCanBeInterrupted = true;
            mCanSelectionBeChanged = true;
            this.commandMessage.UpdateImmediately = false;
            this.commandMessage.ErrorMessage = MultiLanguageUtil.TranslateStringID("Command_RelocateParts_ErrorMessage", "Parts could not be relocated.");
            this.commandMessage.SuccessMessage = MultiLanguageUtil.TranslateStringID("Command_RelocateParts_MainMessage", "Parts relocated.");
            this.commandMessage.MessageType = CommandMessage.MessageTypeEnum.kNone;
        }

        // methods
        public static LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("Command_RelocateParts_Label", "Relocate parts");
            }
            return mLabel;
        }

        public static string GetIconName(CommandContext cc)
        {
            return "RelocateParts";
        }

        public static bool CanBeExecuted(CommandContext cc)
        {
            // The cc argument is not used: availability depends only on the blank scene view. Both
            // of its contexts must exist. Then a single selected free nested part in either the
            // edit or the tray context is enough.
            BlankSceneView view = ModelViewHandler.Instance.BlankSceneView;
            if (view != null)
            {
                CommandContext editCC = view.CommandContext;
                CommandContext trayCC = view.CommandContextTray;

                if (editCC != null && trayCC != null)
                    return editCC.IsAtLeastOneFreeObjectSelected<NestedPart>() ||
                        trayCC.IsAtLeastOneFreeObjectSelected<NestedPart>();
            }
            return false;
        }

        public override bool PreExecute(CommandContext cc)
        {
            // Availability is checked again, so the environment-load event is raised with true
            // only when the command goes on to run.
            if (!CanBeExecuted(cc)) return false;
            fmHyperDent.AppLogic.AppEvents.GetInstance().RaiseEnvironmentLoad(true);
            return true;
        }

        public override void PostExecute(CommandContext cc)
        {
            fmHyperDent.AppLogic.AppEvents.GetInstance().RaiseEnvironmentLoad(false);
            base.PostExecute(cc);
        }

        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            // Adds NestPartsInBlank to the command types the base returns for this context.
            List<Type> validCommands = base.GetValidCommandsInContext(cc);
            validCommands.Add(typeof(fmHyperDent.Commands.NestPartsInBlank));
            return validCommands;
        }

        public override bool Execute(CommandContext cc)
        {
            try
            {
                // Multi-slot fixtures need a target slot chosen by the user. Single-slot fixtures
                // use the blank at index 0 of the view's model.
                if (cc.Fixture_IsMultiSlot())
                {
                    //collect all selected parts
                    BlankModel bm = null;
                    List<NestedPart> reloc = new List<NestedPart>();
                    BlankSceneView view = ModelViewHandler.Instance.BlankSceneView;
                    if (view != null)
                    {
                        CommandContext editCC = view.CommandContext;
                        CommandContext trayCC = view.CommandContextTray;

                        if (editCC != null)
                        {
                            List<NestedPart> nps = editCC.AtLeastOneFreeObjectSelected<NestedPart>();
                            reloc.AddRange(nps);
                            List<BlankModel> bs = editCC.AtLeastOneFreeObjectSelected<BlankModel>();
                            // The dialog's starting blank is the first blank model selected in the
                            // edit view. If none is selected, the first blank holding one of the
                            // selected parts is used, and bm can still end up null.
                            bm = bs != null && bs.Count > 0 ? bs[0] : null;
                            if (bm == null && nps != null)
                            {
                                List<BlankModel> left = cc.GetBlankModelsFromParts(nps);
                                bm = left != null && left.Count > 0 ? left[0] : null;
                            }
                        }
                        // Tray selections are appended after the edit selections, so reloc can
                        // hold parts from both views.
                        if (trayCC != null)
                            reloc.AddRange(trayCC.AtLeastOneFreeObjectSelected<NestedPart>());
                    }

                    //call dialog to definte position
                    RelocateWindow window = new RelocateWindow(SlotMode.SlotPart, bm, "RelocateParts", "Command_RelocateParts_Label", "Relocate parts", "Command_RelocateParts_Description", "Choose a slot position, to which the parts should be relocated.");
                    // Nothing is moved unless the dialog closes with a true result and reports a
                    // valid relocation. A cancel leaves MessageType at kNone.
                    window.ShowDialog(WindowUtil.ActiveWindow);
                    if (window.DialogResult == true && window.RelocateValid)
                    {
                        //start action
                        BlankModel toBlock = Globals.GetInstance().GetCommandContext().Model.GetBlankmodelAt((uint)window.NewSlotIdx);
                        // A slot index without a blank model returns false here, skipping the rest
                        // of Execute.
                        if (toBlock == null) return false;

                        //remove selected parts from their blocks
                        foreach (NestedPart np in reloc)
                            if (np != null && np.Part != null && np.Model != null && toBlock != np.Model)
                                np.Model.UnlinkNestedPart(np);
                        // Unlinking runs as a full pass before any part is added. Parts already on
                        // the target blank are skipped in both passes. For example, with three
                        // selected parts, two on slot 0 and one on the chosen slot 2, only the two
                        // are moved. Since nextGeneration then holds only their new nested parts,
                        // the third part ends up unselected.
                        List<NestedPart> nextGeneration = new List<NestedPart>();
                        foreach (NestedPart np in reloc)
                            if (np != null && np.Part != null && toBlock != np.Model)
                            {
                                NestedPart newNp = toBlock.AddNestedPart(np);
                                // The nested part returned by AddNestedPart, not the original np,
                                // is what gets selected afterwards. Null results are dropped.
                                if (newNp != null) nextGeneration.Add(newNp);
                            }

                        //remember this parts for selection changed handling in CustomSelectionChanged
                        if (cc.Selection != null)
                        {
                            cc.Selection.Clear();
                            // The selection is rebuilt with change events switched off. The saved
                            // flag is written back last, so the event setting after this block
                            // matches the one before it.
                            bool selectionChangeFlag = cc.Selection.EnableSelectionChangedEvent;
                            cc.Selection.EnableSelectionChangedEvent = false;
                            foreach (NestedPart np in nextGeneration)
                                cc.Selection.Add(np);
                            cc.Selection.EnableSelectionChangedEvent = true;
                            cc.Selection.EnableSelectionChangedEvent = selectionChangeFlag;
                        }

                        // Re-nesting runs as a separate command once all moved parts sit on the
                        // target blank.
                        CommandHandler.GetInstance().CommandExe(new fmHyperDent.Commands.NestPartsInBlank_Global(true));
                        commandMessage.MessageType = CommandMessage.MessageTypeEnum.kSuccess;
                    }
                }
                else
                {
                    //collect all selected parts
                    List<NestedPart> reloc = new List<NestedPart>();
                    BlankSceneView view = ModelViewHandler.Instance.BlankSceneView;
                    if (view != null)
                    {
                        CommandContext trayCC = view.CommandContextTray;

                        if (trayCC != null)
                            reloc.AddRange(trayCC.AtLeastOneFreeObjectSelected<NestedPart>());
                    }
                    // On the single-slot path every collected tray part is unlinked and re-added.
                    // There is no same-blank check here, unlike the multi-slot path.
                    BlankModel toBlock = view.Model != null ? view.Model.GetBlankmodelAt(0) : null;
                    if (toBlock == null) return false;

                    //remove selected parts from their blocks
                    foreach (NestedPart np in reloc)
                        if (np != null && np.Part != null && np.Model != null) np.Model.UnlinkNestedPart(np);
                    List<NestedPart> nextGeneration = new List<NestedPart>();
                    foreach (NestedPart np in reloc)
                        if (np != null && np.Part != null)
                        {
                            NestedPart newNp = toBlock.AddNestedPart(np);
                            if (newNp != null) nextGeneration.Add(newNp);
                        }

                    //remember this parts for selection changed handling in CustomSelectionChanged
                    if (cc.Selection != null)
                    {
                        cc.Selection.Clear();
                        bool selectionChangeFlag = cc.Selection.EnableSelectionChangedEvent;
                        cc.Selection.EnableSelectionChangedEvent = false;
                        foreach (NestedPart np in nextGeneration)
                            cc.Selection.Add(np);
                        cc.Selection.EnableSelectionChangedEvent = true;
                        cc.Selection.EnableSelectionChangedEvent = selectionChangeFlag;
                    }

                    // As on the multi-slot path, re-nesting follows the selection update, and the
                    // command is then marked successful.
                    CommandHandler.GetInstance().CommandExe(new fmHyperDent.Commands.NestPartsInBlank_Global(true));
                    commandMessage.MessageType = CommandMessage.MessageTypeEnum.kSuccess;
                }   
            }
            catch (System.Exception ex)
            {
                // Any exception is shown to the user as an error box with its message, and the
                // command is marked failed. Execute still returns true, so the outcome is visible
                // only through MessageType.
                LocString caption = new LocString("Msg_Title_Error", "Error");
                fmInterfaceBase.Globals.ShowMessageBox(ex.Message, caption.GetString(), 
                    InfoBox.InformationBoxButtons.OK, InfoBox.InformationBoxIcon.Error);
                this.commandMessage.MessageType = CommandMessage.MessageTypeEnum.kFailed;
            }
            FireCommandEnded();
            return true;
        }
    }
}
