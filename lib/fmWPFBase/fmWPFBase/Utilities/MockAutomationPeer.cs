using System.Windows;
using System.Windows.Automation.Peers;

namespace fmWPFBase.Utilities
{
    /// <summary>A plain automation peer of a fixed control type (keeps UI automation off large item trees).</summary>
    public class MockAutomationPeer : FrameworkElementAutomationPeer
    {
        private readonly AutomationControlType mControlType;

        public MockAutomationPeer(FrameworkElement owner, AutomationControlType controlType) : base(owner) {
            mControlType = controlType;
        }

        protected override AutomationControlType GetAutomationControlTypeCore() {
            return mControlType;
        }

        protected override System.Collections.Generic.List<AutomationPeer> GetChildrenCore() {
            return null;
        }
    }
}
