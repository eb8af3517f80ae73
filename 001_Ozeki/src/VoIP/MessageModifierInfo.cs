/*
 * Bundles a raw message string with the local and remote endpoints of its transport, as input for
 * message manipulators.
 */
using Ozeki.Network;

namespace Ozeki.VoIP
{
	public class MessageModifierInfo
	{
		public string Message { get; private set; }

		public Endpoint LocalEndpoint { get; private set; }
		public Endpoint RemoteEndpoint { get; private set; }

		public MessageModifierInfo(string content, TransportInfo transportInfo)
		{
			Message = content;

			LocalEndpoint = transportInfo.LocalToEndpoint();
			RemoteEndpoint = transportInfo.RemoteToEndpoint();
		}
	}
}
