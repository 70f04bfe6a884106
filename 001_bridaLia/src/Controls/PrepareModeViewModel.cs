using Sylenix.Dental;
using fmInterfaceBase.Commands;

namespace bridaLia.Controls
{
    /// <summary>
    /// Base of the view models of the prepare modes: the command context and the part selection.
    /// </summary>
    public class PrepareModeViewModel
    {
        public delegate void IsApplyEnabledHandler(bool enabled);

        /// <summary>Tells the operation panel whether the mode's result can be applied.</summary>
        public event IsApplyEnabledHandler IsApplyEnabled;

        /// <summary>Command context of the application.</summary>
        protected CommandContext mCc => Globals.GetInstance()?.GetCommandContext();

        protected void RaiseIsApplyEnabled(bool enabled)
        {
            IsApplyEnabled?.Invoke(enabled);
        }

        /// <summary>Makes the part the only selected object unless it is selected already.</summary>
        protected void MakeSurePartSelected(NestedPart part)
        {
            ObjectSelection selection = mCc?.Selection;
            if (part == null || selection == null || System.Array.IndexOf(selection.GetObjects(), part) >= 0)
                return;
            SelectObject(part);
        }

        /// <summary>Makes the object the only selected object, also while the mode keeps the selection locked.</summary>
        protected void SelectObject(object obj)
        {
            ObjectSelection selection = mCc?.Selection;
            if (obj == null || selection == null)
                return;
            bool disableChanges = selection.DisableChanges;
            selection.DisableChanges = false;
            selection.Clear();
            selection.Add(obj);
            selection.DisableChanges = disableChanges;
        }

        /// <summary>Releases the selection the mode locked.</summary>
        public virtual void OnClosing()
        {
            ObjectSelection selection = mCc?.Selection;
            if (selection != null)
                selection.DisableChanges = false;
            RaiseIsApplyEnabled(true);
        }
    }
}
