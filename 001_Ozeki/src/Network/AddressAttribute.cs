/*
 * Base for attributes that carry an IP address and a port. A new instance starts at
 * IPAddress.None, the IPv4 family and port 0.
 */
using System;
using System.Net;

namespace Ozeki.Network 
{
    internal abstract class AddressAttribute : STUN_Attribute
    {
        public IPAddress Address { get; set; }

        internal AddressFamily AddressFamily { get; set; }

        public UInt16 Port { get; set; }

        protected AddressAttribute()
        {
            Address = IPAddress.None;
            AddressFamily = AddressFamily.IPv4;
        }
    }
}
