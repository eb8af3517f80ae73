/*
 * Session registry contracts. ISessionContainer lists active sessions, looks them up by call,
 * session ID, extension, Call-ID or party details, and finds a call's counterpart. The PBX variant
 * adds try-add and try-remove of CallSession plus internal lookups and counts.
 * ISessionMediaConnector attaches or detaches audio senders, audio receivers and video receivers
 * per call party. ITransferFilter decides whether a blind or attended transfer is allowed.
 */
using System.Collections.Generic;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    public interface ISessionContainer
    {
        IEnumerable<ISession> ActiveSessions { get; }
        IBaseCall GetOtherCall(IBaseCall call);
        ISession GetSession(IBaseCall call);
        ISession GetSession(string sessionID);
        IEnumerable<ISession> GetSessionsByExtension(string extensionID);
        IEnumerable<ISession> GetSessionsByCallID(string callId);
        /// <summary>
        /// Filters on four values together: caller extension and ID, callee extension and dialed
        /// number.
        /// </summary>
        IEnumerable<ISession> GetSessions(string callerExtID, SIPAddress callerID, string calleeExtID, SIPAddress dialedNumber);
    }

    public interface ISessionContainerPbx : ISessionContainer
    {
        bool TryAddSession(CallSession session);
        bool TryRemoveSession(CallSession session);
        CallSession GetInternalSession(IBaseCall call);
        CallSession GetInternalSession(string sessionID);
        CallSession Exists(ISession session);

        IEnumerable<CallSession> GetInternalSessions(ISessionCall call);
        IEnumerable<CallSession> GetInternalSessions(string callID);
        IEnumerable<CallSession> GetTransferringSessions(string callerCallID, string calleeCallID);
        /// <summary>
        /// The count is keyed by both the master and the parent session ID.
        /// </summary>
        int GetSessionCount(string masterSessionID, string parentSessionID);
    }

    public interface ISessionMediaConnector
    {
        bool ConnectAudioReceiver(CallParty side, IAudioReceiver receiver);
        bool DisconnectAudioReceiver(CallParty side, IAudioReceiver receiver);
        bool ConnectAudioSender(CallParty side, IAudioSender sender);
        bool DisconnectAudioSender(CallParty side, IAudioSender sender);
        bool ConnectVideoReceiver(CallParty side, IVideoReceiver receiver);
        /// <summary>
        /// Video has receiver methods only, so no video sender can be attached through this
        /// interface.
        /// </summary>
        bool DisconnectVideoReceiver(CallParty side, IVideoReceiver receiver);
    }

    public interface ITransferFilter
    {
        bool IsBlindTransferAllowed(ISession transferringSession, SessionBlindTransferEventArgs transferInfo);
        bool IsAttendedTransferAllowed(ISession transferringSession, SessionAttendedTransferEventArgs transferInfo);
    }
}
