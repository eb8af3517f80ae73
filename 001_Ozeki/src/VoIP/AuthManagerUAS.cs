/*
 * Authenticates incoming SIP requests before the user agent extensions see them. HandleRequest
 * identifies the extension, asks the PBX whether authentication is needed, then checks
 * credentials, nonce and the PBX's verdict in that order, answering with 401 or 403 itself at the
 * first failure. Nonces are issued per client and method into _nonces with a millisecond
 * tick-count deadline, and an accepted client is recorded in AuthContainerUAS under its ClientID.
 * SetUserAgent must be called before any request needs an answer, because challenges and
 * rejections are sent through that layer.
 */
using System;
using System.Collections.Concurrent;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Digest authentication of the requests the PBX receives. The host decides through
    /// IPBXBase.OnAuthenticationRequired whether a request must be authenticated and through
    /// OnAuthenticationRequest whether its credentials are accepted (usually by calling
    /// ISIPExtension.CheckPassword, which comes back to CheckPassword here). A request without
    /// credentials, or with a nonce this side did not give or that has expired, gets a 401
    /// challenge; rejected credentials get a 403.
    /// </summary>
    internal class AuthManagerUAS : IAuthManagerUAS, IAuthenticator
    {
        private readonly DependencyContainer _container;
        private readonly MessageFactory _messageFactory;
        private readonly IDigestScheme _digestScheme;
        private readonly IConfigurator _configurator;
        private readonly AuthContainerUAS _authContainer;
        /// <summary>
        /// Holds the last nonce issued for each client and method pair, with the tick count at
        /// which it stops being accepted.
        /// </summary>
        private readonly ConcurrentDictionary<ClientNonceKey, ClientNonceValue> _nonces;
        private readonly ILog _logger;
        /// <summary>
        /// Set by SetUserAgent; until then SendChallenge and SendForbidden have nowhere to
        /// transmit.
        /// </summary>
        private IUserAgentLayer _userAgent;

        public AuthManagerUAS(DependencyContainer container)
        {
            _container = container;
            _messageFactory = container.Resolve<MessageFactory>();
            _digestScheme = container.Resolve<IDigestScheme>();
            _configurator = container.Resolve<IConfigurator>();
            _authContainer = container.Resolve<AuthContainerUAS>();
            _nonces = new ConcurrentDictionary<ClientNonceKey, ClientNonceValue>();
            _logger = LogManager.GetLogger("SIP.AuthManagerUAS");
        }

        public void SetUserAgent(IUserAgentLayer uaLayer)
        {
            _userAgent = uaLayer;
        }

        /// <summary>
        /// True when the request goes on to the user agent extensions; false when it has been
        /// answered here with a challenge or a rejection. ACK and CANCEL cannot be challenged and
        /// always go on.
        /// </summary>
        public bool HandleRequest(Request req)
        {
            MethodType method = req.RequestLine.Method.Type;
            if (method == MethodType.Ack || method == MethodType.Cancel)
                return true;

            // Resolved here and not in the constructor: the user agent layer builds this object
            // while the container is still wiring the stack.
            IPBXBase pbx = _container.Resolve<IPBXBase>();
            SIPExtensionIdentifier identifier = _container.Resolve<SIPExtensionIdentifier>();
            RequestAuthenticationInfo authInfo = CreateAuthInfo(req);

            // The lookup as a served extension comes first; only if the request belongs to none is
            // it tried as a party this side is a client of.
            ISIPExtension extension = identifier.GetOrCreateExtension(req, true);
            if (extension == null)
            {
                ISIPClientExtension clientExtension = identifier.GetOrCreateExtension(req);
                if (clientExtension == null)
                    return true;

                authInfo.InstanceInfo = clientExtension.InstanceInfo;
                if (!pbx.OnAuthenticationRequired(clientExtension, authInfo))
                    return true;

                // This side holds no password for a party it is a client of.
                SendForbidden(req, authInfo, null);
                return false;
            }

            authInfo.InstanceInfo = extension.InstanceInfo;
            if (!pbx.OnAuthenticationRequired(extension, authInfo))
            {
                LogManager.LogWithCode(_logger, 83006, authInfo.RequestMethod);
                return true;
            }

            LogManager.LogWithCode(_logger, 83007, authInfo.ID, authInfo.CSeq, authInfo.RequestMethod, authInfo.CallID);
            // A request with no credentials gets a fresh challenge with stale false, so the client
            // must supply a password.
            Credentials credentials = GetCredentials(req);
            if (credentials == null)
            {
                LogManager.LogWithCode(_logger, 83009, authInfo.ID);
                SendChallenge(req, authInfo, false);
                return false;
            }

            // This must precede the nonce check, because authInfo.Nonce is only filled from the
            // credentials here.
            FillCredentials(authInfo, credentials, req);
            if (!IsNonceValid(req, authInfo.Nonce))
            {
                LogManager.LogWithCode(_logger, 83016, authInfo.ID);
                // stale true tells a digest client that its credentials may be right and only the
                // nonce must be renewed, so it can retry without asking for the password again.
                SendChallenge(req, authInfo, true);
                return false;
            }

            // A null result is treated the same as a rejection.
            AuthenticationResult result = pbx.OnAuthenticationRequest(extension, authInfo);
            if (result == null || !result.AuthenticationAccepted)
            {
                LogManager.LogWithCode(_logger, 83020, authInfo.ID);
                SendForbidden(req, authInfo, result);
                return false;
            }

            LogManager.LogWithCode(_logger, 83019, authInfo.ID);
            extension.AuthName = authInfo.AuthName;
            // Keyed by ClientID, so a later successful authentication of the same client replaces
            // the stored extension.
            _authContainer.AddOrUpdate(extension.ClientID, extension);
            return true;
        }

        /// <summary>
        /// Computes the digest response the password gives for the request's challenge values and
        /// compares it with the response the client sent.
        /// </summary>
        public bool CheckPassword(IUserAgentInstance extension, string authName, string password, RequestAuthenticationInfo requestAuthInfo)
        {
            // An empty response or a null password can never match, so no digest is computed.
            if (requestAuthInfo == null || string.IsNullOrEmpty(requestAuthInfo.Response) || password == null)
                return false;
            // The name in the credentials must equal the given authName exactly; comparison is
            // ordinal and case-sensitive.
            if (requestAuthInfo.AuthName != authName)
                return false;

            // The challenge is rebuilt from the configured realm and the client's nonce, so the
            // expected response is computed over the same values the client answered, not over the
            // realm the client sent.
            Challenge challenge = _digestScheme.CreateChallenge(_configurator.Authentication_Realm, requestAuthInfo.Nonce, false);
            Credentials expected = _digestScheme.ComputeCredentials(challenge, requestAuthInfo.Method, requestAuthInfo.Uri, authName, password, requestAuthInfo.EntityBody, requestAuthInfo.CNonce);
            if (expected == null)
                return false;

            DigestElement response = expected.GetResponseItem(DigElementType.DResponse);
            // Digest responses are hex strings, so letter case is ignored when comparing.
            if (response == null || !string.Equals(response.Value, requestAuthInfo.Response, StringComparison.OrdinalIgnoreCase))
            {
                LogManager.LogWithCode(_logger, 83027, requestAuthInfo.ID, requestAuthInfo.Response, response != null ? response.Value : null);
                return false;
            }

            LogManager.LogWithCode(_logger, 83028, requestAuthInfo.ID);
            return true;
        }

        private RequestAuthenticationInfo CreateAuthInfo(Request req)
        {
            // ID is the From user name; both RequestMethod and Method hold the request line's
            // method token.
            SIPAddress from = req.From.ToSIPAddress();
            ContentType contentType = req.GetHeader(HeaderType.ContentType) as ContentType;
            return new RequestAuthenticationInfo
            {
                ID = from.UserName,
                From = from,
                To = req.To.ToSIPAddress(),
                CSeq = req.CSeq.Value,
                RequestMethod = req.RequestLine.Method.Token,
                Method = req.RequestLine.Method.Token,
                CallID = req.CallID.Value,
                ContentType = contentType != null ? contentType.ContentTypeString() : null,
                EntityBody = req.Body,
                IsMidDialogRequest = req.IsMidDialogRequest()
            };
        }

        /// <summary>
        /// Authorization first, then Proxy-Authorization.
        /// </summary>
        private static Credentials GetCredentials(Request req)
        {
            // An Authorization header without credentials does not stop the search;
            // Proxy-Authorization is tried next.
            Authorization authorization = req.GetHeader<Authorization>();
            if (authorization != null && authorization.Credentials != null)
                return authorization.Credentials;

            ProxyAuthorization proxyAuthorization = req.GetHeader<ProxyAuthorization>();
            if (proxyAuthorization != null)
                return proxyAuthorization.Credentials;

            return null;
        }

        private static void FillCredentials(RequestAuthenticationInfo authInfo, Credentials credentials, Request req)
        {
            authInfo.AuthName = GetValue(credentials, DigElementType.Username);
            authInfo.Realm = GetValue(credentials, DigElementType.Realm);
            authInfo.Nonce = GetValue(credentials, DigElementType.Nonce);
            authInfo.Uri = GetValue(credentials, DigElementType.DigestUri);
            authInfo.Response = GetValue(credentials, DigElementType.DResponse);
            authInfo.CNonce = GetValue(credentials, DigElementType.CNonce);
        }

        private static string GetValue(Credentials credentials, DigElementType type)
        {
            DigestElement element = credentials.GetResponseItem(type);
            return element != null ? element.Value : null;
        }

        private static ClientNonceKey CreateNonceKey(Request req)
        {
            // Including the method means a nonce issued for one method, for example REGISTER, does
            // not validate a request of another, for example INVITE.
            return new ClientNonceKey
            {
                ClientInfo = SIPClientID.FromRequestUAS(req, false),
                Method = req.RequestLine.Method.Token
            };
        }

        /// <summary>
        /// A nonce is good when this side gave it to the same client for the same method and
        /// Authentication_NonceExpirationTime seconds have not passed since.
        /// </summary>
        private bool IsNonceValid(Request req, string nonce)
        {
            ClientNonceValue value;
            // A missing nonce, or a client and method with no issued nonce, makes the caller send
            // a stale challenge.
            if (nonce == null || !_nonces.TryGetValue(CreateNonceKey(req), out value))
                return false;
            if (value.Nonce != nonce)
                return false;
            // Unchecked subtraction keeps the test right across the tick-count wrap: issued at
            // 2,147,473,647 with 30 seconds, TTL wraps to -2,147,463,649, and at TickCount
            // 2,147,483,647 the difference wraps to 20,000, still valid; the nonce expires when
            // the difference reaches 0.
            return unchecked(value.TTL - Environment.TickCount) > 0;
        }

        private void SendChallenge(Request req, RequestAuthenticationInfo authInfo, bool stale)
        {
            // The nonce is a new GUID in its 32-hex-digit form without hyphens.
            string nonce = Guid.NewGuid().ToString("N");
            LogManager.LogWithCode(_logger, 83003, nonce);
            LogManager.LogWithCode(_logger, 83021, authInfo.ID);
            // This overwrites any earlier nonce for the same client and method, so only the latest
            // challenge's nonce is accepted.
            _nonces[CreateNonceKey(req)] = new ClientNonceValue
            {
                Nonce = nonce,
                TTL = unchecked(Environment.TickCount + _configurator.Authentication_NonceExpirationTime * 1000)
            };

            // The challenge is always a 401 with WWW-Authenticate, whichever header the client
            // used.
            Response response = _messageFactory.GenerateResponse(req, 401);
            response.AddHeader(new WWWAuthenticate(_digestScheme.CreateChallenge(_configurator.Authentication_Realm, nonce, stale)));
            _userAgent.TransmitMessage(response);
        }

        private void SendForbidden(Request req, RequestAuthenticationInfo authInfo, AuthenticationResult result)
        {
            LogManager.LogWithCode(_logger, 83023, authInfo.ID);
            // Reason phrase and warning text from the PBX's result win; otherwise "Forbidden" and
            // the configured warning are used.
            string reasonPhrase = result != null && !string.IsNullOrEmpty(result.ReasonPhrase) ? result.ReasonPhrase : "Forbidden";
            string warning = result != null && !string.IsNullOrEmpty(result.WarningMessage) ? result.WarningMessage : _configurator.Authentication_UnauthWarningMessage;

            Response response = _messageFactory.GenerateResponse(req, 403, reasonPhrase);
            if (!string.IsNullOrEmpty(warning))
                response.AddHeader(new WarningInfo(399, req.TransportInfo.LocalEndPoint.Address.ToString(), warning).ToSIPHeader());
            _userAgent.TransmitMessage(response);
        }
    }
}
