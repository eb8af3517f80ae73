/*
 * Identifies a call session within its tree by master, parent and own session ID, plus two IDs of
 * transferred sessions.
 */
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public class SessionIds
    {
        /// <summary>
        /// For a root session the same ID serves as master ID and session ID, and the parent stays
        /// null.
        /// </summary>
        public SessionIds (string sessionId)
        {
            MasterSessionId = sessionId;
            SessionId = sessionId;
        }

        public SessionIds(string masterSessionId, string parentSessionId, string sessionId)
        {
            MasterSessionId = masterSessionId;
            ParentSessionId = parentSessionId;
            SessionId = sessionId;
            // A null session ID is replaced by a newly generated one. Master and parent are kept
            // as given, even when null.
            if (SessionId == null)
            {
                SessionId = UniqueIdGenerator.GenerateId();
            }
        }

        public SessionIds(string masterSessionId, string parentSession, string sessionId, string transferredSession, string transferredSession2)
            : this(masterSessionId, parentSession, sessionId)
        {
            TransferredSession = transferredSession;
            TransferredSession2 = transferredSession2;
        }
        
        public string MasterSessionId
        {
            get;
            private set;
        }

        public string ParentSessionId
        {
            get;
            private set;
        }

        public string SessionId
        {
            get;
            // SessionId is the only ID that can be changed later, and only from inside the
            // assembly.
            internal set;
        }

        public string TransferredSession
        {
            get;
            private set;
        }

        public string TransferredSession2
        {
            get;
            private set;
        }
    }
}
