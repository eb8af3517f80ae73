/*
 * Event data carrying one connection state, set in the constructor and read-only afterwards.
 */
namespace Ozeki.Droid {
	using System;
	
	using Ozeki;
	
	public class OzBluetoothArgs : EventArgs
    {
        public OzConnectionState ConnectionState { get; private set; }
        public OzBluetoothArgs(OzConnectionState state)
        {
            this.ConnectionState = state;
        }
    }
}
