/*
 * Keeps pending call request tasks in a concurrent dictionary keyed by CallRequestTaskID, whose
 * equality compares method, CSeq, Call-ID and direction; callers add, look up, check and remove
 * tasks by that key.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Ozeki.VoIP
{
	public class CallRequestTaskContainer
	{
		private ConcurrentDictionary<CallRequestTaskID, ICallRequestTask> _pendingRequests;

		public CallRequestTaskContainer()
		{
			_pendingRequests = new ConcurrentDictionary<CallRequestTaskID, ICallRequestTask>();
		}

		public bool Add(CallRequestTaskID requestId, ICallRequestTask request)
		{
            // An equal ID already stored makes TryAdd return false and leaves the existing task in
            // place.
            return _pendingRequests.TryAdd(requestId, request);
		}

		public ICallRequestTask GetRequest(CallRequestTaskID requestID)
		{
			ICallRequestTask val;
            // A missing key leaves val null, so callers get null rather than an exception.
            _pendingRequests.TryGetValue(requestID, out val);
			return val;
		}

		public bool Contains(CallRequestTaskID requestId)
		{
			return _pendingRequests.ContainsKey(requestId);
		}

		public bool RemoveRequest(CallRequestTaskID requestId)
		{
			ICallRequestTask removedValue;
			return _pendingRequests.TryRemove(requestId, out removedValue);
		}

		public void Clear()
		{
            // Swaps in a fresh dictionary, dropping every pending task at once.
            _pendingRequests = new ConcurrentDictionary<CallRequestTaskID, ICallRequestTask > ();
        }
	}
}
