using System;
using System.Collections.Generic;
using Sylenix.Utils;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;

namespace fmInterfaceBase.Commands {
    /// <summary>
    /// Base of all commands. CommandHandler runs a command: PreExecute (set up, push input handlers; false
    /// stops it), Execute, and, once the command calls FireCommandEnded (or is cancelled, or ended by another
    /// command), PostExecute (clean up, pop handlers) and the CommandEnded event. A command that other commands
    /// may interrupt (mCanBeInterrupted; the interrupting one is in its valid list or has mCanInterrupt) is
    /// cancelled then if mCancelOnInterrupt, else it waits below the interrupting one and goes on when that one
    /// ends (PreExecute runs again then only if PreExecuteOnResume); any other new command cancels it. Instant
    /// and direct (mDirectExec) commands, and those whose static CanAlwaysBeExecuted() is true, run beside it.
    /// </summary>
    public class Command : IDisposable {
        public delegate void CommandEndedHandler(Command cmd);

        /// <summary>Raised after the command ended and was cleaned up.</summary>
        public event CommandEndedHandler CommandEnded;

        /// <summary>The context the command runs in; commands set it in PreExecute.</summary>
        protected CommandContext mCc;
        /// <summary>The texts the command shows.</summary>
        protected CommandMessage commandMessage = new CommandMessage();
        /// <summary>Other commands may interrupt this one.</summary>
        protected bool mCanBeInterrupted;
        /// <summary>An interruption cancels this command instead of suspending it.</summary>
        protected bool mCancelOnInterrupt;
        /// <summary>This command may interrupt the running one even when that one does not list it.</summary>
        protected bool mCanInterrupt;
        /// <summary>Runs at once, beside the running command, without becoming the current one.</summary>
        protected bool mDirectExec;
        /// <summary>The user may change the selection while this command runs.</summary>
        protected bool mCanSelectionBeChanged = true;
        /// <summary>Tooltips about the objects under the mouse are shown while this command runs.</summary>
        protected bool mShowObjectToolTipInformation;
        /// <summary>The Return key ends the command (used by commands that handle keys).</summary>
        protected bool mCommandEndOnReturn;

        private Cursors mCursor = Cursors.Default;
        private int mInsertedInformation;
        private bool mEnded;
        private bool mDisposed;

        /// <summary>Receives the outcome ("ok" or "error") when the command ends, e.g. for a waiting pipe request.</summary>
        public fmHyperDent.PulseResultSink CommandResultSink { get; set; }

        /// <summary>Set by CommandHandler: called when the command fires its end.</summary>
        internal Action<Command> EndedCallback;

        protected Command() { }

        public bool DirectExec => mDirectExec;
        public bool CanBeInterrupted => mCanBeInterrupted;
        public bool CancelOnInterrupt => mCancelOnInterrupt;
        public bool CanInterrupt => mCanInterrupt;
        public bool CanSelectionBeChanged => mCanSelectionBeChanged;
        public bool ShowObjectToolTipInformation => mShowObjectToolTipInformation;
        public CommandMessage CommandMessage => commandMessage;
        public Cursors Cursor => mCursor;
        /// <summary>True from FireCommandEnded until the command is run again.</summary>
        public bool HasEnded => mEnded;

        #region Static description (commands hide these with their own)
        public static LocString GetLabel(CommandContext cc) { return null; }
        public static string GetIconName(CommandContext cc) { return null; }
        public static bool CanBeExecuted(CommandContext cc) { return true; }
        public static bool CanAlwaysBeExecuted() { return false; }
        #endregion

        #region Life cycle
        /// <summary>Prepares the command; returning false stops it before Execute.</summary>
        public virtual bool PreExecute(CommandContext cc) { return true; }

        /// <summary>True when PreExecute is to run again as the command resumes after the one that interrupted it ended
        /// (a command whose PreExecute handles that re-entry says so); otherwise it just goes on.</summary>
        public virtual bool PreExecuteOnResume => false;

        /// <summary>Does the work; a command that is done calls FireCommandEnded.</summary>
        public virtual bool Execute(CommandContext cc) { return false; }

        /// <summary>Cleans up after the command ended (also after PreExecute failed).</summary>
        public virtual void PostExecute(CommandContext cc) { }

        /// <summary>Cancels the command; by default it just ends.</summary>
        public virtual void CancelCommand() { FireCommandEnded(); }

        /// <summary>A key pressed while the command runs; true when the command used it.</summary>
        public virtual bool KeyStroke(Keys key, ModifierKeys modifiers) { return false; }

        /// <summary>The commands that may run while this one runs (they interrupt it). Views are always valid.</summary>
        public virtual List<Type> GetValidCommandsInContext(CommandContext cc) {
            return new List<Type> { typeof(SetView), typeof(ZoomAll), typeof(ZoomSelected), typeof(ZoomWindow), typeof(RotateViewToSurface) };
        }

        /// <summary>Further commands that may run while this one runs, by id (the command's type name, any case).</summary>
        public virtual List<string> GetValidCommandIdsInContext(CommandContext cc) { return new List<string>(); }

        /// <summary>The commands that must not run while this one runs.</summary>
        public virtual List<Type> GetInvalidCommandsInContext(CommandContext cc) { return new List<Type>(); }

        /// <summary>Ends the command: CommandHandler cleans it up and tells the listeners. Later calls do nothing.</summary>
        protected void FireCommandEnded() {
            if (mEnded)
                return;
            mEnded = true;
            EndedCallback?.Invoke(this);
        }

        internal void Started() { mEnded = false; }

        /// <summary>Shows the user interaction message once the command is set up (when it asks for that).</summary>
        internal void ShowStartMessage() {
            if (commandMessage.UpdateImmediately && mInsertedInformation == 0 && !string.IsNullOrEmpty(commandMessage.UserInteractionMessage))
                InsertInformation(commandMessage.UserInteractionMessage);
        }

        /// <summary>Removes the command's texts from the information line, shows its end message and tells the listeners.</summary>
        internal void Finished() {
            while (mInsertedInformation > 0)
                RemoveLastInformation();
            string text = commandMessage.GetEndMessage();
            if (!string.IsNullOrEmpty(text))
                CommandContext.CommandInfoText.InsertInformation_NoStack(text, commandMessage.MessageType);
            CommandResultSink?.SetResult(commandMessage.MessageType == CommandMessage.MessageTypeEnum.Error ? "error" : "ok");
            CommandResultSink = null;
            CommandEnded?.Invoke(this);
        }

        internal void MarkEnded() { mEnded = true; }
        #endregion

        #region Helpers for commands
        /// <summary>Shows a text on the information line until the command removes it or ends.</summary>
        protected void InsertInformation(string text) {
            if (string.IsNullOrEmpty(text))
                return;
            CommandContext.CommandInfoText.InsertInformation(text, commandMessage.MessageType);
            mInsertedInformation++;
        }

        /// <summary>Removes the last text this command showed.</summary>
        protected void RemoveLastInformation() {
            if (mInsertedInformation <= 0)
                return;
            CommandContext.CommandInfoText.RemoveLastInformation();
            mInsertedInformation--;
        }

        /// <summary>Sets the cursor the model view shows while this command runs.</summary>
        protected void SetCursor(Cursors cursor, MouseEventArgs e = null) {
            mCursor = cursor;
            mCc?.Controller?.SetCursor(cursor);
        }
        #endregion

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if (mDisposed)
                return;
            mDisposed = true;
            if (disposing)
                CommandEnded = null;
        }
    }

    /// <summary>A command that does its work at once in Execute and ends; it never becomes the current command.</summary>
    public class InstantCommand : Command {
    }
}
