using System;

namespace fmWPFBase.Process
{
    /// <summary>Shows the wait cursor until disposed (see fmInterfaceBase.Components.WaitCursor).</summary>
    public sealed class WaitCursor : IDisposable
    {
        private readonly fmInterfaceBase.Components.WaitCursor mCursor = new fmInterfaceBase.Components.WaitCursor();

        public void Dispose() {
            mCursor.Dispose();
        }
    }
}
