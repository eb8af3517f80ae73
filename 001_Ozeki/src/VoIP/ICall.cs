/*
 * Extends the basic phone call with SIP details: the other party and transfer address, call type,
 * custom properties, explicit responses, DTMF signalling, INFO data, instant messages and attended
 * transfer. Events report inbound INFO data and messages, their responses, transfer state and call
 * type changes.
 */
namespace Ozeki.VoIP
{
    using System;
    using Ozeki.Media;
    using Ozeki.Common;
    

    public interface ICall : IBaseCall, IOzPhoneCall

    {
        SIPAddress TransferInfo { get; }

        SIPAddress OtherParty { get;}

        CallType CallType { get;}

        PropertyCollection CustomProperties { get; }
        
        bool Respond(ResponseCodes responseCode);

        bool Respond(ResponseCodes responseCode, string reasonPhrase);

        /// <summary>
        /// StartDTMFSignal returns a bool while StopDTMFSignal returns an int, so callers must not
        /// read the two results the same way.
        /// </summary>
        bool StartDTMFSignal(DtmfNamedEvents signal);

        bool StartDTMFSignal(DtmfNamedEvents signal, DtmfSignalingMode mode);
        
        int StopDTMFSignal(DtmfNamedEvents signal);

        void ModifyCallType(CallType callType);

        bool SendInfo(InfoData data);

        bool SendInstantMessage(string content);

        bool SendInstantMessage(string content, string contentType);

        bool SendInstantMessage(string content, MimeType contentType);

        void AttendedTransfer(ICall target);

        event EventHandler<VoIPEventArgs<InfoData>> InfoDataReceived;
        event EventHandler<SIPInfoResponse> InfoResponseReceived;

        event EventHandler<InstantMessage> InstantMessageReceived;
        event EventHandler<SIPInstantMessageResult> InstantMessageResponseReceived;
        
        event EventHandler<VoIPEventArgs<TransferState>> TransferStateChanged;
        event EventHandler<CallTypeEventArgs> CallTypeChanged;
    }
}
