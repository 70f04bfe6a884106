/*
 * Marks one object as deleted inside an undo transaction, after an optional confirmation from the
 * user. The constructor takes the target from the first parameter. Static CanBeExecuted asks the
 * shared delete check and then requires an editable DomainObject. Execute may ask for
 * confirmation; DeleteSelection then calls SetDeleted between StartTransaction and Commit, sets
 * the message type and refreshes the UI.
 */
using Sylenix.Dental;
using Sylenix.Utils;
using fmWPFBase.Utilities;
using fmInterfaceBase.Commands;
using InfoBox;
using System.Collections.Generic;

namespace bridaLia.Commands
{
  public class DeleteObject : Command
  {
    private object mObjectToDelete = null;
    private static LocString mLabel = null;

    protected static List<System.Type> validTypes;

    public DeleteObject(params object[] paramArray) : base()
    {
        if (paramArray != null)
        {
            // Only the first parameter is used. A null or empty array leaves the target null, so
            // Execute ends at once and returns false.
            mObjectToDelete = (paramArray.Length > 0) ? paramArray[0] : null;
        }

        this.mCanBeInterrupted = false;
        this.mCancelOnInterrupt = true;
        this.mDirectExec = true;

        commandMessage.UpdateImmediately = false;
        commandMessage.SuccessMessage = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Command_Delete_Object", "Object deleted.");
        commandMessage.SupportMessage = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Command_Delete_Objects", "Objects deleted.");
        commandMessage.LockMessage = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Command_Delete_Locked", "Object is locked.");
        commandMessage.ErrorMessage = fmWPFBase.Utilities.MultiLanguageUtil.TranslateStringID("Command_Delete_Msg_NotPossible", "Deleting is not possible.");
    }



    #region CommandES


    public static LocString GetLabel(CommandContext cc, params object[] paramArray)
    {
      // The label is created on first use and cached in a static, so every instance returns the
      // same LocString.
      if (mLabel == null)
      {
        mLabel = new LocString("General_Delete", "Delete");
      }
      return mLabel;
    }

    public static bool CanBeExecuted(CommandContext cc, params object[] commandParams)
    {
      if (cc == null)
      {
        return false;
      }

      // The shared delete check from the base library runs first; if it fails, the parameter is
      // never inspected.
      if (!fmInterfaceBase.Commands.Delete.CanBeExecutedExternal(cc))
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
        DomainObject dom = paramFirst as DomainObject;
        // Only a DomainObject that the model allows to edit passes; a first parameter of any other
        // type, or a null one, returns false.
        if (dom != null && cc.Model.CanEdit(dom))
        {
          return true;
        }
      }
      return false;
    }

    private bool DeleteSelection(CommandContext cc)
    {
        // The transaction opens before any change so the deletion can be undone as one step or
        // rolled back on failure.
        cc.Model.GetUndoManager().StartTransaction();

        try
        {

            if (mObjectToDelete != null)
            {
                // A target that does not implement IDeleteable changes nothing, yet the empty
                // transaction is still committed and the message type set to OK.
                IDeleteable id = mObjectToDelete as IDeleteable;
                if (id != null)
                {
                    id.SetDeleted();
                }
            }

            cc.Model.GetUndoManager().CommitTransaction();

            this.commandMessage.MessageType = CommandMessage.MessageTypeEnum.OK;
        }
        catch
        {
            // Any exception from SetDeleted or the commit rolls the change back, marks ERROR and
            // returns before the UI refresh.
            cc.Model.GetUndoManager().RollbackTransaction();
            this.commandMessage.MessageType = CommandMessage.MessageTypeEnum.ERROR;
            return false;
        }

        fmInterfaceBase.Globals.UIBuilderUpdate();
        return true;
    }

    public override bool Execute(CommandContext cc)
    {
        if (mObjectToDelete == null)
        {
            this.FireCommandEnded();
            return false;
        }
            
        // Ask user for deletion.
        bool proceedOperation = true;
        if (AppGlobals.Instance() != null)
        {
            // The question is shown only when the setting holds true; a missing setting (null)
            // lets the deletion go ahead without asking.
            object showQuestion = AppGlobals.Instance().GetValue("deleteSelectionQuestion");
            if (showQuestion != null && (bool)showQuestion)
            {
                var result = CustomMessageBox.ShowMessageBox(MultiLanguageUtil.TranslateStringID("Command_Delete_Msg_AreYouSure", "Delete actual selection?"), "hyperDENT", InformationBoxButtons.YesNo, InformationBoxIcon.Question, InformationBoxCheckBox.Show);
                proceedOperation = result == InformationBoxResult.Yes;
            }
        }

        // If the user answered No, DeleteSelection is skipped by short-circuit and Execute returns
        // false with no warning. A failed deletion shows the warning and also returns false.
        if (proceedOperation && !DeleteSelection(cc))
        {
            CustomMessageBox.ShowMessageBox(MultiLanguageUtil.TranslateStringID("Command_Delete_Msg_NotPossible", "Deleting is not possible."), "hyperDENT", InformationBoxButtons.OK, InformationBoxIcon.Warning);
            proceedOperation = false;
        }

        this.FireCommandEnded();

        return proceedOperation;
    }
    #endregion
  }
}
