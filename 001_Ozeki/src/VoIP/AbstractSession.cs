/*
 * Defines the contract for a call session that pairs two ISessionCall legs, a caller and a callee,
 * and a factory that builds one from those legs, a SessionMode and a ring time. A session exposes
 * its identifiers, state, per-party CallInfo and timing. It raises events for transfer requests,
 * state changes and sent messages. It accepts commands to start, transfer, hold, send DTMF,
 * forward and close. Audio and video attachment comes from ISessionMediaConnector.
 */
using System;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public interface ISessionFactory
    {
        ISession CreateSession(ISessionCall caller, ISessionCall callee, SessionMode sessionMode, int ringTime);
        
    }

    public interface ISession : ISessionMediaConnector
    {
        string MasterSessionID { get; }
        string ParentSessionID { get; }
        string SessionID { get; }
        string TransferredSessionID { get; }
        string TransferredSessionID2 { get; }
        SessionState SessionState { get; }
        CallInfo CallerInfo { get; }
        CallInfo CalleeInfo { get; }
        DateTime StartTime { get; }
        TimeSpan RingDuration { get; }
        TimeSpan TalkDuration { get; }
        TimeSpan StateDuration { get; }
        bool IsTransferredSession { get; }
        event EventHandler<SessionAttendedTransferEventArgs> AttendedTransferRequest;
        event EventHandler<SessionBlindTransferEventArgs> BlindTransferRequest;
        event EventHandler<SessionStateChangeEventArgs> SessionStateChanged;
        event EventHandler<VoIPEventArgs<Message>> MessageSent;
        void Start();
        bool BlindTransfer(CallParty transferor, string target);
        bool AttendedTransfer(string targetSessionID);
        bool AttendedTransfer(CallParty transferee, string targetSessionID, CallParty target);
        void NotifyTransferState(TransferState state);
        bool Hold();
        bool Unhold();
        bool SendDTMF(int key, CallParty party);
        bool Forward(string target);
        void Close();
        void CloseWithHangUp();
    }
}
