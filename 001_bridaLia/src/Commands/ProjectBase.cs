using fmInterfaceBase.Commands;
using System.Collections.Generic;

namespace bridaLia.Commands
{
    /// <summary>
    /// Base class for project commands.
    /// </summary>
    public class ProjectBase : Command
    {
        /// <summary>
        /// Initializes command attributes.
        /// </summary>
        public ProjectBase() : base() { mCanBeInterrupted = true; }

        /// <summary>
        /// Valid commands interruptible with this command being executed.
        /// </summary>
        /// <returns>Command types.</returns>
        public override List<System.Type> GetValidCommandsInContext(CommandContext cc)
        {
            // The base list is extended, so its entries remain valid alongside those added here.
            List<System.Type> commands = base.GetValidCommandsInContext(cc);
            // Zoom, fine selection required.
            commands.Add(typeof(ZoomAll));

            // Make copy of project allowed.
            commands.Add(typeof(fmHyperDent.Commands.SaveProject));
            // Saving a copy stays allowed while a project command runs, so the current state can
            // be kept before it is replaced.
            commands.Add(typeof(fmHyperDent.Commands.SaveProjectCopy));

            // The returned list is the one built by the base call with these types appended.
            return commands;
        }

        /// <summary>
        /// Check if the command can be executed.
        /// </summary>
        /// <param name="cc">Command context.</param>
        /// <returns>True if the command can be executed.</returns>
        public static bool CanBeExecuted(CommandContext cc)
        {
            // With no calculation handler nothing can be running, so the command is allowed.
            var handler = AppLogic.CalculationHandler.Instance;
            if (handler != null)
            {
                // Cannot be executed if we are in the process of calculating paths.
                if (handler.IsCalculating())
                {
                    // Replacing the project during path calculation would leave the calculation
                    // working on a model that is gone.
                    return false;
                }

                // Cannot be executed if the machine is running.
                if (handler.MachineConnect != null && handler.MachineConnect.IsRunning)
                {
                    // The machine connection is optional; only a connected machine that is running
                    // blocks the command.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Execute the command.
        /// </summary>
        /// <param name="cc">Command context.</param>
        /// <returns>True if executed successfully.</returns>
        public override bool Execute(CommandContext cc)
        {
            // Does nothing; derived commands supply the actual work.
            return true;
        }
    }
}
