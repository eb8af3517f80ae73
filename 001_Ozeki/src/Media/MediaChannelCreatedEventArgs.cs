/*
 * Event data carrying the IMediaChannel that was created, set in the constructor and read-only
 * afterwards.
 */
using System;

namespace Ozeki.Media
{
    public class MediaChannelCreatedEventArgs : EventArgs
    {
        public IMediaChannel Channel { get; private set; }

        public MediaChannelCreatedEventArgs(IMediaChannel channel)
        {
            Channel = channel;
        }
    }
}
