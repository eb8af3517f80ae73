/*
 * Registers the message templates for the VoIP log codes with LogManager. Each template pairs a
 * code with a log level and a format string whose numbered placeholders take the arguments
 * supplied when that code is logged. A static flag makes later calls return at once after one
 * complete run.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    /// <summary>
    /// Handled logging by specifing sourceid, code, format
    /// </summary>
    public static class VoIPLogSource
    {
        /// <summary>
        /// Set true only after every registration below has run. If one throws, the flag stays
        /// false and the next call starts again from the top.
        /// </summary>
        static bool registered = false;

        public static void RegisterLogCodes()
        {
            // Repeat calls return here without registering anything.
            if (registered)
                return;

            // The template is just "{0}", so the single argument is the whole message.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Debug, (int)LogCodesVoIP.SendKeyPress_01, "{0}");
            // Configuration changes for DTMF mode and send codec are logged at Information with
            // one argument each.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.SetDtmfMode_01, "DTMF signalling mode updated. Mode:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.SetSendCodec_01, "Send codec changed. Codec:{0}");

            // The three SetupMediaChannel templates take two, three and one arguments in turn.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.SetupMediaChannel_01, "Checking whether decode is required. MediaType:{0}, Required:{1}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.SetupMediaChannel_02, "Setting inbound media types. SourceID:{0}, MediaType:{1}, Types:{2}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.SetupMediaChannel_03, "Media channel created. MediaType:{0}");

            // Two forms of the registration-state message exist: _01 takes two arguments, and _02
            // takes three, adding an error and a reason.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.ChangeClientRegistrationState_01, "Registration state changed: {0} ({1})");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.ChangeClientRegistrationState_02, "Registration state changed: {0}, Error:{1}, Reason:{2}");

            // Six placeholders. {4} and {5} sit side by side after KeepAlive, so two values are
            // printed there.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.Constructor_02, "SIP line created. Transport:{0}, Expires:{1}, NAT:{2} (auto-detect:{3}), KeepAlive:{4} {5}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.Dispose_01, "SIP line disposed");
            // Fixed text with no placeholders, so any arguments passed do not appear in it.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.OnSocketError_01, "Cannot connect to remote host. Check SIP account domain/outbound proxy settings");    
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.RegisterState_Registering_01, "Sending re-REGISTER request");
            // The 423 case logs Min-Expires at Debug, while an invalid expiration value is logged
            // at Error.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Debug, (int)LogCodesVoIP.RegisterState_Registering_02, "Expires interval too small (423). Min-Expires:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Error, (int)LogCodesVoIP.RegisterState_Registering_03, "Invalid expiration time value: {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Debug, (int)LogCodesVoIP.RegisterState_Registering_04, "Setting re-registration timer to {0} sec");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Debug, (int)LogCodesVoIP.SendKeepAliveMessage_01, "Sending keep-alive request: {0} ({1})");

            // An invalid keep-alive interval is logged at Error. Accepted interval and mode
            // changes are logged at Information.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Error, (int)LogCodesVoIP.SetKeepAlive_01, "Invalid keep-alive interval value: {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.SetKeepAlive_02, "Keep-alive interval changed to {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.SetKeepAlive_03, "Keep-alive mode changed to {0}");

            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Debug, (int)LogCodesVoIP.SendOptions_01, "Sending OPTIONS request");

            // Five arguments, including the message Content, which is written at Information
            // level.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.SendText_01, "Sending instant message. ID:{0}, Sender:{1}, Recipient:{2}, Content:{3}, ContentType:{4}");
            // Same text as InstantMessageSender_SendTextError_01 further down. Only the code tells
            // the two apart.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Warning, (int)LogCodesVoIP.TextSender_SendTextError_01, "Error when sending SIP instant message. ID:{0}, StatusCode:{1}, Reason:{2}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.OnIncomingTextMessage_01, "Instant message received. Sender:{0}, Content:{1}, ContentType:{2}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.OnNotificationReceived_01, "Message-summary package received");

            // Subscription create, close and state change all carry the event name as {0}.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.AddSubscription_01, "Creating subscription. Event:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.RemoveSubscription_01, "Closing subscription. Event:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.OnSubscriptionStateChanged_01, "Subscription state changed. Event:{0}, State:{1}");

            // Failure to create a call is logged at Error with line state and dial string. An
            // empty dial string uses Dial_02 at Warning.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Error, (int)LogCodesVoIP.Dial_01, "Cannot create phone call. LineState:{0}, Dial:{1}");


            // Placeholders are out of order: the first argument fills Incoming, which is printed
            // last. For example, arguments (true, Audio, 1000) read "CallType:Audio, Other:1000,
            // Incoming:True".
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.Constructor_01, "Call created. CallType:{1}, Other:{2}, Incoming:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.Start_01, "Starting call");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Debug, (int)LogCodesVoIP.Answer_01, "Answering call. CallType:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Debug, (int)LogCodesVoIP.Reject_01, "Rejecting call. Reason:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Debug, (int)LogCodesVoIP.OnMediaOfferReceived_01, "Media offer received. SessionVersion:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Debug, (int)LogCodesVoIP.OnMediaAnswerReceived_01, "Media answer received. CSeq:{0}, Early:{1}");
            // Same single CSeq argument as the media answer message above, but this text marks the
            // answer as carried in ACK.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Debug, (int)LogCodesVoIP.OnSessionProgress_01, "Media answer received in ACK. CSeq:{0}");
            
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Debug, (int)LogCodesVoIP.Cancel_01, "Cancelling call");

            // CallState_01 logs both old and new state at Debug. CallState_02 logs only the new
            // state at Information.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Debug, (int)LogCodesVoIP.CallState_01, "Setting call state from {0} to {1}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.CallState_02, "State changed to {0}");
            // SetError_01 and OnErrorOccurred_01 share the same two-argument layout, error then
            // reason, at Debug and Information respectively.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Debug, (int)LogCodesVoIP.SetError_01, "Setting call error: {0}. Reason:{1}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.OnErrorOccurred_01, "Error occurred: {0}. Reason:{1}");
            // Blind and attended transfers log at Information. Beginning an attended transfer logs
            // at Debug.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.BlindTransfer_01, "Blind transferring to {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Debug, (int)LogCodesVoIP.BeginAttendedTransfer_01, "Beginning attended transfer to {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.AttendedTransfer_01, "Attended transferring to {0}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.SetCallType_01, "Call type locally modified to {0}");

            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.Session_TransferNotify_01, "Transfer state changed. State:{0}, StatusCode:{1}, Reason:{2}");
            
            // The remote DTMF templates carry Mode. The local stop template carries only signal
            // and duration.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.OnDtmfStart_01, "Remote party started DTMF signalling. Signal:{0}, Mode:{1}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.OnDtmfStop_01, "Remote party stopped DTMF signalling. Signal:{0}, Mode:{1}, Duration:{2}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.StartDtmfSend_01, "Local DTMF signalling started. Signal:{0}, Mode:{1}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.StopDtmfSend_01, "Local DTMF signalling stopped. Signal:{0}, Duration:{1}");

            // Logs INFO data received from the remote side. SendSIPInfo_01 further down logs
            // outgoing INFO with the same three-argument layout.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Debug, (int)LogCodesVoIP.SendSIPInfo_02, "Remote INFO data recevied. ContetType:{0}/{1}, Content:{2}");

            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.OnSIPMessageReceived_01, "Instant message received. Content:{0}, ContentType:{1}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Warning, (int)LogCodesVoIP.InstantMessageSender_SendTextError_01, "Error when sending SIP instant message. ID:{0}, StatusCode:{1}, Reason:{2}");
            // Invalid SDP is one of the few call-level messages logged at Error.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Error, (int)LogCodesVoIP.ProcessDescription_01, "Invalid SDP received. Message:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.AskConsentToTransfer_01, "Transfer request received. ReferredBy:{0}, Target:{1}");

            // Logged at Debug when media is sent but no channel exists for the given media type.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Debug, (int)LogCodesVoIP.Send_01, "No media channel found when sending media data. MediaType:{0}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.SendSIPInfo_01, "Sending INFO request. MimeType:{0}/{1}, Content:{2}");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.SendSIPMessage_01, "Sending MESSAGE request. MimeType:{0}, Content:{1}");
            // Re-INVITE sending and local endpoint changes are logged at Debug.
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Debug, (int)LogCodesVoIP.RequestMediaModification_01, "Sending re-INVITE request");
            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Debug, (int)LogCodesVoIP.OnLocalModified_01, "Local endpoint modified: {0}");

            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Information, (int)LogCodesVoIP.Close_01, "Closing call");

            Ozeki.Common.LogManager.RegisterLogMessage(Ozeki.LogLevel.Warning, (int)LogCodesVoIP.Dial_02, "Dial number was empty");

            // Reached only after every registration above has returned.
            registered = true;
        }
    }
}
