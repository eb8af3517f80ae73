using System.Linq;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Default implementation of <see cref="ISourceIdentifier"/>.
    /// </summary>
    public class DefaultSourceIdentifier : ISourceIdentifier
	{
		/// <summary>
        /// Determines if the Request is from the specified SIP endpoint.
        /// </summary>
        /// <param name="instanceInfo"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public bool Identify(SIPUAInstanceInfo instanceInfo, SIPRequestInfo info)
		{
			// The source transport must match first; a request from any other remote endpoint is
			// rejected whatever its URI says.
			if (!instanceInfo.Transport.RemoteEndPoint.Equals(info.TransportInfo.RemoteEndPoint))
				return false;

			// A full contact match accepts at once, before the looser user and host checks below.
			if (InternalSIPAddressEx.ContactCompare(instanceInfo.Contact, info.RequestURI))
				return true;

            // A request URI with an rinstance parameter that failed the exact contact match is
            // rejected rather than matched by user and host alone.
            if (info.RequestURI.GetParam("rinstance") != null)
                return false;

			// Without rinstance, user name and host must both equal the contact's; the port is not
			// compared here.
			if (instanceInfo.Contact.UserName != info.RequestURI.UserName)
				return false;

			if (instanceInfo.Contact.Host != info.RequestURI.Host)
				return false;

			return true;
		}
	}
}
