using System.Runtime.InteropServices;

namespace Ozeki.Network
{
	/// <summary>
	/// Internet address (a structure for historical reasons)
	/// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct in6_addr
    {
		/// <summary>
		/// 128-bit IP6 address
		/// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] u6_addr8;
    }
}
