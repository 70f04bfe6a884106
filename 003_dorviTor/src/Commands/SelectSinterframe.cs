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
    /// Replaces selected nested parts and part infos in the selection with the sinter frames they
    /// belong to.
    /// </summary>
    public sealed class SelectSinterframe : Command
    {
        private static LocString mLabel;

        public SelectSinterframe()
        {
            mCanBeInterrupted = true;
            mCancelOnInterrupt = false;
        }

        /// <summary> 
        /// Gets the label of this command. 
        /// </summary> 
        /// <returns>The label.</returns> 
        public static new LocString GetLabel(CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new LocString("Menu_Part_SelectSinterframes", "Select sinter frames");
            }
            return mLabel;
        }

        /// <summary> 
        /// Gets the icon name of the command.
        /// </summary> 
        /// <returns>The name of the icon to use with this command.</returns> 
        public static new string GetIconName(CommandContext cc)
        {
            return "Select";
        }

        /// <summary> 
        /// Determines whether this command can be executed within the given context. 
        /// </summary> 
        /// <returns>Returns true if this command can be executed, false otherwise. 
        /// If CanBeExecuted returns false then the allocated slot in the user interface for this command 
        /// is disabled (for example, the accessibility of a belonging menu item or shortcut is disabled).</returns> 
        public static new bool CanBeExecuted(CommandContext cc)
        {
            // The command is enabled only when at least one selected nested part, or one part info
            // through its nested part, has a sinter frame.
            var
            pins = cc.AtLeastOneObjectSelected<NestedPart>();

            if (pins is null is false)
            {
                foreach (var
                pin in pins)
                {
                    if (pin is null is false)
                    {
                        if (pin.Sinterframe is null is false)
                            return true;
                    }
                }
            }

            var
            partInfos = cc.AtLeastOneObjectSelected<PartInfoEntity>();

            if (partInfos is null is false)
            {
                foreach (var
                partInfo in partInfos)
                {
                    if (partInfo is null is false)
                    {
                        if (partInfo.NestedPart?.Sinterframe is null is false)
                            return true;
                    }
                }
            }

            return false;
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
                partInfos = cc.AtLeastOneObjectSelected<PartInfoEntity>();    

                var
                selection = cc?.Selection;

                if (selection is null is false)
                {
                    // The saved value is never read; the finally block always sets the event back
                    // to true.
                    var
                    enabled = selection.EnableSelectionChangedEvent;

                    try
                    {
                        // Change events are muted during the swap so listeners see one final
                        // selection and not each remove and add.
                        selection.EnableSelectionChangedEvent = false;

                        //its already a pin
                        if (pins is null is false)
                        {
                            foreach (var
                            pin in pins)
                            {
                                if (pin is null is false)
                                {
                                    // The part is removed even when it has no sinter frame, so
                                    // such parts simply drop out of the selection.
                                    selection.Remove(pin);

                                    if (pin.Sinterframe is null is false)
                                    {
                                        selection.Add(pin.Sinterframe);
                                    }
                                }
                            }
                        }

                        if (partInfos is null is false)
                        {
                            foreach (var
                            partInfo in partInfos)
                            {
                                if (partInfo is null is false)
                                {
                                    // The part info is removed first; its frame is added only if
                                    // its nested part has one.
                                    selection.Remove(partInfo);

                                    if (partInfo.NestedPart?.Sinterframe is null is false)
                                    {
                                        selection.Add(partInfo.NestedPart?.Sinterframe);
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
