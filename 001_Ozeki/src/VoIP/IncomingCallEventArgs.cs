using System;

namespace Ozeki.VoIP
{
    /// <summary>
    /// An incoming softphone call and the phone line it arrived on.
    /// </summary>
    public class IncomingCallEventArgs : EventArgs
    {
        public AbstractLocalCall Call { get; private set; }

        public IPhoneLine Line { get; private set; }

        public IncomingCallEventArgs(AbstractLocalCall call, IPhoneLine line)
        {
            Call = call;
            Line = line;
        }
    }
}
