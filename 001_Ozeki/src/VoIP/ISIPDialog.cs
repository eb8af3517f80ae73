using Ozeki.Network;

namespace Ozeki.VoIP
{
	/// <summary>
	/// Interface for SIP Dialog
	/// </summary>
	public partial interface ISIPDialog
	{
		/// <summary>
		/// Gets the reason of the dialog termination
		/// </summary>
		DialogTerminationReason? TerminationReason { get; }

		/// <summary>
		/// Gets the dialog id
		/// </summary>
		DialogID DialogID { get; }

		/// <summary>
		/// Gets the dialog state
		/// </summary>
		SIPDialogState DialogState { get; }

		/// <summary>
		/// Gets transaction id of last 2xx INVITE response that was sent or received with
		/// this dialog
		/// </summary>
		TransactionID LastRemoteInviteTransactionID { get; }

		/// <summary>
		/// Gets transaction id of last 2xx INVITE response that was sent or received with
		/// this dialog
		/// </summary>
		TransactionID LastLocalInviteTransactionID { get; }

		/// <summary>
		/// Gets the SIP request message that has been used to create the dialog
		/// </summary>
		Request RequestMessage { get; }

		/// <summary>
		/// Gets the local URI
		/// To header for UAS, From header for UAC
		/// </summary>
		SIPAddress LocalURI { get; }

		/// <summary>
		/// Gets the remote URI
		/// From header for UAS, To header for UAC
		/// </summary>
		SIPAddress RemoteURI { get; }

		/// <summary>
		/// Gets the remote target URI which may be updated during the dialog
		/// </summary>
		SIPAddress RemoteTarget { get; }

		/// <summary>
		/// Gets the local sequence number
		/// </summary>
		int LocalCSeq { get; }

		/// <summary>
		/// Gets the remote sequence number
		/// </summary>
		int RemoteCSeq { get; }


		/// <summary>
		/// Gets the route set for requests in dialog
		/// </summary>
		System.Collections.Generic.List<RecRoute> RouteSet { get; }

		/// <summary>
		/// Gets whether secure transport has been used to achieve the messages
		/// </summary>
		bool SecureFlag { get; }

		/// <summary>
		/// Gets the contact address for incoming requests
		/// </summary>
		SIPAddress ContactAddress { get; }

		/// <summary>
		/// Gets the contact address for outgoing requests
		/// </summary>
		RemoteDialogContactInfo RemoteContactInfo { get; }

		/// <summary>
		/// This events is fired in client mode when an message has been sent for this dialog
		/// </summary>
		event System.EventHandler<SIPMessage> MessageSent;

		/// <summary>
		/// This events is fired in client mode when an message has been received for this dialog
		/// </summary>
		event System.EventHandler<SIPMessage> MessageReceived;

		/// <summary>
		/// This event is fired when the dialog has been terminated
		/// </summary>
		event System.EventHandler<DialogTerminatedArgs> Terminated;

		/// <summary>
		/// This event is fired when the remote endpoint changes over the same dialog. This may happen
		/// if the remote endpoint is under load balancing.
		/// </summary>
		event System.EventHandler<DialogTransportChangedEventArgs> RemoteTransportChanged;

		/// <summary>
		/// Handles the message which was received with this dialog
		/// </summary>
		/// <param name="request">SIP request message which should be handled</param>
		void HandleReceivedRequest(Request request);

		/// <summary>
		/// Handles the received SIP response message
		/// </summary>
		/// <param name="resp">Response message, which will be handled</param>
		void HandleReceivedResponse(Response resp);

		/// <summary>
		/// Handles the request message to be sent by the client
		/// </summary>
		/// <param name="req">Transmit message</param>
		void HandleTransmitRequest(Request req);

		/// <summary>
		/// Handles the response message to be sent by the client
		/// </summary>
		/// <param name="resp">Transmit message</param>
		void HandleTransmitResponse(Response resp);

		/// <summary>
		/// Increments the local sequence number for RemoteSequenceNumber property
		/// </summary>
		/// <returns>Return the new sequence number</returns>
		int IncrementLocalSequenceNumber();

		/// <summary>
		/// Terminates the current dialog with Normal termination reason.
		/// </summary>
		void Terminate(DialogTerminationReason reason = DialogTerminationReason.Normal);
	}
}
