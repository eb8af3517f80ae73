using System;
using System.Runtime.InteropServices;

namespace Ozeki.Network
{
    /// <summary>
    /// This mirrors the getifaddrs list node, so the field order must not change. ifa_next is null
    /// at the last node.
    /// </summary>
    internal struct ifaddrs
    {
        public IntPtr ifa_next; /* Pointer to the next structure.  */

        [MarshalAs(UnmanagedType.LPStr)]
        public string ifa_name; /* Name of this network interface.  */

        public uint ifa_flags; // not a pointer ... it is a uint
        public IntPtr ifa_addr; // * Address of interface *
        public IntPtr ifa_netmask; // * Netmask of interface. *
        public ifa_ifu ifa_ifu;
        public IntPtr ifa_data; /* Address-specific data (may be null).  */
    }
}
