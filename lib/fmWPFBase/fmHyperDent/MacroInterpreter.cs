using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;

namespace fmHyperDent {
    /// <summary>Runs a macro: an XML list of commands (calculate, loadparts, macrofile) executed one per step.</summary>
    public class MacroInterpreter {
        public delegate void MacroEventHandler();

        /// <summary>Raised before a macro's first command runs.</summary>
        public static event MacroEventHandler Macro_PreExecute;
        /// <summary>Raised before a calculate command runs.</summary>
        public static event MacroEventHandler Macro_Calculate;

        private readonly Queue<XmlNode> mCommands = new Queue<XmlNode>();
        private IHyperDentWindow mWindow;
        private string mFile;
        private bool mStarted;
        private bool mFinished;
        protected bool mResumeAfterCalculationEnd;

        /// <summary>Reply object of the pipe request that started the macro.</summary>
        public RequestResult ResultSync { get; set; }
        private MacroInterpreter mSubInterpreter;
        private bool mIsSub;

        /// <summary>Interpreter of a nested macro file (it reports its end to this one, not to the window).</summary>
        public MacroInterpreter SubInterpreter {
            get { return mSubInterpreter; }
            set {
                mSubInterpreter = value;
                if (value != null) value.mIsSub = true;
            }
        }
        /// <summary>Delete the macro file once it has run.</summary>
        public bool DeleteMacrofileAfterExec { get; set; }
        /// <summary>False stops the next step until it is set again.</summary>
        public bool ContinueExecution { get; set; } = true;
        /// <summary>True while a background process holds the macro.</summary>
        public bool IsSuspended { get; private set; }
        /// <summary>Commands still waiting to run (including a nested macro's).</summary>
        public bool CommandsPending => mCommands.Count > 0 || (SubInterpreter != null && SubInterpreter.CommandsPending);

        /// <summary>Loads a macro file; its commands run on Resume.</summary>
        public void Load(string file, IHyperDentWindow hdWnd) {
            mWindow = hdWnd;
            mFile = file;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(file);
            Enqueue(doc.DocumentElement);
        }

        /// <summary>Sets a single inline command (or command list) to run on Resume.</summary>
        public void SetCommand(XmlNode node, IHyperDentWindow hdWnd) {
            mWindow = hdWnd;
            if (node != null) Enqueue(node);
        }

        private void Enqueue(XmlNode node) {
            if (node == null) return;
            if (node.Name.Equals("macro", StringComparison.OrdinalIgnoreCase)) {
                foreach (XmlNode child in node.ChildNodes)
                    if (child.NodeType == XmlNodeType.Element) mCommands.Enqueue(child);
            } else {
                mCommands.Enqueue(node);
            }
        }

        /// <summary>Runs the next command if the macro may continue.</summary>
        public void Resume() {
            if (IsSuspended || !ContinueExecution || mFinished) return;
            if (SubInterpreter != null) {
                if (SubInterpreter.CommandsPending) {
                    SubInterpreter.ContinueExecution = true;
                    SubInterpreter.Resume();
                    return;
                }
                SubInterpreter = null;
            }
            if (!mStarted) {
                mStarted = true;
                Macro_PreExecute?.Invoke();
            }
            if (mCommands.Count == 0) {
                Finish();
                return;
            }
            XmlNode node = mCommands.Dequeue();
            try {
                Execute(node, mWindow);
            } catch (Exception e) {
                Answer("error: " + e.Message);
            }
            if (mCommands.Count == 0 && !mResumeAfterCalculationEnd) Finish();
        }

        private void Finish() {
            if (mFinished) return;
            mFinished = true;
            Answer("ok");
            if (DeleteMacrofileAfterExec && mFile != null && File.Exists(mFile)) {
                try { File.Delete(mFile); } catch (IOException) { }
            }
            if (!mIsSub) mWindow?.MacroEnded();
        }

        private void Answer(string text) {
            RequestResult sync = ResultSync;
            if (sync == null) return;
            ResultSync = null;
            lock (sync) {
                sync.String = text;
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>Holds the macro while a background process runs.</summary>
        public void SuspendExecution() {
            IsSuspended = true;
        }

        /// <summary>Lets the macro continue after a background process.</summary>
        public void ResumeExecution() {
            IsSuspended = false;
            mResumeAfterCalculationEnd = false;
        }

        /// <summary>Runs one macro command by its element name.</summary>
        public virtual void Execute(XmlNode node, IHyperDentWindow hdWnd) {
            switch (node.Name.ToLowerInvariant()) {
                case "calculate":
                    Macro_Calculate?.Invoke();
                    Calculate(node, hdWnd);
                    break;
                case "loadparts":
                case "loadpart":
                case "open":
                    LoadParts(node, hdWnd);
                    break;
                case "macrofile":
                case "execmacrofile":
                    ExecMacrofile(node, hdWnd);
                    break;
                default:
                    Answer("unknown command: " + node.Name);
                    break;
            }
        }

        /// <summary>Runs a nested macro file.</summary>
        public virtual void ExecMacrofile(XmlNode cmdnode, IHyperDentWindow hdWnd) {
            foreach (XmlNode n in cmdnode.ChildNodes) {
                if (n.Name.Equals("file", StringComparison.OrdinalIgnoreCase)) {
                    SubInterpreter = new MacroInterpreter();
                    SubInterpreter.Load(n.InnerText, hdWnd);
                    SubInterpreter.Resume();
                    return;
                }
            }
        }

        /// <summary>Loads the part files named in the command.</summary>
        public virtual void LoadParts(XmlNode cmdnode, IHyperDentWindow hdWnd) {
        }

        /// <summary>Calculates the toolpaths of the loaded parts.</summary>
        public virtual void Calculate(XmlNode cmdnode, IHyperDentWindow hdWnd) {
        }
    }
}
