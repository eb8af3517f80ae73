using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
	/// <summary>
	/// SIPDialog class
	/// </summary>
	public class SIPDialog : ISIPDialog
	{
		readonly Request _requestMessage;
		readonly IDialogMessageHelper _messageHelper;
		readonly SIPHeaderBuilder _headerBuilder;
		int _localSequenceNumber;
		int _remoteSequenceNumber;
		SIPAddress _localURI;
		SIPAddress _remoteURI;
		SIPAddress _remoteTargetURI;
		bool _secureFlag;
		List<RecRoute> _routeSet;
		/// <summary>
		/// Sentinel meaning "no sequence number seen yet"; one side's counter starts at this value
		/// until the first request sets it or increment resets it.
		/// </summary>
		const int CSeq_Empty = 20000000;
		readonly object _lockObj;
		ILog _logger;
		readonly TransportType _transportType;
		bool _pendingInvite;
		SIPAddress _contactAddress;
		RemoteDialogContactInfo _remoteContactInfo;
		IPEndPoint _localEndPoint;
		private TransportInfo _transportInfo;

		/// <summary>
		/// Gets the reason of the dialog termination
		/// </summary>
		public DialogTerminationReason? TerminationReason { get; private set; }

		/// <summary>
		/// Gets the dialog id
		/// </summary>
		public DialogID DialogID { get; private set; }

		/// <summary>
		/// Gets the dialog state
		/// </summary>
		public SIPDialogState DialogState { get; private set; }

		/// <summary>
		/// Gets transaction id of last 2xx INVITE response that was sent or received with
		/// this dialog
		/// </summary>
		public TransactionID LastRemoteInviteTransactionID { get; private set; }

		/// <summary>
		/// Gets transaction id of last 2xx INVITE response that was sent or received with
		/// this dialog
		/// </summary>
		public TransactionID LastLocalInviteTransactionID { get; private set; }

		/// <summary>
		/// Gets the SIP request message that has been used to create the dialog
		/// </summary>
		public Request RequestMessage
		{
			get { return _requestMessage; }
		}

		/// <summary>
		/// Gets the local URI
		/// To header for UAS, From header for UAC
		/// </summary>
		public SIPAddress LocalURI
		{
			get { return _localURI; }
		}

		/// <summary>
		/// Gets the remote URI
		/// From header for UAS, To header for UAC
		/// </summary>
		public SIPAddress RemoteURI
		{
			get { return _remoteURI; }
		}

		/// <summary>
		/// Gets the remote target URI which may be updated during the dialog
		/// </summary>
		public SIPAddress RemoteTarget
		{
			get { return _remoteTargetURI; }
		}

		/// <summary>
		/// Gets the local sequence number
		/// </summary>
		public int LocalCSeq
		{
			get { return _localSequenceNumber; }
		}

		/// <summary>
		/// Gets the remote sequence number
		/// </summary>
		public int RemoteCSeq
		{
			get { return _remoteSequenceNumber; }
		}

		/// <summary>
		/// Gets the route set for requests in dialog
		/// </summary>
		public List<RecRoute> RouteSet
		{
			get { return _routeSet; }
		}

		/// <summary>
		/// Gets whether secure transport has been used to achieve the messages
		/// </summary>
		public bool SecureFlag
		{
			get { return _secureFlag; }
		}

		/// <summary>
		/// Gets the contact address for incoming requests
		/// </summary>
		public SIPAddress ContactAddress
		{
			get { return _contactAddress; }
		}

		/// <summary>
		/// Gets the contact address for outgoing requests
		/// </summary>
		public RemoteDialogContactInfo RemoteContactInfo
		{
			get { return _remoteContactInfo; }
		}

		/// <summary>
		/// This events is fired in client mode when an message has been sent for this dialog
		/// </summary>
		public event EventHandler<SIPMessage> MessageSent;

		/// <summary>
		/// This events is fired in client mode when an message has been received for this dialog
		/// </summary>
		public event EventHandler<SIPMessage> MessageReceived;

		/// <summary>
		/// This event is fired when the dialog has been terminated
		/// </summary>
		public event EventHandler<DialogTerminatedArgs> Terminated;

		/// <summary>
		/// This event is fired when the remote endpoint changes over the same dialog. This may happen
		/// if the remote endpoint is under load balancing. 
		/// </summary>
		public event EventHandler<DialogTransportChangedEventArgs> RemoteTransportChanged;


		/// <summary>
		/// The dialog state comes only from the response class: 1xx gives EARLY, 2xx gives
		/// CONFIRMED, any other code leaves the default state.
		/// </summary>
		private SIPDialog(Request req, Response resp, IDialogMessageHelper messageHelper)
		{
			_requestMessage = req;
			_messageHelper = messageHelper;
			_headerBuilder = new SIPHeaderBuilder();
			_routeSet = new List<RecRoute>();
			_localEndPoint = req.TransportInfo.LocalEndPoint;

			if (SIPMessageUtils.IsMessage1xx(resp))
			{
				DialogState = SIPDialogState.EARLY;
			}
			if (SIPMessageUtils.IsMessage2xx(resp))
			{
				DialogState = SIPDialogState.CONFIRMED;
			}

			// Secure only when the request arrived over TLS and its request URI uses the SIPS
			// scheme; both conditions must hold.
			_secureFlag = IsSecure(req);
			
			var lastvia = req.GetFirstVia();
			// The transport taken from the first Via is reused for every Contact header this
			// dialog builds later.
			_transportType = lastvia.FirstViaParam.SendProtocol.Transport.Value;
			_lockObj = new object();
		}

		internal static ISIPDialog CreateDialog(SIPDialogSide side, Request req, Response resp, IDialogMessageHelper messageHelper)
		{
			// Responses of 300 and above never create a dialog; null tells the caller no dialog
			// exists.
			if (resp.StatusLine.StatusCode > 299)
				return null;
			var dialog = new SIPDialog(req, resp, messageHelper);
			bool dialogCreated = false;
			if (side == SIPDialogSide.UAS)
			{
				dialogCreated = dialog.UASCreateDialog(resp);
			}
			else if (side == SIPDialogSide.UAC)
			{
				dialogCreated = dialog.UACCreateDialog(resp);
			}
			// Creation fails when the side is neither UAS nor UAC, or when the message carries no
			// usable Contact.
			if (!dialogCreated)
				return null;
			return dialog;
		}

		protected bool UASCreateDialog(Response resp)
		{
			lock (_lockObj)
			{
				var reqMsg = _requestMessage;
				var fromTag = reqMsg.From.TagParam != null ? reqMsg.From.TagParam.Value : null;
				// On the UAS side the response To tag is required, while the request From tag may
				// be absent and is then null.
				var toTag = resp.To.TagParam.Value;
				// Tag order differs from the UAC branch (remote tag first here), so both sides of
				// one call compute matching IDs.
				DialogID = new DialogID(reqMsg.CallID.Value, fromTag, toTag);
				_logger = LogManager.GetLogger(string.Format("SIP.Dialog.{0}", DialogID));
				_contactAddress = resp.GetContact();
				// Record-Route headers must be copied into the response before the route set is
				// read, because the response is rewritten from the request.
				CopyRecordRouteHeaders(reqMsg, resp);
				// UAS keeps the Record-Route order as received; the UAC branch reverses it.
				UpdateRouteSet(reqMsg, false);
				if (!UpdateRemoteTargetURI(reqMsg))
					return false;
				_remoteSequenceNumber = reqMsg.CSeq.Value;
				// The UAS has sent no requests yet, so its local counter stays at the sentinel
				// until the first increment.
				_localSequenceNumber = CSeq_Empty;
				_remoteURI = reqMsg.From.ToSIPAddress();
				_localURI = reqMsg.To.ToSIPAddress();
				LastRemoteInviteTransactionID = TransactionID.GetTransactionID(resp);
				_logger.LogWithCode(31004, resp.StatusLine.StatusCode, DialogState);
			}
			return true;
		}

		protected bool UACCreateDialog(Response resp)
		{
			lock (_lockObj)
			{
				var reqMsg = _requestMessage;
				var toTag = resp.To.TagParam != null ? resp.To.TagParam.Value : null;
				// On the UAC side the From tag of our own request is required; the remote To tag
				// may still be missing in a provisional response.
				var fromTag = reqMsg.From.TagParam.Value;
				DialogID = new DialogID(reqMsg.CallID.Value, toTag, fromTag);
				_logger = LogManager.GetLogger(string.Format("SIP.Dialog.{0}", DialogID));
				_contactAddress = reqMsg.GetContact();
				UpdateRouteSet(resp, true);
				if (!UpdateRemoteTargetURI(resp))
					return false;
				_localSequenceNumber = reqMsg.CSeq.Value;
				// The remote counter stays at the sentinel so that the first incoming request is
				// accepted whatever its CSeq.
				_remoteSequenceNumber = CSeq_Empty;
				_remoteURI = resp.To.ToSIPAddress();
				_localURI = resp.From.ToSIPAddress();
				LastLocalInviteTransactionID = TransactionID.GetTransactionID(resp);
				_logger.LogWithCode(31003, resp.StatusLine.StatusCode, DialogState);
			}
			return true;
		}

		private void AddUASContactHeader(Response resp, string contactAddress)
		{
			var reqMsg = _requestMessage;

			RecRoute firstRecordRoute = null;
			// The URI scheme of the Contact follows a precedence order: a SIPS request URI wins,
			// then the first Record-Route, and only without any Record-Route the first Contact.
			var recordRouteHeader = reqMsg.GetHeader(HeaderType.RecordRoute) as RecordRoute;
			if (recordRouteHeader != null && recordRouteHeader.RecRoute.Count() > 0)
			{
				firstRecordRoute = recordRouteHeader.RecRoute.First();
			}

			ContactParam firstContact = null;
			var contactHeader = reqMsg.GetHeader(HeaderType.Contact) as Contact;
			if (contactHeader != null && contactHeader.ContactParam.Count() > 0)
			{
				firstContact = contactHeader.ContactParam.First();
			}

			bool sipsInContact = false;
			if (firstContact != null)
			{
				if (firstContact.AddrSpec != null && firstContact.AddrSpec.Type == AddrSpecType.Sips)
					sipsInContact = true;
				else if (firstContact.NameAddress != null && firstContact.NameAddress.AddrSpec.Type == AddrSpecType.Sips)
					sipsInContact = true;
			}

			bool sipsInRecordRoute = false;
			if (firstRecordRoute != null && firstRecordRoute.NameAddress != null &&
				firstRecordRoute.NameAddress.AddrSpec.Type == AddrSpecType.Sips)
			{
				sipsInRecordRoute = true;
			}

			AddrSpecType contactType = AddrSpecType.Sip;
			if (reqMsg.RequestLine.Uri.Type == AddrSpecType.Sips ||
				(firstRecordRoute != null && sipsInRecordRoute) ||
				(firstRecordRoute == null && sipsInContact))
			{
				contactType = AddrSpecType.Sips;
			}

			var nameAddress = new SIPAddress(_localURI.DisplayName, _localURI.UserName, contactAddress);
			_contactAddress = new SIPAddress(contactType, null, _localURI.UserName, contactAddress);
			resp.AddHeader(nameAddress.ToContactHeader(contactType, _transportType));
		}

		private void AddUACContactHeader(Request req, string contactAddress)
		{
			// An existing Contact is kept as is and only recorded; a Contact is built only when
			// the request has none.
			var contactHeader = req.GetHeader(HeaderType.Contact) as Contact;
			if (contactHeader != null)
			{
				var contact = contactHeader.ContactParam.FirstOrDefault();
				if (contact == null)
					return;
				_contactAddress = new SIPAddress(contact.AddrSpecType, null, contact.Username, contact.Address.Address);
				return;
			}

			//no Contact in request, maybe it is sent to a proxy
			RouteParam firstRoute = null;
			var routeHeader = req.GetHeader(HeaderType.Route) as Route;
			if (routeHeader != null && routeHeader.RouteParam.Count() > 0)
			{
				firstRoute = routeHeader.RouteParam.First();
			}

			AddrSpecType contactType = AddrSpecType.Sip;
			if (req.RequestLine.Uri.Type == AddrSpecType.Sips ||
				(firstRoute != null && firstRoute.NameAddress.AddrSpec.Type == AddrSpecType.Sips))
			{
				contactType = AddrSpecType.Sips;
			}

			var nameAddress = new SIPAddress(_localURI.DisplayName, _localURI.UserName, contactAddress);
			_contactAddress = new SIPAddress(contactType, null, _localURI.UserName, contactAddress);
			req.AddHeader(nameAddress.ToContactHeader(contactType, _transportType));
		}

		private void UpdateRouteSet(SIPMessage msg, bool reverseOrder)
		{
			// The route set is replaced, never merged, each time this runs.
			_routeSet = new List<RecRoute>();
			foreach (var header in msg.Headers)
			{
				if (header.HeaderType == HeaderType.RecordRoute)
				{
					foreach (var rr in (header as RecordRoute).RecRoute)
						_routeSet.Add(rr.SIPClone());
				}
			}
			if (reverseOrder)
				_routeSet.Reverse();
		}

		private void CopyRecordRouteHeaders(Request req, Response resp)
		{
			// Fails with an exception if the response can no longer be modified.
			if (!resp.ConstructionOpened)
				throw new ArgumentException("The construction of response message #" + resp.GetHashCode() + " is closed!");
			// Existing Record-Route entries are removed first so that repeated copies do not
			// duplicate them.
			resp.RemoveRecordRoutes();
			foreach (Header header in req.Headers)
			{
				if (header is RecordRoute)
					resp.AddHeader((header as RecordRoute).SIPClone());
			}
		}

		public void HandleReceivedResponse(Response resp)
		{
			bool terminate;
			bool pass;
			// The decisions are made under the lock, but events and termination run outside it, so
			// handlers can call back into the dialog without deadlock.
			lock (_lockObj)
			{
				_logger.LogWithCode(31007, resp.StatusLine.StatusCode);
				terminate = IsTerminateReceivedResponse(resp);
				pass = ProcessReceivedResponse(resp, terminate);
			}
			if (pass)
				OnResponseReceived(resp);
			if (terminate)
				Terminate(DialogTerminationReason.Normal);
		}

		private bool ProcessReceivedResponse(Response resp, bool terminate)
		{
			if (!NeedHandleReceivedResponse(resp))
				return false;
			if (resp.CSeq.Method.Type == MethodType.Invite)
			{
				_pendingInvite = false;
			}

			// Only a 2xx to the method that created the dialog confirms it; a 2xx to some other
			// in-dialog request leaves an early dialog early.
			if (DialogState == SIPDialogState.EARLY &&
				SIPMessageUtils.IsMessage2xx(resp) &&
				resp.CSeq.Method.Equals(RequestMessage.CSeq.Method)) //UAC side confirm
			{
				SetDialogState(SIPDialogState.CONFIRMED);
			}

			// A terminating response skips the target refresh, since the dialog is about to end.
			if (terminate)
				return true;

			if (SIPMessageUtils.IsMessage2xx(resp) && IsTargetRefreshRequest(resp.CSeq.Method.Type))
			{
				UpdateRemoteTargetURI(resp);
			}
			return true;
		}

		private bool IsTerminateReceivedResponse(Response resp)
		{
			//if this response terminates EARLY dialog
			if (DialogState == SIPDialogState.EARLY &&
				resp.StatusLine.StatusCode > 299 &&
				resp.CSeq.Method.Equals(RequestMessage.CSeq.Method)) //error response of forked invite
			{
				return true;
			}
			//dialog is terminated by BYE or CANCEL - value is true
			if (IsTerminateRequest(resp))
				return true;

			var statusCode = resp.StatusLine.StatusCode;
			// 481 and 408 end the dialog in any state.
			if (statusCode == 481 || statusCode == 408)
				return true;

			return false;
		}

		private bool NeedHandleReceivedResponse(Response resp)
		{
			return true;
		}

		private bool IsTerminateTransmitResponse(Response resp)
		{
			//We will terminate UAC early dialogs, if some 3xx, 4xx, 5xx or 6xx message is received or sent
			if (DialogState == SIPDialogState.EARLY && //early dialog
				resp.StatusLine.StatusCode > 299 &&
				resp.CSeq.Method.Equals(RequestMessage.CSeq.Method))
			{
				return true;
			}

			// A 200 to BYE ends the dialog once it has been sent.
			if (resp.StatusLine.StatusCode == 200 && resp.CSeq.Method.Type == MethodType.Bye)
				return true;

			return false;
		}

		/// <summary>
		/// Updates the remote target
		/// </summary>
		private bool UpdateRemoteTargetURI(SIPMessage msg)
		{
			// A missing Contact, a "*" Contact or an empty Contact list is rejected and leaves the
			// previous target unchanged.
			var contHeader = msg.GetHeader<Contact>();
			if (contHeader == null)
			{
				_logger.LogWithCode(31012);
				return false;
			}
			if (contHeader.IsStar)
			{
				_logger.LogWithCode(31012);
				return false;
			}
			if (!contHeader.ContactParam.Any())
			{
				_logger.LogWithCode(31012);
				return false;
			}

			// The previous transport must be captured before GetTransportInfo overwrites the
			// cached value, otherwise a change would never be detected.
			var lastTransport = _transportInfo;
			var cont = contHeader.ContactParam.First();
			_remoteContactInfo = new RemoteDialogContactInfo(cont);
			_remoteTargetURI = cont.Address.ToSIPAddress();
			_localEndPoint = msg.TransportInfo.LocalEndPoint;
			
			var transp = GetTransportInfo(msg.TransportInfo);
			// Also fires on the first successful update, because the previous value is then null.
			if (lastTransport == null || !lastTransport.Equals(transp))
			{
				OnRemoteTransportChanged(new DialogTransportChangedEventArgs(lastTransport, transp));
			}
			return true;
		}


		public void HandleReceivedRequest(Request req)
		{
			Response responseToSend;
			lock (_lockObj)
			{
				_logger.LogWithCode(31008, req.RequestLine.Method.Token);
				responseToSend = ProcessReceivedRequest(req);
			}
			// When the dialog produced its own response, the request is answered here and not
			// passed up.
			if (responseToSend != null)
			{
				OnMessageSent(responseToSend);
				return;
			}
			OnRequestReceived(req);
		}

		public Response ProcessReceivedRequest(Request req)
		{
			// ACK bypasses the pending-INVITE and CSeq checks.
			if (SIPMessageUtils.IsRequest(req, MethodType.Ack))
			{
				//pass ack request
				return null;
			}

			if (SIPMessageUtils.IsRequest(req, MethodType.Invite))
			{
				// A second INVITE while one is still open is answered with Request Pending, before
				// any sequence or target state changes.
				if (_pendingInvite)
				{
					return _messageHelper.GenerateResponse(req, ResponseCodes.RequestPending, null);
				}
				_pendingInvite = true;
			}

			// The target is refreshed before the CSeq check, so a request then rejected for a low
			// CSeq has still updated the target.
			if (IsTargetRefreshRequest(req.RequestLine.Method.Type))
			{
				UpdateRemoteTargetURI(req);
			}

			// Equal CSeq values are accepted; only values strictly lower than the last one are
			// rejected. With a last value of 5, CSeq 4 gets a 500 and CSeq 5 passes.
			if (_remoteSequenceNumber != CSeq_Empty &&
				req.CSeq.Value < _remoteSequenceNumber)
			{
				_logger.LogWithCode(31013, _remoteSequenceNumber, req.RequestLine.Method.Token, req.CSeq.Value);
				return _messageHelper.GenerateResponse(req, ResponseCodes.ServerInternalError,
					"Server Internal Error (CSeq is lower than the previous)");
			}
			_remoteSequenceNumber = req.CSeq.Value;
			_logger.LogWithCode(31014, _remoteSequenceNumber);
			if (SIPMessageUtils.IsRequest(req, MethodType.Invite))
			{
				var tid = TransactionID.GetTransactionID(req);
				LastRemoteInviteTransactionID = tid;
			}
			return null;
		}

		public void HandleTransmitRequest(Request req)
		{
			lock (_lockObj)
			{
				_logger.LogWithCode(31010, req.RequestLine.Method.Token);
				if (SIPMessageUtils.IsRequest(req, MethodType.Invite))
				{
					var tid = TransactionID.GetTransactionID(req);
					LastLocalInviteTransactionID = tid;
					_pendingInvite = true;
				}
			}
		}

		public void HandleTransmitResponse(Response resp)
		{
			bool terminate;
			lock (_lockObj)
			{
				_logger.LogWithCode(31009, resp.StatusLine.StatusCode);
				if (resp.CSeq.Method.Type == MethodType.Invite)
				{
					_pendingInvite = false;
				}
				terminate = IsTerminateTransmitResponse(resp);

				// The early-dialog 2xx path returns inside the lock and skips the termination
				// check.
				if (DialogState == SIPDialogState.EARLY && SIPMessageUtils.IsMessage2xx(resp))
				{
					//update record-route headers in the response message
					CopyRecordRouteHeaders(_requestMessage, resp);
					//add contact header if needed
					var contact = _headerBuilder.Contact(ContactAddress.AddrSpecType, null, ContactAddress.UserName,
						ContactAddress.Address, _transportType);
					// A Contact already set by the caller is kept; the built one is only a
					// fallback.
					if (!resp.ContainsHeader(HeaderType.Contact))
						resp.AddHeader(contact);
					SetDialogState(SIPDialogState.CONFIRMED); //UAS side confirm
					return;
				}
			}
			if (terminate)
				Terminate(DialogTerminationReason.Normal);
		}

		/// <summary>
		/// Increments the local sequence number for RemoteSequenceNumber property
		/// </summary>
		/// <returns>Return the new sequence number</returns>
		public int IncrementLocalSequenceNumber()
		{
			// The sentinel resets to 0, so the first local request gets CSeq 1. This check runs
			// outside Interlocked.
			if (_localSequenceNumber == CSeq_Empty)
				_localSequenceNumber = 0;
			int cseq = Interlocked.Increment(ref _localSequenceNumber);
			_logger.LogWithCode(31011, cseq);
			return cseq;
		}

		private void SetDialogState(SIPDialogState newState)
		{
			_logger.LogWithCode(31005, DialogState, newState);
			DialogState = newState;
		}

		public void Terminate(DialogTerminationReason reason = DialogTerminationReason.Normal)
		{
			// No guard against being called twice; every call logs and raises Terminated again.
			TerminationReason = reason;
			LastRemoteInviteTransactionID = null;
			SetDialogState(SIPDialogState.TERMINATED);
			_logger.LogWithCode(31006, reason);

			var args = new DialogTerminatedArgs(this, reason);
			var handler = Terminated;
			if (handler != null) handler(this, args);
		}

		#region Private Methods

		private bool IsSecure(Request req)
		{
			if (req.TransportInfo.Protocol != TransportType.Tls)
				return false;
			if (req.RequestLine.Uri.Type != AddrSpecType.Sips)
				return false;
			return true;
		}

		private bool IsTerminateRequest(SIPMessage msg)
		{
			return _messageHelper.IsTerminateRequest(msg);
		}

		private bool IsTargetRefreshRequest(MethodType method)
		{
			return _messageHelper.IsTargetRefreshRequest(method);
		}

		#endregion

		/// <summary>
		/// Returns the remote endpoint if not changed. Returns the modified endpoint if somehow the remote endpoint has been changed.
		/// Returns null if not available.
		/// </summary>
		public TransportInfo GetTransportInfo(TransportInfo defaultTransport)
		{
			// Contact address first; otherwise the cached transport; otherwise the remote endpoint
			// of the given message. Returns null only if all three are absent.
			var remoteEndPoint = _remoteContactInfo.GetIPEndPoint();
			if (remoteEndPoint == null)
			{
				if (_transportInfo != null)
					return _transportInfo;
				if (defaultTransport == null)
					return null;
				remoteEndPoint = defaultTransport.RemoteEndPoint;
			}
			// Every result is cached and becomes the fallback for later calls.
			var transport = new TransportInfo(_localEndPoint, _remoteContactInfo.TransportType, remoteEndPoint, 0);
			_transportInfo = transport;
			return transport;
		}

		#region Message Passing

		private void OnRequestReceived(Request req)
		{
			_logger.LogWithCode(31502,
				string.Format("Passing received message to UA layer. Method:{0}, CSeq:{1}", req.RequestLine.Method.Token,
					req.CSeq.Value));
			OnMessageReceived(req);
		}

		private void OnResponseReceived(Response resp)
		{
			_logger.LogWithCode(31502,
				string.Format("Passing received response to UA layer. StatusCode:{0}, CSeq:{1}", resp.StatusLine.StatusCode,
					resp.CSeq.Value));
			OnMessageReceived(resp);
		}

		private void OnMessageSent(SIPMessage msg)
		{
			try
			{
				EventHandler<SIPMessage> sent = MessageSent;
				if (sent != null) sent(this, msg);
			}
			catch (Exception exc)
			{
				_logger.LogWithCode(30019, msg.TransportInfo.RemoteEndPoint, exc, msg.SIPStringPart());
			}
		}

		private void OnMessageReceived(SIPMessage msg)
		{
			try
			{
				EventHandler<SIPMessage> received = MessageReceived;
				if (received != null) received(this, msg);
			}
			catch (Exception exc)
			{
				_logger.LogWithCode(30019, msg.TransportInfo.RemoteEndPoint, exc, msg.SIPStringPart());
			}
		}

		private void OnRemoteTransportChanged(DialogTransportChangedEventArgs args)
		{
			var changed = RemoteTransportChanged;
			if (changed != null) changed(this, args);
		}

		#endregion
	}
}
