/*
 * Client-side instance info whose ClientID is rebuilt from Transport and Contact whenever either
 * one is set, so the id always matches the latest pair.
 */
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class SIPUACInstanceInfo : SIPUAInstanceInfo
    {
        public SIPUACInstanceInfo(SIPAddress identity) : base(identity, null)
        {}

        public void SetTransport(TransportInfo transportInfo)
        {
            Transport = transportInfo;
            UpdateClientID();
        }

        public void SetContact(SIPAddress contact)
        {
            Contact = contact;
            UpdateClientID();
        }

        private void UpdateClientID()
        {
            ClientID = new SIPClientID(Transport, Contact, null);
        }
    }
}
