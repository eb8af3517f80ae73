/*
 * Event data holding one CallType value, fixed at construction.
 */
namespace Ozeki.VoIP
{
    using System;

    public class CallTypeEventArgs : System.EventArgs
    {
        public CallTypeEventArgs(CallType callType)
        {
            this.CallType = callType;
        }

        public CallType CallType { get; private set; }
    }
}
