/*
 * Registers the PBX log message catalogue with LogManager, where each entry pairs a log level and
 * a numeric code with a composite-format template. A static flag makes a completed registration
 * run only once per process. The entries cover authentication (83000–83029), registration (84000),
 * session routing (83500–83524), the session itself, and third-party call control; the last two
 * share the 85000 range.
 */
namespace Ozeki.VoIP
{
    using Ozeki.Common;

    public static class PBXLogSource
    {
        /// <summary>
        /// Every registration is an independent call, and the block comments only group them. Codes
        /// are not registered in numeric order, so the order of the calls carries no meaning.
        /// </summary>
        public static void RegisterLogCodes()
        {
            // The flag is set only after the last registration. A run that throws part way leaves
            // it false, and the next call then registers everything again, including entries
            // already added.
            if (registered)
                return;

            // PBXAuthenticator
            LogManager.RegisterLogMessage(LogLevel.Trace, 83000, "Add nonce. RemoteEndPoint:{0}, Nonce:{1}, Method:{2}");
            // The authentication block uses every code from 83000 to 83029 with none skipped, so a
            // new authenticator message needs a code outside that range. Here 83004 is registered
            // before 83002, and 83014 before 83013.
            LogManager.RegisterLogMessage(LogLevel.Trace, 83001, "Get nonce. RemoteEndPoint:{0}, Method:{1}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 83004, "Remove nonce: remoteEndPoint:{0}, method:{1}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 83002, "Nonce timer elapsed");
            // Placeholders are numbered from {0} in composite-format style, so 83000 above takes
            // three values: endpoint, nonce and method, in that order.
            LogManager.RegisterLogMessage(LogLevel.Debug, 83003, "New nonce generated: {0}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 83005, "Message is response, skipping authentication");
            LogManager.RegisterLogMessage(LogLevel.Trace, 83006, "Request does not require authentication. Method:{0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 83007, "Authenticating request. AuthID:{0}, CSeq:{1} {2}, CallID:{3}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 83008, "Endpoint is authenticated, skipping authentication. AuthID:{0}");
            // The Warning-level entries 83009 to 83016 cover a missing authorization header and
            // each missing field inside it; every one of them takes only the AuthID as {0}.
            LogManager.RegisterLogMessage(LogLevel.Warning, 83009, "No authorization header found in SIP message. AuthID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 83010, "Invalid auth header: no 'credentials' found. AuthID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 83011, "Invalid auth header: no 'username' found. AuthID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 83012, "Invalid auth header: no 'uri' found. AuthID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 83014, "Invalid auth header: no 'realm' found. AuthID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 83013, "Invalid auth header: no 'nonce' found. AuthID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 83015, "Invalid auth header: no 'response' found. AuthID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 83016, "Nonce is stale in received authorization. AuthID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 83017, "Processing request with authorization header. AuthID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 83018, "Authentication error. No authentication result given. AuthID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 83019, "Authentication succeeded. AuthID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 83020, "Authentication failed. AuthID:{0}");
            // These four Trace entries name the SIP response being sent (401, 407, 403 or 503) and
            // differ only in code and text.
            LogManager.RegisterLogMessage(LogLevel.Trace, 83021, "Sending 401 Unauthorized. AuthID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 83022, "Sending 407 Proxy Authentication. AuthID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 83023, "Sending 403 Forbidden. AuthID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 83024, "Sending 503 Service Unavailable. AuthID:{0}");
            // 83029 is registered between 83024 and 83025, another place where list order and
            // numeric order differ.
            LogManager.RegisterLogMessage(LogLevel.Trace, 83029, "Mid-dialog request with same none. AuthID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Info, 83025, "Invalid request authentication info given");
            LogManager.RegisterLogMessage(LogLevel.Trace, 83028, "Valid password sent in response field. AuthID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Info, 83026, "Cannot get MD5 response string. AuthID:{0}");
            // This is the only authentication entry with three placeholders: the AuthID, the
            // response the client sent and the value computed locally, in that order.
            LogManager.RegisterLogMessage(LogLevel.Warning, 83027, "Bad password given in response field or the client computed the response incorrectly. AuthID:{0}, Response:{1}, Computed:{2}");

            // PBXRegistrar
            LogManager.RegisterLogMessage(LogLevel.Debug, 84000, "REGISTER request received. Expires:{0}, Contact:{1}");

            // PBXSessionManager
            LogManager.RegisterLogMessage(LogLevel.Debug, 83500, "Session mode changed to {0}");
            // Session manager codes run from 83500 to 83524 with every number used, interleaved
            // rather than sorted.
            LogManager.RegisterLogMessage(LogLevel.Debug, 83501, "Default ring time changed to {0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 83502, "Dial plan provider changed. Name:{0}, Hash:{1}");
            // 83504 takes four values: session ID, caller, caller ID and dialed number.
            LogManager.RegisterLogMessage(LogLevel.Trace, 83504, "Session ID generated. SessionID:{0}, Caller:{1}, CallerID:{2}, Dialed:{3}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 83506, "Routing call. Caller:{0}, CallerID:{1}, DialedNumber:{2}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 83503, "Dialed number was empty");
            LogManager.RegisterLogMessage(LogLevel.Trace, 83520, "Retrieving destination from dial plan");
            LogManager.RegisterLogMessage(LogLevel.Warning, 83505, "Maximum depth reached in the dial plan");
            // 83511 and 83507 share the text "No destination found", and only 83507 carries the
            // destination as {0}, so the code rather than the text tells them apart.
            LogManager.RegisterLogMessage(LogLevel.Warning, 83511, "No destination found");
            LogManager.RegisterLogMessage(LogLevel.Debug, 83521, "Destination retrieved from dial plan. Type:{0}");
            // There are two retrieval entries: 83521 logs only the destination type, while 83524
            // logs the extension ID, caller ID and dialed number.
            LogManager.RegisterLogMessage(LogLevel.Debug, 83524, "Destination retrieved from dial plan. ExtensionID:{0}, CallerID:{1}, DialedNumber:{2}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 83508, "Disconnecting call");
            LogManager.RegisterLogMessage(LogLevel.Info, 83509, "Loop detected in dial plan");
            LogManager.RegisterLogMessage(LogLevel.Warning, 83510, "No destination given for {0}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 83507, "No destination found. Destination:{0}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 83512, "Cannot create call for callee. ExtensionID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Info, 83513, "Cannot create session (session already exists)");
            LogManager.RegisterLogMessage(LogLevel.Warning, 83514, "Multiple transferring session exists. Count:{0}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 83515, "Blind transfer is not allowed between the transferee and target");
            LogManager.RegisterLogMessage(LogLevel.Warning, 83516, "Attended transfer is not allowed between the transferee and target");
            // Blind and attended transfer entries take the same four values in the same order:
            // session ID, transferor, transferee and target.
            LogManager.RegisterLogMessage(LogLevel.Debug, 83518, "Blind transferring. SessionID:{0}, Transferor:{1}, Transferee:{2}, Target:{3}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 83517, "Attended transferring. SessionID:{0}, Transferor:{1}, Transferee:{2}, Target:{3}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 83519, "Redirecting session. SessionID:{0}, Target:{1}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 83522, "Re-routing session. SessionID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 83523, "Redirected. Target:{0}");

            // PBXSession 
            LogManager.RegisterLogMessage(LogLevel.Debug, 85000, "Session created. Caller:{0}, CallerID:{1}, Callee:{2}, DialedNumber:{3}, MasterID:{4}, ParentID:{5}, SessionMode:{6}, CreationMode:{7}, CallerLegID:{8}, CalleeLegID:{9}");
            // The session block starts with 85000 just above, whose template has ten placeholders,
            // {0} to {9}, the most of any entry in this method.
            LogManager.RegisterLogMessage(LogLevel.Debug, 85023, "Session started");
            LogManager.RegisterLogMessage(LogLevel.Error, 85030, "State changing from {0} to {1}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 85029, "State changed to {0}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85032, "Ring duration updated. Duration:{0}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 85044, "Session ID is not set, generating new Session ID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 85045, "Ringing time elapsed");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85074, "Closing session (internal)");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85046, "Started with attended transfer");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85047, "Started with blind transfer");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85048, "Started without transfer");
            LogManager.RegisterLogMessage(LogLevel.Warning, 85049, "{0} call has already ended");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85050, "Ring timer stopped");
            // 85051 takes the new P2P state first and a start value second.
            LogManager.RegisterLogMessage(LogLevel.Trace, 85051, "Changing P2P state to {0}, start:{1}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85069, "Changing {0} event handling state to {1}");
            // 85052 and 85053 form a BEGIN/END pair with one placeholder each.
            LogManager.RegisterLogMessage(LogLevel.Error, 85052, "(BEGIN) {0}");
            LogManager.RegisterLogMessage(LogLevel.Error, 85053, "(END) {0}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85066, "Changing relay subsession state to {0}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85067, "{0} subsession state changed {1}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85068, "Relay call created for {0}");
            LogManager.RegisterLogMessage(LogLevel.Info, 85061, "{0} has no media description. Aborting call.");
            LogManager.RegisterLogMessage(LogLevel.Debug, 85028, "Closed");
            // The transfer request and perform entries all take transferor, transferee and target
            // in that order; the attended and blind variants differ only by code and text.
            LogManager.RegisterLogMessage(LogLevel.Debug, 85058, "Attended transfer requested. Transferor:{0}, Transferee:{1}, Target:{2}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 85059, "Blind transfer requested. Transferor:{0}, Transferee:{1}, Target:{2}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 85027, "Performing attended transfer. Transferor:{0}, Transferee:{1}, Target:{2}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 85060, "Performing blind transfer. Transferor:{0}, Transferee:{1}, Target:{2}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85024, "Accepting transfer");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85054, "Transfer accepted");
            LogManager.RegisterLogMessage(LogLevel.Warning, 85055, "Cannot accept transfer: no transfer is in progress");
            LogManager.RegisterLogMessage(LogLevel.Info, 85056, "Transfer rejected: another transfer is in progress");
            LogManager.RegisterLogMessage(LogLevel.Info, 85057, "Attended transfer rejected: other session not found");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85025, "Rejecting transfer");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85026, "Notifying transfer state. State:{0}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85062, "Setting transfer to {0}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85063, "Accepting {0} transfer");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85034, "Relay session created. Mode:{0}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85035, "P2P session created");
            // 85034 takes the relay mode, while its P2P counterpart 85035 takes no values.
            LogManager.RegisterLogMessage(LogLevel.Debug, 85036, "Setting session to {0} mode");
            LogManager.RegisterLogMessage(LogLevel.Warning, 85037, "P2P switch fail. Error:{0}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85038, "Switching subsession to {0}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85039, "Unable to switch to relay. {0}");
            // Among the scheduler entries 85040 to 85043, enqueued, finished and executed each
            // take two values, while the reset entry takes none.
            LogManager.RegisterLogMessage(LogLevel.Trace, 85040, "Task enqueued: {0} {1}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85041, "Scheduler reseted");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85042, "Task finished: {0} {1}");
            LogManager.RegisterLogMessage(LogLevel.Trace, 85043, "Task executed: {0} {1}");

            // Third-party calls
            LogManager.RegisterLogMessage(LogLevel.Warning, 85002, "Third-party transfer failed. Invalid target given. Transferor:{0}, Target:{1}");
            // Third-party entries draw codes from the same 85000 range as the session block, so a
            // new code has to be checked against both blocks. Within this method, 85001 and 85031
            // are the only unused numbers between 85000 and 85074.
            LogManager.RegisterLogMessage(LogLevel.Warning, 85004, "Third-party blind transfer failed. The session is not in active state. Transferor:{0}, Target:{1}, State:{2}");
            // 85004 adds the session state as a third value after transferor and target, while
            // 85005 takes only target and state.
            LogManager.RegisterLogMessage(LogLevel.Debug, 85003, "Third-party blind transfer requested. Transferor:{0}, Transferee:{1}, Target:{2}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 85005, "Third-party attended transfer failed. The session is not in active state. Target:{0}, State:{1}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 85006, "Third-party attended transfer failed. The other session does not exists. Target:{0}");
            // 85007 is the only third-party transfer entry with four values, and it ends with the
            // target session ID.
            LogManager.RegisterLogMessage(LogLevel.Debug, 85007, "Third-party attended transfer requested. Transferor:{0}, Transferee:{1}, Target:{2}, TargetSessionID:{3}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 85008, "Third-party hold requested");
            // 85064 and 85065 each take one value, a failure detail, and are registered with the
            // same text under different codes.
            LogManager.RegisterLogMessage(LogLevel.Warning, 85064, "Third-party hold failed. {0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 85009, "Third-party unhold requested");
            LogManager.RegisterLogMessage(LogLevel.Warning, 85065, "Third-party hold failed. {0}");
            // The forward entries are 85033 for the request, 85010 for an invalid target and 85011
            // for the wrong state; 85011 also takes the state as its second value.
            LogManager.RegisterLogMessage(LogLevel.Debug, 85033, "Third-party forward requested. Target:{0}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 85010, "Third-party forward failed. Invalid target. Target:{0}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 85011, "Third-party forward failed. The session is not in ringing state. Target:{0}, State:{1}");
            // 85012 takes the key first and the party second.
            LogManager.RegisterLogMessage(LogLevel.Debug, 85012, "Third-party send DTMF requested. Key:{0}, Party:{1}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 85013, "Third-party BYE requested");
            LogManager.RegisterLogMessage(LogLevel.Debug, 85014, "Third-party session abort requested");
            // Audio and video connect entries take party, receiver and receiver ID. Each
            // Debug-level success has a Warning-level failure twin, for example 85015 for
            // connected and 85017 for cannot connect.
            LogManager.RegisterLogMessage(LogLevel.Debug, 85015, "Audio receiver connected. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 85017, "Cannot connect audio receiver. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 85016, "Audio receiver disconnected. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 85018, "Cannot disconnect audio receiver. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 85019, "Audio sender connected. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 85020, "Cannot connect audio sender. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 85021, "Audio sender disconnected. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 85022, "Cannot disconnect audio sender. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            // Video receiver entries 85070 to 85073 follow the same three-value pattern; no video
            // sender entries are registered in this method.
            LogManager.RegisterLogMessage(LogLevel.Debug, 85070, "Video receiver connected. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 85071, "Cannot connect video receiver. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 85072, "Video receiver disconnected. Party:{0}, Receiver:{1}, ReceiverID:{2}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 85073, "Cannot disconnect Video receiver. Party:{0}, Receiver:{1}, ReceiverID:{2}");

            // Set last so that it marks a complete run, which the check at the top relies on.
            registered = true;
        }

        /// <summary>
        /// Static, so the guard applies across the whole type rather than per object, and it starts
        /// false.
        /// </summary>
        private static bool registered;
    }
}
