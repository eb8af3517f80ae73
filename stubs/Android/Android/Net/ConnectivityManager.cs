// Stand-in for the Android API: Android.Net.ConnectivityManager, reporting the network the device's
// `network` setting names (wifi, mobile or none).
using Android.Runtime;

namespace Android.Net
{
    public class ConnectivityManager : Java.Lang.Object
    {
        readonly Network _active;

        internal ConnectivityManager()
        {
            switch (DeviceHost.Network)
            {
                case "wifi": _active = new Network(ConnectivityType.Wifi); break;
                case "mobile": _active = new Network(ConnectivityType.Mobile); break;
            }
        }

        /// <summary>
        /// Null when the device has no network.
        /// </summary>
        public Network ActiveNetwork => _active;

        public NetworkInfo ActiveNetworkInfo => _active == null ? null : new NetworkInfo(_active.Type);

        public Network[] GetAllNetworks()
        {
            return _active == null ? new Network[0] : new[] { _active };
        }

        public NetworkInfo GetNetworkInfo(Network network)
        {
            return new NetworkInfo(network.Type);
        }

        public NetworkCapabilities GetNetworkCapabilities(Network network)
        {
            return new NetworkCapabilities(network);
        }

        public LinkProperties GetLinkProperties(Network network)
        {
            return new LinkProperties(network);
        }
    }
}
