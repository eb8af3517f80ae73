namespace Ozeki.Media
{
    /// <summary>
    /// An audio playback device as a receiver of audio.
    /// </summary>
    public interface ISpeaker : IAudioReceiver
    {
    }
}
