/*
 * Raises IncomingCall with IncomingCallEventArgs for inbound calls.
 */
namespace Ozeki.VoIP
{
    using System;

    public interface IIncomingCallManager
    {
        event EventHandler<IncomingCallEventArgs> IncomingCall;
    }
}
