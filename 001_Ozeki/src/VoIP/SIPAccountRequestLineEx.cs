using System.Linq;
using System.Net;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
	/// <summary>
	/// SIP endpoint functions
	/// </summary>
	public static class SIPAccountRequestLineEx
	{
		/// <summary>
		/// Gets the domain server address in the "host" or "host:port" syntax. The port is omitted when it was not
		/// set explicitly or equals the default port of the transport.
		/// </summary>
		/// <param name="sipAccount">SIP Account.</param>
		/// <param name="transportType">The specified transport.</param>
		/// <returns></returns>
		public static string GetSIPHostPort(this SIPAccount sipAccount, TransportType transportType)
		{
			// The port is left out when it was never set explicitly or equals the transport
			// default. For example, 5060 on UDP gives "host", and 5080 gives "host:5080".
			int default_port = transportType.GetDefaultPort();

			if (!sipAccount.PortSet)
				return sipAccount.DomainServerHost;

			if (sipAccount.DomainServerPort == default_port)
				return sipAccount.DomainServerHost;

			return string.Format("{0}:{1}", sipAccount.DomainServerHost, sipAccount.DomainServerPort);
		}

		/// <summary>
		/// Gets the SIP endpoint as a SIP address. Useful for logging and informative purposes.
		/// </summary>
		/// <param name="acc">The SIP Account</param>
		/// <param name="transportType">The transport type used to build the URI with default port number.</param>
		/// <returns>SIPAddress representation.</returns>
		public static SIPAddress AsSIPAddress(this SIPAccount acc, TransportType transportType)
		{
			var hostport = acc.GetSIPHostPort(transportType);

			var address = new SIPAddress(AddrSpecType.Sip, acc.DisplayName, acc.UserName, hostport);

			return address;
		}

		/// <summary>
		/// Gets the outbound <see cref="Endpoint"/> address constructed by the SIP account.
		/// </summary>
		/// <param name="sipAccount"></param>
		/// <returns></returns>
		public static Endpoint GetOutboundAddress(this SIPAccount sipAccount, TransportType transportType)
		{
			var default_port = transportType.GetDefaultPort();

			// A non-empty proxy replaces the domain server as the destination; a proxy without a
			// port uses the transport default.
			if (!string.IsNullOrEmpty(sipAccount.OutboundProxy))
			{
				var ipport = Ozeki.Common.IPHelper.SplitAddress(sipAccount.OutboundProxy, 0);
				var server_port = ipport.Item2 == 0 ? default_port : ipport.Item2;
				return new Endpoint(ipport.Item1, transportType, server_port);
			}
			else
			{
				int port = default_port;
				// An implicit port is replaced by the transport default rather than
				// DomainServerPort.
				if (sipAccount.PortSet)
					port = sipAccount.DomainServerPort;

				return new Endpoint(sipAccount.DomainServerHost, transportType, port);
			}
		}

		/// <summary>
		/// Gets the remote <see cref="IPEndPoint"/> the SIP account points to.
		/// </summary>
		/// <param name="sipAccount"></param>
		/// <returns></returns>
		public static IPEndPoint GetRemoteEndPoint(this SIPAccount sipAccount, TransportType transportType)
		{
			var outbound = GetOutboundAddress(sipAccount, transportType);

			// Resolves the proxy or domain endpoint chosen by GetOutboundAddress.
			return IPEndPointResolver.CreateIPEndPoint(outbound.Address, outbound.Port);
		}

		/// <summary>
		/// creates the <see cref="AuthInfo"/> object from the <see cref="SIPAccount"/>.
		/// </summary>
		/// <param name="sipAccount"></param>
		/// <returns></returns>
		public static AuthInfo GetAuthInfo(this SIPAccount sipAccount)
		{
			return new AuthInfo(sipAccount.RegisterName, sipAccount.RegisterPassword);
		}
	}
}
