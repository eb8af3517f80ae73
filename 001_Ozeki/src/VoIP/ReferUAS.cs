/*
 * Server side of REFER. HandleRequest checks a received REFER step by step and either answers it
 * with an error or hands a filled ReferRequestArgs to the call's ISIPReferReceiver. The checks run
 * in order: a known dialog (else 481); exactly one Refer-To with a transaction ID (else 400 or
 * 481); an address in Refer-To (else 400); and an active call with a refer manager (else 481 or
 * 405). A Target-Dialog header, or a Replaces URI header in Refer-To, marks an attended transfer,
 * and such a transfer then requires a target dialog ID.
 */
using System;
using System.Linq;
using Ozeki.Common;

namespace Ozeki.VoIP
{
	public class ReferUAS: IUASExtension
	{
		private MessageFactory messageFactory;
		private IDialogContainer dialogContainer;
		private INotifySenderUA notifier;
		private SIPCallContainer callContainer;
		private ILog logger;
		private CallHelper callHelper;

		public ReferUAS(DependencyContainer container)
		{
			messageFactory = container.Resolve<MessageFactory>();
			dialogContainer = container.Resolve<IDialogContainer>();
			notifier = container.Resolve<INotifySenderUA>();
			callContainer = container.Resolve<SIPCallContainer>();
			callHelper = container.Resolve<CallHelper>();
			logger = LogManager.GetLogger("SIP.UserAgent.Refer");
		}


		public IUserAgentLayer UserAgent { get; set; }

		public bool CanHandleRequest(Request req)
		{
			if (!req.IsRequest("REFER"))
				return false;

			return true;
		}


		public void HandleRequest(Request req)
		{
			ISIPDialog dialog = dialogContainer.TryGetDialog(req);

			if (dialog == null)
			{
				logger.LogWithCode(31510, req.CallID.Value, req.CSeq.Value);
				SendCallDoesNotExist(req);
				return;
			}

			ReferTo referTo = GetReferTo(req);
			// GetReferTo has already sent the error response by the time it returns null.
			if (referTo == null)
				return;

			AddrSpec addressSpec = referTo.AddrSpec;
			if (addressSpec == null)
			{
				logger.LogWithCode(31512, req.CallID.Value, req.CSeq.Value);
				SendBadRequest(req);
				return;
			}

			ISIPReferReceiver receiver = GetReferReceiver(dialog.DialogID, req);
			// GetReferReceiver has already answered with 481 or 405 when it returns null.
			if (receiver == null)
				return;

			ReferRequestArgs args = new ReferRequestArgs();
			args.DialogID = dialog.DialogID;

			args.ReferredBy = ReferredByHeader.GetFromSIPMessage(req);
			args.TransferType = GetTransferType(req, addressSpec);
			args.TransactionID = TransactionID.GetTransactionID(req);
			args.CSeq = req.CSeq.Value;
			args.CallID = req.CallID.Value;

			// TransferTarget is filled for blind and attended transfers alike.
			args.TransferTarget = addressSpec.ToSIPAddress();

			if (args.TransferType == TransferType.AttendedTransfer)
			{
				DialogID targetDialogID = GetTargetDialogID(req, addressSpec);

				if (targetDialogID == null)
				{
					SendBadRequest(req);
					return;
				}
				
				args.AttendedTransferTarget = callHelper.GetCall(targetDialogID);
				// The parsed target dialog ID is passed along with the call that was looked up
				// from it.
				args.AttendedTransferTargetDialogID = targetDialogID;
			}

			receiver.OnRequestReceived(args);
		}

		private DialogID GetTargetDialogID(Request req, AddrSpec referTo)
		{
			// get dialog ID from different places of the request
			// look at the header
			DialogID targetDialogID = TargetDialogHeader.GetFromSIPMessage(req);
			// Target-Dialog takes precedence over a Replaces URI header when both are present.
			if (targetDialogID != null)
				return targetDialogID;
			// look at the uri header in which the replaces param is placed
			targetDialogID = GetTargetFromReferTo(referTo);
			if (targetDialogID != null)
				return targetDialogID;
			return null;
		}

		private void SendBadRequest(Request request)
		{
			Response response = messageFactory.GenerateResponse(request, ResponseCode.BadRequest);
			UserAgent.TransmitMessage(response);
		}


		private void SendCallDoesNotExist(Request request)
		{
			Response response = messageFactory.GenerateResponse(request, ResponseCode.CallLegOrTransactionDoesNotExist);
			UserAgent.TransmitMessage(response);
		}

		private ReferTo GetReferTo(Request req)
		{
			var referTos = req.GetHeaders<ReferTo>();
			// Zero Refer-To headers and several Refer-To headers both get 400.
			if (referTos.Count != 1)
			{
				logger.LogWithCode(31511, req.CallID.Value, req.CSeq.Value, referTos.Count);
				SendBadRequest(req);
				return null;
			}

			ReferTo referTo = referTos[0];
			// even if refer-to is not empty the transaction (which refer-to should be tied to) can be missing
			// then we have to send error "transactionDoesNotExist"
			if (TransactionID.GetTransactionID(req) == null) 
			{
				SendCallDoesNotExist(req);
				return null;
			}

			return referTo;
		}

		private ISIPReferReceiver GetReferReceiver(DialogID dialogID, Request req)
		{
			IBaseSIPCall call = callContainer.TryGetActiveCall(dialogID);
			if (call == null)
			{
				logger.LogWithCode(31513, req.CallID.Value, req.CSeq.Value);
				SendCallDoesNotExist(req);
				return null;
			}

			ISIPReferReceiver receiver = call.GetManager<ISIPReferReceiver>();
			if (receiver == null)
			{
				// A call that has no refer manager gets 405.
				Response response = messageFactory.GenerateResponse(req,
					ResponseCode.MethodNotAllowed, false);
				UserAgent.TransmitMessage(response);
				return null;
			}

			return receiver;
		}

		private DialogID GetTargetFromReferTo(AddrSpec addressSpec)
		{
			if (addressSpec.UriHeaders != null)
			{
				// The URI header name is matched case-insensitively, and only the first Replaces
				// header is used.
				UriHeader replaces = addressSpec.UriHeaders.FirstOrDefault((item) => item.Name.ToLowerInvariant() == "replaces");
				if (replaces != null)
				{
					// unescape replaces uri header value
					string[] parts = Uri.UnescapeDataString(replaces.Value).Split(new[] { ';' });
					// Example: abc%3Bto-tag%3D1%3Bfrom-tag%3D2 unescapes to
					// abc;to-tag=1;from-tag=2 and splits into three parts: the call ID abc,
					// followed by the two tags in either order.
					if (parts.Length < 3)
						return null;

					string callID = parts[0];
					string fromTag = null;
					string toTag = null;

					// Only parts 1 and 2 are inspected, so any further parameters are ignored; if
					// either tag is missing from those two parts, the result is null.
					for (int i = 1; i < 3; ++i)
					{
						if (parts[i].Contains("from-tag="))
							fromTag = parts[i].Replace("from-tag=", string.Empty);
						else if (parts[i].Contains("to-tag="))
							toTag = parts[i].Replace("to-tag=", string.Empty);
					}

					if (fromTag == null || toTag == null)
						return null;

					// The from-tag goes in as the second argument and the to-tag as the third.
					return new DialogID(callID, fromTag, toTag);
				}
			}

			return null;
		}

		private TransferType GetTransferType(Request req, AddrSpec addrSpec)
		{
			// A Target-Dialog header alone makes the transfer attended, and it is checked before
			// the Refer-To URI headers.
			if (TargetDialogHeader.GetFromSIPMessage(req) != null)
				return TransferType.AttendedTransfer;

			if (addrSpec.UriHeaders == null)
				return TransferType.BlindTransfer;

			if (addrSpec.UriHeaders != null)
			{
				// Otherwise a Replaces URI header, in any letter case, marks an attended transfer,
				// and anything else is a blind transfer.
				if (addrSpec.UriHeaders.Any(uriHeader => uriHeader.Name.ToLowerInvariant() == "replaces"))
					return TransferType.AttendedTransfer;
			}

			return TransferType.BlindTransfer;
		}
	}
}
