namespace Ozeki.Media
{
    /// <summary>
    /// A frame of audio in the given format.
    /// </summary>
    public class AudioData : MediaData
    {
        public AudioFormat Format { get; private set; }

        public override MediaType MediaType
        {
            get { return MediaType.Audio; }
        }

        public AudioData(AudioFormat format, byte[] data, uint timestamp)
            : base(data, timestamp)
        {
            Format = format;
        }
    }
}
