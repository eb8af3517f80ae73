namespace Ozeki.Media
{
    /// <summary>
    /// Decodes encoded audio to PCM.
    /// </summary>
    public interface IAudioDecoder
    {
        AudioData Decode(AudioData data);
    }
}
