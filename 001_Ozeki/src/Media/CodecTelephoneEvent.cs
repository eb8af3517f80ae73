namespace Ozeki.Media
{
    /// <summary>
    /// The telephone-event payload (RFC 4733, DTMF events 0-15) offered beside the voice codecs,
    /// so that DTMF can be sent as RTP events. The events are not coded: Encode and Decode give
    /// the data back as it is. The instance is its own factory.
    /// </summary>
    public class CodecTelephoneEvent : ICodec, ICodecFactory
    {
        public byte[] Encode(byte[] data)
        {
            return data;
        }

        public byte[] Decode(byte[] data)
        {
            return data;
        }

        public CodecPayloadType PayloadType
        {
            get { return CodecPayloadType.telephone_event; }
        }

        public string EncodingName
        {
            get { return "telephone-event"; }
        }

        public MediaType MediaType
        {
            get { return MediaType.Audio; }
        }

        public int SampleRate
        {
            get { return 8000; }
        }

        public int Channels
        {
            get { return 1; }
        }

        public int PacketizationTime
        {
            get { return 20; }
        }

        public int Bitrate
        {
            get { return 0; }
        }

        public string GetFmtp()
        {
            return "0-15";
        }

        public ICodec CreateCodec()
        {
            return this;
        }

        public ICodec CreateCodec(string fmtpString)
        {
            return this;
        }

        public CodecDescription CreateDescription()
        {
            return this.AsCodecDescription();
        }

        public MediaType GetMediaType()
        {
            return MediaType;
        }

        public string GetFmtpValue()
        {
            return GetFmtp();
        }
    }
}
