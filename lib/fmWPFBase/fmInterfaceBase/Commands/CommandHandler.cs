using System;
using System.Collections.Generic;
using System.Reflection;

namespace fmInterfaceBase.Commands {
    /// <summary>
    /// Runs the commands of the application. The running commands form a stack: the one on top is the current
    /// command, the ones below were interrupted by it and resume when it ends. Instant and direct commands, and
    /// those that can always be executed (CanAlwaysBeExecuted), run beside the current one and end at once.
    /// </summary>
    public class CommandHandler {
        public delegate void CommandRunning(Command cmd);
        public delegate void CommandEnded(Command cmd);
        public delegate bool CommandCanExeInContext(CommandEntry entry, CommandContext cc);

        /// <summary>Raised when a command has been set up and is about to execute.</summary>
        public event CommandRunning CommandRunningEvent;
        /// <summary>Raised when a command ended and was cleaned up.</summary>
        public event CommandEnded CommandEndedEvent;
        /// <summary>Raised after a command ended, once an interrupted command (if any) has resumed.</summary>
        public event CommandEnded CommandIdleEvent;

        /// <summary>Asked whether a command may run now; every subscriber must agree.</summary>
        public event CommandCanExeInContext CommandCanExeInContextEvent;

        private static CommandHandler sInstance;
        private readonly List<Command> mStack = new List<Command>();
        private readonly List<Command> mBeside = new List<Command>();
        private readonly Dictionary<Command, CommandContext> mContexts = new Dictionary<Command, CommandContext>();

        public static CommandHandler GetInstance() {
            if (sInstance == null)
                sInstance = new CommandHandler();
            return sInstance;
        }

        /// <summary>The command on top of the stack, or null when none runs.</summary>
        public Command CurrentCommand => mStack.Count > 0 ? mStack[mStack.Count - 1] : null;

        /// <summary>All running commands: the stack from bottom to top, then the instant ones running beside.</summary>
        public List<Command> CurrentCommands {
            get {
                var list = new List<Command>(mStack);
                list.AddRange(mBeside);
                return list;
            }
        }

        /// <summary>While false, EndAllCommands and replacing the current command are refused.</summary>
        public bool EndCommandsAllowed { get; set; } = true;

        public bool IsActiveCommand(Command cmd) {
            return cmd != null && cmd == CurrentCommand;
        }

        /// <summary>Runs a command if its CanBeExecuted and the current command allow it.</summary>
        public bool CommandExe(Command cmd) { return Run(cmd, false); }

        /// <summary>Runs a command without asking CanBeExecuted and the current command.</summary>
        public bool CommandExeForce(Command cmd) { return Run(cmd, true); }

        /// <summary>
        /// Whether a command of this type may run now: not when the current command lists it as invalid, nor when
        /// the current command would have to end while ending is not allowed.
        /// </summary>
        public bool CommandCanBeExecutedInContext(Type type, CommandContext cc) {
            Command cur = CurrentCommand;
            if (type == null)
                return false;
            if (cur == null)
                return true;
            if (InList(type, cur.GetInvalidCommandsInContext(cc)))
                return false;
            if (CallStatic(type, "CanAlwaysBeExecuted", new object[0], false))
                return true;
            if (IsBeside(type) || IsValid(type, cur, cc))
                return true;
            return EndCommandsAllowed;
        }

        /// <summary>True when no subscriber of CommandCanExeInContextEvent refuses the command.</summary>
        public bool ApplicationAllows(CommandEntry entry, CommandContext cc) {
            CommandCanExeInContext handlers = CommandCanExeInContextEvent;
            if (handlers != null)
                foreach (CommandCanExeInContext h in handlers.GetInvocationList())
                    if (!h(entry, cc))
                        return false;
            return true;
        }

        /// <summary>Cancels every running command, the current one first.</summary>
        public void EndAllCommands() {
            if (!EndCommandsAllowed)
                return;
            while (mStack.Count > 0)
                Cancel(CurrentCommand);
        }

        private bool Run(Command cmd, bool force) {
            if (cmd == null)
                return false;
            CommandContext cc = Globals.GetCommandContext();
            Type type = cmd.GetType();
            if (!force) {
                if (!CallStatic(type, "CanBeExecuted", new object[] { cc }, true))
                    return false;
                if (!CommandCanBeExecutedInContext(type, cc) || !ApplicationAllows(new CommandEntry(type), cc))
                    return false;
            }

            bool beside = IsBeside(type) || cmd.DirectExec || CallStatic(type, "CanAlwaysBeExecuted", new object[0], false);
            Command cur = CurrentCommand;
            if (!beside && cur != null && cur != cmd) {
                bool interrupts = cur.CanBeInterrupted && (cmd.CanInterrupt || IsValid(type, cur, cc));
                if (!interrupts || cur.CancelOnInterrupt)
                    Cancel(cur);
            }
            mStack.Remove(cmd);

            cmd.EndedCallback = OnCommandFired;
            mContexts[cmd] = cc;
            cmd.Started();
            bool prepared = cmd.PreExecute(cc);
            if (!mContexts.ContainsKey(cmd))
                return false;   // it ended itself during PreExecute
            if (!prepared) {
                OnCommandFired(cmd);
                return false;
            }
            if (beside)
                mBeside.Add(cmd);
            else
                mStack.Add(cmd);
            cc?.Controller?.SetCursor(cmd.Cursor);
            cmd.ShowStartMessage();
            CommandRunningEvent?.Invoke(cmd);

            bool result = cmd.Execute(cc);
            if (beside && !cmd.HasEnded)
                OnCommandFired(cmd);
            return result;
        }

        /// <summary>Cancels a command and makes sure it ends even if its CancelCommand does not.</summary>
        private void Cancel(Command cmd) {
            if (cmd == null)
                return;
            cmd.CancelCommand();
            OnCommandFired(cmd);
        }

        /// <summary>A command ended: clean it up, tell the listeners, and resume the one it interrupted.</summary>
        private void OnCommandFired(Command cmd) {
            if (!mContexts.ContainsKey(cmd))
                return;   // already cleaned up
            cmd.MarkEnded();
            // The commands that interrupted it end with it, the top one first, so each takes its own input handlers off.
            while (mStack.Contains(cmd) && CurrentCommand != cmd)
                Cancel(CurrentCommand);
            cmd.EndedCallback = null;
            bool wasCurrent = cmd == CurrentCommand;
            mStack.Remove(cmd);
            mBeside.Remove(cmd);
            mContexts.TryGetValue(cmd, out CommandContext cc);
            mContexts.Remove(cmd);

            cmd.PostExecute(cc);
            cmd.Finished();
            CommandEndedEvent?.Invoke(cmd);

            Command resumed = wasCurrent ? CurrentCommand : null;
            if (resumed != null && !resumed.HasEnded) {
                mContexts.TryGetValue(resumed, out CommandContext rc);
                resumed.EndedCallback = OnCommandFired;
                if (!resumed.PreExecuteOnResume || resumed.PreExecute(rc))
                    rc?.Controller?.SetCursor(resumed.Cursor);
                else
                    OnCommandFired(resumed);
            } else if (CurrentCommand == null) {
                cc?.Controller?.SetCursor(Interaction.Base.Cursors.Default);
            }
            CommandIdleEvent?.Invoke(cmd);
        }

        /// <summary>Instant commands run beside the current command.</summary>
        private static bool IsBeside(Type type) {
            return typeof(InstantCommand).IsAssignableFrom(type);
        }

        /// <summary>True when the running command lists the type (or a base type) or its name as valid.</summary>
        private static bool IsValid(Type type, Command running, CommandContext cc) {
            if (InList(type, running.GetValidCommandsInContext(cc)))
                return true;
            foreach (string id in running.GetValidCommandIdsInContext(cc) ?? new List<string>())
                if (string.Equals(id, type.Name, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        /// <summary>True when the type or one of its base types is in the list.</summary>
        private static bool InList(Type type, List<Type> list) {
            if (list == null)
                return false;
            foreach (Type t in list)
                if (t != null && t.IsAssignableFrom(type))
                    return true;
            return false;
        }

        /// <summary>Calls a public static bool method of the command type (the most derived one); the fallback when it has none.</summary>
        private static bool CallStatic(Type type, string name, object[] args, bool fallback) {
            Type[] argTypes = args.Length == 0 ? Type.EmptyTypes : new[] { typeof(CommandContext) };
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType) {
                MethodInfo m = t.GetMethod(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly, null, argTypes, null);
                if (m != null && m.ReturnType == typeof(bool))
                    return (bool)m.Invoke(null, args);
            }
            return fallback;
        }
    }
}
