/*
 * Creates and registers two kinds of extension: SIP clients, which register with a remote server,
 * and SIP trunks, which are served on a local transport. It resolves all its collaborators from
 * the dependency container once, in the constructor. Both creation paths build an
 * OutboundCallHeaderMapping and add fixed header mappings to it, so outgoing calls carry the right
 * host and user parts. Registration then goes through the UA container or the registrar, and
 * trunks are also tracked in the trunk container.
 */
using System.Collections.Generic;
using Ozeki.Network;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public class ExtensionManager : IExtensionFactory
    {
        DependencyContainer _dependencyContainer;
        ISIPClientFactory _sipClientFactory;
        ISIPTransportLayer _sipTransportLayer;
        IRegistrar _registrar;
        IBindingsContainer _bindingsContainer;
        UAInstanceContainer _uaContainer;
        IConfigurator _configurator;
        SIPTrunkContainer _sipTrunkContainer;


        #region Constructor

        public ExtensionManager(DependencyContainer container)
        {
            _dependencyContainer = container;
            _sipClientFactory = container.Resolve<ISIPClientFactory>();
            _sipTransportLayer = container.Resolve<ISIPTransportLayer>();
            _registrar = container.Resolve<IRegistrar>();
            _bindingsContainer = container.Resolve<IBindingsContainer>();
            _uaContainer = container.Resolve<UAInstanceContainer>(); ;
            _configurator = container.Resolve<IConfigurator>();
            _sipTrunkContainer = container.Resolve<SIPTrunkContainer>();
        }

        #endregion


        #region Public SIP Client methods

        /// <summary>
        /// The UAC comes from the client factory, and the host is taken from the SIP account for
        /// the configured transport type. The host is written into the Request-URI, From and To
        /// host fields of every outbound call.
        /// </summary>
        public ISIPClientExtension CreateSIPClientExtension(string extensionID, PhoneLineConfiguration config)
        {
            var newUAC = _sipClientFactory.Create(config);
            var sipExt = new SIPClientExtension(extensionID, newUAC, _dependencyContainer);

            var host = config.SIPAccount.GetSIPHostPort(config.TransportType);
            OutboundCallHeaderMapping v = new OutboundCallHeaderMapping();
            // Reuses the configuration's mapping when it is an OutboundCallHeaderMapping, so
            // mappings the caller set stay in effect; any other type or null starts from an empty
            // one.
            if ((config.OutboundCallMapping as OutboundCallHeaderMapping) != null)
                v = (OutboundCallHeaderMapping)config.OutboundCallMapping;

            SIPHeaderMapping m1 = new SIPHeaderMapping(SIPMappingField.RequestUri_Host, CallProperty.CustomValue, host);
            SIPHeaderMapping m2 = new SIPHeaderMapping(SIPMappingField.From_Host, CallProperty.CustomValue, host);
            SIPHeaderMapping m3 = new SIPHeaderMapping(SIPMappingField.To_Host, CallProperty.CustomValue, host);

            v.AddMapping(m1);
            v.AddMapping(m2);
            v.AddMapping(m3);

            sipExt.Config.OutboundCallMapping = v;

            //Handling registration failure
            sipExt.Register.RegStateChanged += (sender, e) =>
            {
                // Both failure and a completed unregistration drop the client from the UA
                // container, so unregistering also removes it, and RegisterSIPClientExtension adds
                // it back.
                if (e.State == RegState.Error ||
                    e.State == RegState.NotRegistered)
                    _uaContainer.RemoveClient(sipExt);
            };
            return sipExt;
        }

        /// <summary>
        /// Registers SIP client extension
        /// </summary>
        /// <param name="client">SIP client to register</param>
        /// <returns>Returns true on success</returns>
        /// <remarks>
        /// Only registers extension encapsulated in the <see cref="ISIPClientExtension"/> objects
        /// </remarks>
        public bool RegisterSIPClientExtension(ISIPClientExtension client)
        {
            // The client is added before the ICanRegister check, so it stays in the UA container
            // even when false is returned.
            _uaContainer.AddClient(client);
            var client_reg = client as ICanRegister;
            if (client_reg == null)
                return false;
            return client_reg.Register.SendRegisterRequest();
        }

        /// <summary>
        /// Unregisters SIP client extension
        /// </summary>
        /// <param name="client">SIP extension object</param>
        /// <returns>Returns true on success</returns>
        /// <remarks>
        /// Unregisters extensions encapsulated in the <see cref="ISIPClientExtension"/> objects.
        /// </remarks>
        public bool UnregisterSIPClientExtension(ISIPClientExtension client)
        {
            // Only sends the request; removal from the UA container happens in the RegStateChanged
            // handler attached in CreateSIPClientExtension, once the state becomes NotRegistered
            // or Error.
            var client_reg = client as ICanRegister;
            if (client_reg == null)
                return false;
            return client_reg.Register.SendUnregisterRequest();
        }

        #endregion

        #region SIP Bindings methods

        /// <summary>
        /// Both binding queries delegate to the bindings container, which counts or lists the
        /// registered extensions whose identity equals the given address.
        /// </summary>
        public int GetRegistrationCount(SIPAddress identity)
        {
            return _bindingsContainer.GetBindingsCount(identity);
        }

        public IEnumerable<ISIPExtension> GetRegistrations(SIPAddress identity)
        {
            return _bindingsContainer.GetBindings(identity);
        }

        #endregion

        #region Public SIP Trunk methods

        /// <summary>
        /// A null config or a null ExtensionID yields null rather than an exception, while a config
        /// whose transport info cannot be built throws VoIPException 10024.
        /// </summary>
        public ISIPExtension CreateSIPTrunk(SIPExtensionConfiguration config)
        {
            if (config == null) return null;
            if (config.ExtensionID == null) return null;
            var transportInfo = config.GetTransportInfo();
            if (transportInfo == null)
                throw new VoIPException(10024,
                    "Invalid address or port given in SIP extension configuration.", null);

            // Without an identity, the default one is derived from the local endpoint's string
            // form.
            if (config.Identity == null)
                config.SetDefaultIdentity(transportInfo.LocalEndPoint.ToString());

            config.Configurator = _configurator;

			var id = new SIPClientID(transportInfo, config.Identity);

            string userName = config.Identity.UserName;

            // The remote party's address is the identity's user name at
            // "RemoteAddress:RemotePort", for example port 5060 gives a host ending in ":5060".
            // Trunks are not required to register.
            var sipTransportInfo = new SIPUASInstanceInfo(id, new SIPAddress(userName, string.Format("{0}:{1}", config.RemoteAddress, config.RemotePort)));
            sipTransportInfo.RegInfo.RegistrationRequired = false;

            var ext = new SIPExtension(sipTransportInfo, -1, config, _dependencyContainer);

            //Outbound call mapping settings
            var uri_host = string.Format("{0}:{1}", config.RemoteAddress, config.RemotePort);
            OutboundCallHeaderMapping v = new OutboundCallHeaderMapping();
            if (config.OutboundCallMapping != null)
            {
                if (config.OutboundCallMapping as OutboundCallHeaderMapping != null)
                    v = (OutboundCallHeaderMapping)config.OutboundCallMapping;
            }

            // Request-URI user becomes the called number, Request-URI and To host become the
            // remote "address:port", and the From user becomes the extension ID.
            SIPHeaderMapping m1 = new SIPHeaderMapping(SIPMappingField.RequestUri_User, CallProperty.CalledNumber);
            SIPHeaderMapping m2 = new SIPHeaderMapping(SIPMappingField.RequestUri_Host, CallProperty.CustomValue, uri_host);
            SIPHeaderMapping m3 = new SIPHeaderMapping(SIPMappingField.From_User, CallProperty.CustomValue, config.ExtensionID);
            SIPHeaderMapping m4 = new SIPHeaderMapping(SIPMappingField.To_Host, CallProperty.CustomValue, uri_host);

            v.AddMapping(m1);
            v.AddMapping(m2);
            v.AddMapping(m3);
            v.AddMapping(m4);

            ext.Config.OutboundCallMapping = v;

            return ext;
        }

        /// <summary>
        /// Registers SIP trunk
        /// </summary>
        /// <param name="extension">SIP extension object</param>
        /// <returns>Returns true on success</returns>
        /// <remarks>
        /// Only registers extension returned by calling <see cref="CreateSIPTrunk">CreateSIPTrunk()</see>
        /// </remarks>
        public bool RegisterSIPTrunk(ISIPExtension extension)
        {
            // The server transport must exist before the registrar is asked; a failure throws
            // VoIPException 10011 and nothing is registered.
            if (_sipTransportLayer.CreateServerTransport(extension.InstanceInfo.Transport) == false)
                throw new VoIPException(10011, "Cannot create SIP transport: Invalid local address or port.", null);

            bool success = _registrar.RegisterExtension(extension, false);
            if (success)
            {
                // Only a successful registration marks the instance active and adds it to the
                // trunk container.
                extension.InstanceInfo.UpdateActiveState(true);
                _sipTrunkContainer.Add(extension);
            }
            return success;
        }

        /// <summary>
        /// Unregisters SIP trunk
        /// </summary>
        /// <param name="extension">SIP trunk extension object</param>
        /// <returns>Returns true on success</returns>
        /// <remarks>
        /// Unregisters extension previously regsitered by the <see cref="RegisterSIPTrunk">RegisterSIPTrunk()</see>.
        /// </remarks>
        public bool UnregisterSIPTrunk(ISIPExtension extension)
        {
            // The trunk container entry is removed only when the registrar reports success.
            bool success = _registrar.UnregisterExtension(extension, false);
            if (success)
                _sipTrunkContainer.Remove(extension);
            return success;
        }
        #endregion
    }
}
