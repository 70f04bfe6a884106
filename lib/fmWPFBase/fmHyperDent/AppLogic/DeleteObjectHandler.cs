using fmInterfaceBase.Commands;

namespace fmHyperDent.AppLogic {
    /// <summary>Lets the delete command run from outside (e.g. the Delete key) only while no system lock is present.</summary>
    public static class DeleteObjectHandler {
        private static bool mAttached;

        public static void AttachToEvents() {
            if (mAttached) return;
            Delete.CanBeExeExternal += CanDelete;
            mAttached = true;
        }

        public static void DetachFromEvents() {
            if (!mAttached) return;
            Delete.CanBeExeExternal -= CanDelete;
            mAttached = false;
        }

        private static bool CanDelete(CommandContext cc) {
            return cc != null && cc.Model != null && !cc.IsSystemLockPresent();
        }
    }
}
