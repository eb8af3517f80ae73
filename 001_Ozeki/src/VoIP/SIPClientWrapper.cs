/*
 * Base class for decorators around an ISIPClientExtension, where subclasses supply ExtensionID and
 * Type. Every other member forwards to the wrapped SIPClient, so the wrapper holds no SIP state of
 * its own besides its event. Many members are explicit interface implementations, reachable only
 * through the interface. The constructor re-raises the inner client's registration events with the
 * wrapper as sender. Incoming calls reach the inner client before the protected OnCalled hook, so
 * subclasses can add behaviour without replacing the forwarding.
 */
using Ozeki.Common;
using Ozeki.Network;
using System;

namespace Ozeki.VoIP
{
    public abstract class SIPClientWrapper : ISIPClientExtension
    {
        public abstract string ExtensionID { get; }

        public abstract string Type { get; }

        public ISIPClientExtension SIPClient { get; private set; }

        protected SIPClientWrapper(ISIPClientExtension extension)
        {
            SIPClient = extension;
            // A null extension fails on this line. This subscription is the only link between the
            // two events, so handlers on the wrapper receive the inner client's registration
            // changes with the wrapper as sender.
            SIPClient.RegistrationStateChanged += (o, e) =>
            {
                var LocalHandler = RegistrationStateChanged;
                if (LocalHandler != null)
                    LocalHandler(this, e);
            };
        }

        IOptionsManager IPBXSIPClient.Options
        {
            get { return SIPClient.Options; }
        }

        SIPAddress IPBXSIPClient.GetDialInfoSIPAddress(string userID)
        {
            return SIPClient.GetDialInfoSIPAddress(userID);
        }

        void IPBXSIPClient.OnCalled(ISessionCall call, ISessionCall caller)
        {
            // The inner client gets the call first, and the virtual hook runs only after the
            // wrapped extension's OnCalled has returned.
            SIPClient.OnCalled(call, caller);
            OnCalled(call, caller);
        }

        protected virtual void OnCalled(ISessionCall call, ISessionCall caller)
        {

        }

        public virtual void OnMessageReceived(Message message)
        {
            SIPClient.OnMessageReceived(message);
        }

        public SIPUAInstanceInfo InstanceInfo
        {
            get { return SIPClient.InstanceInfo; }
        }

        ISIPConfiguration ISIPClientCommon.BaseConfig
        {
            get { return SIPClient.BaseConfig; }
        }

        OutboundCallHeaderMapper ISIPClientCommon.OutboundCallHeaderMapper
        {
            get { return SIPClient.OutboundCallHeaderMapper; }
        }

        InboundCallHeaderMapper ISIPClientCommon.InboundCallHeaderMapper
        {
            get { return SIPClient.InboundCallHeaderMapper; }
        }

        T IUserAgentInstance.GetManager<T>()
        {
            // The cast calls GetManager through the IUserAgentInstance interface of the inner
            // client.
            return ((IUserAgentInstance)SIPClient).GetManager<T>();
        }

        int IUserAgentInstance.GetNextCSeq()
        {
            return SIPClient.GetNextCSeq();
        }

        bool IUserAgentInstance.Recognize(Request req)
        {
            return SIPClient.Recognize(req);
        }


        public SIPAddress GetRequestURI(InternalDialInfo dialInfo)
        {
            return SIPClient.GetRequestURI(dialInfo);
        }

        public SIPAccount SIPAccount
        {
            get { return SIPClient.SIPAccount; }
        }

        public ISIPClientConfiguration Config
        {
            get { return SIPClient.Config; }
        }

        public RegInfo RegistrationInfo
        {
            get { return SIPClient.RegistrationInfo; }
        }

        public event EventHandler<RegistrationStateChangedArgs> RegistrationStateChanged;

        /// <summary>
        /// Close, like OnMessageReceived, is virtual, and an override that does not call the base
        /// never closes the wrapped client.
        /// </summary>
        public virtual void Close()
        {
            SIPClient.Close();
        }

        public RegState RegState
        {
            get { return SIPClient.RegState; }
        }

        public ISourceIdentifier SourceIdentifier
        {
            get
            {
                return SIPClient.SourceIdentifier;
            }
            set
            {
                SIPClient.SourceIdentifier = value;
            }
        }

        public ISIPSubscriptionManager Subscription
        {
            get { return SIPClient.Subscription; }
        }

        public PropertyCollection CustomProperties
        {
            get { return SIPClient.CustomProperties; }
        }

        IRegisterManager ICanRegister.Register
        {
            get { return SIPClient.Register; }
        }
    }
}
