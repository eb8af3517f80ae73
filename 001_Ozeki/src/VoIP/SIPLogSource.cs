/*
 * Provides two static helpers for SIP logging. One shortens a Call-ID for compact log text. The
 * other registers, with LogManager, the level and format string for each SIP-related log event
 * code, guarded so it runs only once. Judging by their messages, the codes fall into transport and
 * message traffic (300xx), transactions (305xx), dialogs (310xx) and call handling (315xx).
 */
namespace Ozeki.VoIP
{
    public static class SIPLogSource
    {
		/// <summary>
		/// Static, so it is shared by all callers for the life of the process; false means the
		/// codes below have not been registered yet.
		/// </summary>
		private static bool registered = false;

		/// <summary>
		/// Returns at most the first seven characters: a ten-character "abcdefghij" yields
		/// "abcdefg", while a Call-ID of seven or fewer characters comes back unchanged. A null
		/// callID throws NullReferenceException at the Length check.
		/// </summary>
		public static string GetCompactCallID(string callID)
		{
			string textCallID = callID;
			if (callID.Length > 7)
				textCallID = callID.Substring(0, 7);
			return textCallID;
		}

	    public static void RegisterLogCodes()
		{
		    // Any call after the first completed run returns here without registering anything.
		    if (registered)
		    {
		        return;
		    }
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 31502, "{0}");
            // Codes 30000 to 30006 cover SIP transport creation, connection, removal, closing,
            // incoming connections and listen failures. Each format's numbered placeholders expect
            // that many arguments; for example, 30005 uses five: remote host and port, local host
            // and port, and protocol.
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Debug, 30000, "Client SIP transport created: {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Debug, 30001, "Server SIP transport created: {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 30002, "SIP transport connected. Success:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 30003, "SIP transport removed: {0}, Success:{1}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Debug, 30004, "SIP transports closed");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Debug, 30005, "SIP connection received. from {0}:{1}, Local:{2}:{3}, Protocol:({4})");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Error, 30006, "Cannot listen SIP port on {0} {1}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 30011, "Invalid SIP message received from {0}:{1} ({2}), Message:{3}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 30012, "Could not parse SIP message: {0}");
            // 30009 and 30007 use LogLevel.SIP with a bare "{0}" format, so the raw message text
            // passes through unchanged; InternalSIPMessageLogger forwards exactly these two codes.
            // 30010 and 30008 describe the same traffic with endpoint details at Info level.
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.SIP, 30009, "{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 30010, "SIP message received from {0}:{1} ({2}): \r\n{3}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.SIP, 30007, "{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 30008, "Sending SIP message to {0}:{1} ({2}): \r\n{3}");
            // Codes 30013 to 30018 record manipulators being set and the original and modified
            // text of outgoing and incoming SIP and SDP messages.
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Debug, 30013, "SIP message manipulator set: {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Debug, 30014, "SDP message manipulator set: {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 30015, "Outgoing SIP message modified. Original:{0}. Modified:{1}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 30016, "Outgoing SDP modified. Original:{0}. Modified:{1}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 30018, "Incoming SIP message modified. Original:{0}. Modified:{1}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 30017, "Incoming SDP modified. Original:{0}. Modified:{1}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Error, 30019, "Unhandled exception: {0} {1} {2}");
            // The 305xx block covers the transaction layer: discarded or unhandled messages,
            // missing transactions, client and server transaction creation, state changes, sends,
            // receipts, ACKs, termination and errors. Several of these take a transaction ID as
            // {0}.
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Notice, 30500, "Message has been discarded. TID:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Error, 30501, "Received response was unhandled. TID:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Error, 30502, "Received request was unhandled. TID:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Error, 30505, "No transaction found when sending response. TID:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Error, 30506, "No server transaction found when sending SIP response. TID:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 30507, "Error while sending request. Client transaction already exists. TID:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Debug, 30508, "Invite client transaction created");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Debug, 30509, "Non-Invite client transaction created");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Debug, 30510, "Invite server transaction created");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Debug, 30511, "Non-Invite server transaction created");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Debug, 30512, "State changed. State:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 30513, "Sending SIP message from transaction: {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 30514, "Transaction received SIP message: {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 30515, "Sending ACK to response {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Debug, 30503, "Transaction terminated");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Debug, 30504, "Transaction error occurred: {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Notice, 30516, "No transaction ID found in received SIP message. Call-ID:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 30517, "Pass message to TU. Message:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Error, 30518, "Could not send SIP message to remote host. RemoteAddress:{0}, RemotePort:{1}, Protocol:{2}, Message:{3}");

            // The 310xx block covers dialogs: creation failures when no Contact address is found,
            // UAC and UAS creation, state changes, termination, local and remote CSeq tracking,
            // and processing of requests and responses.
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Error, 31000, "Error while creating UAS dialog. Contact address not found. TID: {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Error, 31001, "Error while creating UAC dialog. Contact address not found. TID: {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Error, 31002, "Mid-dialog response received to a terminated dialog. TID: {0}");

            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Debug, 31003, "Dialog created (UAC). Status code:{0}, State:{1}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Debug, 31004, "Dialog created (UAS). Status code:{0}, State:{1}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Debug, 31005, "State changed from {0} to {1}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Debug, 31006, "Dialog terminated. Reason:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 31011, "Local CSeq increased to {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 31014, "Remote CSeq changed to {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 31008, "Processing incoming request: {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 31007, "Processing incoming response: {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 31010, "Processing outgoing request: {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 31009, "Processing outgoing response: {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Error, 31012, "Invalid contact in response");
            // Logged at Notice with the stored remote CSeq, the request method and the lower CSeq
            // that the request carried.
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Notice, 31013, "Received request CSeq is less than previous. RemoteCSeq:{0}, RequestMethod:{1}, RequestCSeq:{2}");

            // The 315xx block covers call handling: message dispatch, incoming calls, REFER
            // failures, and CANCEL requests whose original request is missing or is not an INVITE.
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 31500, "Processing received SIP message. TID:{0}, Handler:{1}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Info, 31501, "Message not handled. TID:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Debug, 31503, "Incoming call received. CallID:{0}, CSeq:{1}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Notice, 31510, "Cannot find dialog for REFER request. CallID:{0}, CSeq:{1}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Notice, 31511, "SIP message contained zero or more Refer-To headers. CallID:{0}, CSeq:{1}, Count:{2}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Notice, 31512, "Invalid AddrSpec in Refer-To header. CallID:{0}, CSeq:{1}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Notice, 31513, "Call not found to received REFER request. CallID:{0}, CSeq:{1}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Error, 31514, "Call was not handled. Invite receiver is not specified.");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Error, 31515, "Cannot find original request for CANCEL request. CSeq:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(LogLevel.Notice, 31516, "Non-INVITE request found for CANCEL request. CSeq:{0}");
            // Set last, so the early return above only applies once every code has been
            // registered.
            registered = true;
        }
    }
}
