using Ozeki.Network;
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Base for custom extensions: members forward to the wrapped extension, and subclasses supply
    /// only ExtensionID and Type.
    /// </summary>
    public abstract class SIPExtensionWrapper : ISIPExtension
    {
        private ISIPExtension _sipExtension;

        public abstract string ExtensionID { get; }

        public abstract string Type { get; }

        /// <summary>
        /// The wrapped extension is used by every forwarding member, so it must not be null.
        /// </summary>
        protected SIPExtensionWrapper(ISIPExtension sipExtension)
        {
            _sipExtension = sipExtension;
        }

        /// <summary>
        /// Set this property true to ignore Registration timeout and the registration will
        /// remain active until the SIP PBX shuts down.
        /// </summary>
        public bool KeepaliveNotRequired { get; set; }

        /// <summary>
        /// Sets the SIP authentication authName.
        /// </summary>
        public string AuthName
        {
            get
            {
                return _sipExtension.AuthName;
            }
            set
            {
                _sipExtension.AuthName = value;
            }
        }

        /// <summary>
        /// Gets the SIPClientID which is attached to the SIPExtension2 instance.
        /// </summary>
        public SIPClientID ClientID
        {
            get { return _sipExtension.ClientID; }
        }
        
        /// <summary>
        /// Applies Request Authentication methods.
        /// If the authentication fails the SIP server can notify the client that client should ask the
        /// authentication credentials, to gain access to the network.
        /// </summary>
        /// <param name="authName">Authnetication authName</param>
        /// <param name="password">Authentication password</param>
        /// <param name="authInfo">Information that client sends to the server</param>
        public virtual AuthenticationResult CheckPassword(string authName, string password, RequestAuthenticationInfo authInfo)
        {
            return _sipExtension.CheckPassword(authName, password, authInfo);
        }

        IOptionsManager IPBXSIPClient.Options
        {
            get { return _sipExtension.Options; }
        }

        SIPAddress IPBXSIPClient.GetDialInfoSIPAddress(string userID)
        {
            return _sipExtension.GetDialInfoSIPAddress(userID);
        }

        /// <summary>
        /// Overrides should call the base method to keep the wrapped extension's call handling.
        /// </summary>
        public virtual void OnCalled(ISessionCall call, ISessionCall caller)
        {
            _sipExtension.OnCalled(call, caller);
        }

        /// <summary>
        /// Overrides that skip the base method stop the message from reaching the wrapped
        /// extension.
        /// </summary>
        public virtual void OnMessageReceived(Message message)
        {
            _sipExtension.OnMessageReceived(message);
        }

        public SIPUAInstanceInfo InstanceInfo
        {
            get { return _sipExtension.InstanceInfo; }
        }

        ISIPConfiguration ISIPClientCommon.BaseConfig
        {
            get { return _sipExtension.BaseConfig; }
        }

        OutboundCallHeaderMapper ISIPClientCommon.OutboundCallHeaderMapper
        {
            get { return _sipExtension.OutboundCallHeaderMapper; }
        }

        InboundCallHeaderMapper ISIPClientCommon.InboundCallHeaderMapper
        {
            get { return _sipExtension.InboundCallHeaderMapper; }
        }

        T IUserAgentInstance.GetManager<T>()
        {
            return ((IUserAgentInstance)_sipExtension).GetManager<T>();
        }

        int IUserAgentInstance.GetNextCSeq()
        {
            return _sipExtension.GetNextCSeq();
        }

        bool IUserAgentInstance.Recognize(Request req)
        {
            return _sipExtension.Recognize(req);
        }

        SIPAddress IUserAgentInstance.GetRequestURI(InternalDialInfo dialInfo)
        {
            return _sipExtension.GetRequestURI(dialInfo);
        }
    }
}
