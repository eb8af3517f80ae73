/*
 * Keeps, per call ID, the list of destinations a call has been routed to, guarded by one lock. The
 * first AddDestination for a call creates its list and subscribes to the call's state changes;
 * when the call reaches an ended state, the handler unsubscribes and Save drops the call's entry.
 */
using System.Collections.Generic;

namespace Ozeki.VoIP
{
    internal class RoutingHistory
    {
        /// <summary>
        /// Each list holds destinations in the order they were added.
        /// </summary>
        Dictionary<string, List<Destination>> _history;

        object _sync;

        public RoutingHistory()
        {
            _history = new Dictionary<string, List<Destination>>();
            _sync = new object();
        }

        /// <summary>
        /// Reads under the lock; a missing call gives a new, unstored empty list.
        /// </summary>
        public List<Destination> GetRoutingHistory(string callID)
        {
            List<Destination> list;
            lock (_sync)
            {
                _history.TryGetValue(callID, out list);
            }
            if (list == null)
            {
                return new List<Destination>();
            }
            return list;
        }

        public void AddDestination(ISessionCall call, Destination destination)
        {
            lock (_sync)
            {
                string callID = call.CallID;

                // Subscribing only when the entry is new attaches the handler once per call.
                if (!_history.ContainsKey(callID))
                {
                    _history.Add(callID, new List<Destination>());
                    call.CallStateChanged += call_CallStateChanged;
                }         

                // Re-entering the lock through GetRoutingHistory does not block, because the same
                // thread already holds it.
                GetRoutingHistory(callID).Add(destination);
            }
        }
        
        public void Clear()
        {
            lock (_sync)
            {
                _history.Clear();
            }
        }

        public void Save(string callID)
        {
            lock (_sync)
            {
                DoSave(callID);
            }
        }

        private void DoSave(string callID)
        {
            _history.Remove(callID);
        }

        void call_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            ISessionCall call = sender as ISessionCall;

            if (call == null)
            {
                return;
            }

            if (e.State.IsCallEnded())
            {
                CallEnded(call);
            }
        }

        void CallEnded(ISessionCall call)
        {
            lock (_sync)
            {
                // Unsubscribing keeps a later AddDestination with the same call ID from attaching
                // a second handler.
                call.CallStateChanged -= call_CallStateChanged;
                Save(call.CallID);
            }
        }
    }
}
