/*
 * Accepts media data through Put and raises SendIndication. It reports the current payload type
 * and accepts codec and jitter buffer updates.
 */
namespace Ozeki.VoIP
{
    using System;
    using Ozeki.Media;

    internal interface IRTPMediaDataBuffer
    {
        int CurrentPayloadType { get; }

        event EventHandler<MediaDataSendIndicationEventArgs> SendIndication;

        bool Put(MediaData data);

        void Close();

        bool UpdateSelectedCodec(CodecDescription newSelectedCodec, ChannelMediaStrategy mediaStrategy);

        void UpdateJitterBuffer(bool enabled);
    }
}
