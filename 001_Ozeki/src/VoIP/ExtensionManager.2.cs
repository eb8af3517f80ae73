/*
 * Creates and registers two kinds of extensions: client extensions that register outward through a
 * SIP user agent client, and SIP trunks bound to a fixed remote address and port. Both creation
 * paths build an outbound call header mapping, so calls placed through the extension carry the
 * configured hosts and users in their SIP headers. Creation and registration are separate steps: a
 * created extension is stored nowhere until the matching Register method adds it to the UA
 * instance container or the SIP trunk container. Collaborators are resolved from the dependency
 * container in the constructor.
 */
using System.Collections.Generic;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
    public class ExtensionManager : IExtensionFactory
    {
        private DependencyContainer _dependencyContainer;
        private ISIPClientFactory _sipClientFactory;
        private ISIPTransportLayer _sipTransportLayer;
        private IRegistrar _registrar;
        private IBindingsContainer _bindingsContainer;
        private UAInstanceContainer _uaContainer;
        private IConfigurator _configurator;
        private SIPTrunkContainer _sipTrunkContainer;

        /// <summary>
        /// Builds the UAC from the phone line configuration and wraps it in a client extension.
        /// Outgoing calls get their Request-URI, From and To hosts set to the account's host and
        /// port, formatted for the chosen transport type. The extension is added to the UA instance
        /// container only by RegisterSIPClientExtension.
        /// </summary>
        public ISIPClientExtension CreateSIPClientExtension(string extensionID, PhoneLineConfiguration config)
        {
            SIPUAC uac = _sipClientFactory.Create(config);
            SIPClientExtension extension = new SIPClientExtension(extensionID, uac, _dependencyContainer);

            string sipHost = SIPAccountRequestLineEx.GetSIPHostPort(config.SIPAccount, config.TransportType);

            OutboundCallHeaderMapping mapping = new OutboundCallHeaderMapping();
            SIPHeaderMapping inviteRequestMapping = new SIPHeaderMapping(SIPMappingField.RequestUri_Host, CallProperty.CustomValue, sipHost);
            SIPHeaderMapping fromMapping = new SIPHeaderMapping(SIPMappingField.From_Host, CallProperty.CustomValue, sipHost);
            SIPHeaderMapping toMapping = new SIPHeaderMapping(SIPMappingField.To_Host, CallProperty.CustomValue, sipHost);

            mapping.AddMapping(inviteRequestMapping);
            mapping.AddMapping(fromMapping);
            mapping.AddMapping(toMapping);

            extension.Config.OutboundCallMapping = mapping;

            // The handler stays attached for the extension's lifetime. Error and Ended both remove
            // the extension from the UA instance container, while other states leave it there.
            extension.Register.RegStateChanged += (sender, e) =>
            {
                if (e.State == RegState.Error || e.State == RegState.Ended)
                {
                    this._uaContainer.RemoveClient(extension);
                }
            };

            return extension;
        }

        /// <summary>
        /// Adds the client to the UA instance container before sending REGISTER. The return value
        /// is whatever SendRegisterRequest reports.
        /// </summary>
        public bool RegisterSIPClientExtension(ISIPClientExtension client)
        {
            _uaContainer.AddClient(client);
            ICanRegister registrable = client;
            // registrable is null only when client itself is null, since the assignment is a plain
            // interface conversion.
            if (registrable == null)
                return false;
            return registrable.Register.SendRegisterRequest();
        }

        /// <summary>
        /// Sends the unregister request only. Removal from the UA instance container happens
        /// through the RegStateChanged handler once the state reaches Ended or Error.
        /// </summary>
        public bool UnregisterSIPClientExtension(ISIPClientExtension client)
        {
            ICanRegister registrable = client;
            if (registrable == null)
                return false;
            return registrable.Register.SendUnregisterRequest();
        }

        /// <summary>
        /// Both query methods read the bindings container resolved in the constructor, keyed by the
        /// identity address.
        /// </summary>
        public int GetRegistrationCount(SIPAddress identity)
        {
            return _bindingsContainer.GetBindingsCount(identity);
        }

        public IEnumerable<ISIPExtension> GetRegistrations(SIPAddress identity)
        {
            return _bindingsContainer.GetBindings(identity);
        }

        /// <summary>
        /// Returns null for a missing configuration or extension ID, but throws VoIPException 10024
        /// when the configuration yields no transport info. A missing identity defaults to one
        /// built from the local endpoint text. The trunk's contact is the identity user name at
        /// RemoteAddress:RemotePort, registration is not required, and -1 is passed as the expiry.
        /// </summary>
        public ISIPExtension CreateSIPTrunk(SIPExtensionConfiguration config)
        {
            if (config == null)
                return null;

            if (config.ExtensionID == null)
                return null;

            TransportInfo transportInfo = config.GetTransportInfo();
            if (transportInfo == null)
                throw new VoIPException(10024, "Invalid address or port given in SIP extension configuration.");

            if (config.Identity == null)
                config.SetDefaultIdentity(transportInfo.LocalEndPoint.ToString());

            config.Configurator = _configurator;

            SIPClientID clientInfo = new SIPClientID(transportInfo, config.Identity);
            SIPAddress sipContact = new SIPAddress(config.Identity.UserName, string.Format("{0}:{1}", config.RemoteAddress, config.RemotePort));
            SIPUASInstanceInfo uasInfo = new SIPUASInstanceInfo(clientInfo, sipContact)
            {
                RegInfo = { RegistrationRequired = false }
            };

            SIPExtension extension = new SIPExtension(
                uasInfo,
                -1,
                config,
                _dependencyContainer
                );

            // For example, RemoteAddress A and RemotePort 5060 give "A:5060", which is used for
            // both the Request-URI host and the To host.
            string host = string.Format("{0}:{1}", config.RemoteAddress, config.RemotePort);

            OutboundCallHeaderMapping mapping = new OutboundCallHeaderMapping();
            // A mapping already present in the configuration is reused rather than replaced. The
            // four entries below are appended to that same object, next to its existing entries.
            if (config.OutboundCallMapping != null && config.OutboundCallMapping is OutboundCallHeaderMapping)
                mapping = config.OutboundCallMapping as OutboundCallHeaderMapping;

            // The called number becomes the Request-URI user and the extension ID the From user.
            SIPHeaderMapping user = new SIPHeaderMapping(SIPMappingField.RequestUri_User, CallProperty.CalledNumber);
            SIPHeaderMapping inviteRequestMapping = new SIPHeaderMapping(SIPMappingField.RequestUri_Host, CallProperty.CustomValue, host);
            SIPHeaderMapping fromMapping = new SIPHeaderMapping(SIPMappingField.From_User, CallProperty.CustomValue, config.ExtensionID);
            SIPHeaderMapping toMapping = new SIPHeaderMapping(SIPMappingField.To_Host, CallProperty.CustomValue, host);

            mapping.AddMapping(user);
            mapping.AddMapping(inviteRequestMapping);
            mapping.AddMapping(fromMapping);
            mapping.AddMapping(toMapping);

            extension.Config.OutboundCallMapping = mapping;

            return extension;
        }

        /// <summary>
        /// The server transport must be created before the registrar is asked, and failure throws
        /// VoIPException 10011. Only a successful registration marks the instance active and adds
        /// it to the trunk container, where incoming requests are matched against trunks.
        /// </summary>
        public bool RegisterSIPTrunk(ISIPExtension extension)
        {
            if(!_sipTransportLayer.CreateServerTransport(extension.InstanceInfo.Transport))
                throw new VoIPException(10011, "Cannot create SIP transport: Invalid local address or port.");
            
            bool registrationSuccess = _registrar.RegisterExtension(extension, false);

            if (registrationSuccess)
            {
                extension.InstanceInfo.UpdateActiveState(true);
                _sipTrunkContainer.Add(extension);
            }

            return registrationSuccess;
        }

        public bool UnregisterSIPTrunk(ISIPExtension extension)
        {
            // The trunk leaves the trunk container only if the registrar reports success.
            // Otherwise it stays there and can still match incoming requests.
            bool success = _registrar.UnregisterExtension(extension, false);
            if (success)
            {
                _sipTrunkContainer.Remove(extension);
            }
            return success;
        }

        /// <summary>
        /// Every collaborator must already be registered in the container, since each is resolved
        /// once here and used by the methods above.
        /// </summary>
        public ExtensionManager(DependencyContainer container)
        {
            _dependencyContainer = container;
            _sipClientFactory = container.Resolve<ISIPClientFactory>();
            _sipTransportLayer = container.Resolve<ISIPTransportLayer>();
            _registrar = container.Resolve<IRegistrar>();
            _bindingsContainer = container.Resolve<IBindingsContainer>();
            _uaContainer = container.Resolve<UAInstanceContainer>();
            _configurator = container.Resolve<IConfigurator>();
            _sipTrunkContainer = container.Resolve<SIPTrunkContainer>();
        }        
    }
}
