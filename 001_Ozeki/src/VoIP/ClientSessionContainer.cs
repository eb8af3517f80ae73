using System.Collections.Concurrent;

namespace Ozeki.VoIP
{
    /// <summary>
    /// The SIP calls of the softphone's calls, by dialog ID, so an INVITE with a Replaces header
    /// (attended transfer) finds the call it replaces.
    /// </summary>
    public class ClientSessionContainer
    {
        private readonly ConcurrentDictionary<DialogID, SIPCall> _sessions;

        public ClientSessionContainer()
        {
            _sessions = new ConcurrentDictionary<DialogID, SIPCall>();
        }

        public bool TryAddSession(DialogID dialogID, SIPCall call)
        {
            return _sessions.TryAdd(dialogID, call);
        }

        public bool TryRemoveSession(DialogID dialogID)
        {
            SIPCall call;
            return _sessions.TryRemove(dialogID, out call);
        }

        /// <summary>
        /// Null when no call has the dialog ID.
        /// </summary>
        public SIPCall TryGetSession(DialogID dialogID)
        {
            SIPCall call;
            _sessions.TryGetValue(dialogID, out call);
            return call;
        }
    }
}
