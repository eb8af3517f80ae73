/*
 * Wraps a local call so that CallStarted and CallCompleted are each raised at most once per call,
 * even under concurrent callbacks. Outgoing calls report started when they begin starting and
 * completed on any ended state. Incoming calls report started when answered and completed only if
 * they were answered first.
 */
using System;
using System.Threading;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class ProtectedPhoneCall : LocalCallWrapper, IPhoneCall
    {
        /// <summary>
        /// These three flags are 0 or 1 and are flipped with Interlocked.Exchange. Only the first
        /// caller to see 0 goes on, which is what makes each event one-shot.
        /// </summary>
        private int outgoingCallStarted = 0;
        private int callStartedEventFired = 0;
        private int completedEventFired = 0;
        public event EventHandler CallStarted;
        public event EventHandler CallCompleted;

        private bool answered = false;

        public IPhoneLine PhoneLine { get; private set; }

        public ProtectedPhoneCall(IPhoneLine line, AbstractLocalCall phoneCall)
            : base(phoneCall)
        {
            PhoneLine = line;
        }

        protected override void OnCallStateChanged(CallStateChangedArgs e)
        {
            // Incoming calls use their own rule, so an unanswered incoming call that ends never
            // raises CallCompleted.
            if (IsIncoming)
            {
                IncomingCallStateChanged(e);
                return;
            }

            if (CallStateEx.IsCallEnded(e.State))
            {
                OnCallCompleted();
            }
            base.OnCallStateChanged(e);
        }

        protected override void OnStarting()
        {
            // A second OnStarting returns before base.OnStarting runs, so the base start logic
            // also executes only once.
            if (Interlocked.Exchange(ref outgoingCallStarted, 1) != 0)
            {
                return;
            }
            OnCallStarted();
            base.OnStarting();
        }

        protected override void OnAnswering()
	    {
		    // This flag is set before OnCallStarted fires, so a handler that ends the call already
		    // sees the call as answered.
		    answered = true;
            OnCallStarted();
            base.OnAnswering();
	    }

        private void IncomingCallStateChanged(CallStateChangedArgs e)
        {
            if (CallStateEx.IsCallEnded(e.State) && answered)
            {
                OnCallCompleted();
            }
            base.OnCallStateChanged(e);
        }

        public void OnCallStarted()
        {
            if (Interlocked.Exchange(ref callStartedEventFired, 1) != 0)
            {
                return;
            }
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the null check and the call cannot cause a null invocation.
            EventHandler copy = CallStarted;
            if (copy != null)
            {
                copy(this, EventArgs.Empty);
            }
        }

        public void OnCallCompleted()
        {
            if (Interlocked.Exchange(ref completedEventFired, 1) != 0)
            {
                return;
            }
            EventHandler copy = CallCompleted;
            if (copy != null)
            {
                copy(this, EventArgs.Empty);
            }
        }
    }
}
