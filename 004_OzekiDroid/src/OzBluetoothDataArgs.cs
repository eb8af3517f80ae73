/*
 * Event arguments that carry one chunk of received device bytes to subscribers.
 */
using System;

namespace Ozeki.Droid
{
    public class OzBluetoothDataArgs : EventArgs
    {
        public byte[] Data { get; private set; }

        public OzBluetoothDataArgs(byte[] data)
        {
            Data = data;
        }
    }
}
