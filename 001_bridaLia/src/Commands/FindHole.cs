/*
 * Defines a command for finding hole-type screw channels by passing ScrewChannelType.Hole to
 * FindScrewChannel. It adds a static availability check and a PreExecute that pushes the mouse and
 * key handlers and locks the selection while it runs.
 */
using fmInterfaceBase.Commands;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using Sylenix.Dental;
using Sylenix.Geo;
using fmInterfaceBase.AppLogic;
using fmInterfaceBase.Components;
using Sylenix.Graphics;
using Sylenix.Utils;
using fmHyperDent.Commands;

namespace bridaLia.Commands
{
    /// <summary>
    /// Command is responsible for selecting a scew channel visually
    /// </summary>
    public class FindHole : FindScrewChannel
    {
        public FindHole()
            : this(SelectedPart, SelectedScrewChannel)
        {
        }

        public FindHole(Sylenix.Dental.NestedPart part, Sylenix.Dental.ScrewChannel Screw)
            :
            base(part, Screw, ScrewChannelType.Hole)
        {
        }

        /// <summary>
        /// Hides the base check with new, so it applies only when called through this type. It is
        /// false exactly when hyperDENT.cl("screwchannels") returns false.
        /// </summary>
        new public static bool CanBeExecuted(CommandContext cc)
        {
            if (!hyperDENT.cl("screwchannels")) return false;

            return true;
        }

        public override bool PreExecute(CommandContext cc)
        {
            mCc = cc;
            mMouseMoveHandler = MouseMove;
            cc.NavigationStack.PushMouseMoveHandler(mMouseMoveHandler);
            mMouseLMouseDownHandler = LMouseDown;
            cc.NavigationStack.PushMouseDownHandler(mMouseLMouseDownHandler);
            mKeyDownHandler = KeyDown;
            cc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);
            // The earlier DisableChanges value is kept in mSelectionChangesDisabled before
            // selection changes and change events are switched off.
            mSelectionChangesDisabled = cc.Selection.DisableChanges;
            mCc.Selection.EnableSelectionChangedEvent = false;
            mCc.Selection.DisableChanges = true;
            return true;
        }
    }
}
