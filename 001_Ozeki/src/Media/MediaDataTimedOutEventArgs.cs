using System;
using Ozeki.VoIP;

namespace Ozeki.Media
{
    /// <summary>
    /// A media channel received no data for TimeoutSeconds; Policy holds the limits that apply.
    /// </summary>
    public class MediaDataTimedOutEventArgs : EventArgs
    {
        public IMediaChannel Channel { get; private set; }

        public int TimeoutSeconds { get; private set; }

        public MediaInactivityTimeoutConfig Policy { get; private set; }

        public MediaDataTimedOutEventArgs(IMediaChannel channel, int timeoutSeconds, MediaInactivityTimeoutConfig policy)
        {
            Channel = channel;
            TimeoutSeconds = timeoutSeconds;
            Policy = policy;
        }
    }
}
