namespace Ozeki.Media
{
    /// <summary>
    /// Encodes PCM audio; null while not enough data has been gathered for a frame.
    /// </summary>
    public interface IAudioEncoder
    {
        AudioData Encode(AudioData data);
    }
}
