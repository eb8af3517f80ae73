/*
 * Delegating ISIPUAC implementation: each member reads, writes or calls the same member on the
 * client given to the constructor, and the wrapper holds no state of its own. None of the members
 * is virtual, so a subclass adds behaviour through its own members and reaches the wrapped
 * instance through the protected Client property.
 */
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class SIPUACWrapper : ISIPUAC
    {
        protected ISIPUAC Client { get; private set; }

        public SIPUACWrapper(ISIPUAC client)
        {
            // The client is not null-checked; a null here only fails on the first member access.
            Client = client;
        }

        public ITransportManager Transport
        {
            get { return Client.Transport; }
        }

        public IRegisterManager Register
        {
            get { return Client.Register; }
        }

        public IOptionsManager Options
        {
            get { return Client.Options; }
        }

        public IInstantMessageManager InstantMessaging
        {
            get { return Client.InstantMessaging; }
        }

        public IKeepAliveManager KeepAliveManager
        {
            get { return Client.KeepAliveManager; }
        }

        public ISIPClientConfiguration Config
        {
            get { return Client.Config; }
        }

        public SIPUAInstanceInfo InstanceInfo
        {
            get
            {
                return Client.InstanceInfo;
            }
        }

        public ISubscribeManager Subscribe
        {
            get {  return Client.Subscribe; }
        }

        public T GetManager<T>() where T : class
        {
            // The manager lookup is answered entirely by the wrapped client, so the wrapper and
            // the client resolve the same managers.
            return Client.GetManager<T>();
        }
        
        public int GetNextCSeq()
        {
            // CSeq numbers come from the wrapped client, so calls through the wrapper and calls
            // made directly on the client draw from one sequence.
            return Client.GetNextCSeq();
        }
        
        public bool Recognize(Request req)
        {
            return Client.Recognize(req);
        }

        public SIPAddress GetRequestURI(InternalDialInfo dialInfo)
        {
            return Client.GetRequestURI(dialInfo);
        }

        public ISIPConfiguration BaseConfig
        {
            get { return Client.BaseConfig; }
        }

        public OutboundCallHeaderMapper OutboundCallHeaderMapper
        {
            get { return Client.OutboundCallHeaderMapper; }
        }

        public InboundCallHeaderMapper InboundCallHeaderMapper
        {
            get { return Client.InboundCallHeaderMapper; }
        }

        public ISourceIdentifier SourceIdentifier
        {
            get { return Client.SourceIdentifier; }
            // The setter writes through, so setting SourceIdentifier on the wrapper changes it on
            // the wrapped client.
            set { Client.SourceIdentifier = value; }
        }

        public void Close()
        {
            // Close is passed on, so closing the wrapper closes the wrapped client as well.
            Client.Close();
        }
    }
}
