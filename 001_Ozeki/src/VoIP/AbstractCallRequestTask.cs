/*
 * Base for call request tasks. Start runs the subclass's OnStart and makes any later Start call
 * return false. The base OnFinished raises Finished only in the call that atomically swaps
 * finished from 0 to 1.
 */
using System;
using System.Threading;

namespace Ozeki.VoIP
{
    public abstract class AbstractCallRequestTask : ICallRequestTask
    {
        private bool started;
        protected int finished = 0;

        public event EventHandler Finished;

        public CallRequestTaskID RequestID { get; set; }

        public abstract string Type { get; }

        public abstract CallRequestTaskID Init();

        public bool Start()
        {
            if (started) return false;
            started = true;
            return this.OnStart();
        }

        public virtual void OnResponseReceived(ICallResponse response) { }

        public virtual void OnRequestReceived(ICallRequestArgs args) { }

        protected abstract bool OnStart();

        protected virtual void OnFinished()
        {
            if (Interlocked.Exchange(ref this.finished, 1) != 0) return;
            var handler = Finished;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
