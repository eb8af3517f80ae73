/*
 * Mutable bag describing a REFER in either direction. ReferUAS fills it from a received request.
 * ReferUAC reads it to build an outgoing one, choosing attended transfer when
 * AttendedTransferTarget is set and blind transfer otherwise.
 */
using System;

namespace Ozeki.VoIP
{
	public class ReferRequestArgs : EventArgs
	{
		public DialogID DialogID { get; set; }
		public SIPAddress Contact { get; set; }
		public Ozeki.Network.TransportInfo TransportInfo { get; set; }
		public SIPAddress ReferredBy { get; set; }
		public SIPAddress TransferTarget { get; set; }
		public IBaseSIPCall AttendedTransferTarget { get; set; }
		public DialogID AttendedTransferTargetDialogID { get; set; }
		public TransactionID TransactionID { get; set; }
		public TransferType TransferType { get; set; }
		public int CSeq { get; set; }
		public string CallID { get; set; }
	}
}
