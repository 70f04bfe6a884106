/*
 * A FindPrepLine command variant that keeps the base execution and mouse-button behaviour but sets
 * its own guidance message and menu label. It also offers EditWorkingSurface as a valid command
 * while it runs, and sends mouse movement straight to the scene controller instead of through the
 * base handler.
 */
using System;
using System.Collections.Generic;

using Sylenix.Dental;
using fmInterfaceBase;
using fmWPFBase.Utilities;
using System.Windows.Input;
using Sylenix.Utils;

namespace bridaLia.Commands
{
    public class FindPrepLine_Surface : FindPrepLine
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public FindPrepLine_Surface()
            : base() 
        {
            // Only the interaction message is replaced here; the other command messages are not
            // touched.
            commandMessage.UserInteractionMessage = MultiLanguageUtil.TranslateStringID("Command_FindPrepLine_Surface_MainMessage",
                "Click on button to start drawing mode.");
        }

        #region Label and descriptions
        static Sylenix.Utils.LocString mLabel;

        /// <summary>
        /// Lazily creates one shared label on the first call; 'new' hides the base class's static
        /// GetLabel.
        /// </summary>
        public new static Sylenix.Utils.LocString GetLabel(fmInterfaceBase.Commands.CommandContext cc)
        {
            if (mLabel == null)
            {
                mLabel = new Sylenix.Utils.LocString("Command_FindPrepLine_Surface_Label", "Draw user-defined area");
            }
            return mLabel;
        }      
        #endregion Label and descriptions
        #region All kind of virtual functions and implementations
        public override List<Type> GetValidCommandsInContext(fmInterfaceBase.Commands.CommandContext cc)
        {
            List<Type> commandTable = base.GetValidCommandsInContext(cc);
            // Adds EditWorkingSurface to the list returned by the base, so it is offered while
            // this command runs.
            commandTable.Add(typeof(EditWorkingSurface));
            return commandTable;
        }
        #endregion // All kind of virtual functions and implementations

        #region FindPrepLine Overrides
        public override bool PreExecute(fmInterfaceBase.Commands.CommandContext cc)
        {
            return base.PreExecute(cc);
        }

        public override void PostExecute(fmInterfaceBase.Commands.CommandContext cc)
        {
            base.PostExecute(cc);
        }
       

        #endregion // FindPrepLine Overrides

        #region MouseMove
        public override void MouseMove(object sender, fmInterfaceBase.Interaction.Events.MouseEventArgs e)
        {
              // Mouse moves bypass the base MouseMove and are reported to the controller through
              // MouseMoveInfo; with no controller they are ignored.
              if (mCc.Controller != null)
                mCc.Controller.MouseMoveInfo(sender, e);
        }
        #endregion // MouseMove

        #region MouseDown
        public override void MouseDown(object sender, fmInterfaceBase.Interaction.Events.MouseButtonEventArgs e)
        {
            base.MouseDown(sender, e);
        }
        #endregion // MouseDown

        #region MouseUp
        public override void MouseUp(object sender, fmInterfaceBase.Interaction.Events.MouseButtonEventArgs e)
        {
            base.MouseUp(sender, e);
        }
        #endregion // MouseUp
    }
}
