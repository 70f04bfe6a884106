using System.Collections.Generic;
using Sylenix.Dental;
using Sylenix.Utils;

namespace fmInterfaceBase.Commands {
    /// <summary>
    /// The general delete command: whether deleting is allowed from outside (e.g. by the Delete key) is asked
    /// from the application through CanBeExeExternal.
    /// </summary>
    public class Delete : DeleteObject<DomainObject> {
        public delegate bool CanBeExeExternalHandler(CommandContext cc);

        /// <summary>Every subscriber must agree before something is deleted.</summary>
        public static event CanBeExeExternalHandler CanBeExeExternal;

        /// <summary>True when no subscriber of CanBeExeExternal refuses.</summary>
        public static bool CanBeExecutedExternal(CommandContext cc) {
            CanBeExeExternalHandler handlers = CanBeExeExternal;
            if (handlers == null)
                return true;
            foreach (CanBeExeExternalHandler h in handlers.GetInvocationList())
                if (!h(cc))
                    return false;
            return true;
        }
    }

    /// <summary>Deletes the free selected objects of type T in one undo transaction; runs beside the current command.</summary>
    public class DeleteObject<T> : Command where T : class {
        private static LocString mLabel;

        public DeleteObject() {
            mDirectExec = true;
            mCanBeInterrupted = false;
            mCancelOnInterrupt = true;
            commandMessage.SuccessMessage = new LocString("Command_Delete_Object", "Object deleted.").GetString();
            commandMessage.ErrorMessage = new LocString("Command_Delete_Msg_NotPossible", "Deleting is not possible.").GetString();
        }

        public static new LocString GetLabel(CommandContext cc) {
            if (mLabel == null)
                mLabel = new LocString("General_Delete", "Delete");
            return mLabel;
        }

        public static new string GetIconName(CommandContext cc) { return "delete"; }

        public static new bool CanBeExecuted(CommandContext cc) {
            return cc != null && cc.Model != null && Delete.CanBeExecutedExternal(cc) && Deletable(cc).Count > 0;
        }

        /// <summary>The objects this command deletes: the free selected ones of type T that can be deleted.</summary>
        protected static List<T> Deletable(CommandContext cc) {
            var list = new List<T>();
            foreach (T obj in cc.AtLeastOneFreeObjectSelected<T>())
                if (obj is IDeleteable)
                    list.Add(obj);
            return list;
        }

        /// <summary>Which of the deletable objects this command takes (all by default).</summary>
        protected virtual bool Accepts(T obj) { return true; }

        public override bool Execute(CommandContext cc) {
            var toDelete = new List<T>();
            if (cc?.Model != null)
                foreach (T obj in Deletable(cc))
                    if (Accepts(obj))
                        toDelete.Add(obj);
            if (toDelete.Count == 0) {
                commandMessage.MessageType = CommandMessage.MessageTypeEnum.None;
                FireCommandEnded();
                return false;
            }

            UndoManager undo = cc.Model.GetUndoManager();
            undo?.StartTransaction();
            try {
                foreach (T obj in toDelete) {
                    cc.Selection?.Remove(obj);
                    ((IDeleteable)obj).SetDeleted();
                }
                undo?.CommitTransaction();
                commandMessage.MessageType = CommandMessage.MessageTypeEnum.OK;
            } catch (System.Exception) {
                undo?.RollbackTransaction();
                commandMessage.MessageType = CommandMessage.MessageTypeEnum.Error;
                FireCommandEnded();
                return false;
            }
            Globals.UIBuilderUpdate();
            FireCommandEnded();
            return true;
        }
    }

    /// <summary>Deletes the selected preparation lines.</summary>
    public class DeletePrepLine : DeleteObject<PrepLine> {
        public static new LocString GetLabel(CommandContext cc) { return new LocString("Command_DeletePrepLine_Label", "Delete preparation line"); }
    }

    /// <summary>Deletes the selected user-defined areas (preparation lines of that type).</summary>
    public class DeleteUserDefArea : DeleteObject<PrepLine> {
        public static new LocString GetLabel(CommandContext cc) { return new LocString("Command_DeleteUserDefArea_Label", "Delete user-defined area"); }

        public static new bool CanBeExecuted(CommandContext cc) {
            if (!DeleteObject<PrepLine>.CanBeExecuted(cc))
                return false;
            foreach (PrepLine p in Deletable(cc))
                if (p.Type == PrepLineType.USER_DEFINED)
                    return true;
            return false;
        }

        protected override bool Accepts(PrepLine obj) { return obj.Type == PrepLineType.USER_DEFINED; }
    }

    /// <summary>Deletes the selected pontics.</summary>
    public class DeletePontic : DeleteObject<PonticPos> {
        public static new LocString GetLabel(CommandContext cc) { return new LocString("Command_DeletePontic_Label", "Delete pontic"); }
    }

    /// <summary>Deletes the selected part tags.</summary>
    public class DeletePartTag : DeleteObject<PartTag> {
        public static new LocString GetLabel(CommandContext cc) { return new LocString("Command_DeletePartTag_Label", "Delete part tag"); }
    }

    /// <summary>Deletes the selected screw channels.</summary>
    public class DeleteScrewChannel : DeleteObject<ScrewChannel> {
        public static new LocString GetLabel(CommandContext cc) { return new LocString("Command_DeleteScrewChannel_Label", "Delete screw channel"); }
    }
}
