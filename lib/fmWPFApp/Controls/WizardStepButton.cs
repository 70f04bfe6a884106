using System;
using System.Windows.Controls;

namespace fmWPFApp.Controls
{
    /// <summary>Asks the workflow to go to a step.</summary>
    public delegate void WizardStepRequestHandler(ProgressItem progressItem);
    /// <summary>Asks the workflow whether a step may be chosen now.</summary>
    public delegate bool WizardStepCanExeHandler(ProgressItem progressItem);

    /// <summary>A button that asks the workflow to go to its step; it is enabled while the workflow allows that.</summary>
    public class WizardStepButton : Button
    {
        public static event WizardStepRequestHandler WizardStepRequestEvent;
        public static event WizardStepCanExeHandler WizardStepCanExeEvent;

        public WizardStepButton()
        {
            Loaded += (s, e) => IsEnabled = AllAllow(WizardStepCanExeEvent, ProgressItem);
        }

        /// <summary>The workflow step of this button.</summary>
        public ProgressItem ProgressItem { get; set; }

        /// <summary>True when there is a step and every listener allows it.</summary>
        internal static bool AllAllow(WizardStepCanExeHandler handlers, ProgressItem item)
        {
            if (item == null)
            {
                return false;
            }
            foreach (WizardStepCanExeHandler handler in handlers?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                if (!handler(item))
                {
                    return false;
                }
            }
            return true;
        }

        protected override void OnClick()
        {
            base.OnClick();
            if (AllAllow(WizardStepCanExeEvent, ProgressItem))
            {
                WizardStepRequestEvent?.Invoke(ProgressItem);
            }
        }
    }

    /// <summary>A wizard step button that runs its command and then asks the workflow to go to its step, when the workflow allows it.</summary>
    public class WizardStepCommandButton : Button
    {
        public static event WizardStepRequestHandler WizardStepRequestEvent;
        public static event WizardStepCanExeHandler WizardStepCanExeEvent;

        /// <summary>The workflow step of this button.</summary>
        public ProgressItem ProgressItem { get; set; }

        protected override void OnClick()
        {
            if (!WizardStepButton.AllAllow(WizardStepCanExeEvent, ProgressItem))
            {
                return;
            }
            base.OnClick();
            WizardStepRequestEvent?.Invoke(ProgressItem);
        }
    }
}
