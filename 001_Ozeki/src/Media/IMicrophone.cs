namespace Ozeki.Media
{
    /// <summary>
    /// An audio capture device as a sender of audio.
    /// </summary>
    public interface IMicrophone : IAudioSender
    {
    }
}
