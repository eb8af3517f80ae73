/*
 * Static helpers that turn SIP URI strings into user IDs, recipient URIs and SIPAddress objects,
 * with SIPAddress.Create doing the parsing.
 */
using System;


namespace Ozeki.VoIP
{
    class MessageHelper
    {
        /// <summary>
        /// Returns the URI's user part, or its Address when the URI has no user part.
        /// </summary>
        public static string GetUserID(string uri)
        {
            SIPAddress resultAddress = SIPAddress.Create(uri);
            if (resultAddress.UserName != null) return resultAddress.UserName; else return resultAddress.Address;
        }

        internal static string ToRecipient(string userName, string hostname)
        {
            // For example, user name 100 and host name pbx give "sip:100@pbx".
            return string.Format("sip:{0}@{1}", userName, hostname);
        }

        internal static SIPAddress ToSIPAddress(string uri, SIPUAInstanceInfo instanceInfo)
        {
            // With no URI, the local identity's names and the transport's local IP address form
            // the address.
            if (uri == null) return new SIPAddress(instanceInfo.Identity.DisplayName, instanceInfo.Identity.UserName, instanceInfo.Transport.LocalEndPoint.Address.ToString());
            // A URI without '@' is taken as a bare user name and bound to the local IP, so "100"
            // becomes "100@" followed by that address.
            if (uri.Split('@').Length<2) {
                uri = string.Format("{0}@{1}", uri, instanceInfo.Transport.LocalEndPoint.Address);
            }
            var sipAddress = SIPAddress.Create(uri);
            // A URI parsed as absolute is recast as a sip URI.
            if (sipAddress.AddrSpecType == AddrSpecType.AbsoluteUri)
            {
                sipAddress.AddrSpecType = AddrSpecType.Sip;
            }
            return sipAddress;
        }

        internal static string GetUserID (string sipUri, string host)
        {
            // Unparsable or address-less input gives an empty string, and input with no user part
            // gives the bare address.
            SIPAddress request = SIPAddress.Create(sipUri);
            if (request == null) return string.Empty;
            if (request.Address == null) return string.Empty;
            if (request.UserName == null) return request.Address;

            // The bare user name is returned only when the address resolves to an IP endpoint
            // whose IP text equals host. Otherwise user@address is returned, so users on other
            // hosts stay qualified.
            System.Net.IPEndPoint ipEndPoint = Ozeki.Network.IPEndPointResolver.CreateIPEndPoint(request.Address);

            if (ipEndPoint != null && ipEndPoint.Address.ToString() == host)
            {
                return request.UserName;
            }
            else
            {
                return String.Format("{0}@{1}", request.UserName, request.Address);
            }
        }
    }
}
