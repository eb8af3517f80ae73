using System.Runtime.InteropServices;

namespace Ozeki.Network
{
    /// <summary>
    /// This matches the native link-layer address: 2+2+4+2+1+1+8 = 20 bytes. Only the first
    /// sll_halen bytes of sll_addr are meaningful.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct sockaddr_ll
    {
        public ushort sll_family;     /* Always AF_PACKET */
        public ushort sll_protocol;   /* Physical layer protocol */
        public int sll_ifindex;    /* Interface number */
        public ushort sll_hatype;	    /* Header type */
        public byte sll_pkttype;    /* Packet type */
        public byte sll_halen;	 /* Length of address */

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
		public byte[] sll_addr;		/* Physical layer address */
    }
}
