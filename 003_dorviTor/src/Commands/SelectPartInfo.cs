using System;
using System.Collections.Generic;
using fmInterfaceBase.Commands;
using Sylenix.Utils;
using Sylenix.Dental;
using InfoBox;
using fmWPFBase.Utilities;



namespace dorviTor.Commands
{
    /// <summary>
    /// Replaces each selected nested part in the selection with the part info entity shown by that
    /// part's presentation.
    /// </summary>
    public sealed class SelectPartInfo : Command
    {
        public SelectPartInfo()
        {
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
        }
        /// <summary> 
        /// Determines whether this command can be executed within the given context. 
        /// </summary> 
        /// <returns>Returns true if this command can be executed, false otherwise. 
        /// If CanBeExecuted returns false then the allocated slot in the user interface for this command 
        /// is disabled (for example, the accessibility of a belonging menu item or shortcut is disabled).</returns> 
        public static new bool CanBeExecuted(CommandContext cc)
        {
            // The command is enabled when at least one nested part is selected, even if none of
            // them has a part info.
            return cc.IsAtLeastOneObjectSelected<NestedPart>();
        }

        /// <summary> 
        /// Executes the command. It returns true if the execution was successful, otherwise 
        /// false. In general, commands which were successfully executed are pushed
        /// on the UndoStack and are therewith undoable.
        /// </summary>
        /// <returns>True if the execution was successful, otherwise false.</returns>
        public override bool Execute(CommandContext cc)
        {
            try
            {
                var
                pins = cc.AtLeastOneObjectSelected<NestedPart>();

                var
                selection = cc?.Selection;

                var
                scene = cc?.Scene;

                if (selection is null is false)
                {
                    var
                    enabled = selection.EnableSelectionChangedEvent;

                    try
                    {
                        // Change events are muted during the swap so listeners see only the final
                        // selection.
                        selection.EnableSelectionChangedEvent = false;

                        if (pins is null is false) 
                        {
                            foreach (var
                            pin in pins)
                            {
                                if (pin is null is false)
                                {
                                    // The part is always removed. Without a scene, a nested part
                                    // presentation or an info entity, nothing takes its place.
                                    selection.Remove(pin);

                                    if (scene is null is false)
                                    {
                                        Presentation
                                        pres = scene.GetPresentation(pin);

                                        NestedPartPresentation
                                        pinPres = pres as NestedPartPresentation;

                                        if (pinPres is null is false)
                                        {
                                            PartInfoEntity
                                            infoEntity = pinPres.InfoEntity;

                                            if (infoEntity is null is false)
                                            {
                                                selection.Add(infoEntity);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        selection.EnableSelectionChangedEvent = true;
                    }
                }

                FireCommandEnded();

                return true;
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowMessageBox(ex.Message, MultiLanguageUtil.TranslateStringID("Msg_Title_Error", "Error"), InformationBoxButtons.OK, InformationBoxIcon.Error);
                FireCommandEnded();
                return false;
            }
        }
    }
}
