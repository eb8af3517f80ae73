namespace Ozeki.Network
{
	/// <summary>
	/// Protocol specifies the network protocol of this transport
	/// </summary>
	public enum TransportType
	{
        /// <summary>
        /// Other is 0, so an unset protocol is not Udp.
        /// </summary>
        Other,
        Udp,
        Tcp,
        Tls,
        Stcp
	}
}
