/*
 * Extension methods that read common headers out of a parsed SIP message and turn them into plain
 * strings, addresses or API header objects. Each lookup goes through the message's header getters,
 * and where GetHeader is used only the first matching header counts. Absent headers yield null or
 * an empty list rather than an exception.
 */
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;
using Ozeki.Media;
using Ozeki.Network;
using Ozeki.VoIP;

namespace Ozeki.VoIP
{
    public static class SIPMessageEx
    {
        /// <summary>
        /// Requests carry User-Agent and responses carry Server. User-Agent wins when both are
        /// present, and null comes back when neither is.
        /// </summary>
        public static string GetUserAgent(this Ozeki.VoIP.SIPMessage msg)
        {
            UserAgentHeader uaHeader = msg.GetHeader(HeaderType.UserAgent) as UserAgentHeader;
            if (uaHeader != null)
                return uaHeader.Value;

            ServerHeader sHeader = msg.GetHeader(HeaderType.Server) as ServerHeader;
            if (sHeader != null)
                return sHeader.Value;
            
            return null;
        }

        public static Ozeki.Common.OzTuple<string, string> GetUserAgentNameVersion(this Ozeki.VoIP.SIPMessage msg)
        {
            string name = null;
            string version = null; 

            string msgUserAgent = GetUserAgent(msg);
            // Name is the whole header value and version is its first dotted number. For example,
            // "Phone/4.2.1 (x)" gives "4.2.1", and a value without one gives an empty string.
            if (!string.IsNullOrEmpty(msgUserAgent))
            {
                name = msgUserAgent;
                version = GetVersion(msgUserAgent);
            }

            return new OzTuple<string, string>(name, version);
        }
        
        private static string GetVersion(string server)
        {
            // matches a dotted version number such as 1.2 or 1.2.3
            const string versionPattern = @"\d+(?:\.\d+)+";

            return System.Text.RegularExpressions.Regex.Match(server, versionPattern).Value;
        }

        public static IEnumerable<SIPAddress> GetContacts(this Ozeki.VoIP.SIPMessage msg)
        {
            var contactAddresses = new List<SIPAddress>();
            var contactHeaders = msg.GetHeaders<Contact>();
            if (contactHeaders == null) return contactAddresses;
            foreach (var contactHeader in contactHeaders)
            {
                // A star Contact carries no addresses, so it is skipped, as are headers without
                // parameters. Each parameter of the remaining headers contributes one address, in
                // header order.
                if (contactHeader.IsStar || contactHeader.ContactParam==null) continue;
                foreach (var contactParam in contactHeader.ContactParam)
                {
                    var contactAddress = contactParam.ToSIPAddress();
                    contactAddresses.Add(contactAddress);
                }
            }
            return contactAddresses;
        }

        /// <summary>
        /// Returns the SIPAddress of the contact for the given SIPMessage.
        /// </summary>
        /// <param name="msg">The SIP message.</param>
        /// <returns>The first contact address, or null if there is none.</returns>
        public static SIPAddress GetContact(this Ozeki.VoIP.SIPMessage msg)
        {
            return GetContacts(msg).FirstOrDefault();
        }

        public static List<string> GetAllowedMethods(this Ozeki.VoIP.SIPMessage msg)
        {
            var allowMethods = new List<string>();
            // Only the first Allow header is read; methods listed in any later Allow header are
            // ignored.
            Allow allow = msg.GetHeader(HeaderType.Allow) as Allow;
            if (allow != null)
            {
                foreach (var method in allow.Method)
                {
                    allowMethods.Add(method.Token);
                }
            }
            return allowMethods;
        }

        public static List<string> GetAcceptContentTypes(this Ozeki.VoIP.SIPMessage msg)
        {
            var acceptContentTypes = new List<string>();
            // As with Allow, only the first Accept header is used, and each range is rendered in
            // its SIP text form.
            Accept accept = msg.GetHeader(HeaderType.Accept) as Accept;

            if (accept != null)
            {
                foreach(var acceptRange in accept.AcceptRange)
                {
                    acceptContentTypes.Add(acceptRange.SIPStringPart());
                }
            }
            return acceptContentTypes;
        }


        public static List<SIPHeader> GetAPIHeaders(this Ozeki.VoIP.SIPMessage msg)
        {
            var apiHeaders = new List<SIPHeader>();

            // Produces one API header per parsed header, keeping the message's order.
            foreach (var header in msg.Headers)
            {
                apiHeaders.Add(header.ToSIPHeader());
            }

            return apiHeaders;
        }
    }
}
