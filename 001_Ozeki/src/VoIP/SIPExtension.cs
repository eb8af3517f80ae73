/*
 * Models a SIP extension on the PBX as a SIPUAS user agent identified by its instance identity and
 * an authentication name. Password checks go to an IAuthenticator, and OPTIONS keepalive responses
 * that are not alive are reported to an IRegistrar as registration timeouts. Instant messages flow
 * both ways: incoming ones are converted and passed to the PBX base, and PBX messages with a
 * recipient are sent out through InstantMessaging. ClientID is rebuilt in the constructor and on
 * every AuthName change, so it follows the transport, identity and current auth name.
 */
using Ozeki.Common;
using System;
using System.Collections.Generic;
using System.Text;

namespace Ozeki.VoIP
{
    public class SIPExtension : SIPUAS, ISIPExtension, IPBXSIPClient, IExtensionBase, IUserAgentInstance, ISIPClientCommon
    {
        public const string TypeName = "SIP";

        private string _authName;

        private IAuthenticator _authenticator;

        private IRegistrar _registrar;

        private IPBXBase _pbxBase;
        /// <summary>
        /// Adds the instance info hash to the auth name hash, which is zero when AuthName is null;
        /// this agrees with Equals, which also compares AuthName.
        /// </summary>
        public override int GetHashCode()
        {
            int authNameHash = 0;

            if (AuthName != null)
            {
                authNameHash += AuthName.GetHashCode();
            }
            return InstanceInfo.GetHashCode() + authNameHash;
        }
        /// <summary>
        /// Equal only when the base comparison holds, the other object is a SIPExtension, and the
        /// auth names match; two null auth names count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }
            if (!(obj is SIPExtension otherEx))
            {
                return false;
            }
            if (AuthName != otherEx.AuthName)
            {
                return false;
            }
            return true;
        }
        public bool KeepaliveNotRequired { get; set; }
        public SIPClientID ClientID { get; private set; }
        /// <summary>
        /// Setting the auth name also rebuilds ClientID.
        /// </summary>
        public string AuthName
        {
            get
            {
                return _authName;
            }
            set
            {
                _authName = value;
                UpdateClientID();
            }
        }
        /// <summary>
        /// Builds a SIP address for userID at the IP address of this extension's local transport
        /// endpoint.
        /// </summary>
        public SIPAddress GetDialInfoSIPAddress(string userID)
        {
            return new SIPAddress(userID, InstanceInfo.Transport.LocalEndPoint.Address.ToString());
        }

        /// <summary>
        /// With no authenticator every check fails; otherwise the authenticator's verdict is
        /// wrapped in an AuthenticationResult.
        /// </summary>
        public AuthenticationResult CheckPassword(string authName, string password, RequestAuthenticationInfo authInfo)
        {
            if (_authenticator == null)
            {
                return new AuthenticationResult(false);
            }
            if (_authenticator.CheckPassword(this, authName, password, authInfo))
            {
                return new AuthenticationResult(true);
            }
            return new AuthenticationResult(false);
        }
        /// <summary>
        /// After the base handling, a response that is not alive tells the registrar this
        /// registration timed out.
        /// </summary>
        protected override void Options_ResponseReceived(object sender, OptionsResult e)
        {
            base.Options_ResponseReceived(sender, e);
            if (!e.IsAlive)
            {
                _registrar.RegistrationTimedOut(this);
            }
        }

        /// <summary>
        /// Removes the message handler added in the constructor before the base close runs.
        /// </summary>
        public override void Close()
        {
            InstantMessaging.MessageReceived -= InstantMessaging_MessageReceived;
            base.Close();
        }
        #region Interfaces

        public string ExtensionID { get; private set; }

        public virtual string Type => TypeName;

        public Account Account { get; private set; }
		/// <summary>
		/// Sends a PBX message to this extension's client as an instant message; a message with no
		/// recipient is dropped.
		/// </summary>
		public void OnMessageReceived(Message message)
		{
			if (String.IsNullOrEmpty(message.Recipient))
			{
				return;
			}
			List<SIPMessageHeader> headers = new List<SIPMessageHeader>();
			foreach (IMessageHeader header in message.Headers)
			{
				if (header is SIPMessageHeader castedHeader)
				{
					headers.Add(castedHeader);
				}
			}

			InstantMessage instamntMessage = new InstantMessage(message.Sender, message.Recipient, message.Content, message.ContentType);
			InstantMessaging.SendMessage(instamntMessage);
		}
        public virtual void OnCalled(ISessionCall call, ISessionCall caller)
        {
        }
        #endregion

        /// <summary>
        /// Requires a dependency container. Sets the extension ID from the identity's user name and
        /// the registration expiry from expires. It then resolves the authenticator, registrar and
        /// PBX base before subscribing to incoming messages, so the handler never runs without
        /// _pbxBase.
        /// </summary>
        internal SIPExtension(SIPUAInstanceInfo instanceInfo, int expires, ISIPConfiguration config, Common.DependencyContainer dependencyContainer) : base(instanceInfo, config, dependencyContainer)
        {
            if (dependencyContainer == null)
            {
                throw new ArgumentException("Invalid dependency graph.");
            }
			ExtensionID = instanceInfo.Identity.UserName;
            ExRegistrationInfo.UpdateExpires(InstanceInfo.RegInfo, expires);
            UpdateClientID();
            _authenticator = dependencyContainer.Resolve<IAuthenticator>();
            _registrar = dependencyContainer.Resolve<IRegistrar>();
            _pbxBase = dependencyContainer.Resolve<IPBXBase>();
            InstantMessaging.MessageReceived += InstantMessaging_MessageReceived;
        }

		/// <summary>
		/// Converts an incoming instant message to a PBX Message and hands it to the PBX base.
		/// </summary>
		private void InstantMessaging_MessageReceived(object sender, InstantMessage e)
		{
			Message message = MessageEx.ToMessage(e, this);
			_pbxBase.OnMessageReceived(message);
		}

		private void UpdateClientID()
        {
			ClientID = new SIPClientID(InstanceInfo.Transport, InstanceInfo.Identity, AuthName);
		}
        /// <summary>
        /// Shows the extension ID, or the auth name if there is none; with neither, only the prefix
        /// remains.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SIP Extension ");
            if (!String.IsNullOrEmpty(ExtensionID))
            {
                sb.Append(ExtensionID);
            }
            else if (!String.IsNullOrEmpty(AuthName))
            {
                sb.Append(AuthName);
            }
            return sb.ToString();
        }
    }
}
