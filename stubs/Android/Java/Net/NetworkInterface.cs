// Stand-in for the Android API: Java.Net.NetworkInterface over the machine's real interfaces
// (System.Net.NetworkInformation).
using System;
using System.Linq;
using System.Net.NetworkInformation;
using Java.Util;

namespace Java.Net
{
    public sealed class NetworkInterface : Java.Lang.Object
    {
        readonly System.Net.NetworkInformation.NetworkInterface _nic;

        NetworkInterface(System.Net.NetworkInformation.NetworkInterface nic)
        {
            _nic = nic;
        }

        public static IEnumeration NetworkInterfaces =>
            new Enumeration(System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().Select(n => (Java.Lang.Object)new NetworkInterface(n)).ToList());

        /// <summary>
        /// Null when the machine has no interface of that name.
        /// </summary>
        public static NetworkInterface GetByName(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));
            var nic = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Name == name);
            return nic == null ? null : new NetworkInterface(nic);
        }

        public string Name => _nic.Name;

        public string DisplayName => _nic.Description;

        public int Index
        {
            get
            {
                var props = _nic.GetIPProperties();
                try { return props.GetIPv4Properties().Index; }
                catch (NetworkInformationException) { return props.GetIPv6Properties().Index; }
            }
        }

        /// <summary>
        /// Null for interfaces without a hardware address, such as loopback.
        /// </summary>
        public byte[] GetHardwareAddress()
        {
            var bytes = _nic.GetPhysicalAddress().GetAddressBytes();
            return bytes.Length == 0 || bytes.All(b => b == 0) ? null : bytes;
        }

        public bool IsPointToPoint => _nic.NetworkInterfaceType == NetworkInterfaceType.Ppp;

        public bool IsLoopback => _nic.NetworkInterfaceType == NetworkInterfaceType.Loopback;

        /// <summary>
        /// Unknown counts as up: the loopback interface reports no state on Linux.
        /// </summary>
        public bool IsUp => _nic.OperationalStatus == OperationalStatus.Up || _nic.OperationalStatus == OperationalStatus.Unknown;

        public IEnumeration InetAddresses =>
            new Enumeration(_nic.GetIPProperties().UnicastAddresses.Select(a => (Java.Lang.Object)InetAddress.From(a.Address)).ToList());
    }
}
