/*
 * Adds a list of objects, filled in by the caller, to the context's selection and then redraws the
 * scene. When SelectionOnly is set, the current selection is cleared first.
 */
using System.Collections.Generic;
using fmInterfaceBase.Commands;

namespace fmHyperDent.Commands {
    /// <summary>Selects the given objects (only them if SelectionOnly, else in addition to the current selection).</summary>
    public class SetSelection : Command {
        public SetSelection() {
            mDirectExec = true;
        }

        public List<object> Selection { get; set; } = new List<object>();
        public bool SelectionOnly { get; set; }

        public override bool Execute(CommandContext cc) {
            var selection = cc?.Selection;
            if (selection != null && Selection != null) {
                // The selection's DisableChanges flag is lifted only for this edit and then
                // restored to whatever it was. This lets the command edit the selection even while
                // changes are disabled, and leaves that state as it found it.
                bool disabled = selection.DisableChanges;
                selection.DisableChanges = false;
                if (SelectionOnly) selection.Clear();
                // Null entries in the list are skipped.
                foreach (object obj in Selection) if (obj != null) selection.Add(obj);
                selection.DisableChanges = disabled;
                cc.Controller?.SceneInvalid();
            }
            FireCommandEnded();
            return true;
        }
    }
}
