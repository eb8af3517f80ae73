/*
 * Serializes message delivery so NextMessage handlers get one message at a time, in enqueue order.
 * Whichever caller takes the free pending slot delivers that message and then drains the rest
 * itself; other callers just enqueue and return.
 */
namespace Ozeki.VoIP
{
    using System;
    using System.Collections.Generic;

    // RFC 3261 12.2.1.2 Processing of the Request
    class DialogMessageQueue
    {
        Queue<SIPMessage> _queue;
        object _sync;
        /// <summary>
        /// True while a message is being delivered; GetNext hands out nothing until it is cleared.
        /// </summary>
        bool _pending;

        public DialogMessageQueue()
        {
            _queue = new Queue<SIPMessage>();
            _sync = new object();
        }

        public void Enqueue(SIPMessage msg)
        {
            SIPMessage nextMessage;
            lock (_sync)
            {
                _queue.Enqueue(msg);
                nextMessage = GetNext();
            }

            if (nextMessage == null)
            {
                return;
            }

            // Delivered outside the lock, so other threads can enqueue while a handler runs.
            OnNextMessage(nextMessage);
        }

        public void Clear()
        {
            _queue = new Queue<SIPMessage>();
        }

        private SIPMessage GetNext()
        {
            if (_pending)
            {
                return null;
            }

            if (_queue.Count == 0)
            {
                return null;
            }

            _pending = true;
            return _queue.Dequeue();
        }

        public event System.EventHandler<SIPMessage> NextMessage;

        private void OnNextMessage(SIPMessage msg)
        {
            EventHandler<SIPMessage> tmp = NextMessage;
            if (tmp != null) tmp(this, msg);

            SIPMessage nextMessage;
            lock (_sync)
            {
                // Releasing the slot and taking the next message happen in one locked step; each
                // further queued message adds one recursion level.
                _pending = false;
                nextMessage = GetNext();
            }

            if (nextMessage == null)
            {
                return;
            }

            OnNextMessage(nextMessage);
        }
    }

}
