/*
 * Two pontic command variants built on FindPontic. FindPontic_CreatePontic turns a mouse-up on a
 * part's surface into a pontic at the point where the view ray meets the part, inside an undo
 * transaction. FindPontic_Selection adds a key handler after the base setup and locks the
 * selection. In that mode Escape selects the part, and Delete runs the pontic delete command.
 */
using Sylenix.Dental;
using Sylenix.Utils;
using Sylenix.Geo;

using fmInterfaceBase.Commands;
using fmWPFBase.Utilities;
using fmInterfaceBase.Interaction.Base;
using fmInterfaceBase.Interaction.Events;
using Sylenix.Graphics;
using System.Windows;
using Point3d = Sylenix.Geo.Point3d;
using Vector3d = Sylenix.Geo.Vector3d;
using static Sylenix.Dental.PonticPos;

namespace bridaLia.Commands
{
    internal class FindPontic_CreatePontic : FindPontic
    {
        #region Ctor
        public FindPontic_CreatePontic(NestedPart part)
            : base(FindPonticMode.CreatePontic, part, false)
        {
            // The message is only set when the base created a command message.
            if (commandMessage != null) commandMessage.UserInteractionMessage =
                MultiLanguageUtil.TranslateStringID("Command_ClickPontic_MainMessage", "Click in cavities to set pontics automatically on object.");
        }
        #endregion

        #region virtual methods
        protected override void PerformMouseUp(uint x, uint y)
        {
            if (mCc == null || mCc.Scene == null)
                return;

            // Picks at facet precision; only hits on a NestedPart go further, and anything else is
            // ignored.
            object o1 = ((Scene)mCc.Scene).PickSelect(x, y, (uint)Scene.Target.FACET);
            NestedPart part = o1 as NestedPart;
            if (part != null)
            {
                Sylenix.Geo.Vector3d viewDir = null;
                Sylenix.Geo.Point3d eye = null;
                Sylenix.Geo.Point3d ponticPosPoint = null;

                try
                {
                    // The view ray through the pixel is taken for this part, and the part computes
                    // where the ray meets it. A null point means no pontic is created.
                    mCc.Scene.GetObjectViewRayAt(part, x, y, out eye, out viewDir);
                    ponticPosPoint = part.CalculateMinimumIntersectionPoint(eye, viewDir);

                    if (ponticPosPoint != null)
                    {
                        // Creation is one undo transaction. It is committed on success or rolled
                        // back on any exception, and the exception is then swallowed so the
                        // mouse-up does not fail.
                        mCc.Model?.GetUndoManager()?.StartTransaction();
                        try
                        {
                            part.CreatePonticPos(ponticPosPoint);
                            mCc.Model?.GetUndoManager()?.CommitTransaction();
                        }
                        catch { mCc.Model?.GetUndoManager()?.RollbackTransaction(); }
                    }
                }
                finally
                {
                    // The finally block disposes the geometry objects even when a call throws.
                    // Each is checked for null because the throw can happen before it is assigned.
                    if (viewDir != null)
                        viewDir.Dispose();
                    if (eye != null)
                        eye.Dispose();
                    if (ponticPosPoint != null)
                        ponticPosPoint.Dispose();
                }
            }
        }
        #endregion
    }

    internal class FindPontic_Selection : FindPontic
    {
        #region Ctor
        public FindPontic_Selection(NestedPart part)
            : base(FindPonticMode.Selection, part, false)
        {
            // Selection mode shows no interaction message.
            if (commandMessage != null) commandMessage.UserInteractionMessage = string.Empty;
        }
        #endregion

        #region ICommand
        public override bool PreExecute(CommandContext cc)
        {
            // The base runs first. The extra setup only happens if the base left a command context
            // in mCc, and the base result is returned unchanged.
            bool prexec = base.PreExecute(cc);

            if (mCc != null)
            {
                if (mCc.NavigationStack != null)
                {
                    mKeyDownHandler = new fmInterfaceBase.Interaction.Events.KeyEventHandler(KeyDown);
                    mCc.NavigationStack.PushKeyDownHandler(mKeyDownHandler);
                }

                // The previous lock state is saved in mSelectionChangesDisabled before selection
                // events are muted and changes are locked.
                mSelectionChangesDisabled = mCc.Selection.DisableChanges;
                mCc.Selection.EnableSelectionChangedEvent = false;
                mCc.Selection.DisableChanges = true;
            }

            return prexec;
        }
        private void KeyDown(object sender, fmInterfaceBase.Interaction.Events.KeyEventArgs e)
        {
            // KeyDown or KeyUp, same result in this case
            if (e?.Key == Keys.Escape)
            {
                // Escape selects the part itself and marks the key as handled.
                Select((NestedPart)Part);
                e.Handled = true;
            }
            else if (e?.Key == Keys.Delete)
            {
                CommandContext cc = mCc;
                // Delete runs the pontic delete command only when deleting a PonticPos is allowed
                // in this context, and Handled takes the command handler's result.
                if (cc != null && DeleteObject<PonticPos>.CanBeExecuted(cc))
                {
                    fmInterfaceBase.Commands.CommandHandler handler = fmInterfaceBase.Commands.CommandHandler.GetInstance();
                    if (handler != null)
                        e.Handled = handler.CommandExe(new fmInterfaceBase.Commands.DeletePontic());
                }
            }

            // Every key, handled or not, is still passed on to the controller.
            mCc?.Controller?.KeyDown(sender, e);
        }
        #endregion
    }
}
