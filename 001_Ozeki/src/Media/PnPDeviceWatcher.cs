using System;

namespace Ozeki.Media
{
    /// <summary>
    /// Reports audio devices being plugged in or out. Nothing watches devices on this platform,
    /// so the event is not raised.
    /// </summary>
    public class PnPDeviceWatcher
    {
        private static readonly PnPDeviceWatcher _instance = new PnPDeviceWatcher();

        public static PnPDeviceWatcher Instance
        {
            get { return _instance; }
        }

        public event EventHandler<OzPnPArgs> OnMicrophoneChanged;
    }
}
