using System;

namespace Ozeki
{
    /// <summary>
    /// Tells the state a connection has come to.
    /// </summary>
    public class OzConnEventArgs : EventArgs
    {
        public OzConnectionState ConnectionState { get; }

        public OzConnEventArgs(OzConnectionState connectionState)
        {
            ConnectionState = connectionState;
        }
    }
}
