using System.Collections.Generic;
using Sylenix.Dental;
using fmInterfaceBase.Interaction.Graphics;

namespace bridaLia.Controls
{
    /// <summary>
    /// What the wizard asks of a program's load part panel (the operation view of the load part
    /// scene), whichever program shows it.
    /// </summary>
    public interface ILoadPartOperationControl
    {
        /// <summary>The in-queue of part files shown by the panel.</summary>
        PartInqueueControl PartInqueue { get; }

        /// <summary>Makes the parts selected in the in-queue the focused parts of the wizard step.</summary>
        void AttachToFocusedParts();

        void DetachFromFocusedParts();
    }

    /// <summary>
    /// What the wizard asks of the view model of a program's prepare panel (the operation view of
    /// the prepare scene), whichever program shows it.
    /// </summary>
    public interface IPrepareOperationViewModel
    {
        /// <summary>Sets the parts the panel prepares.</summary>
        void SetFixedParts(List<NestedPart> nParts);

        /// <summary>Brings the prepared parts into the given view.</summary>
        void ZoomToParts(IModelView modelView);
    }
}
