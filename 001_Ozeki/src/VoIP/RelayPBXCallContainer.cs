/*
 * Keeps a thread-safe map from Call-ID to call that many threads can add to, look up and remove
 * from.
 */
using System.Collections.Concurrent;

namespace Ozeki.VoIP
{
    public class RelayPBXCallContainer
    {
        private ConcurrentDictionary<string, ICall> _calls;

        public RelayPBXCallContainer()
        {
            _calls = new ConcurrentDictionary<string, ICall>();
        }

        public bool TryAdd(string callID, ICall call)
        {
            // Returns false if the Call-ID is already present, and then the stored call is not
            // replaced. A null Call-ID makes ConcurrentDictionary throw.
            return _calls.TryAdd(callID, call);
        }

        public ICall TryGetValue(string callID)
        {
            ICall result;
            // A missing Call-ID leaves the result null, which is what the caller gets back.
            _calls.TryGetValue(callID, out result);
            return result;
        }

        public bool TryRemove(string callID)
        {
            ICall result;
            // Returns false when the Call-ID is absent; the removed call itself is discarded.
            return _calls.TryRemove(callID, out result);
        }
    }
}
