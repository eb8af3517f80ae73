using System;
using System.Collections.Generic;

namespace Ozeki
{
    /// <summary>
    /// Base of the platforms' cameras: the device it streams from, its state, and events when the
    /// state changes and when it is disposed.
    /// </summary>
    public abstract class OzBaseWebCamera : IDisposable
    {
        public event EventHandler StateChanged;
        public event EventHandler Disposed;

        public abstract List<OzBaseVideoCapability> CapabilityList { get; }

        public abstract int DeviceID { get; }

        public abstract int StateCode { get; }

        /// <summary>
        /// The address of a network camera; empty for a local one.
        /// </summary>
        public abstract string Host { get; }

        public abstract void Connect();
        public abstract void Disconnect();
        public abstract void Start();
        public abstract void Stop();
        public abstract void Dispose();

        protected void CallOnStateChanged()
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        protected void CallOnDisposed()
        {
            Disposed?.Invoke(this, EventArgs.Empty);
        }
    }
}
