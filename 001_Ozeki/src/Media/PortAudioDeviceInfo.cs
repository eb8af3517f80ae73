namespace Ozeki.Media
{
    /// <summary>
    /// What the PortAudio library reports about a device, kept with its AudioDeviceInfo.
    /// </summary>
    public class PortAudioDeviceInfo
    {
    }
}
