/*
 * Toggles the user lock of one NestedPart after a Yes/No confirmation. IsSelectedPartLocked
 * decides the direction for the label, the icon and Execute. It needs CanBeExecuted to pass and
 * the part's ProcessStatus to be UserLocked. PreExecute rechecks the stored part and keeps the
 * context. Execute changes the lock flags and writes the part name into the success message.
 */
using Sylenix.Dental;
using Sylenix.Utils;
using fmWPFBase.Utilities;
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Base;
using InfoBox;
using System;

namespace bridaLia.Commands
{
    public class LockObject : Command
    {
        private NestedPart mNPartToLock = null;

        private static LocString mLabelUnlock = null;
        private static LocString mLabelLock = null;


        public LockObject(params object[] paramArray) : base()
        {
            if (paramArray != null)
            {
                //There can be expected a single item of interest here which is of type NestedPart.
                object firsttItem = (paramArray.Length > 0) ? paramArray[0] : null;
                // A parameter that is not a NestedPart leaves the field null. PreExecute then
                // fails, because CanBeExecuted receives a null first item.
                this.mNPartToLock = firsttItem != null ? firsttItem as NestedPart : null;
            }

            this.mCanBeInterrupted = false;
            this.mCancelOnInterrupt = true;
            this.mDirectExec = true;
            SetInformationMessages();
        }

        private void SetInformationMessages()
        {
            commandMessage.UpdateImmediately = false;
            commandMessage.ErrorMessage = MultiLanguageUtil.TranslateStringID("Command_SetPartLock_ErrorMessage", "Could not change part lock.");
            // SuccessMessage holds the unlock text and SupportMessage the lock text. Execute
            // copies whichever applies into SuccessMessage after filling in [p1].
            commandMessage.SuccessMessage = MultiLanguageUtil.TranslateStringID("Command_SetPartLock_MainMessage", "Part '[p1]' unlocked.");
            commandMessage.SupportMessage = MultiLanguageUtil.TranslateStringID("Command_SetPartLock_SupportMessage", "Part '[p1]' locked.");
            commandMessage.MessageType = CommandMessage.MessageTypeEnum.NONE;
        }

        /// <summary>
        /// Provides the status of an nested part if its user locked
        /// </summary>
        public static bool IsSelectedPartLocked(CommandContext cc, object itemObject)
        {
            NestedPart np = itemObject != null ? itemObject as NestedPart : null;

            // A deleted or system-locked part never counts as locked here, even when its status is
            // UserLocked, because CanBeExecuted rejects it first.
            return np != null && LockObject.CanBeExecuted(cc, np) && np.ProcessStatus == ProcessStatus.UserLocked;
        }

        #region CommandES
        public static LocString GetLabel(CommandContext cc, params object[] commandParams)
        {
            object paramFirst = null;
            if (commandParams != null)
            {
                if (commandParams.Length > 0)
                {
                    paramFirst = commandParams[0];
                }
            }

            if (IsSelectedPartLocked(cc, paramFirst))
            {
                // Each of the two labels is built once and cached in its own static field.
                if (mLabelUnlock == null)
                {
                    mLabelUnlock = new LocString("Menu_Part_RemoveLock", "Remove part lock");
                }
                return mLabelUnlock;
            }
            else
            {
                if (mLabelLock == null)
                {
                    mLabelLock = new LocString("Menu_Part_Lock", "Lock part");
                }
                return mLabelLock;
            }
        }

        public static string GetIconName(CommandContext cc, params object[] commandParams)
        {
            object paramFirst = null;
            if (commandParams != null)
            {
                if (commandParams.Length > 0)
                {
                    paramFirst = commandParams[0];
                }
            }

            if (IsSelectedPartLocked(cc, paramFirst))
            {
                return "SetPartUnlock";
            }
            else
            {
                return "SetPartLock";
            }
        }

        public static bool CanBeExecuted(CommandContext cc, params object[] commandParams)
        {
            if (cc == null)
            {
                return false;
            }

            object paramFirst = null;
            if (commandParams != null)
            {
                if (commandParams.Length > 0)
                {
                    paramFirst = commandParams[0];
                }
            }

            if (paramFirst != null)
            {
                NestedPart nPart = paramFirst as NestedPart;
                // A first item that is not a NestedPart, or that is deleted or system-locked,
                // returns false; a null first item falls through to false as well.
                if (nPart == null || nPart.IsDeleted()) return false;
                if (nPart.GetSystemLocked()) return false;
                return true;
            }

            return false;
        }

        public override bool PreExecute(CommandContext cc)
        {
            if (!CanBeExecuted(cc, this.mNPartToLock))
            {
                return false;
            }

            // The context is kept in mCc only after the check passes.
            mCc = cc;

            return true;
        }

        public override void PostExecute(CommandContext cc)
        {
        }

        public override bool Execute(CommandContext cc)
        {
            try
            {
                // The branch follows ProcessStatus, while the unlock path clears the tool-paths
                // flag and the user-lock flag separately.
                if (IsSelectedPartLocked(cc, this.mNPartToLock))
                {
                    LocString lm = new LocString("Form_Dialog_UnlockPart", "Remove the lock from part '[p1]'?");
                    lm.InsertParameter("p1", this.mNPartToLock.Part.Name);
                    var result = CustomMessageBox.ShowMessageBox(lm.GetString(), MultiLanguageUtil.TranslateStringID("Msg_Title_Warning", "Warning"),
                        InformationBoxButtons.YesNo, InformationBoxIcon.Exclamation);

                    if (result == InformationBoxResult.Yes)
                    {
                        // The part is checked again after the dialog. If it was deleted, Execute
                        // returns false here, before FireCommandEnded.
                        if (this.mNPartToLock.IsDeleted()) return false;

                        bool stateChanged = false;

                        // Unlocking also clears the tool-paths-exist flag; stateChanged records
                        // whether either flag was actually reset.
                        if (this.mNPartToLock.GetToolPathsExist())
                        {
                            this.mNPartToLock.SetToolPathsExist(false);
                            stateChanged = true;
                        }

                        if (this.mNPartToLock.GetUserLocked())
                        {
                            this.mNPartToLock.SetUserLocked(false);
                            stateChanged = true;
                        }

                        // With a part named A, the fallback text becomes "Part 'A' unlocked."; if
                        // neither flag was set, SuccessMessage keeps its [p1] placeholder.
                        if (stateChanged)
                        {
                            LocString lc = new LocString(this.commandMessage.SuccessMessage);
                            lc.InsertParameter("p1", this.mNPartToLock.Part.Name);
                            this.commandMessage.SuccessMessage = lc.GetString();
                        }
                    }
                }
                else
                {
                    LocString lm = new LocString("Form_Dialog_LockPart", "Lock the part '[p1]' to prevent modification?");
                    lm.InsertParameter("p1", this.mNPartToLock.Part.Name);
                    var result = CustomMessageBox.ShowMessageBox(lm.GetString(), MultiLanguageUtil.TranslateStringID("Msg_Title_Warning", "Warning"),
                        InformationBoxButtons.YesNo, InformationBoxIcon.Exclamation);

                    if (result == InformationBoxResult.Yes)
                    {
                        if (this.mNPartToLock.IsDeleted()) return false;

                        this.mNPartToLock.SetUserLocked(true);

                        // The lock text comes from SupportMessage but is stored into
                        // SuccessMessage, giving for example "Part 'A' locked.".
                        LocString lc = new LocString(this.commandMessage.SupportMessage);
                        lc.InsertParameter("p1", this.mNPartToLock.Part.Name);
                        this.commandMessage.SuccessMessage = lc.GetString();
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is shown with its own message and marks ERROR, but execution still
                // reaches FireCommandEnded and returns true.
                LocString lm = new LocString("Msg_Title_Error", "Error");
                CustomMessageBox.ShowMessageBox(ex.Message, lm.GetString(), InformationBoxButtons.OK, InformationBoxIcon.Error);
                this.commandMessage.MessageType = CommandMessage.MessageTypeEnum.ERROR;
            }

            this.FireCommandEnded();
            return true;
        }
        #endregion
    }
}
