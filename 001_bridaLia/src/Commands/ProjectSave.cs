/*
 * Save command that limits when the inherited save may run. It needs a model and a selected blank.
 * It refuses while a system lock is present or the model forbids saving.
 */
using fmHyperDent.Commands;
using bridaLia.AppLogic;
using fmInterfaceBase.Commands;

namespace bridaLia.Commands
{
  public class ProjectSave : fmHyperDent.Commands.SaveProject
  {
    public ProjectSave()
    {
    }

    /// <summary>
    /// Hides the base static with new. The calculation checks run only when a handler instance
    /// exists, and refuse while it calculates or a machine connection is running.
    /// </summary>
    public new static bool CanBeExecuted(CommandContext cc)
    {
      if (cc == null || cc.Model == null)
      {
        return false;
      }
      if (cc.Blank_IsAtLeastOneBlankSelected() == false) return false;
      if (cc.IsSystemLockPresent()) return false;
      if (cc.Model.SaveProjectAllowed() == false) return false;
      var calc = CalculationHandler.Instance;
      if (calc != null)
      {
        if (calc.IsCalculating()) return false;
        if (calc.MachineConnect != null && calc.MachineConnect.IsRunning == true) return false;
      }

      return true;
    }

    public override bool PreExecute(CommandContext cc)
    {
      // PreExecute calls this version, so the same conditions apply again at run time.
      if (!CanBeExecuted(cc)) return false;
      return true;
    }
  }
}
