using System.Collections.Generic;
using System.Timers;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The registrar of the PBX: answers REGISTER requests and keeps the registered extensions.
    /// The host accepts or refuses each registration in IPBXBase.OnRegisterReceived; an accepted
    /// registration is kept for its expiry and then times out (OnRegisterTimedOut), a REGISTER
    /// with expiry 0 removes it (OnUnregisterReceived).
    /// </summary>
    internal class NewRegistrarUserAgent : IRegistrar, IUASExtension
    {
        private readonly DependencyContainer _container;
        private readonly MessageFactory _messageFactory;
        private readonly ISIPExtensionRegisterContainer _extensions;
        private readonly UAInstanceContainer _uaContainer;
        private readonly AuthContainerUAS _authContainer;
        private readonly Dictionary<ISIPExtension, Timer> _expiryTimers;
        private readonly object _sync;
        private readonly ILog _logger;

        public NewRegistrarUserAgent(DependencyContainer container)
        {
            _container = container;
            _messageFactory = container.Resolve<MessageFactory>();
            _extensions = container.Resolve<ISIPExtensionRegisterContainer>();
            _uaContainer = container.Resolve<UAInstanceContainer>();
            _authContainer = container.Resolve<AuthContainerUAS>();
            _expiryTimers = new Dictionary<ISIPExtension, Timer>(ReferenceEqualityComparer.Instance);
            _sync = new object();
            _logger = LogManager.GetLogger("SIP.Registrar");
        }

        public IUserAgentLayer UserAgent { get; set; }

        public bool CanHandleRequest(Request req)
        {
            return req.IsRequest(MethodType.Register);
        }

        /// <summary>
        /// A REGISTER from a client that cannot be identified (no Contact) is a query and gets
        /// 200 without bindings.
        /// </summary>
        public void HandleRequest(Request req)
        {
            SIPExtensionIdentifier identifier = _container.Resolve<SIPExtensionIdentifier>();
            IPBXBase pbx = _container.Resolve<IPBXBase>();

            ISIPExtension extension = identifier.GetOrCreateExtension(req, true);
            if (extension == null)
            {
                UserAgent.TransmitMessage(_messageFactory.GenerateResponse(req, 200));
                return;
            }

            int expires = identifier.GetExpires(req, true);
            if (expires == 0)
            {
                UnregisterExtension(extension, true);
                SendOK(req, 0);
                return;
            }

            RegisterResult result = pbx.OnRegisterReceived(extension, req.From.ToSIPAddress(), expires);
            if (result == null || result.Status != RegisterStatus.OK)
            {
                RegisterStatus status = result != null ? result.Status : RegisterStatus.ServiceUnavailable;
                string reasonPhrase = result != null ? result.ReasonPhrase : null;
                Response refused = string.IsNullOrEmpty(reasonPhrase)
                    ? _messageFactory.GenerateResponse(req, (int)status)
                    : _messageFactory.GenerateResponse(req, (int)status, reasonPhrase);
                UserAgent.TransmitMessage(refused);
                return;
            }

            // The host may grant a shorter (or longer) registration than asked.
            if (result.Expires > 0)
                expires = result.Expires;

            extension.InstanceInfo.RegInfo.UpdateExpires(expires);
            RegisterExtension(extension, true);
            _container.Resolve<IServerTransportRemover>().AddRegisterTransportInfo(extension.InstanceInfo.UniqueID, extension.InstanceInfo.Transport);
            SendOK(req, expires);
        }

        /// <summary>
        /// Keeps the extension. With sipRegister (a REGISTER was received) the registration ends
        /// after its expiry unless refreshed; trunks added from code do not expire.
        /// </summary>
        public bool RegisterExtension(ISIPExtension extension, bool sipRegister)
        {
            lock (_sync)
            {
                if (!_extensions.Contains(extension.ClientID) && !_extensions.TryAddExtension(extension.ClientID, extension))
                    return false;

                extension.InstanceInfo.RegInfo.UpdateRegState(RegState.RegistrationSucceeded);

                if (sipRegister && extension.InstanceInfo.RegInfo.Expires > 0)
                    StartExpiryTimer(extension, extension.InstanceInfo.RegInfo.Expires);
            }

            LogManager.LogWithCode(_logger, 0, new object[] { string.Format("Registered {0}", extension.ClientID.Identity) });
            return true;
        }

        /// <summary>
        /// True when the extension was registered. With raiseEvent the host is told through
        /// OnUnregisterReceived.
        /// </summary>
        public bool UnregisterExtension(ISIPExtension extension, bool raiseEvent = false)
        {
            bool removed;
            lock (_sync)
            {
                StopExpiryTimer(extension);
                removed = _extensions.TryRemoveExtension(extension.ClientID);
                _authContainer.TryRemove(extension.ClientID);
                _uaContainer.RemoveUAS(extension.ClientID);
                _uaContainer.RemoveUAS(new SIPClientID(extension.InstanceInfo.Transport, extension.InstanceInfo.Identity));
                _container.Resolve<IServerTransportRemover>().RemoveRegisterTransportInfo(extension.InstanceInfo.UniqueID);
                extension.InstanceInfo.RegInfo.UpdateRegState(RegState.NotRegistered);
            }

            if (raiseEvent)
                _container.Resolve<IPBXBase>().OnUnregisterReceived(extension);

            return removed;
        }

        /// <summary>
        /// The registration was not refreshed in time, or the extension stopped answering.
        /// </summary>
        public void RegistrationTimedOut(ISIPExtension extension)
        {
            if (UnregisterExtension(extension))
                _container.Resolve<IPBXBase>().OnRegisterTimedOut(extension);
        }

        private void SendOK(Request req, int expires)
        {
            Response response = _messageFactory.GenerateResponse(req, 200);
            Contact contact = req.GetHeader<Contact>();
            if (contact != null && !contact.IsStar)
                response.AddHeader(contact.SIPClone());
            response.AddHeader(new ExpiresHeader(expires));
            UserAgent.TransmitMessage(response);
        }

        private void StartExpiryTimer(ISIPExtension extension, int expires)
        {
            StopExpiryTimer(extension);
            Timer timer = new Timer(expires * 1000.0) { AutoReset = false };
            timer.Elapsed += (sender, e) => RegistrationTimedOut(extension);
            _expiryTimers[extension] = timer;
            timer.Start();
        }

        private void StopExpiryTimer(ISIPExtension extension)
        {
            Timer timer;
            if (!_expiryTimers.TryGetValue(extension, out timer))
                return;
            _expiryTimers.Remove(extension);
            timer.Stop();
            timer.Dispose();
        }
    }
}
