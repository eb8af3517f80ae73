/*
 * Call events are raised one at a time, in the order they were enqueued, and only once each has
 * been marked ready. EnqueueEvent appends items under the lock. ReadyEventAndRaiseNext marks an
 * item ready, takes the head through GetNextEvent, raises it outside the lock, then calls itself
 * with null to drain further ready items. The shared _pendingEvent flag stops a second item being
 * dequeued while one is being raised. A ready item waits behind an unready head.
 */
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    public class CallEventQueue
    {
        private Queue<CallEventQueueItem> _queue;
        private readonly object _sync;
        private ILog _logger;
        /// <summary>
        /// Set when GetNextEvent hands out an item and cleared after Raise, so raises through this
        /// queue never overlap.
        /// </summary>
        private bool _pendingEvent = false;


        public CallEventQueue(string loggerName)
        {
            _sync = new object();
            _queue = new Queue<CallEventQueueItem>();
            _logger = LogManager.GetLogger(loggerName + ".EventQueue");
        }

        public void EnqueueEvent(CallEventQueueItem item)
        {
            lock (_sync)
            {
                LogManager.LogWithCode(_logger, 31502, "Enqueuing event: " + item);
                _queue.Enqueue(item);
            }
        }

        /// <summary>
        /// Example: A then B enqueued, B marked ready first: head A is not ready, so nothing is
        /// raised; when A is marked ready, A is raised, then the recursive call raises B.
        /// </summary>
        public void ReadyEventAndRaiseNext(CallEventQueueItem item)
        {
            CallEventQueueItem eventToRaise = null;
            
            lock (_sync)
            {
                if (item != null)
                {
                    item.IsReady = true;
                    LogManager.LogWithCode(_logger, 31502, "Event is ready: " + item);
                }
                    
                // GetNextEvent locks _sync again, which C# lock allows on the same thread.
                eventToRaise = this.GetNextEvent();
            }

            // Null means a raise is in progress, the queue is empty or the head is not ready.
            if (eventToRaise == null)
            {
                return;
            }
                

            try
            {
                eventToRaise.Raise();
            }
            finally
            {
                // The pending flag is cleared only after Raise returns or throws. A re-entrant call made from
                // inside a handler finds the flag still set and raises nothing.
                _pendingEvent = false;
            }

            // Each further ready item adds one level of recursion.
            ReadyEventAndRaiseNext(null);
        }

        private CallEventQueueItem GetNextEvent()
        {
            lock (_sync)
            {
                if (_pendingEvent)
                {
                    LogManager.LogWithCode(_logger, 31502, "Could not get next event: pending event.");
                    return null;
                }

                if (_queue.Count == 0)
                {
                    LogManager.LogWithCode(_logger, 31502, "Could not get next event: queue is empty.");
                    return null;
                }

                var eventItem = _queue.Peek();
                if (!eventItem.IsReady)
                {
                    LogManager.LogWithCode(_logger, 31502, "Could not raise next event: event is not ready.");
                    return null;
                }


                _queue.Dequeue();
                LogManager.LogWithCode(_logger, 31502, "Raising next event: " + eventItem);
                _pendingEvent = true;
                
                return eventItem;
            }
        }

        public void Clear()
        {
            lock (_sync)
            {
                // Unraised items are dropped; _pendingEvent is left as it is.
                _queue = new Queue<CallEventQueueItem>();
                LogManager.LogWithCode(_logger, 31502, "Cleared");
            }
        }
    }
}
