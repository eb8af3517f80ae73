/*
 * Defines the protocol-neutral call: its ID, direction, answered flag, and state with the reason
 * for it, plus events for state changes, redirection and forwarding. IOzPhoneCall adds the user
 * actions, such as start, answer, ringing with early media, reject, forward, hang up, hold and
 * blind transfer, along with DTMF events and access to the call's media.
 */
namespace Ozeki.VoIP
{
    using System;
    using Ozeki.Media;

    public interface IOzBaseCall
    {
        string CallID { get; }

        CallState CallState { get; }
        string ReasonOfState { get;}

        bool IsIncoming { get; }
        
        bool IsAnswered { get; }

        event EventHandler<CallStateChangedArgs> CallStateChanged;

        event EventHandler<RedirectionInfo> Redirected;

        event EventHandler<DiversionInfo> Forwarding;
    }

    public interface IOzPhoneCall : IOzBaseCall
    {
        bool Start();

        bool Answer();
        bool Answer(CallType callType);
        bool RingWithEarlyMedia();
        bool RingWithEarlyMedia(CallType callType);
        bool Reject();
        bool Reject(string reason);
        bool Forward(string target);
        void HangUp();

        void ToggleHold();
        void Hold();
        void Unhold();

        void BlindTransfer(string target);

        event EventHandler<VoIPEventArgs<DtmfInfo>> DtmfReceived;
        event EventHandler<VoIPEventArgs<DtmfInfo>> DtmfStarted;

        ICallMediaManager Media { get; }
    }
}
