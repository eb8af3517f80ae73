using System.Linq;
using System.Net;

namespace Ozeki.Network
{
    /// <summary>
    /// Factory of NAT discovery
    /// </summary>
    public interface INatTransportFactory
    {
		/// <summary>
		/// Create a NAT Transport which is used to query public addresses from STUN servers
		/// </summary>
		/// <param name="localEndPoint">Local endpoint to send STUN requests from</param>
		/// <param name="remoteEndPoint">Remote endpoint to send STUN request to</param>
		/// <returns>Ready to use discovery</returns>
		INatTransport CreateNatTransport(
			IPEndPoint localEndPoint, 
			IPEndPoint remoteEndPoint);
    }
}
