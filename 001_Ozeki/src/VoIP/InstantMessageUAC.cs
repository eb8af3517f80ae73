/*
 * Sends SIP MESSAGE requests, either standalone from an InstantMessage or inside an existing
 * dialog, and reports their outcome to the owning user agent instance. Each sent request is
 * recorded twice: the user agent instance is registered against the request in the shared
 * UAInstanceContainer, and the InstantMessage is kept in a private SentMessageContainer keyed by
 * the request. A matching response or a transaction error removes that record and turns it into a
 * SIPInstantMessageResult passed to the instance's IInstantMessageReceiver manager. When the auth
 * manager re-sends a request with credentials, the record is moved to the new request. UserAgent
 * must be set before sending, since both send methods transmit through it.
 */
using Ozeki.Common;
using Ozeki.Network;
using System;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
	public class InstantMessageUAC : IUACExtension, IInstantMessageSenderUA
	{
		MessageFactory _messageFactory;
		ITransactionContainer _transactionContainer;
		IDialogContainer _dialogContainer;
		IIDFactory _idFactory;

		UAInstanceContainer _uaContainer;
		/// <summary>
		/// Pairs each outgoing MESSAGE request with the InstantMessage it carries, so responses and
		/// errors can report which message they concern.
		/// </summary>
		SentMessageContainer _sentMessageContainer;
		AuthManagerUAC _authManager;
		
		public InstantMessageUAC( DependencyContainer container )
		{
			_messageFactory = container.Resolve<MessageFactory>();
			_transactionContainer = container.Resolve<ITransactionContainer>();
			_dialogContainer = container.Resolve<IDialogContainer>();
			_idFactory = container.Resolve<IIDFactory>();
			_uaContainer = container.Resolve<UAInstanceContainer>();
            _authManager = container.Resolve<AuthManagerUAC>();

			_sentMessageContainer = new SentMessageContainer();
			// Keeps the sent-message record attached to the request that is actually on the wire
			// after an authentication retry.
			_authManager.RequestAuthenticated += AuthManager_RequestAuthenticated;
			_transactionContainer.TransactionError += TransactionContainer_TransactionError;
		}

		public IUserAgentLayer UserAgent { get; set; }

		public bool CanHandleResponse(Response resp)
		{
			// Accepts only responses that IsResponse identifies as belonging to a MESSAGE request.
			if (!resp.IsResponse( "MESSAGE" ))
				return false;
			return true;
		}

		public void HandleResponse(Response resp)
		{
			// The record is removed before anything else; if none matched, imRequest is null and
			// the result carries a null SentMessage.
			var imRequest = _sentMessageContainer.Remove( resp );

			var statusCode = resp.StatusLine.StatusCode;
			var result = new SIPInstantMessageResult();
			result.SetFromSIPMessage( resp );
			result.StatusCode = statusCode;
            result.ReasonPhrase = resp.StatusLine.ReasonPhrase;
			// Delivered is set only through IsMessage2xx, so the status code alone decides it, and
			// a failed transaction is reported separately in
			// TransactionContainer_TransactionError.
			result.Delivered = SIPMessageUtils.IsMessage2xx( resp );
            result.SentMessage = imRequest;
			
            var supportedContentList = resp.GetAcceptContentTypes();
			// Keeps the empty list created by the result's constructor when the response lists no
			// accepted types.
			if ( supportedContentList != null )
				result.SupportedContentTypes = supportedContentList;

			// Looks up the instance registered against this transaction at send time; without one,
			// or without a receiver manager, the result is dropped with no report.
			var userAgent = _uaContainer.GetByTransaction(resp);
			if (userAgent == null)
				return;
			var instantMessageRecvManager = userAgent.GetManager<IInstantMessageReceiver>();
			if (instantMessageRecvManager == null)
				return;

			instantMessageRecvManager.OnResponseReceived( result );
		}     

        /// <summary>
        /// Sends an instant message.
        /// </summary>
        /// <returns>true when request was accepted by the protocol stack.</returns>
        public bool SendInstantMessage(
            IUserAgentInstance uaInstance,
            InstantMessage message,
            TransportInfo transportInfo)
        {
            // Each failed check returns false without sending anything; IsValid requires sender,
            // recipient, content and type all to be non-empty.
            if (message == null)
                return false;
            if (!message.IsValid())
                return false;
            if (uaInstance == null)
                return false;
            if (transportInfo == null)
                return false;
            if (transportInfo.LocalEndPoint == null)
                return false;
            if (transportInfo.RemoteEndPoint == null)
                return false;

            // The local IP is handed to SIPUriParser for both addresses, and a null parse result
            // for either one aborts the send.
            string localIP = transportInfo.LocalEndPoint.Address.ToString();
            
            var sender = SIPUriParser.Parse(message.Sender, localIP);
            if (sender == null)
                return false;

            var recipient = SIPUriParser.Parse(message.Recipient, localIP );
            if (recipient == null)
                return false;

            // A fresh From tag, Call-ID and branch make this a new out-of-dialog request; the CSeq
            // comes from the instance's own counter.
            string tag = _idFactory.CreateFromTag();
            var request = _messageFactory.GenerateRequest(
                new Method("MESSAGE"),
                _idFactory.CreateCallID(),
                _idFactory.CreateBranch(),
               uaInstance.GetNextCSeq(),
                sender,
                tag,
                recipient,
                null,
                transportInfo,
                null);

            AddMessageHeaders(request, message);
            // Both registrations happen before TransmitMessage so that a response or transaction
            // error for this request can already find them.
            _uaContainer.AddByTransaction(request, uaInstance);
            _sentMessageContainer.Add(request, message);
            this.UserAgent.TransmitMessage(request);
            return true;
        }

		/// <summary>
		/// In-dialog variant: the request is built from the dialog's state, so the parties come
		/// from the generated request's From and To headers, not from caller input. An empty
		/// contentType falls back to "text/plain", but empty content is refused.
		/// </summary>
		public bool SendInstantMessage(
			IUserAgentInstance uaInstance,
			DialogID dialogId,
			TransportInfo transportInfo,
			string content,
            string contentType)
		{
			if (dialogId == null)
				return false;
			if (string.IsNullOrEmpty(content))
				return false;
            if (string.IsNullOrEmpty(contentType))
                contentType = "text/plain";
			if (transportInfo.LocalEndPoint == null)
				return false;
			if (transportInfo.RemoteEndPoint == null)
				return false;

			var dialog = _dialogContainer.TryGetDialog(dialogId);
			if (dialog == null)
				return false;

			Request req = _messageFactory.GenerateMidDialogRequest(dialog, new Method("MESSAGE"), transportInfo);
            var vMT = new VoIPMediaType(contentType);
			req.AddHeader(new ContentType (vMT));
			req.SetBody(content);
			_uaContainer.AddByTransaction(req, uaInstance);

            // The InstantMessage is rebuilt from the request's From and To so the later result
            // names the parties actually sent; it receives a newly generated id.
            var imReq = new InstantMessage(req.From.ToSIPAddress().GetFormattedString(), req.To.ToSIPAddress().GetFormattedString(), content, contentType);
            _sentMessageContainer.Add(req, imReq);

            this.UserAgent.TransmitMessage(req);
			return true;
		}

        #region Private methods
        private void AddMessageHeaders( Request req, InstantMessage message )
        {
            var vMT = new VoIPMediaType( message.ContentType);
            req.AddHeader( new ContentType( vMT ) );
            req.SetBody( message.Content );
        }
        #endregion

        #region Events
        private void AuthManager_RequestAuthenticated( object sender, AuthRequestEventArgs e )
        {
            _sentMessageContainer.Replace( e.OriginalRequest, e.AuthedRequest );
        }

        /// <summary>
        /// Only transactions whose request is still in the sent-message record are handled, and the
        /// others stop at the null check. Every handled error is reported with Delivered false and
        /// TimedOut as the error.
        /// </summary>
        private void TransactionContainer_TransactionError( object sender, TransactionErrorEventArgs e )
        {
            var request = e.Transaction.RequestMessage;
            var imRequest = _sentMessageContainer.Remove(request);
            if ( imRequest == null )
                return; // not an initial message transaction

            IUserAgentInstance userAgent = _uaContainer.GetByTransaction(request);
            if ( userAgent == null )
                return;
            var instantMessageRecvManager = userAgent.GetManager<IInstantMessageReceiver>();
            if ( instantMessageRecvManager == null )
                return;

            var result = new SIPInstantMessageResult();
            result.Delivered = false;
            result.SentMessage = imRequest;
            result.Error = SIPRequestError.TimedOut;
            instantMessageRecvManager.OnResponseReceived( result );
        }
        #endregion
    }
}
