/*
 * Keeps each CallSession in a concurrent map keyed by session ID and answers lookups over it by
 * call object, call ID, extension or dialed address. Sessions are stored only through
 * TryAddSession, and they leave through TryRemoveSession or when ActiveSessions is read, which
 * purges hung-up sessions. Every lookup other than by session ID scans all values linearly. Some
 * return list snapshots, while others return lazy queries that re-read the map each time they are
 * enumerated.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public class SessionContainer : ISessionContainerPbx, ISessionContainer
    {
        /// <summary>
        /// Keyed by CallSession.SessionID, so two sessions with the same ID cannot both be stored.
        /// </summary>
        private ConcurrentDictionaryEx<string, CallSession> sessions;

        public SessionContainer()
        {
            sessions = new ConcurrentDictionaryEx<string, CallSession>();
        }

        public IEnumerable<ISession> ActiveSessions
        {
            get
            {
                // Reading the property mutates the container: sessions in CallerHungUp or
                // CalleeHungUp state are removed, while other ended states such as Busy or Error
                // stay listed.
                foreach (var session in sessions.Values.Cast<ISession>().Where(item => item.SessionState.IsCompleted()))
                    sessions.TryRemove(session.SessionID);
                return sessions.Values.Cast<ISession>();
            }
        }

        public IBaseCall GetOtherCall(IBaseCall call)
        {
            if (call == null)
                return null;
            var session = GetInternalSession(call);
            if (session == null)
                return null;
            // The session was found by matching either side, so a call that is not the Caller must
            // be the Callee, and the opposite side is returned.
            return session.Caller == call ? session.Callee : session.Caller;
        }

        public ISession GetSession(IBaseCall call)
        {
            return GetInternalSession(call);
        }

        public ISession GetSession(string sessionID)
        {
            return GetInternalSession(sessionID);
        }

        public IEnumerable<ISession> GetSessionsByExtension(string extensionID)
        {
            var result = new List<ISession>();
            foreach (var session in sessions.Values)
            {
                // A session is added once when either side belongs to the extension, even if both
                // sides do.
                if (session.CallerInfo.Owner.ExtensionID == extensionID || session.CalleeInfo.Owner.ExtensionID == extensionID)
                    result.Add(session);
            }
            return result;
        }

        public IEnumerable<ISession> GetSessionsByCallID(string callID)
        {
            var result = new List<ISession>();
            foreach (var session in sessions.Values)
            {
                if (session.CallerInfo.CallID == callID || session.CalleeInfo.CallID == callID)
                    result.Add(session);
            }
            return result;
        }

        public IEnumerable<ISession> GetSessions(string callerExtID, SIPAddress callerID, string calleeExtID, SIPAddress dialedNumber)
        {
            var result = new List<ISession>();
            foreach (var session in sessions.Values)
            {
                var SessionCallerExtId = session.CallerInfo.Owner.ExtensionID;
                var SessionCallerID = session.CallerInfo.DialInfo.SIPCallerID;
                var SessionCalleeExtId = session.CalleeInfo.Owner.ExtensionID;
                var SessionDialedNumber = session.CalleeInfo.DialInfo.SIPDialed;
                // Accepts a match in either direction. A query for extension 100 calling 200
                // matches a session stored as 100 to 200, and also one stored as 200 to 100 in
                // which the caller ID and the dialed address are swapped.
                if (SessionCallerExtId == callerExtID &&
                   SessionCallerID.Equals(callerID) &&
                   SessionCalleeExtId == calleeExtID &&
                   SessionDialedNumber.Equals(dialedNumber))
                {
                    result.Add(session);
                }
                else if (SessionCallerExtId == calleeExtID &&
                   SessionCallerID.Equals(dialedNumber) &&
                   SessionCalleeExtId == callerExtID &&
                   SessionDialedNumber.Equals(callerID))
                {
                    result.Add(session);
                }
            }
            return result;
        }

        public bool TryAddSession(CallSession session)
        {
            // Returns false and keeps the existing entry when the session ID is already present.
            return sessions.TryAdd(session.SessionID, session);
        }

        public bool TryRemoveSession(CallSession session)
        {
            CallSession res;
            return sessions.TryRemove(session.SessionID, out res);
        }

        public CallSession GetInternalSession(IBaseCall call)
        {
            // If the call takes part in several sessions, the one returned depends on the
            // enumeration order of the map.
            return sessions.Values.FirstOrDefault(session => session.Callee == call || session.Caller == call);
        }

        public CallSession GetInternalSession(string sessionID)
        {
            CallSession ret;
            // Leaves ret null when the ID is unknown, so callers get null rather than an
            // exception.
            sessions.TryGetValue(sessionID, out ret);
            return ret;
        }

        public CallSession Exists(ISession session)
        {
            // Finds a session whose caller and callee extensions both belong to the pair in the
            // given session, in either direction, so 200 to 100 matches 100 to 200. Sessions
            // without callee info are skipped. With several matches the last in enumeration order
            // is returned, and null with none.
            return sessions.Values.Where(activeSession =>
            {
                if (activeSession.CalleeInfo == null)
                    return false;
                if ((activeSession.CallerInfo.Owner.ExtensionID == session.CallerInfo.Owner.ExtensionID || activeSession.CallerInfo.Owner.ExtensionID == session.CalleeInfo.Owner.ExtensionID)
                    && (activeSession.CalleeInfo.Owner.ExtensionID == session.CallerInfo.Owner.ExtensionID || activeSession.CalleeInfo.Owner.ExtensionID == session.CalleeInfo.Owner.ExtensionID))
                    return true;
                return false;
            }).LastOrDefault();
        }

        public IEnumerable<CallSession> GetInternalSessions(ISessionCall call)
        {
            // Lazy, unlike the string overload below: the filter re-runs on the live map each time
            // the result is enumerated.
            return sessions.Values.Where(s => s.Caller == call || s.Callee == call);
        }

        public IEnumerable<CallSession> GetInternalSessions(string callID)
        {
            return sessions.Values.Where(s => s.CallerInfo.CallID == callID || s.CalleeInfo.CallID == callID).ToList();
        }

        public IEnumerable<CallSession> GetTransferringSessions(string callerCallID, string calleeCallID)
        {
            return sessions.Values.Where(sess =>
            {
                // Either call ID may appear on either side, and one match is enough, but the
                // session must also currently be in Transferring state.
                return (sess.CallerInfo.CallID == callerCallID || sess.CalleeInfo.CallID == calleeCallID || sess.CallerInfo.CallID == calleeCallID || sess.CalleeInfo.CallID == callerCallID)
                    && sess.SessionState == SessionState.Transferring;

            }).ToList();
        }

        public int GetSessionCount(string masterSessionID, string parentSessionID)
        {
            int count = 0;
            foreach (var session in sessions.Values)
            {
                // Counts sessions under the master ID while excluding one parent. For example,
                // master M with parents P, P and Q and parentSessionID P gives 1.
                if (session.MasterSessionID == masterSessionID && session.ParentSessionID != parentSessionID)
                    count++;
            }
            return count;
        }
    }
}
