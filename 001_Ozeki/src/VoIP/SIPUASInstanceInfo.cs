namespace Ozeki.VoIP
{
    public class SIPUASInstanceInfo : SIPUAInstanceInfo
    {
        public SIPUASInstanceInfo(SIPClientID clientID, SIPAddress contact) : base(clientID.Identity, clientID.TransportInfo)
        {
            Contact = contact;
            ClientID = clientID;
        }

        /// <summary>
        /// Builds server-side info from an incoming request.
        /// </summary>
        public static SIPUAInstanceInfo FromRequest(Request request)
        {
            var clientId = SIPClientID.FromRequestUAS(request, true);
            SIPAddress contact = null;
            Header header = request.GetHeader(HeaderType.Contact);
            // The identity is used as the contact only when the Contact header is absent or of
            // another type; a real Contact header gives its own address.
            if (!(header is Contact))
            {
                contact = clientId.Identity;
            }
            else
            {
                contact = ((Contact)header).ToSIPAddress();
            }
            return new SIPUASInstanceInfo(clientId,contact);
        }
    }
}
