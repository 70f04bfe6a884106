/*
 * Lazy singleton through which the active operation mode publishes two things: a callback that
 * returns the part it is working on, and an event asking the current mode to end. A mode registers
 * a part provider, and other code calls GetPartFromOperationMode to get that part, or null when no
 * provider is registered. EndCurrentMode raises EndCurrentModeEvent to its listeners. Dispose
 * removes every registered part provider but leaves the end-mode subscribers in place.
 */
using Sylenix.Dental;
using System;

namespace bridaLia.AppLogic
{
    /// <summary>
    /// delegate function: get a part from operation mode
    /// </summary>
    /// <returns></returns>
    public delegate NestedPart PartFromOperationModeHandler();

    public class OperationInfo: IDisposable
    {
        /// <summary>
        /// delegate function: to end current operation mode
        /// </summary>
        public delegate void EndCurrentModeHandler();

        /// <summary>
        /// Created on the first read of Instance and returned on every later read.
        /// </summary>
        private static OperationInfo mInstance = null;
        public static OperationInfo Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = new OperationInfo();
                }

                return mInstance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to get an object.
        /// </summary>
        private OperationInfo()
        {
        }

        #region part in operation mode
        private event PartFromOperationModeHandler PartFromOperationMode;
        public void RegisterPartFromOperationMode(PartFromOperationModeHandler func)
        {
            // Null handlers are ignored. Registering the same handler twice puts it twice in the
            // invocation list, and it then needs two deregistrations.
            if (func != null)
            {
                this.PartFromOperationMode += func;
            }
        }
        public void DeregisterPartFromOperationMode(PartFromOperationModeHandler func)
        {
            if (func != null)
            {
                this.PartFromOperationMode -= func;
            }
        }

        public NestedPart GetPartFromOperationMode()
        {
            if (this.PartFromOperationMode != null)
            {
                // With several providers registered, the multicast call runs all of them and
                // returns only the last one's result.
                return this.PartFromOperationMode();
            }

            return null;
        }
        #endregion

        #region end operation mode
        public event EndCurrentModeHandler EndCurrentModeEvent;
        public void EndCurrentMode()
        {
            // Without subscribers the call does nothing.
            if (this.EndCurrentModeEvent != null)
            {
                this.EndCurrentModeEvent();
            }
        }
        #endregion

        public void Destroy()
        {
            this.Dispose();
        }

        ~OperationInfo()
        {
            Dispose(false);
        }

        /// <summary>
        /// public implementation of Dispose pattern callable by consumers.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool disposed = false;
        /// <summary>
        /// Protected implementation of Dispose pattern.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (this.PartFromOperationMode != null)
                    {
                        // The invocation list is a copy taken before the loop, so removing
                        // handlers from the event field does not disturb the iteration.
                        Delegate[] dels = this.PartFromOperationMode.GetInvocationList();
                        if (dels != null)
                        {
                            foreach (Delegate del in dels)
                            {
                                if (del != null)
                                {
                                    // Each entry is removed individually until the event field is
                                    // null.
                                    this.PartFromOperationMode -= del as PartFromOperationModeHandler;
                                }
                            }
                        }
                    }
                }

                disposed = true;
            }
        }
    }
}
