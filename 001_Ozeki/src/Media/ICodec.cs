namespace Ozeki.Media
{
    /// <summary>
    /// An audio or video codec: turns raw data into the payload of its RTP payload type and back.
    /// </summary>
    public interface ICodec
    {
        byte[] Encode(byte[] data);

        byte[] Decode(byte[] data);

        CodecPayloadType PayloadType { get; }

        /// <summary>
        /// The name used in SDP rtpmap lines, for example "PCMU".
        /// </summary>
        string EncodingName { get; }

        MediaType MediaType { get; }

        int SampleRate { get; }

        int Channels { get; }

        /// <summary>
        /// Frame length in milliseconds.
        /// </summary>
        int PacketizationTime { get; }

        /// <summary>
        /// Bits per second of the encoded data.
        /// </summary>
        int Bitrate { get; }

        /// <summary>
        /// The SDP fmtp parameters, or null.
        /// </summary>
        string GetFmtp();
    }
}
