/*
 * Carries one outgoing media item and the payload type to send it with.
 */
using Ozeki.Media;
using System;

namespace Ozeki.VoIP
{
    internal class MediaDataSendIndicationEventArgs : EventArgs
    {
        public MediaData MediaData { get; set; }
        public int PayloadType { get; set; }
    }
}
