/*
 * Passes media straight through: each Put raises SendIndication at once with the current payload
 * type. It does no buffering, timing or format check, and Close and UpdateJitterBuffer do nothing.
 */
using System;
using Ozeki.Media;

namespace Ozeki.VoIP
{
    internal class SimpleMediaBuffer : IRTPMediaDataBuffer
    {
        public CodecPayloadType CurrentCodecPayloadType { get; private set; }
        public int CurrentPayloadType { get; private set; }

        public event EventHandler<MediaDataSendIndicationEventArgs> SendIndication;

        public bool Put(MediaData data)
        {
            EventHandler<MediaDataSendIndicationEventArgs> handler = SendIndication;
            if (handler != null)
                handler(this, new MediaDataSendIndicationEventArgs() { MediaData = data, PayloadType = CurrentPayloadType });

            return true;
        }

        public void Close()
        {
        }

        public bool UpdateSelectedCodec(CodecDescription newSelectedCodec, ChannelMediaStrategy mediaStrategy)
        {
            // Only the payload type is taken from the codec, and the media strategy is ignored.
            CurrentPayloadType = newSelectedCodec.CodecPayloadType;
            return true;
        }

        public void UpdateJitterBuffer(bool enabled)
        {
        }
    }
}
