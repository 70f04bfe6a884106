using System;

namespace fmWPFApp.Commands
{
    /// <summary>
    /// Decides whether a command type may run in the product's current workflow. A product installs
    /// its own through GetExeCommandUtilInstance; without one every command is allowed.
    /// </summary>
    public class ExeCommandUtil
    {
        private static readonly ExeCommandUtil sDefault = new ExeCommandUtil();

        /// <summary>Asked by GetInstance for the product's command util.</summary>
        public static event Func<ExeCommandUtil> GetExeCommandUtilInstance;

        /// <summary>The product's command util, or the default one that allows everything.</summary>
        public static ExeCommandUtil GetInstance()
        {
            return GetExeCommandUtilInstance?.Invoke() ?? sDefault;
        }

        /// <summary>True when a command of the type may be executed now.</summary>
        public virtual bool CommandCanBeExecuted(Type cmdType)
        {
            return true;
        }

        public virtual void Destroy()
        {
        }
    }
}
