/*
 * Adapts a SIP user agent client into a PBX extension. The constructor takes the PBX base from the
 * dependency container and re-raises the client's registration state changes with the extension as
 * sender. It also passes every received instant message to the PBX. In the other direction,
 * OnMessageReceived turns a message from the PBX into an InstantMessage and sends it out through
 * this client. Account, registration info and state come straight from the wrapped client's
 * configuration and instance info.
 */
using System;
using Ozeki.Network;
using Ozeki.Media;
using Net = Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public class SIPClientExtension : SIPUACWrapper, ISIPClientExtension
    {
        UAInstanceContainer _uaContainer;

        IPBXBase _pbxBase;

        public SIPClientExtension(string extensionID, ISIPUAC client, DependencyContainer container)
            :base(client)
        {
            _uaContainer = container.Resolve<UAInstanceContainer>();
            _pbxBase = container.Resolve<IPBXBase>();

            ExtensionID = extensionID;
            CustomProperties = new PropertyCollection();

            Subscription = new SIPSubscriptionManager(Subscribe, this);

            client.Register.RegStateChanged += (o, e) =>
                {
                 // Copying the handler to a local first means a subscriber leaving between the
                 // null check and the call cannot cause a NullReferenceException.
                 var LocalHandler = RegistrationStateChanged;
                   if (LocalHandler != null)
                       LocalHandler(this, e);
            };

            client.InstantMessaging.MessageReceived += (o, e) =>
            {
                _pbxBase.OnMessageReceived(MessageEx.ToMessage(e, this));
            };
        }

        public string ExtensionID { get; private set; }
        public string Type { get { return "SIP"; } } 

        public void OnMessageReceived(Message message)
        {
            InstantMessage im = new InstantMessage(message.ID, message.Sender, message.Recipient, message.Content, message.ContentType);
            this.InstantMessaging.SendMessage(im);
        }


        public void OnCalled(ISessionCall call, ISessionCall caller)
        {
            
        }

        public SIPAddress GetDialInfoSIPAddress(string userID)
        {
            // The host part is the IP address of the local transport endpoint, not a configured
            // domain.
            return new SIPAddress(userID, InstanceInfo.Transport.LocalEndPoint.Address.ToString());
        }

        public SIPAccount SIPAccount
        {
            get { return Client.Config.SIPAccount; }
        }

        public RegInfo RegistrationInfo
        {
            get { return Client.InstanceInfo.RegInfo; }
        }

        public event EventHandler<RegistrationStateChangedArgs> RegistrationStateChanged;

        public RegState RegState
        {
            get { return Client.InstanceInfo.RegInfo.State; }
        }

        public ISIPSubscriptionManager Subscription { get; private set; }

        public PropertyCollection CustomProperties { get; private set; }
    }
}
