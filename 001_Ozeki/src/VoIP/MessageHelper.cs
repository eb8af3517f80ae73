/*
 * Converts between SIP URI strings, SIPAddress objects and user IDs for messaging. Missing parts
 * are filled in from the local SIP instance, and the host part is kept or dropped depending on
 * whether it matches a given host.
 */
using System;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    class MessageHelper
    {
        public static string GetUserID(string uri)
        {
            SIPAddress sipAddress = SIPAddress.Create(uri);
            if (sipAddress.UserName != null)
                return sipAddress.UserName;
            return sipAddress.Address;
        }

        internal static string ToRecipient(string userName, string hostname)
        {
            return string.Format("sip:{0}@{1}", userName, hostname);
        }

        internal static SIPAddress ToSIPAddress(string uri, SIPUAInstanceInfo instanceInfo)
        {
            if (uri == null)
            {
                return new SIPAddress(instanceInfo.Identity.DisplayName, instanceInfo.Identity.UserName,
                                      instanceInfo.Transport.LocalEndPoint.Address.ToString());
            }

            if (uri.Split(new char[] { '@' }).Length < 2)
            {
                uri = string.Format("{0}@{1}", uri, instanceInfo.Transport.LocalEndPoint.Address);
            }

            SIPAddress sipAddress = SIPAddress.Create(uri);
            // An address parsed as an absolute URI is switched to the SIP addr-spec type before it
            // is returned.
            if (sipAddress.AddrSpecType == AddrSpecType.AbsoluteUri)
                sipAddress.AddrSpecType = AddrSpecType.Sip;
            return sipAddress;
        }

        internal static string GetUserID(string sipUri, string host)
        {
            SIPAddress sipAddress = SIPAddress.Create(sipUri);

            if (sipAddress == null)
            {
                return string.Empty;
            }

            if (sipAddress.Address == null)
            {
                return string.Empty;
            }

            if (sipAddress.UserName == null)
            {
                return sipAddress.Address;
            }

            var ipEndPoint = IPEndPointResolver.CreateIPEndPoint(sipAddress.Address, false);
            if (ipEndPoint != null && ipEndPoint.Address.ToString() == host)
            {
                return sipAddress.UserName;
            }

            return string.Format("{0}@{1}", sipAddress.UserName, sipAddress.Address);
        }
    }
}
