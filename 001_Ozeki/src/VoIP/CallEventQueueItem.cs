/*
 * Wraps one queued action with the ready flag that CallEventQueue checks before calling Raise.
 */
using System;

namespace Ozeki.VoIP
{
    public class CallEventQueueItem
    {
        private Action _action;

        public bool IsReady { get; set; }

        public CallEventQueueItem(Action action)
        {
            _action = action;
        }

        public void Raise()
        {
            _action();
        }
    }
}
