/*
 * Answers 401 and 407 challenges to requests this UAC sent: it finds the buffered original request
 * by the response's transaction, picks the CSeq the retried request must carry, builds a
 * digest-authenticated copy and transmits it through the user agent layer given to SetUserAgent.
 * In-dialog requests are tried first and take the dialog's next local sequence number,
 * dialog-creating requests use the challenged CSeq plus one, and other requests take the next CSeq
 * of the owning user agent instance. Attempts are counted per Call-ID and From tag in the shared
 * AuthRetriesContainer, whose entry is dropped on a non-challenge final response or a client
 * transaction error. Outcomes go to the matching SIP call and to the RequestAuthenticated or
 * MaxAttemptsReached subscribers.
 */
using Ozeki.Common;
using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// A component that is responsible for authenticating requests sent by the UAC, 
    /// triggers authentication on incoming 401 or 407 responses.
    /// </summary>
    public class AuthManagerUAC
    {
        private IIDFactory _idFactory;
        private ICredentialFactory _credentialFactory;
        private MessageFactory _messageFactory;
        private RequestContentBuffer _requestContentBuffer;
        /// <summary>
        /// Used only to subscribe to TransactionError in the constructor.
        /// </summary>
        private ITransactionContainer _transactions;
        private IDialogContainer _dialogs;
        private IDialogMessageHelper _dialogMessageHelper;
        private AuthRetriesContainer _retries;
        private UAInstanceContainer _uaContainer;
        /// <summary>
        /// Set only through SetUserAgent; every authenticated request is transmitted through it.
        /// </summary>
        private IUserAgentLayer _userAgent;
        private SIPCallContainer _callContainer;

        /// <summary>
        /// An event which is invoked when a request has been successfully authenticated.
        /// </summary>
        public event EventHandler<AuthRequestEventArgs> RequestAuthenticated;

        /// <summary>
        /// An event which is invoked when the maximum number of authentication tries has been reached
        /// </summary>
        public event EventHandler<AuthRequestEventArgs> MaxAttemptsReached;

        /// <summary>
        /// Serializes HandleResponse, so the retry count update, CSeq choice and transmission for
        /// one response finish before the next response is processed.
        /// </summary>
        private object _sync = new object();

        /// <summary>
        /// When true, the To tag of the challenge response is put into the authenticated copy;
        /// otherwise null is passed to CopyAuthRequest.
        /// </summary>
        private bool _copyToTag;
        /// <summary>
        /// When true, each authenticated copy gets a fresh branch from the ID factory and so a new
        /// transaction; when false, it reuses the first Via branch of the original request.
        /// </summary>
        private bool _newBranch;

        /// <summary>
        /// Instantiates a new <see cref="AuthManagerUAC"/> object.
        /// </summary>
        /// <param name="container">A <see cref="DependencyContainer"/> instance.</param>
        /// <param name="copyToTag">If true, the To-tag header of the original request is copied into the authenticated request.</param>
        /// <param name="newBranch">If true, a new via branch is generated with a new transaction id.</param>
        public AuthManagerUAC(DependencyContainer container, bool copyToTag = false, bool newBranch = true)
        {
            _newBranch = newBranch;
            _copyToTag = copyToTag;

            _uaContainer = container.Resolve<UAInstanceContainer>();
            _requestContentBuffer = container.Resolve<RequestContentBuffer>();
            _messageFactory = container.Resolve<MessageFactory>();
            _dialogs = container.Resolve<IDialogContainer>();
            _dialogMessageHelper = container.Resolve<IDialogMessageHelper>();
            _idFactory = container.Resolve<IIDFactory>();
            _credentialFactory = container.Resolve<ICredentialFactory>();
            _callContainer = container.Resolve<SIPCallContainer>();
            _retries = container.Resolve<AuthRetriesContainer>();
            _transactions = container.Resolve<ITransactionContainer>();

            // A client transaction error drops the retry count for the request's Call-ID and From
            // tag, so a later challenge in that call starts again from the full count.
            _transactions.TransactionError += Transactions_TransactionError;
        }

        /// <summary>
        /// Handle response.
        /// </summary>
        /// <param name="resp">Response.</param>
        /// <returns>True if can be handled, false if response cannot be handled.</returns>
        public bool HandleResponse(Response resp)
        {
            lock (this._sync)
            {
                // Provisional responses are never challenges; false leaves them to other
                // processing.
                if (SIPMessageUtils.IsMessage1xx(resp))
                {
                    return false;
                }

                // Every path inside this branch returns true, including failed lookups, so a
                // challenge is treated as consumed even when it cannot be answered.
                if (resp.StatusLine.StatusCode == 401 || resp.StatusLine.StatusCode == 407)
                {
                    TransactionID id = TransactionID.GetTransactionID(resp);
                    if (id == null)
                    {
                        return true;
                    }

                    // The original request supplies the method, URI, body and headers copied into
                    // the authenticated version; without it the challenge is dropped.
                    Request origReq = _requestContentBuffer.GetRequest(id);
                    if (origReq == null)
                    {
                        return true;
                    }

                    //If the request was in-dialog method (eg. BYE), dialog is used to send the after authing.
                    if (SendDialogAuth(origReq, resp))
                    {
                        return true;
                    }

                    int cSeq = 0;

                    //! If the request creates new dialog (e.g. invite), the CSeq has to be 
                    //! the next sequence number of the original transaction. CSeq of the authenticated
                    //! request must be greater.
                    //! If the request doesn't create a new dialog, then the next sequence number
                    //! of the UserAgentLayer should be used.
                    if (_dialogMessageHelper.DoesCreateDialog(origReq))  //Request creates dialog?
                    {
                        // For example, an INVITE challenged with CSeq 1 is resent with CSeq 2.
                        cSeq = resp.CSeq.Value + 1;
                    }
                    else
                    {
                        // The owning user agent instance is found through the response's
                        // transaction; without one no CSeq can be allocated and the challenge is
                        // dropped.
                        IUserAgentInstance userAgent = this._uaContainer.GetByTransaction(resp);
                        if (userAgent == null)
                        {
                            return true;
                        }

                        cSeq = userAgent.GetNextCSeq();
                    }

                    // Null when the owner has no account information, the retry limit is reached,
                    // neither authenticate header is present or no credentials could be computed;
                    // the retry entry is then removed.
                    Request authedReq = this.Authenticate(origReq, resp, cSeq);
                    if (authedReq == null)
                    {
                        this.RemoveRetries(resp);
                        return true;
                    }

                    this._userAgent.TransmitMessage(authedReq);
                    return true;
                }

                // Any other final response ends the authentication exchange for this Call-ID and
                // From tag, so its retry count is discarded.
                this.RemoveRetries(resp);

                return false;
            }
        }

        private AuthInfo GetAuthInfo(Response resp)
        {
            // Credentials come from the SIP account of the user agent instance that owns the
            // transaction; an owner that is not ISIPClientConfigurable yields null and
            // authentication is abandoned.
            ISIPClientConfigurable userAgent = this._uaContainer.GetByTransaction(resp) as ISIPClientConfigurable;
            if (userAgent == null)
            {
                return null;
            }

            return SIPAccountRequestLineEx.GetAuthInfo(userAgent.Config.SIPAccount);
        }

        private void Transactions_TransactionError(object sender, TransactionErrorEventArgs e)
        {
            AbstractTransaction transaction = e.Transaction;
            // Only client transactions carry requests this class retries, so server transaction
            // errors leave the counters alone.
            if (transaction.TransactionType == TransactionType.ServerTransaction)
            {
                return;
            }

            this.RemoveRetries(transaction.RequestMessage);
        }

        private void RemoveRetries(SIPMessage msg)
        {
            // Same key as in Authenticate, so all retries of one request share a counter even
            // though their branches and CSeqs differ.
            var retryKey = new OzTuple<string, string>(msg.CallID.Value, msg.From.TagParam.Value);
            int val;
            _retries.TryRemove(retryKey, out val);
        }

        private Request WWWAuthenticate(Request req, Response resp, WWWAuthenticate wwwAuth, string username, string password, int cSeq)
        {
            if (wwwAuth == null)
            {
                return null;
            }

            return this.Authenticate(req, resp, wwwAuth.Challenge, username, password, cSeq, false);
        }

        private Request ProxyAuthenticate(Request req, Response resp, ProxyAuthenticate proxyAuth, string username, string password, int cSeq)
        {
            if (proxyAuth == null)
            {
                return null;
            }

            return this.Authenticate(req, resp, proxyAuth.Challenge, username, password, cSeq, true);
        }

        private Request Authenticate(Request req, Response resp, Challenge challenge, string username, string password, int cSeq, bool isProxy)
        {
            // The digest is computed over the request method, the SIP part of the Request-URI, the
            // account username and password and the request body; null means the challenge could
            // not be answered.
            Credentials credentials = this._credentialFactory.CreateDigestScheme(challenge).ComputeCredentials(challenge, req.RequestLine.Method.Token, req.RequestLine.Uri.SIPStringPart(), username, password, req.Body, null);
            if (credentials == null)
            {
                return null;
            }

            Boolean stale = false;

            // Only the first stale parameter counts, and only the exact lower-case value "true"
            // sets the flag.
            foreach (DigestElement authParam in challenge.AuthParam)
            {
                if (authParam.Type == DigElementType.Stale)
                {
                    stale = (authParam.Value == "true");
                    break;
                }
            }

            //! If we are in a dialog or if the message is only supposed to be sent to a proxy there is no need to create a new branch.
            //! If different branch would be used in an InDialog request or the message is only sent to a proxy, proxies would not forward the message to the endpoint.
            string branch = _newBranch ? this._idFactory.CreateBranch() : req.GetFirstVia().Branch;

            string toTag = (_copyToTag && resp.To.TagParam != null) ? resp.To.TagParam.Value : null;

            return this._messageFactory.CopyAuthRequest(req, branch, credentials, stale, isProxy, cSeq, toTag);
        }

        private Request Authenticate(Response resp, int cSeq)
        {
            //! Does TransctionID check with branch
            TransactionID id = TransactionID.GetTransactionID(resp);
            if (id == null)
            {
                return null;
            }

            Request origReq = this._requestContentBuffer.GetRequest(id);
            if (origReq == null)
            {
                return null;
            }

            return this.Authenticate(origReq, resp, cSeq);
        }

        private Request Authenticate(Request oldReq, Response resp, int cSeq)
        {
            // When a response carries both headers, WWW-Authenticate is answered and
            // Proxy-Authenticate is ignored.
            WWWAuthenticate wwwAuth = resp.GetHeader<WWWAuthenticate>();
            ProxyAuthenticate proxyAuth = resp.GetHeader<ProxyAuthenticate>();

            AuthInfo authInfo = this.GetAuthInfo(resp);
            if (authInfo == null)
            {
                return null;
            }

            var retryKey = new OzTuple<string, string>(oldReq.CallID.Value, oldReq.From.TagParam.Value);
            // With maxRetries 3, the first challenge stores 3, the next two decrement it to 2 and
            // 1, and the fourth decrements it to 0, removes the key and returns true, so three
            // authenticated retries are sent before MaxAttemptsReached fires.
            if (_retries.AddOrUpdate(retryKey))
            {
                this.OnMaxAttemptsReached(oldReq, resp);
                return null;
            }

            Request authedReq = null;
            if (wwwAuth != null)
            {
                authedReq = this.WWWAuthenticate(oldReq, resp, wwwAuth, authInfo.Username, authInfo.Password, cSeq);
            }
            else if (proxyAuth != null)
            {
                authedReq = this.ProxyAuthenticate(oldReq, resp, proxyAuth, authInfo.Username, authInfo.Password, cSeq);
            }

            // Raised even when authedReq is null, in which case the call is told the request was
            // forbidden with the response's reason phrase.
            this.OnRequestAuthenticated(oldReq, authedReq, resp);
            this._uaContainer.ReplaceByTransaction(oldReq, authedReq);

            if (authedReq == null)
            {
                return null;
            }

            return authedReq;
        }

        private bool SendDialogAuth(Request req, Response resp)
        {
            ISIPDialog dialog = null;
            // Both the UAC-side and the UAS-side dialog ID calculated from the response are tried
            // against the stored dialogs.
            DialogID dialogID = DialogID.UACCalculateFromSIPMessage(resp);
            if (dialogID != null)
            {
                dialog = _dialogs.TryGetDialog(dialogID);
            }

            if (dialog == null)
            {
                dialogID = DialogID.UASCalculateFromSIPMessage(resp);
                if (dialogID != null)
                {
                    dialog = _dialogs.TryGetDialog(dialogID);
                }
            }

            if (dialog != null) //in dialog method
            {
                // Advancing the dialog's local sequence number keeps later in-dialog requests
                // numbered above the authenticated one.
                int newLocalSeqNum = dialog.IncrementLocalSequenceNumber();
                Request authedReq = Authenticate(req, resp, newLocalSeqNum);
                if (authedReq == null)
                {
                    return false;
                }

                this._userAgent.TransmitMessage(authedReq);
                return true;
            }
            else if (DialogID.UACCalculateFromSIPMessage(req) != null)
            {
                int newLocalSeqNum = resp.CSeq.Value + 1;
                Request authedReq = Authenticate(req, resp, newLocalSeqNum);
                if (authedReq == null)
                {
                    return false;
                }

                _userAgent.TransmitMessage(authedReq);
                return true;
            }

            // False lets HandleResponse apply the out-of-dialog CSeq rules.
            return false;
        }

        private void OnRequestAuthenticated(AuthRequestEventArgs args)
        {
            var handler = this.RequestAuthenticated;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void OnRequestAuthenticated(Request originalRequest, Request authedRequest, Response response)
        {
            var eventArgs = new AuthRequestEventArgs
            {
                AuthedRequest = authedRequest,
                OriginalRequest = originalRequest,
                Response = response
            };

            // The matching call is updated before public RequestAuthenticated subscribers run.
            InDialogRequestAuthenticated(eventArgs);
            OnRequestAuthenticated(eventArgs);
        }

        private void InDialogRequestAuthenticated(AuthRequestEventArgs args)
        {
            Response resp = args.Response;
            Request authedRequest = args.AuthedRequest;

            // The pending call is searched first by Call-ID, From tag and transaction from the
            // response, then among active calls by the original request.
            var dialogID = PendingDialogID.CalculateFromSIPMessage(resp);
            var sipCall = this._callContainer.TryGetPendingCall(dialogID);
            if(sipCall == null)
            {
                sipCall = this._callContainer.TryGetActiveCall(args.OriginalRequest);
            }

            if (sipCall == null)
            {
                return;
            }

            if (authedRequest == null)
            {
                sipCall.OnErrorOccurred(CallError.Forbidden, resp.StatusLine.ReasonPhrase);
                return;
            }

            // A resent INVITE has a new transaction ID when a new branch is used, so the pending
            // call is re-registered under the authenticated request's ID and responses to it can
            // reach the call.
            if (authedRequest.RequestLine.Method.Type == MethodType.Invite)
            {
                this._callContainer.RemovePendingCall(dialogID);
                var newTransactionID = TransactionID.GetTransactionID(authedRequest);
                var newPendingDialogId = new PendingDialogID(authedRequest.CallID.Value, authedRequest.From.TagParam.Value, newTransactionID);

                this._callContainer.AddPendingCall(newPendingDialogId, sipCall);
            }

            sipCall.OnOutgoingRequestAuthenticated(args);
        }

        private void OnMaxAttemptsReached(Request request, Response response)
        {
            // AuthedRequest stays null because no authenticated request is built once the limit is
            // reached.
            var args = new AuthRequestEventArgs
            {
                OriginalRequest = request,
                Response = response
            };

            var handler = this.MaxAttemptsReached;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Must be called before the first challenge is handled, since every transmit in this class
        /// uses this layer.
        /// </summary>
        internal void SetUserAgent(UserAgentLayer userAgentLayer)
        {
            this._userAgent = userAgentLayer;
        }
    }
}
