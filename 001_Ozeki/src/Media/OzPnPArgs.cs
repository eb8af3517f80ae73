using System;

namespace Ozeki.Media
{
    /// <summary>
    /// A plug-and-play change of the device with the given ID.
    /// </summary>
    public class OzPnPArgs : EventArgs
    {
        public OzPnPDeviceWatcherState State { get; private set; }

        public string ID { get; private set; }

        public OzPnPArgs(OzPnPDeviceWatcherState state, string id)
        {
            State = state;
            ID = id;
        }
    }
}
