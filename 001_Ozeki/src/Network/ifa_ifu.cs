/*
 * Union for the ifaddrs structure; both pointers sit at offset 0, so the one value is read as
 * either a broadcast or a destination address.
 */
using System;
using System.Runtime.InteropServices;

namespace Ozeki.Network
{
    [StructLayout(LayoutKind.Explicit)]
    internal struct ifa_ifu
    {
        /// <summary>
        /// broadcast address
        /// </summary>
        [FieldOffset(0)]
        public IntPtr ifu_broadaddr;

        [FieldOffset(0)]
        public IntPtr ifu_dstaddr; // destination address
    }
}
