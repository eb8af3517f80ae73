/*
 * Moves a set of optional SIP call headers between this object and a SIP request:
 * P-Asserted-Identity, P-Preferred-Identity, calling and called Remote-Party-ID, Replaces and
 * Referred-By. AddToSIPMessage writes each property that is set as a header on an outgoing
 * request. FromSIPMessage does the reverse and fills a new instance from the headers of a received
 * request. Identity and Referred-By values go through a name address whose display name is
 * escaped. Remote-Party-ID and Replaces values convert themselves to and from their header types.
 */
namespace Ozeki.VoIP
{
    /// <summary>
    /// Represents optional SIP headers for calls.
    /// </summary>
    public class CallExtensionHeaders
    {
        /// <summary>
        /// Gets/Sets P-Asserted-Identity header.
        /// </summary>
        public SIPAddress PAssertedIdentity { get; set; }

        /// <summary>
        /// Gets/Sets P-Preferred-Identity header.
        /// </summary>
        public SIPAddress PPreferredIdentity { get; set; }

        /// <summary>
        /// Gets/Sets Remote-Party-ID header.
        /// </summary>
        public RemotePartyIDInfo CallingRemotePartyID { get; set; }

        /// <summary>
        /// Gets/Sets Remote-Party-ID header.
        /// </summary>
        public RemotePartyIDInfo CalledRemotePartyID { get; set; }

        /// <summary>
        /// Gets/Sets Replaces header.
        /// </summary>
        public ReplacesInfo Replaces { get; set; }

        /// <summary>
        /// Gets/Sets referred by header.
        /// </summary>
        public SIPAddress ReferredBy { get; set; }

        /// <summary>
        /// Adds the extended headers to the given <paramref name="req"/> INVITE message.
        /// </summary>
        /// <param name="req">Request where the headers are added.</param>
        internal void AddToSIPMessage(Request req)
        {
            // Each header is added only when its property is non-null, so an instance with every
            // property null leaves the request unchanged.
            if (PAssertedIdentity != null)
            {
                var nameAddr = PAssertedIdentity.ToNameAddress();
                // The display name is escaped on the converted name address before it goes into
                // the header; P-Preferred-Identity and Referred-By repeat this step.
                nameAddr.EscapeDisplayName();
                var pheader = new PIdentityHeader(PIdentityType.PAssertedIdentity, nameAddr);
                req.AddHeader(pheader);
            }

            if (PPreferredIdentity != null)
            {
                var nameAddr = PPreferredIdentity.ToNameAddress();
                nameAddr.EscapeDisplayName();
                var pheader = new PIdentityHeader(PIdentityType.PPreferredIdentity, nameAddr);
                req.AddHeader(pheader);
            }

            // Calling and called Remote-Party-ID each add a separate header, so one request can
            // carry both.
            if (CallingRemotePartyID != null)
            {
                var header = CallingRemotePartyID.ToSIPHeader();
                req.AddHeader(header);
            }

            if (CalledRemotePartyID != null)
            {
                var header = CalledRemotePartyID.ToSIPHeader();
                req.AddHeader(header);
            }

            if (ReferredBy != null)
            {
                var nameAddr = ReferredBy.ToNameAddress();
                nameAddr.EscapeDisplayName();
                req.AddHeader(new ReferredByHeader(nameAddr));
            }

            // Replaces is the last header added, after Referred-By.
            if (Replaces != null)
            {
                var header = Replaces.ToSIPHeader();
                req.AddHeader(header);
            }
        }


        /// <summary>
        /// Builds an instance from a received request; each property is read independently of the
        /// others.
        /// </summary>
        internal static CallExtensionHeaders FromSIPMessage(Request req)
        {

            var cinfo = new CallExtensionHeaders();

            cinfo.PAssertedIdentity = PIdentityHeader.GetFromSIPMessage(req, PIdentityType.PAssertedIdentity);
            cinfo.PPreferredIdentity = PIdentityHeader.GetFromSIPMessage(req, PIdentityType.PPreferredIdentity);
            // The boolean selects the calling (true) or called (false) Remote-Party-ID, and a null
            // lookup leaves the property unset instead of being converted.
            var callingRemoteParty = RemotePartyIDHeader.GetFromSIPMessage(req, true);
            if (callingRemoteParty != null)
            {
                cinfo.CallingRemotePartyID = RemotePartyIDInfo.FromSIPHeader(callingRemoteParty);
            }

            var calledRemoteParty = RemotePartyIDHeader.GetFromSIPMessage(req, false);
            if (calledRemoteParty != null)
            {
                cinfo.CalledRemotePartyID = RemotePartyIDInfo.FromSIPHeader(calledRemoteParty);
            }


            // Replaces and Referred-By are assigned straight from their header lookups, with no
            // null check or conversion step here.
            cinfo.Replaces = ReplacesHeader.GetFromSIPMessage(req);
            cinfo.ReferredBy = ReferredByHeader.GetFromSIPMessage(req);

            return cinfo;
        }

    }
}
