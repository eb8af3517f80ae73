/*
 * Keeps a thread-safe set of calls on top of a wrapped phone line. It mirrors each added call into
 * the base line and removes the call again when its state reaches an ended value. PhoneCalls
 * exposes this set instead of the base line's list.
 */
using System.Collections.Generic;
using Ozeki.Common;

namespace Ozeki.VoIP
{
    internal class ProtectedPhoneLine : PhoneLineWrapper
    {
        private ConcurrentHashSet<IPhoneCall> phoneCalls;

        public ProtectedPhoneLine(AbstractPhoneLine line)
            : base(line)
        {
            phoneCalls = new ConcurrentHashSet<IPhoneCall>();
        }

        public override IEnumerable<IPhoneCall> PhoneCalls
        {
            get { return phoneCalls; }
        }

        public void AddCall(IPhoneCall call)
        {
            // TryAdd fails for a call already in the set, so a duplicate add neither registers the
            // call twice with the base line nor subscribes the handler twice.
            if (phoneCalls.TryAdd(call))
            {
                AddPhoneCall(call as AbstractLocalCall);
                call.CallStateChanged += Call_CallStateChanged;
            }
        }

        private void Call_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            IPhoneCall call = sender as IPhoneCall;
            // Ended calls remove themselves, and RemoveCall also unsubscribes this handler, so
            // later state changes of that call are no longer seen here.
            if (CallStateEx.IsCallEnded(e.State))
            {
                RemoveCall(call);
            }
        }

        /// <summary>
        /// RemoveCall does not check whether the call was present. It always unsubscribes and calls
        /// RemovePhoneCall, even for a call never added.
        /// </summary>
        public void RemoveCall(IPhoneCall call)
        {
            phoneCalls.TryRemove(call);
            call.CallStateChanged -= Call_CallStateChanged;
            RemovePhoneCall(call as AbstractLocalCall);
        }
    }
}
