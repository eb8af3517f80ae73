using Ozeki.Common;

namespace Ozeki.VoIP {
	internal class SubscribeExtension : IDialogManagerExtension {
		private ITransactionContainer _transactionContainer;

		public SubscribeExtension(DependencyContainer container) {
			_transactionContainer = container.Resolve<ITransactionContainer>();
		}

		/// <summary>
		/// Every SUBSCRIBE request, matched case-insensitively, may create a dialog.
		/// </summary>
		public bool DoesCreateDialog(Request req) {
			if (req.RequestLine.Method.Type != MethodType.Extension)
				return false;

			if (req.RequestLine.Method.Token.ToUpper() != "SUBSCRIBE")
				return false;

			return true;
		}
	
		public bool IsTargetRefreshRequest(MethodType method) {
			/*
			 * If the Subscribe dialog were made with target refresh, it wouldn't 
			 * be possible to send the NOTIFY messages as it's only possible with the
			 * help of another dialog.
			 */
			return false;
		}

		public bool DoesEstablishDialog(Response resp) {
			// The response is matched by its CSeq method, because the request itself is not
			// attached.
			if (resp.CSeq.Method.Token.ToUpper() != "SUBSCRIBE")
				return false;

			// only successful responses are accepted to a SUBSCRIBE request
			if (resp.StatusLine.StatusCode != 200 && resp.StatusLine.StatusCode != 202)
				return false;

			TransactionID id = TransactionID.GetTransactionID(resp);
			AbstractTransaction transaction = _transactionContainer.GetTransaction(id);
			// Without the originating transaction the request's expiry is unknown, so no dialog is
			// established.
			if (transaction == null)
				return false;

			// unsubscribe has expires zero
			if (transaction.RequestMessage.GetSubscriptionExpires() == 0)
				return false;

			return true;
		}

		public bool IsAppropriateMessage(SIPMessage msg) {
			return false;
		}

		public bool IsDialogTerminateRequest(SIPMessage msg) {
			/*
			SUBSCRIBE dialogs use a different mechanism of termination - with an expire value
			equal to zero. We know if a dialog is terminated by checking the internal dialog's 
			status.
			*/
			return false;
		}
	}
}
