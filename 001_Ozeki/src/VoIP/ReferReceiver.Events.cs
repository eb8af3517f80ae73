/*
 * Event arguments for incoming transfer requests. The base class keeps the request together with
 * its dialog and transaction IDs, all set once through its constructor. The blind variant adds the
 * address to transfer to. The attended variant adds the existing dialog whose party should be
 * connected instead.
 */
using System;

namespace Ozeki.VoIP
{
	public class AttendedTransferRequestEventArgs : BaseTransferRequestEventArgs
	{
		public ISIPDialog TargetDialog { get; private set; }

		public AttendedTransferRequestEventArgs(Request req, DialogID dialogID, TransactionID transactionID, 
			ISIPDialog targetDialog)
			: base(req, dialogID, transactionID)
		{
			TargetDialog = targetDialog;
		}
	}

	public class BaseTransferRequestEventArgs : EventArgs
	{
		public Request Request { get; private set; }
		public DialogID DialogID { get; private set; }
		public TransactionID TransactionID { get; private set; }

		
		public BaseTransferRequestEventArgs(Request req, DialogID dialogID, TransactionID transactionID)
		{
			Request = req;
			DialogID = dialogID;
			TransactionID = transactionID;
		}
	}

	public class BlindTransferRequestEventArgs : BaseTransferRequestEventArgs
	{
		public AddrSpec Target { get; private set; }

		public BlindTransferRequestEventArgs(Request req, DialogID dialogID, TransactionID transactionID, AddrSpec target)
			: base(req, dialogID, transactionID)
		{
			Target = target;
		}
	}

}
