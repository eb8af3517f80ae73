/*
 * Event data bundling received media data with the channel it arrived on and its numeric payload
 * type, all three fixed by the constructor.
 */
using System;

namespace Ozeki.Media
{
    public class MediaDataReceivedEventArgs : EventArgs
    {
        public IMediaChannel Channel { get; private set; }

        public MediaData MediaData { get; private set; }

        public int PayloadType { get; private set; }

        public MediaDataReceivedEventArgs(IMediaChannel channel, MediaData mediaData, int payloadType)
        {
            Channel = channel;
            MediaData = mediaData;
            PayloadType = payloadType;
        }
    }
}
