/*
 * Sends REFER requests inside an existing dialog for blind or attended transfer, answers received
 * REFERs, and passes REFER outcomes to the call's ISIPReferReceiver. The public SendRefer chooses
 * attended transfer when an attended target is given and blind transfer otherwise. Both paths
 * build a Refer-To header and go through the private SendRefer, which adds Referred-By, creates an
 * active "refer" subscription, registers the owner by transaction and transmits. UserAgent must be
 * assigned before any message is sent. Missing inputs or unknown dialogs return null rather than
 * throwing.
 */
using System;
using System.Runtime.CompilerServices;
using Ozeki.Common;
using Ozeki.Network;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Pairs the REFER that was sent with the subscription created for it.
	/// </summary>
	public class ReferSendArgs
	{
		public Subscription Subscription { get; private set; }
		public Request Request { get; private set; }

		public ReferSendArgs(Request request, Subscription subscription)
		{
			Request = request;
			Subscription = subscription;
		}
	}

	public class ReferUAC: IUACExtension, IReferSenderUA
	{
		private IDialogContainer dialogContainer;
		private MessageFactory messageFactory;
		private ISubscriptionManager subscriptionManager;
		private UAInstanceContainer uaContainer;
		private ITransactionContainer transactionContainer;
		private CallHelper callHelper;

		/// <summary>
		/// Hooking TransactionError here lets REFER timeouts reach receivers even when no response
		/// ever arrives.
		/// </summary>
		public ReferUAC(DependencyContainer container)
		{
			dialogContainer = container.Resolve<IDialogContainer>();
			messageFactory = container.Resolve<MessageFactory>();
			subscriptionManager = container.Resolve<ISubscriptionManager>();
			uaContainer = container.Resolve<UAInstanceContainer>();
			transactionContainer = container.Resolve<ITransactionContainer>();
			callHelper = container.Resolve<CallHelper>();
			transactionContainer.TransactionError += new EventHandler<TransactionErrorEventArgs>(transactionContainer_TransactionError);
		}


		public IUserAgentLayer UserAgent { get; set; }

		public bool CanHandleResponse(Response resp)
		{
			if (!resp.IsResponse("REFER"))
				return false;

			return true;
		}

		public void HandleResponse(Response resp)
		{
			// Provisional responses are dropped, so receivers only see final responses.
			if (resp.IsMessage1xx())
				return;

			IBaseSIPCall call = callHelper.GetCall(resp);
			if (call == null)
				return;

			ReferResponseArgs args = new ReferResponseArgs();
			args.SetFromSIPMessage(resp);

			// The Expires header is optional, and args.Expires keeps its default when it is
			// absent.
			ExpiresHeader expiresHeader = resp.GetHeader(HeaderType.Expires) as ExpiresHeader;
			if (expiresHeader != null)
				args.Expires = expiresHeader.DeltaSeconds;

			ISIPReferReceiver receiver = call.GetManager<ISIPReferReceiver>();
			if (receiver == null)
				return;
			
			receiver.OnResponseReceived(args);			
		}


		public ReferSendArgs SendRefer(IUserAgentInstance owner, ReferRequestArgs args)
		{
			if (args.DialogID == null)
				return null;

			ISIPDialog dialog = dialogContainer.TryGetDialog(args.DialogID);
			if (dialog == null)
				return null;

			if (args.AttendedTransferTarget != null)
				return SendAttendedTransfer(owner, args, dialog);

			return SendBlindTransfer(owner, args, dialog);
		}

		public Subscription SendReferResponse(ReferResponseArgs args)
		{
			Request request = callHelper.GetRequest(args.TransactionID);
			if (request == null)
				return null;

			// A subscription is created only for a successful answer whose dialog is still known;
			// otherwise null is returned, but the response is still sent.
			Subscription subscription = null;
			if (args.IsSuccessful())
			{
				ISIPDialog dialog = callHelper.GetDialog(args.DialogID);
				if (dialog != null)
					subscription = AddSubscriber(args.Owner, dialog.LocalURI, args.Contact, args.TransportInfo, args.DialogID, 0);
			}
			
			Response response = messageFactory.GenerateResponse(request, args.StatusCode, args.ReasonPhrase);
			// An Expires header is added to every response, whether it succeeds or fails.
			response.AddHeader(new ExpiresHeader(args.Expires));

			UserAgent.TransmitMessage(response);

			return subscription;
		}

		private ReferSendArgs SendBlindTransfer(IUserAgentInstance owner, ReferRequestArgs args, ISIPDialog dialog)
		{
			if (args.TransferTarget == null)
				return null;

			// Blind transfer puts the target address into Refer-To without a display name.
			ReferTo referTo = new ReferTo(new NameAddress(null, args.TransferTarget.AsAddrSpec()));

			return SendRefer(owner, dialog, args, referTo);
		}

		private ReferSendArgs SendAttendedTransfer(IUserAgentInstance owner, ReferRequestArgs args, ISIPDialog dialog)
		{
			if (args.AttendedTransferTarget == null)
				return null;

			if (args.AttendedTransferTarget.DialogID == null)
				return null;

			ISIPDialog targetDialog = dialogContainer.TryGetDialog(args.AttendedTransferTarget.DialogID);
			if (targetDialog == null)
				return null;

			AddrSpecType type;
			// A TLS transport gives a sips URI, and any other transport gives a sip URI.
			if (args.TransportInfo.Protocol == TransportType.Tls)
				type = AddrSpecType.Sips;
			else
				type = AddrSpecType.Sip;

			UriHeader[] uriHeaders = CreateUriHeaders(args.AttendedTransferTarget.DialogID);

			// Refer-To names the remote party of the target dialog and carries a Replaces URI
			// header, so the referred party can replace that dialog.
			ReferTo referTo = new ReferTo(new NameAddress(null, new AddrSpec(type, 
				targetDialog.RemoteURI.UserName, targetDialog.RemoteURI.Address, new UriParameter[0], uriHeaders)));

			return SendRefer(owner, dialog, args, referTo);
		}

		private ReferSendArgs SendRefer(IUserAgentInstance owner, ISIPDialog dialog, ReferRequestArgs args, 
			ReferTo referTo)
		{
			AddrSpec addr = args.ReferredBy.AsAddrSpec();
			ReferredByHeader referredBy = new ReferredByHeader(new NameAddress(args.Contact.DisplayName, addr));
			referredBy.ReferredUriNameAddress.EscapeDisplayName();
			
			Request request = messageFactory.GenerateMidDialogRequest(dialog, new Method(Method.SipRefer),
                args.TransportInfo);
			request.AddHeader(referTo);
			request.AddHeader(referredBy);

            // The CSeq of the new request becomes the subscription's event id, whereas answers to
            // received REFERs pass 0.
            int cseq = request.CSeq.Value;
			Subscription subscription = AddSubscriber(owner, dialog.LocalURI, args.Contact, args.TransportInfo,
			                                          args.DialogID, cseq);
			// The owner is registered by transaction before transmitting, so the REFER's response
			// can be routed back to it.
			uaContainer.AddByTransaction(request, owner);

			UserAgent.TransmitMessage(request);

			return new ReferSendArgs(request, subscription);
		}

		private Subscription AddSubscriber(IUserAgentInstance owner, SIPAddress account, SIPAddress contact, 
            TransportInfo transportInfo, DialogID dialogID, int eventID)
		{
			// Always uses the "refer" event package on the UAC side. The argument before eventID
			// is fixed at 0.
			return subscriptionManager.CreateActiveSubscription(owner, account, contact, transportInfo, "refer",
				SIPDialogSide.UAC, dialogID, 0, eventID);
		}

		private UriHeader[] CreateUriHeaders(DialogID dialogID)
		{
			ReplacesHeader replacesHeader = new ReplacesHeader(dialogID.CallID, dialogID.LocalTag, dialogID.RemoteTag);
			string uriReplacesParam = replacesHeader.ToSIPStringURIParam();
			
			// The prefix is removed and separators are percent-escaped so the value fits in a URI
			// header. For example, a string like Replaces=abc;to-tag=x becomes abc%3Bto-tag%3Dx.
			string replaces = uriReplacesParam
				.Replace("Replaces=", "")
				.Replace(";", "%3B")
				.Replace("=", "%3D");
			return new UriHeader[] { new UriHeader("Replaces", replaces) };
		}

		private void transactionContainer_TransactionError(object sender, TransactionErrorEventArgs e)
		{
			if (!e.Transaction.RequestMessage.IsRequest("REFER"))
				return;

			IBaseSIPCall call = callHelper.GetCall(e.Transaction.RequestMessage);
			if (call == null)
				return;
			ISIPReferReceiver receiver = call.GetManager<ISIPReferReceiver>();
			if (receiver == null)
				return;

			ReferResponseArgs args = new ReferResponseArgs();
			// A timeout carries no status code, so CSeq and CallID are filled in from the request
			// to let the receiver match it to its REFER.
			args.Error = SIPRequestError.TimedOut;
			args.CSeq = e.Transaction.RequestMessage.CSeq.Value;
			args.CallID = e.Transaction.RequestMessage.CallID.Value;
			
			receiver.OnResponseReceived(args);
		}
	}
}
