// Stand-in for the Android API: Android.Net.Network. The device's one network (wifi or mobile) runs
// over the machine's first working interface, or over loopback where there is none.
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Android.Net
{
    public class Network : Java.Lang.Object
    {
        internal Network(ConnectivityType type)
        {
            Type = type;
            var nics = NetworkInterface.GetAllNetworkInterfaces();
            Interface = nics.FirstOrDefault(n => n.OperationalStatus == OperationalStatus.Up
                    && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && n.GetIPProperties().UnicastAddresses.Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork))
                ?? nics.FirstOrDefault(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback);
        }

        internal ConnectivityType Type { get; }

        internal NetworkInterface Interface { get; }
    }
}
