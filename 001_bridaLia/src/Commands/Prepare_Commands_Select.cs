/*
 * Prepare step commands that do no work of their own: Execute returns true at once. Each subclass
 * only extends the list of commands that may run while it is active, adding view and direction
 * tools for its step. PrepareCmd_PartProps also adds the string id savepart.
 */
using fmHyperDent;
using fmHyperDent.Commands;
using fmInterfaceBase.Commands;
using Sylenix.Dental;
using Sylenix.Geo;
using System;
using System.Collections.Generic;

namespace bridaLia.Commands
{
    public class PrepareCmd : Command
    {
        public PrepareCmd()
        {
            // Every prepare step can be interrupted and shows object tooltips.
            mCanBeInterrupted = true;
            mShowObjectToolTipInformation = true;
        }
        /// <summary>
        /// Returns true without doing anything; a subclass's behaviour comes only from the commands
        /// it allows.
        /// </summary>
        public override bool Execute(CommandContext cc)
        {
            return true;
        }
    }

    public class PrepareCmd_PartType : PrepareCmd
    {
        public PrepareCmd_PartType()
        { }
        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            List<Type> commands = base.GetValidCommandsInContext(cc);
            // Part type editing allows switching the view to the cavity or occlusal side of the
            // part.
            commands.Add(typeof(SetViewToPartCavitySide));
            commands.Add(typeof(SetViewToPartOcclusalSide));
            return commands;
        }
    }

    public class PrepareCmd_PartProps : PrepareCmd
    {
        public PrepareCmd_PartProps()
        { }
        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            List<Type> commands = base.GetValidCommandsInContext(cc);
            commands.Add(typeof(SetViewToPartCavitySide));
            commands.Add(typeof(SetViewToPartOcclusalSide));
            // Part properties also allow deleting the part's transformations and saving the part.
            commands.Add(typeof(DeletePartTransformations));
            commands.Add(typeof(SavePart));
            return commands;
        }
        public override List<string> GetValidCommandIdsInContext(CommandContext cc)
        {
            List<string> ids = base.GetValidCommandIdsInContext(cc);
            // The save command is offered by id as well as by type.
            ids.Add("savepart");
            return ids;
        }
    }

    public class PrepareCmd_MainDir : PrepareCmd
    {
        public PrepareCmd_MainDir()
        { }
        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            List<Type> commands = base.GetValidCommandsInContext(cc);
            commands.Add(typeof(SetViewToPartCavitySide));
            commands.Add(typeof(SetViewToPartOcclusalSide));
            // The main direction step adds the buccal direction, view rotation to both mill
            // directions, and the undercut check along the mill direction.
            commands.Add(typeof(SetBuccalDirection));
            commands.Add(typeof(RotateViewToMillDirPos));
            commands.Add(typeof(RotateViewToMillDirNeg));
            commands.Add(typeof(CalcUndercutsMillDir));
            return commands;
        }
    }

    public class PrepareCmd_OccDir : PrepareCmd
    {
        public PrepareCmd_OccDir()
        { }
        public override List<Type> GetValidCommandsInContext(CommandContext cc)
        {
            List<Type> commands = base.GetValidCommandsInContext(cc);
            commands.Add(typeof(SetViewToPartCavitySide));
            commands.Add(typeof(SetViewToPartOcclusalSide));
            // The occlusal direction step adds view rotation to that direction.
            commands.Add(typeof(RotateViewToOccDir));
            return commands;
        }
    }
}
